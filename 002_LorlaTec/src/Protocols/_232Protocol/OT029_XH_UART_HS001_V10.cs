/*
 * Implements one serial protocol variant for a battery device. It builds the editable setting
 * groups, encodes three over-current settings into six-byte payloads, and decodes reply frames by
 * their command byte. AnalyseData is the single entry point for replies: each branch parses
 * big-endian fields and writes them into the shared BmsInstance (monitoring rows, setting configs,
 * state flags, message texts) or into TaskManager counters resolved through BootStrapper.
 * Monitoring and alarm branches address rows with BmsInstance.SelectPack - 1, and the 0x44 reply
 * only applies per-cell and per-sensor alarms after a 0x42 reply has built those lists with
 * matching counts. Most write acknowledgements and read replies set a step label to show progress
 * through a multi-frame sequence, while success, error and unsupported flags are raised and
 * cleared on background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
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
    /// Inherits frame handling from HS001_PC_232_BP_UN_DATA_V39 and replaces the setting layout,
    /// the three over-current encoders and reply decoding. GenCommand, PACKAnalog, PACKAlarms,
    /// BalancedStatus2Array, DefaultStatus and the Get...Str text helpers are inherited members
    /// used here.
    /// </summary>
    public class OT029_XH_UART_HS001_V10 : HS001_PC_232_BP_UN_DATA_V39
    {
        public OT029_XH_UART_HS001_V10(BMS bms) : base(bms)
        {
            // The three identity values are assigned before registration, so they are already set
            // when the instance is added to Protocols.
            ProtocolSerial = 0x38;
            ProtocolVersion = 0x10;
            CustomSerial = 0x00;
            // Uses BmsInstance as it stands once base(bms) has returned. The Contains guard skips
            // the Add when the list already holds an entry equal to this instance, so the list
            // gains no duplicate.
            if (!BmsInstance.Protocols.Contains(this)) BmsInstance.Protocols.Add(this);
        }

        /// <summary>
        /// Returns a new collection on each call, with four groups in this order: charge current,
        /// battery parameters, discharge current, balance and sleep. Each BMSConfig receives
        /// BmsInstance.CheckRange, a localised label and the numbers that follow it. The encoders
        /// and AnalyseData reach entries only by position (Configs[0] to Configs[5]). When BmsCfgs
        /// holds these groups, inserting or reordering entries here changes which frame byte feeds
        /// each value.
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            var list = new ObservableCollection<BMSSettingPack>();
            var pack1 = new BMSSettingPack();
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrent");
            pack1.IsEnable = true;
            // Positions 0 and 1 of the charge group are the two currents.
            // SetChargeOverCurrentParameters sends them as 16-bit big-endian words, and the 0xD9
            // reply stores them unchanged.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentWarnning"), 0, 1, 300, true));
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentProtect"), 0, 1, 300, true));
            // Position 2 goes out as value / 10 in one byte, so 2550 is the largest delay that
            // fits: 2550 / 10 = 255. The 0xD9 reply multiplies the byte by 10, so a value such as
            // 1005 comes back as 1000.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, GlobalMaster.GetStringResourceByKey("ChargeCurrentProtectDelay") + "(S)", 0, 500, 2550, true));
            // Positions 3 and 4 are the second-level current and delay. They travel in frame 0xE2
            // together with the discharge second level, not in 0xD8.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentProtect2"), 0, 5, 500, true));
            // This delay is also divided by 10 when sent, so its upper number 2000 becomes the
            // byte 200.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, GlobalMaster.GetStringResourceByKey("ChargeCurrentProtectDelay") + "2(S)", 0, 100, 2000, true));
            list.Add(pack1);

            var pack2 = new BMSSettingPack();
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BatteryParameter");
            pack2.IsEnable = true;
            // CanSetEnable is false for this group and for the balance group. No encoder here
            // sends an enable byte for either of them. By contrast, the IsEnable of the charge and
            // discharge groups goes out as byte 0 of 0xD8 and 0xDA.
            pack2.CanSetEnable = false;
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Voltage"), 0, 20, 65));
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Current"), 0, 500, 5000, true));
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_LowWarnning"), 0, 0, 100, true));
            list.Add(pack2);

            var pack3 = new BMSSettingPack();
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrent");
            pack3.IsEnable = true;
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentWarnning"), 0, 1, 300, true));
            // Discharge positions 0 to 2 mirror the charge group and go out in 0xDA. The 0xDB
            // reply reads the two currents as signed words and stores their absolute values.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect1"), 0, 1, 300, true));
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, GlobalMaster.GetStringResourceByKey("DisChargeCurrentProtectDelay") + "1(S)", 0, 500, 2550, true));
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect2"), 0, 5, 500, true));
            // Positions 3 and 4 are the discharge second level. They are placed first in the 0xE2
            // payload, ahead of the charge second level.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay") + "2(S)", 0, 100, 2000, true));
            // Position 5 is only read back, from the single 0xE5 byte multiplied by 25. The
            // numbers 100 to 500 match bytes 4 to 20; for example, byte 8 gives 200.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ShortCircleProtectDelay"), 0, 100, 500, true));
            list.Add(pack3);

            var pack4 = new BMSSettingPack();
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedSleepVoltageSetting");
            pack4.IsEnable = true;
            pack4.CanSetEnable = false;
            // If BalanceSetting addresses this group, the 0xAF reply fills positions 0 to 2 with a
            // 16-bit value in thousandths (3600 gives 3.6), a raw 16-bit value and a raw byte.
            // Position 3 is not set by any reply handled here.
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltage"), 0, 3.3, 4.5));
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltageDiff"), 0, 20, 500, true));
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepVoltage"), 0, 2, 4));
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepDelay"), 0, 1, 120, true));
            list.Add(pack4);
            return list;
        }

        /// <summary>
        /// Frame 0xD8: enable byte, two big-endian 16-bit currents, then a delay byte equal to the
        /// delay divided by 10. For example, 1000 gives 100; the settings allow at most 2550, which
        /// the byte still holds. NewValue must parse as a number, or double.Parse throws.
        /// </summary>
        public override SendPack SetChargeOverCurrentParameters(BMS Instance)
        {
            // Each NewValue string is parsed twice, once for its high byte and once for its low
            // byte. The group is looked up in BmsCfgs through the ChargeOverCurrent enum position
            // on every access.
            SendPack pack = new SendPack();
            byte cmd = 0xD8;
            byte[] arr = new byte[6];
            arr[0] = (byte)(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].IsEnable ? 0x01 : 0x00);
            // The int cast truncates the parsed double before the shift, so "300.9" is sent as
            // 300: the high byte is 300 >> 8 = 0x01 and the low byte is (byte)300 = 0x2C. Values
            // above 65535 lose their upper bits in the byte casts.
            arr[1] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[0].NewValue)) >> 8);
            arr[2] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[0].NewValue));
            arr[3] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[1].NewValue)) >> 8);
            arr[4] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[1].NewValue));
            // The division is done on the double before the int cast, so 1005 gives 100.5 and is
            // sent as 100. A delay of 2560 gives 256, which wraps to 0 in the byte cast.
            arr[5] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[2].NewValue) / 10);
            // GenCommand receives the six payload bytes, the pack address Instance.Adr and the
            // command byte. Its result becomes the frame bytes, and the command byte is also kept
            // in pack.Cmd.
            byte[] cmds = GenCommand(arr, Instance.Adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Builds frame 0xDA from the discharge group with the same six-byte layout as 0xD8:
        /// enable, warning current, protect current, then delay / 10. For example, currents 120 and
        /// 150 with delay 1000 give 01 00 78 00 96 64 when the group is enabled.
        /// </summary>
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xDA;
            byte[] arr = new byte[6];
            arr[0] = (byte)(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].IsEnable ? 0x01 : 0x00);
            arr[1] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[0].NewValue)) >> 8);
            arr[2] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[0].NewValue));
            arr[3] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[1].NewValue)) >> 8);
            arr[4] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[1].NewValue));
            // A delay of 2550 becomes 255, the largest byte value, and the 0xDB reply turns it
            // back into 2550.
            arr[5] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[2].NewValue) / 10);
            byte[] cmds = GenCommand(arr, Instance.Adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Frame 0xE2 carries the second level for both directions: discharge current and delay,
        /// then charge current and delay. Delays are sent divided by 10, as in 0xD8, so 1000
        /// becomes 100 and the allowed 2000 still fits the byte.
        /// </summary>
        public override SendPack SetDisChargeOverCurrent2Parameters(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xE2;
            byte[] arr = new byte[6];
            // Bytes 0 and 1 take discharge Configs[3] and byte 2 takes discharge Configs[4]. The
            // 0xE3 reply reads the current back as a signed word and stores its absolute value.
            arr[0] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[3].NewValue)) >> 8);
            arr[1] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[3].NewValue));
            arr[2] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[4].NewValue) / 10);
            // Bytes 3 to 5 come from the charge group's positions 3 and 4. This frame therefore
            // needs numeric NewValue strings in both groups, or double.Parse throws.
            arr[3] = (byte)((int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[3].NewValue)) >> 8);
            arr[4] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[3].NewValue));
            arr[5] = (byte)(int)(double.Parse(Instance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[4].NewValue) / 10);
            // Unlike 0xD8 and 0xDA, this payload has no enable byte, so both second levels are
            // sent whatever the groups' IsEnable state.
            byte[] cmds = GenCommand(arr, Instance.Adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Dispatches on the reply command byte. Most branches ignore a null payload, call
        /// GlobalMaster.RestoreStatus, raise ShowErr when num is non-zero and then parse.
        /// Multi-byte numbers are big-endian and read with a running offset, so a payload shorter
        /// than a branch expects throws IndexOutOfRangeException. Only the 0x44 and 0xA1 branches
        /// catch exceptions. Branches 0x64, 0x66, 0x67, 0x68, 0x69 and 0x80 reset the TaskManager
        /// communication counter and set Analysed instead of calling RestoreStatus.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // When num is 0x09, the reply is treated as a completed exchange: the
                // communication and timeout counters for the pack selected in
                // SerialConnectViewModel go to zero, Analysed is set, and a warning notice is
                // queued. Any other num counts as success.
                case 0x63:
                    if (_rpack.num == 0x09)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The notice touches UI elements, so it goes through the dispatcher.
                        // CheckBeginInvokeOnUI runs it at once when the caller is already on the
                        // UI thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised, held for 1000 ms and cleared on a
                        // thread-pool task, so the Sleep does not block the receive path. The same
                        // pattern, with 2000 ms, is used for ShowErr and ShowUnSup throughout.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Stores the payload as ASCII text with NUL and space characters removed, but only
                // when it has 20 bytes or more. Shorter payloads leave OldProtocol and the status
                // untouched.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // Passes only the first payload byte to InitPACKS, so an empty non-null payload
                // throws here.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // 0x42 is the live measurement reply, and PACKAnalog parses it for the frame's
                // address. A null result or a missing first pack is logged when SysConfig.Log is
                // on and counted in errIndex; nothing is updated.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        var result = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (result != null && result.packs[0] != null)
                        {
                            double b_t = 0;
                            // CurrentAdr is set before the plausibility check, so it changes even
                            // for a frame that is later dropped.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var singleV in result.packs[0].SingleBatteryVoltages)
                            {
                                b_t += singleV;
                            }
                            // The frame is dropped unless the cell voltages sum to between 80% and
                            // 120% of the reported pack voltage; with a pack value of 52000 the
                            // sum must lie between 41600 and 62400. With no cells the sum is 0,
                            // which is rejected unless the pack value is 0 or less. Dropping
                            // returns before RestoreStatus and before any monitoring field
                            // changes.
                            if (b_t < result.packs[0].PackAllVoltage * 0.8 || b_t > result.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Rows are addressed by BmsInstance.SelectPack - 1, so SelectPack is
                            // 1-based; the frame address does not choose the row. Voltages are
                            // scaled by 1/1000 and currents by 1/100, so 52000 gives 52.0 and 1250
                            // gives 12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = result.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = result.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = result.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = result.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = result.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = result.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = result.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = result.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = result.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = result.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = result.packs[0].AllRemainingCapacity;
                            // The cell list is rebuilt only when the frame reports at least one
                            // cell. Otherwise the previous cells and the max/min fields keep their
                            // values.
                            if (result.packs[0].BatteryNum > 0)
                            {
                                // The rebuild is queued on the UI thread because collection change
                                // notifications are raised there. The max/min lines below can run
                                // before the list is replaced, but they read the parsed array, not
                                // the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags come from the 0x44 reply, not from
                                    // this frame, so they are copied out before Clear and restored
                                    // by index. They are kept only when the new cell count is no
                                    // larger than the old one: 16 old and 16 new keeps every flag,
                                    // while 16 old and 17 new resets every cell to defaults.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var old_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var old_blance = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            old_alarms.Add(item.Alarm);
                                            old_blance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < result.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, result.packs[0].SingleBatteryVoltages[i], result.packs[0].BatteryNum <= old_alarms.Count ? old_alarms[i] : default(PACKData.AlarmEnum), result.packs[0].BatteryNum <= old_blance.Count ? old_blance[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With an empty list there is nothing to keep, so each
                                        // cell takes the SingleBatteryVoltage constructor's
                                        // defaults for alarm and balance.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < result.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, result.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min come from the parsed voltage array. IndexOf returns
                                // the first match, so among equal voltages the lowest cell number
                                // wins, and +1 makes the index 1-based. For [3300, 3350, 3310] the
                                // max is 3350 at cell 2, the min is 3300 at cell 1, and the
                                // difference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt on the UI thread in the same way. The last
                            // two readings get the MOSTemperatureHeader and ENVTemperatureHeader
                            // labels, and the rest are numbered. With 6 readings, indices 0 to 3
                            // become header+1 to header+4, index 4 gets the MOS label and index 5
                            // the ENV label.
                            if (result.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // A previous alarm is kept for every index that
                                            // existed before. This differs from the cell rule
                                            // above, which needs the new count to be no larger
                                            // than the old one.
                                            var old_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                old_alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < result.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < result.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw readings convert as (raw - 2730) * 0.1,
                                                    // rounded to one decimal: 2985 gives 25.5 and 2730
                                                    // gives 0.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < old_alarms.Count() ? old_alarms[i] : default(PACKData.AlarmEnum)));
                                                }
                                                else if (i == result.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < old_alarms.Count() ? old_alarms[i] : default(PACKData.AlarmEnum)));
                                                }
                                                else if (i == result.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < old_alarms.Count() ? old_alarms[i] : default(PACKData.AlarmEnum)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < result.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < result.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == result.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == result.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                            }
                            // CurrentMonitoringData refers to the same row object that was just
                            // updated, so the two share every later change. RestoreStatus is
                            // reached only for an accepted frame.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog returns no usable pack. The frame is counted
                            // in errIndex and the status is not restored.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // 0x44 carries alarm, protection and switch states. Parsing runs inside try, so a
                // malformed payload is logged when logging is enabled, counted in errIndex and
                // otherwise ignored.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var result = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (result != null && result.packs[0] != null)
                            {
                                BmsInstance.VAlarm = result.packs[0].PACKAllVoltage;
                                var pack = result.packs[0];
                                // The two equalisation bytes become one bool per cell through
                                // BalancedStatus2Array, indexed in step with SingleBatteryAlarms
                                // below.
                                var balance = BalancedStatus2Array(new byte[] { pack.EqualisationStates1, pack.EqualisationStates2 });
                                // Cell alarms and balance flags are applied only when the alarm
                                // count equals the number of cells already built by a 0x42 reply.
                                // Until that reply arrives, or when the counts differ, they are
                                // skipped while the rest of this branch still runs.
                                if (pack.SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pack.SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                    }
                                }
                                // Temperature alarms follow the same count rule against the list
                                // built from 0x42, which includes the two labelled readings at its
                                // end.
                                if (pack.TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pack.TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.TemperatureAlarms[i];
                                    }
                                }
                                // ProtectStates2 bit 7 marks full charge, and ProtectStates3 bits
                                // 0 and 1 set BTStatus and WIFIStatus. InstructionsStates bits 1,
                                // 2, 7, 5 and 0 drive the charge switch, discharge switch, heater,
                                // ACin and Limit. For example, 0x26 turns on the charge switch,
                                // the discharge switch and ACin, and leaves heater and Limit off.
                                BmsInstance.PackStates.FullyCharge = (pack.ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (pack.ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (pack.ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((pack.InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pack.InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pack.InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pack.InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pack.InstructionsStates & 0x01) == 0x01;
                                // In ControlStates, bit 6 is the system lock and bit 0 the beep
                                // alarm. Bits 5 and 4 are inverted: a set bit turns the LED alarm
                                // or the limit setting off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((pack.ControlStates & 0x40) == 0x40);
                                // These two flags follow the sign of the current last stored by
                                // 0x42, not a bit of this frame. A current of exactly 0 clears
                                // both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pack.ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.ControlStates & 0x01) == 0x01);

                                // The texts are stored per pack index for the selected row and
                                // then copied into the Current... properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.ErrStates, pack.ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.ProtectStates1, pack.ProtectStates2, pack.InstructionsStates, pack.ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.AlarmStates1, pack.AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus works as a one-shot. The first accepted 0x44 after
                                // it is set seeds the system config keyed "0x99_0809" from
                                // ControlStates bit 3 (inverted) and clears the flag, so later
                                // replies leave that config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only after the whole frame has been applied.
                                // A thrown exception skips it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Decodes exactly the first 20 bytes as ASCII, so the payload must hold at least
                // 20 bytes. Trailing bytes are ignored, and NULs and spaces are removed.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softVer = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softVer;
                    }
                    break;
                // Splits the payload at a fixed 10-byte tail: the bytes before it are the software
                // version and the last 10 the hardware version. A 30-byte payload splits into 20 +
                // 10, and a payload under 10 bytes throws.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var cnt = _rpack.Bytes.Length;
                        var _paceVer = Encoding.ASCII.GetString(_rpack.Bytes, 0, cnt - 10);
                        var paceVer = _paceVer.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceVer;
                        var _hardVer = Encoding.ASCII.GetString(_rpack.Bytes, cnt - 10, 10);
                        var hardVer = _hardVer.Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVer;
                    }
                    break;
                // The text length is len = (InfoLen - 4) / 2 characters, read from the payload
                // after skipping its first two bytes. The first 20 characters form BMSInfo and any
                // characters past 20 form PACKInfo; with InfoLen 84, len is 40 and each string
                // gets 20. When len is 20 or less, PACKInfo keeps its previous value.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var len = ((_rpack.InfoLen - 4) / 2);

                        var haspackInfo = false;
                        var packInfoLen = len - 20;

                        var _bms = string.Empty;
                        var _pack = string.Empty;
                        // Each pass decodes the whole array again and takes the character at i,
                        // which equals byte i as ASCII. values must hold at least len bytes or
                        // Substring throws.
                        var values = _rpack.Bytes.Skip(2).ToArray();
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                var res = Encoding.ASCII.GetString(values).Substring(i, 1);
                                _bms = _bms + res;
                            }
                            else
                            {
                                haspackInfo = true;
                                if ((i - 20) < packInfoLen)
                                {
                                    var res = Encoding.ASCII.GetString(values).Substring(i, 1);
                                    _pack = _pack + res;
                                }
                            }
                        }
                        _bms = _bms.Replace("\0", "").Replace(" ", "");
                        if (haspackInfo)
                        {
                            _pack = _pack.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _pack;
                        }
                        BmsInstance.BMSInfo = _bms;
                    }
                    break;
                // An empty payload is the end marker and stops record reading, as does a null
                // payload in the else below. RestoreStatus still runs for the empty case.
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

                            // Record layout: six time bytes; a cell count N and N 16-bit voltages;
                            // a sensor count T and T 16-bit temperatures; a 32-bit current; a
                            // 16-bit total voltage; two 16-bit capacities; five state bytes; then
                            // trailing bytes that are read only when present.
                            int offset = 0;
                            var array = _rpack.Bytes;
                            var data = new SinglePackData() { PackNo = 1 };
                            string time = string.Empty;
                            // The year byte is added to 2000 and the other parts are written
                            // without padding, so month byte 3 shows as "3". The 0xB1 time below
                            // pads each part to two digits.
                            time += (int)(array[offset++] + 2000);
                            time += "-";
                            time += ((int)array[offset++]).ToString();
                            time += "-";
                            time += ((int)array[offset++]).ToString();
                            time += " ";
                            time += ((int)array[offset++]).ToString();
                            time += ":";
                            time += ((int)array[offset++]).ToString();
                            time += ":";
                            time += ((int)array[offset++]).ToString();
                            data.DataTime = time;
                            // Index is computed from the count before the queued UI-thread Add
                            // runs, numbering records from 1 upward.
                            data.Index = BmsInstance.BoardData.Count + 1;
                            var cnts = array[offset++];
                            for (int i = 0; i < cnts; i++)
                            {
                                data.SingleBMSVoltages.Add((UInt16)((array[offset++] << 8) + array[offset++]));
                            }
                            var tempCnts = array[offset++];
                            for (int i = 0; i < tempCnts; i++)
                            {
                                // Each temperature is (raw - 2730) / 10, so 2980 gives 25.0.
                                var data1 = ((UInt16)((array[offset++] << 8) + array[offset++]) - 2730) / 10.0;
                                data.Temperatures.Add(data1);
                            }
                            // The four bytes are shifted into a signed int, so a set top bit gives
                            // a negative value: FF FF FB 1E is -1250, which becomes -12.5 after
                            // /100.
                            data.Current = (array[offset++] << 24 | array[offset++] << 16 | array[offset++] << 8 | array[offset++]) / 100.0;
                            data.TotalVoltage = ((UInt16)((array[offset++] << 8) + array[offset++])) / 1000.0;
                            // Both capacities are scaled by 10, so a raw 500 gives 5000.
                            data.RemainingCapacity = ((UInt16)((array[offset++] << 8) + array[offset++])) * 10;
                            data.FullCapacity = ((UInt16)((array[offset++] << 8) + array[offset++])) * 10;
                            // SOC is remaining / full * 100, rounded and clamped to 0..100; 5000
                            // of 10000 gives 50.
                            var _soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (_soc > 100) _soc = 100;
                            if (_soc < 0) _soc = 0;
                            data.SOC = _soc;
                            var aByte = array[offset++];
                            var bByte = array[offset++];
                            var cByte = array[offset++];
                            var kByte = array[offset++];
                            var mByte = array[offset++];
                            byte eByte = 0x00;
                            // eByte is read only if a byte remains, so shorter records still parse
                            // and a missing eByte stays 0.
                            if (array.Count() >= offset + 1)
                            {
                                eByte = array[offset++];
                            }
                            // The two skipped positions advance the offset whether or not eByte
                            // was present, so the optional bytes after them are looked for two
                            // positions further on.
                            offset++;
                            offset++; // 保留
                            byte fByte = 0x00;
                            // fByte, oByte, pByte and qByte each stay 0 when the payload ends
                            // before them. Each test checks that offset still points inside the
                            // array.
                            if (array.Count() >= offset + 1)
                            {
                                fByte = array[offset++];
                            }
                            byte oByte = 0x00;
                            if (array.Count() >= offset + 1)
                            {
                                oByte = array[offset++];
                            }
                            byte pByte = 0x00;
                            if (array.Count() >= offset + 1)
                            {
                                pByte = array[offset++];
                            }
                            byte qByte = 0x00;
                            if (array.Count() >= offset + 1)
                            {
                                qByte = array[offset++];
                            }
                            // Max and Min throw on an empty voltage list, and the catch below
                            // turns that into the end of record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The state bytes feed four text helpers: cByte, fByte and oByte for
                            // faults; aByte, bByte and eByte for protection, with null as the
                            // fourth argument; kByte and mByte for warnings; pByte and qByte for
                            // the record reason.
                            data.ErrMsg = GetFaultStr(cByte, fByte, oByte); // 故障记录
                            data.ProtectMsg = GetProtectStr(aByte, bByte, eByte, null);
                            data.WarnningMsg = GetAlarmStr(kByte, mByte);
                            data.RecordReason = GetStatusStr(pByte, qByte);
                            // While isGenedSaveRecordsCloumn is false, columns are requested by
                            // message with this record's cell and sensor counts. This branch never
                            // sets that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count), "GenBoardColumn");
                            }
                            // The record is added on the UI thread, followed by a message under
                            // the "ScrollLast1" token.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any read past the end of the payload lands here and stops record
                            // reading. The exception is discarded.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Formats the device clock with two-digit parts, so month byte 3 becomes "03". The
                // payload needs at least six bytes.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var array = _rpack.Bytes;
                        string time = string.Empty;
                        time += (int)(array[0] + 2000);
                        time += "-";
                        time += ((int)array[1]).ToString("D2");
                        time += "-";
                        time += ((int)array[2]).ToString("D2");
                        time += " ";
                        time += ((int)array[3]).ToString("D2");
                        time += ":";
                        time += ((int)array[4]).ToString("D2");
                        time += ":";
                        time += ((int)array[5]).ToString("D2");

                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xd0://写参数返回帧 正常返回：仅有一个字节的返回，并且返回状态为0；异常返回：仅有1个字节，并且返回状态为1；
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num marks a failed step: ShowExecuting is cleared and ShowErr
                        // is shown for 2000 ms. The progress label below is set either way, so a
                        // failed step still advances it.
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step numbers follow the write sequence, not the command value: 0xD0 is
                        // step 1, 0xD2 step 2, 0xD6 step 3, 0xD4 step 4, and so on up to 0xE0 at
                        // step 14. 0xE6 ends the sequence by clearing the label.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Reads back FormCfg1[0]: an enable byte, three 16-bit values shown as thousandths
                // with three decimals, and a delay byte multiplied by 100. The bytes 01 0E 10 0D
                // 48 0D AC 14 give enabled, "3.600", "3.400", "3.500" and "2000", so the payload
                // needs eight bytes.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[0].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((val1 / 1000.0), 3)).ToString("F3"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((val2 / 1000.0), 3)).ToString("F3"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((val3 / 1000.0), 3)).ToString("F3"));
                        var val4 = arr[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Uses the same eight-byte layout as 0xD1 for FormCfg1[1]. 0xD5 and 0xD7 below
                // fill FormCfg1[2] and FormCfg1[3].
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((val1 / 1000.0), 3)).ToString("F3"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((val2 / 1000.0), 3)).ToString("F3"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((val3 / 1000.0), 3)).ToString("F3"));
                        var val4 = arr[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Labelled as step 4 although it fills FormCfg1[2]; 0xD7, which fills FormCfg1[3],
                // is labelled step 3.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((val1 / 1000.0), 3)).ToString("F3"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((val2 / 1000.0), 3)).ToString("F3"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((val3 / 1000.0), 3)).ToString("F3"));
                        var val4 = arr[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((val1 / 1000.0), 3)).ToString("F3"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((val2 / 1000.0), 3)).ToString("F3"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((val3 / 1000.0), 3)).ToString("F3"));
                        var val4 = arr[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((val4 * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Reverses SetChargeOverCurrentParameters: an enable byte, two unsigned 16-bit
                // currents stored as sent, and the delay byte multiplied by 10. After the enable
                // byte, 00 78 00 96 64 gives 120, 150 and 1000.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[0].SetValue(val1);
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[1].SetValue(val2);
                        var val3 = arr[offset++];
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[2].SetValue(val3 * 10);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Reads the discharge group like 0xD9, but casts each current to Int16 and stores
                // its absolute value, so both FF 06 (-250) and 00 FA give 250. The word 80 00 is
                // -32768, for which Math.Abs throws OverflowException.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].IsEnable = arr[offset++] == 0x00 ? false : true;
                        Int16 val1 = (Int16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[0].SetValue(Math.Abs(val1));
                        Int16 val2 = (Int16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[1].SetValue(Math.Abs(val2));
                        var val3 = arr[offset++];
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[2].SetValue(val3 * 10);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Fills two FormCfg2 entries from one frame; index 0 and index 2 share the single
                // enable byte, and each takes three 16-bit values. The values are tenths with 273
                // subtracted, shown with two decimals: 3230 gives 323.0 - 273 = "50.00", and 2730
                // gives "0.00".
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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

                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((val1 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((val2 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((val3 / 10.0), 2) - 273).ToString("F2"));
                        // FormCfg2[2] copies the enable state of FormCfg2[0] because the frame
                        // carries only one enable byte for both.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 val4 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((val4 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val5 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((val5 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val6 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((val6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Uses the same two-entry layout as 0xDD for FormCfg2[1] and FormCfg2[3], which
                // share its one enable byte.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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

                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((val1 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((val2 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((val3 / 10.0), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 val4 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((val4 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val5 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((val5 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val6 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((val6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Reads the payload written by SetDisChargeOverCurrent2Parameters: a signed
                // discharge current and a delay byte, then a signed charge current and a delay
                // byte. Each current is stored as an absolute value, as in 0xDB.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        Int16 val1 = (Int16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[3].SetValue(Math.Abs(val1));
                        var val2 = arr[offset++];
                        // The delay byte is in units of 10. For example, 100 gives 1000, matching
                        // the division by 10 in SetDisChargeOverCurrent2Parameters.
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[4].SetValue(val2 * 10);
                        Int16 val3 = (Int16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[3].SetValue(Math.Abs(val3));
                        var val4 = arr[offset++];
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.ChargeOverCurrent].Configs[4].SetValue(val4 * 10);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // The payload is one byte, read without advancing the offset and multiplied by 25
                // into discharge position 5: byte 4 gives 100 and byte 20 gives 500.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        var val1 = arr[offset];
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.DisChargeOverCurrent].Configs[5].SetValue(val1 * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Fills Others positions 2 and 3 with a 16-bit value divided by 1000 (3000 gives
                // 3.0) and a raw 16-bit value. 0xB6 below uses the same layout for positions 0 and
                // 1.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.Others].Configs[2].SetValue(val1 / 1000.0);
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.Others].Configs[3].SetValue(val2);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.Others].Configs[0].SetValue(val1 / 1000.0);
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.Others].Configs[1].SetValue(val2);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Fills BalanceSetting positions 0 to 2 with a 16-bit value in thousandths, a raw
                // 16-bit value and a raw byte, so the payload needs five bytes.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.BalanceSetting].Configs[0].SetValue(val1 / 1000.0);
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.BalanceSetting].Configs[1].SetValue(val2);
                        var val3 = arr[offset++];
                        BmsInstance.BmsCfgs[(int)BMS.SettingPack.BalanceSetting].Configs[2].SetValue(val3);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                // Reads a single FormCfg2[4] entry using the same tenths-minus-273 scale as 0xDD.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[4].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((val1 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((val2 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((val3 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                // Acknowledges the last write. ShowExecuting is cleared even on success, and the
                // progress label is emptied instead of set to a step.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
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
                // Ends the read sequence the same way and then parses two entries. The first
                // triple goes to FormCfg2[6] and the second to FormCfg2[5], the reverse of the
                // index order used by 0xDD and 0xDF. FormCfg2[5] copies the enable state of
                // FormCfg2[6].
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = arr[offset++] == 0x00 ? false : true;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((val1 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((val2 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((val3 / 10.0), 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 val4 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((val4 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val5 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((val5 / 10.0), 2) - 273).ToString("F2"));
                        UInt16 val6 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((val6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                // Stores three 16-bit values multiplied by 10 into the SystemControl configs, so
                // 30 gives 300, then flashes success. Unlike the read replies above, there is no
                // num check here.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        // SystemCfgs entries take their value through assignment to a SetValue
                        // member, unlike the SetValue(...) method calls used on BmsCfgs entries.
                        BmsInstance.SystemCfgs[(int)BMS.SettingType.SystemControl].Configs[0].SetValue = val1 * 10;
                        UInt16 val2 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.SystemCfgs[(int)BMS.SettingType.SystemControl].Configs[1].SetValue = val2 * 10;
                        UInt16 val3 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.SystemCfgs[(int)BMS.SettingType.SystemControl].Configs[2].SetValue = val3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Stores one raw 16-bit value in the Hydrothermal config and flashes success. The
                // payload needs two bytes.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        UInt16 val1 = (UInt16)((arr[offset++] << 8) + arr[offset++]);
                        BmsInstance.SystemCfgs[(int)BMS.SettingType.Hydrothermal].Configs[0].SetValue = val1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Accepts exactly three bytes, in the order CAN protocol, RS485 protocol, mode.
                // Any other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        if (arr.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = arr[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = arr[offset++];
                            BmsInstance.ProtocolSetting.Mode = arr[offset++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Lists the available protocol numbers: a count N and N bytes for CAN, then a
                // count M and M bytes for RS485. The payload 02 01 05 01 03 appends CAN items 1
                // and 5 and RS485 item 3. Items are appended to the existing lists, which this
                // branch does not clear.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        var NumOfCAN = arr[offset++];
                        BmsInstance.CANProtocolNumber = NumOfCAN;
                        for (int i = 0; i < NumOfCAN; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(arr[offset++]));
                        }
                        var NumOfRS485 = arr[offset++];
                        BmsInstance.RS485ProtocolNumber = NumOfRS485;
                        for (int i = 0; i < NumOfRS485; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(arr[offset++]));
                        }
                    }
                    break;
                // Names the protocols listed by 0x60. PACKCOMMAND steers the parse: [0] picks the
                // text decoding; [1] equal to 0x01 picks the RS485 list and any other value the
                // CAN list; [2] must equal the count byte, or no names are read.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        var num = arr[offset++];
                        var isChinese = _rpack.PACKCOMMAND[0] == 0 ? true : false;

                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var items = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // Each entry is a protocol number followed by a NUL-terminated
                                // name. The offset moves past the terminator, so the next entry
                                // starts right after it.
                                var pNumer = arr[offset++];
                                var pName = "";

                                // When PACKCOMMAND[0] is 0, each byte up to the NUL is decoded as
                                // one ASCII character and appended.
                                if (isChinese)
                                {
                                    while (offset < arr.Length)
                                    {
                                        var tmpc = Encoding.ASCII.GetString(arr, offset++, 1);
                                        if (tmpc == "\0")
                                        {
                                            break;
                                        }
                                        pName = pName + tmpc;
                                    }
                                }
                                else
                                {
                                    // Otherwise the bytes up to the NUL are collected. They are
                                    // decoded as UTF-8 when the hex text starts with "E" (the
                                    // first byte is 0xE0 to 0xEF) and as GB2312 in every other
                                    // case; an empty name stays empty.
                                    var tmpc = new List<Byte>();
                                    while (offset < arr.Length)
                                    {
                                        Byte bt = arr[offset++];
                                        if (bt == '\0') { break; }
                                        tmpc.Add(bt);
                                    }
                                    if (BitConverter.ToString(tmpc.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        pName = Encoding.UTF8.GetString(tmpc.ToArray());
                                    }
                                    else
                                    {
                                        pName = Encoding.GetEncoding("GB2312").GetString(tmpc.ToArray());
                                    }
                                }
                                // Each name goes to the first item with the same ProtocolSerial.
                                // Numbers that 0x60 did not list are skipped.
                                var tmpItem = items.FirstOrDefault(n => n.ProtocolSerial == pNumer);
                                if (tmpItem != null) tmpItem.ProtocolName = pName;
                            }
                        }
                    }
                    break;
                // Gives the selected CAN and RS485 protocol numbers as two bytes and converts each
                // to its index in the lists built by 0x60. A number missing from its list leaves
                // that selection unchanged. Mode is -2 in both outcomes, and a payload of any
                // other length sets both selections to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        if (arr.Length == 2)
                        {
                            var setx = arr[offset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == setx)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var sety = arr[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == sety)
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
                        // The communication counter is keyed by SerialConnectViewModel.SelectPack,
                        // not by BmsInstance.SelectPack, which the monitoring rows use. On
                        // non-zero num the error flag is flashed and the branch returns before
                        // parsing.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var arr = _rpack.Bytes;
                        int offset = 0;
                        if (arr[offset++] == 0x01)
                        {
                            // The type byte selects one of five localised state texts; any other
                            // value shows the literal text Unknown.
                            var Type = arr[offset++];
                            switch (Type)
                            {
                                case 0x00:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 0x01:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 0x02:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 0x03:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 0x04:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // The six bytes after the type byte are shown as uppercase hex without
                            // separators, so 0A 1B gives "0A1B".
                            var M0 = new byte[6];
                            Array.Copy(_rpack.Bytes, offset, M0, 0, 6);
                            var M00 = BitConverter.ToString(M0).Replace("-", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[1].SetStrValue = M00;
                            offset += 6;
                            // The remaining fields are length-prefixed ASCII texts, except one
                            // single byte shown as a decimal number. Each length byte moves the
                            // offset past its text, so a wrong length shifts every later field.
                            byte M1_Len = arr[offset++];
                            var M1 = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset, (int)M1_Len)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[2].SetStrValue = M1;
                            offset += M1_Len;
                            byte M2_Len = arr[offset++];
                            var M2 = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset, (int)M2_Len)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[3].SetStrValue = M2;
                            offset += M2_Len;
                            byte M3 = arr[offset++];
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[4].SetStrValue = M3.ToString();
                            byte M4_Len = arr[offset++];
                            var M4 = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset, (int)M4_Len)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[5].SetStrValue = M4;
                            offset += M4_Len;
                            byte M5_Len = arr[offset++];
                            var M5 = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset, (int)M5_Len)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.InternetOfThings].Configs[6].SetStrValue = M5;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (arr[0] == 0x00) //不支持此功能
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
                // A status byte of 0x01 is followed by a length-prefixed ASCII text, stored in the
                // first FirmwareUpgrade config; 0x00 shows the unsupported flag, and other values
                // show the error flag.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var arr = _rpack.Bytes;
                        var offset = 0;
                        var ret = arr[offset++]; //状态
                        if (ret == 0x01)
                        {
                            var len = arr[offset++];
                            var M0 = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset, (int)len)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[(int)BMS.SettingType.FirmwareUpgrade].Configs[0].SetStrValue = M0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (ret == 0x00)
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
                // Byte 5 is the status, bytes 3 and 4 form a 16-bit selector and byte 8 is the
                // signal value. Selector 0x0F03 only flashes success. 0x0F04 and 0x0F05 write the
                // signal to the Bluetooth and WIFI configs, so 65 becomes "65 dbm*(-1)", while 0
                // stores an error label and flashes the error flag.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var rbts = _rpack.Bytes;
                        if (rbts[5] == 0x00) // 成功
                        {
                            var dataFlag = ((rbts[3] << 8) + rbts[4]);
                            switch (dataFlag)
                            {
                                case 0x0F03:
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    }
                                case 0x0F04:
                                    {
                                        var signal = rbts[8];
                                        if (signal > 0)
                                        {
                                            BmsInstance.SystemCfgs[(int)BMS.SettingType.Bluetooth].Configs[1].SetStrValue = signal.ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[(int)BMS.SettingType.Bluetooth].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    }
                                case 0x0F05:
                                    {
                                        var signal = rbts[8];
                                        if (signal > 0)
                                        {
                                            BmsInstance.SystemCfgs[(int)BMS.SettingType.WIFI].Configs[1].SetStrValue = signal.ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[(int)BMS.SettingType.WIFI].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    }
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
                        else if (rbts[5] == 0x01) // 不支持
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else // 异常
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
                // Handles a pass-through reply. It also sets IsPassThrough and clears the timeout
                // counter. Byte 4 is the status, bytes 5 and 6 a big-endian data length, and bytes
                // 2 and 3 the 16-bit sub-command; data starts at byte 7.
                case 0x68:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var rbts = _rpack.Bytes;
                        var STATE = rbts[4];
                        var info = "";
                        var len = (rbts[5] << 8) | rbts[6];
                        switch ((rbts[2] << 8) + rbts[3])
                        {
                            case 0x0500: // 透传状态
                                {
                                    // Payload bytes 7 to 18 map to localised texts, and byte 13 is
                                    // not read. Each test compares with exactly 0x01.
                                    BmsInstance.DMParameter.GpsSignal = rbts[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = rbts[8].ToString();
                                    BmsInstance.DMParameter.SimCard = rbts[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = rbts[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = rbts[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = rbts[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = rbts[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = rbts[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = rbts[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = rbts[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = rbts[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                }
                            case 0x0502: // 读取 IP
                                {
                                    // The address field is a fixed 40 bytes at offset 7 and the
                                    // port a fixed 6 bytes at offset 47, so the payload needs at
                                    // least 53 bytes. Padding in either field stays in the decoded
                                    // text.
                                    var readIp = (System.Text.Encoding.ASCII.GetString(rbts, 7, 40) ?? "");
                                    var readPort = (System.Text.Encoding.ASCII.GetString(rbts, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadIp = readIp + ":" + readPort;
                                    break;
                                }
                            case 0x0503: // 读取 GPS 卫星个数
                                {
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (rbts[7] << 8) | rbts[8];
                                    break;
                                }
                            case 0x0504:// 主动话
                                {
                                    break;
                                }
                            case 0x0505: // 读取 里程
                                {
                                    BmsInstance.DMParameter.ReadMileage = (rbts[7] << 8) | rbts[8];
                                    break;
                                }
                            case 0x0506: // 读取 ICCID
                                {
                                    // Variable-length texts take their length from bytes 5 and 6
                                    // and are read from offset 7.
                                    BmsInstance.DMParameter.ReadICCID = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x0507: // 读取 GPS 服务号
                                {
                                    BmsInstance.DMParameter.ReadGpsService = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x0508: // 读取 版本号
                                {
                                    break;
                                }
                            case 0x0509: // 读取 配置信息
                                {
                                    BmsInstance.DMParameter.ReadConfigInfo = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x050A: // 读取 搜星信息
                                {
                                    break;
                                }
                            case 0x050B: // 读取 记录时间
                                {
                                    BmsInstance.DMParameter.ReadLoggingTime = rbts[7];
                                    break;
                                }
                            case 0x050C: // 远程命令数据
                                {
                                    BmsInstance.DMParameter.ReadCommandData = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x050F: // 读取其他主机端IP
                                {
                                    var readIp = (System.Text.Encoding.ASCII.GetString(rbts, 7, 40) ?? "");
                                    var readPort = (System.Text.Encoding.ASCII.GetString(rbts, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadOtherIp = readIp + ":" + readPort;
                                    break;
                                }
                            case 0x0511: // 读取数据上报频率
                                {
                                    // Two 32-bit big-endian values, from bytes 7 to 10 and bytes
                                    // 11 to 14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = ((rbts[7] << 24) + (rbts[8] << 16) + (rbts[9] << 8) + rbts[10]);
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = ((rbts[11] << 24) + (rbts[12] << 16) + (rbts[13] << 8) + rbts[14]);
                                    break;
                                }
                            case 0x0513: // 读取 APN
                                {
                                    BmsInstance.DMParameter.ReadAPN = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x0580: // 透传蓝牙命令数据 
                                {
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    break;
                                }
                            case 0x0581: // 透传蓝牙升级固件
                                {
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = (System.Text.Encoding.ASCII.GetString(rbts, 7, (int)len) ?? "");
                                    // Status codes 1 to 5 become fixed English texts for the
                                    // failure notice. This is the only sub-command that fills
                                    // info.
                                    switch (STATE)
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
                        }
                        // A notice is shown for every sub-command: a failure notice with info
                        // appended when the status is non-zero, and a success notice otherwise.
                        // ShowExecuting is then cleared.
                        if (STATE != 0x00)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                            });
                        }
                        BmsInstance.ShowExecuting = false;
                    }
                    break;
                case 0x69:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var rbts = _rpack.Bytes;

                        var STATE = rbts[0];//状态
                        // Byte 0 selects the content kind. Bytes 1 and 2 give the content length,
                        // combined with a bitwise OR, so 00 20 gives 32 and 01 20 gives 33. The
                        // content is the next length bytes starting at offset 3.
                        var head = rbts[1] | rbts[2];
                        var _arry = rbts.Skip(3);
                        var arry = _arry.Take(head).ToArray();

                        // Statuses 0x02, 0x04 and 0x07 store the whole content as ASCII with CR,
                        // NUL and space removed. 0x02 and 0x04 also remove LF, and 0x07 keeps it.
                        if (STATE == 0x02)
                        {
                            var ssid = arry;
                            var _ssid = Encoding.ASCII.GetString(ssid).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcReadDid = _ssid;
                        }
                        else if (STATE == 0x03)
                        {
                            // Content byte 0 is a network state code mapped to a localised text,
                            // and unknown codes give an empty text. Byte 1 is the length L of the
                            // text that follows, and byte 2+L is the length of the last text,
                            // which starts at 3+L.
                            var networking = arry[0];
                            var _networking = "";
                            switch (networking)
                            {
                                case 0x00:
                                    _networking = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                    break;
                                case 0x01:
                                    _networking = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                    break;
                                case 0x02:
                                    _networking = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                    break;
                                case 0x03:
                                    _networking = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                    break;
                                case 0x04:
                                    _networking = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                    break;
                                case 0x05:
                                    _networking = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                    break;
                            }
                            BmsInstance.DMParameter.XcReadNetWorkStatus = _networking;
                            var serial = arry[1];
                            var _serial = Encoding.ASCII.GetString(arry.Skip(2).Take(serial).ToArray());
                            _serial = _serial.Replace("\r", "").Replace("\0", "").Replace(" ", "");
                            // The text is split into two-character groups joined with ":", so
                            // "A1B2C3" becomes "A1:B2:C3". An odd last character is dropped.
                            var list_serial = Enumerable.Range(0, _serial.Length / 2).Select(i => _serial.Substring(i * 2, 2));
                            var __serial = string.Join(":", list_serial);
                            BmsInstance.DMParameter.XcReadMac = __serial;
                            var pf = arry[2 + serial];
                            var _array = arry.Take(3 + serial + pf).Skip(3 + serial).ToArray();
                            var _pf = Encoding.ASCII.GetString(_array).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcReadDistributionNetworkSn = _pf;
                        }
                        else if (STATE == 0x04)
                        {
                            var version = arry;
                            var _version = Encoding.ASCII.GetString(version).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcSoftwareVersion = _version;
                        }
                        else if (STATE == 0x05)
                        {
                            // Holds two length-prefixed texts back to back. With lengths 4 and 8,
                            // the first text is content bytes 1 to 4, its successor's length is
                            // byte 5, and the second text is bytes 6 to 13.
                            var ssid = arry[0];
                            var ssidArray = arry.Skip(1).Take(ssid).ToArray();
                            var _ssid = Encoding.ASCII.GetString(ssidArray).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcReadSsid = _ssid;

                            var password = arry[1 + ssid];
                            var passwordArray = arry.Take(1 + ssid + 1 + password).Skip(1 + ssid + 1).ToArray();
                            var _password = Encoding.ASCII.GetString(passwordArray).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcReadPassword = _password;
                        }
                        else if (STATE == 0x07)
                        {
                            var license = arry;
                            var _version = System.Text.Encoding.ASCII.GetString(license).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.DMParameter.XcReadLicense = _version;
                        }
                        else if (STATE == 0x30)
                        {
                            // Reads a result code from content byte 2. Codes outside 1 to 7 give
                            // an empty text.
                            var isRssi = arry[2];
                            var _isRssi = "";
                            switch (isRssi)
                            {
                                case 0x01:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                    break;
                                case 0x02:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                    break;
                                case 0x03:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                    break;
                                case 0x04:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                    break;
                                case 0x05:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                    break;
                                case 0x06:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                    break;
                                case 0x07:
                                    _isRssi = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                    break;
                            }
                            BmsInstance.DMParameter.XcReadRssi = _isRssi;
                        }
                        else if (STATE == 0x31)
                        {
                            // Reverses the whole content on little-endian machines and reads four
                            // bytes from the start. This yields the last four content bytes as a
                            // big-endian int, so 00 00 00 2A gives 42. Content shorter than four
                            // bytes throws.
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(arry);
                            }
                            var rssi = BitConverter.ToInt32(arry, 0);
                            BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                        }
                    }
                    break;
                // Bytes 0 and 1 each choose between two localised texts, and bytes 2 and 3 form a
                // 16-bit number shown as text, so 01 2C gives "300".
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var rbts = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.MCUFreqClockType = rbts[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = rbts[offset++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var runningTime = (UInt16)(rbts[offset++] << 8) + rbts[offset++];
                        BmsInstance.InternalMCUOperatingTime = runningTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Handled only when num is non-zero. A payload that starts with 0xE5 and is longer
                // than 25 bytes has its first 25 bytes compared with the fixed table: a match
                // flashes success and any difference flashes error. A leading 0xE5 with 25 bytes
                // or fewer raises neither flag, and any other first byte raises the error flag.
                case 0xff:
                    if (_rpack.Bytes != null && _rpack.num != 0x00)
                    {
                        GlobalMaster.RestoreStatus();
                        var rbts = _rpack.Bytes;
                        int offset = 0;
                        if (rbts[offset++] == 0xE5)
                        {
                            if (rbts.Length > 25)
                            {
                                var compare = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (rbts.Take(25).SequenceEqual(compare))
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
                // Any other command with a payload restores the status and flashes error for a
                // non-zero num or success for zero. A null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0x00)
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
