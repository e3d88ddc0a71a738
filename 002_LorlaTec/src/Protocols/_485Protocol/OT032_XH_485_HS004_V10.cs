/*
 * Turns replies from a battery management system on an RS-485 link into monitoring data, status
 * flags and setting values, and builds three write commands for the same device, under protocol
 * serial 0x17 and version 0x10. GenSettingPack lays out four setting groups, and the BmsCfgs
 * indices used by the Set methods and several read handlers line up with that order and size. Each
 * Set method packs setting values into big-endian bytes and hands them to GenCommand with the
 * device address and a command byte. AnalyseData dispatches on the reply's command byte, decodes
 * fields into BmsInstance, and mostly ends with GlobalMaster.RestoreStatus and a brief success or
 * error flag.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// O550010C0150U00_485协议
    /// 0.1度精度
    /// </summary>
    public class OT032_XH_485_HS004_V10 : PACE_RS485_V10
    {
        /// <summary>
        /// Sets the three protocol identifiers first, then registers this object in
        /// BmsInstance.Protocols. The Contains check means the list gains this object only when no
        /// equal entry is already there, so building the protocol does not add a duplicate entry.
        /// </summary>
        public OT032_XH_485_HS004_V10(BMS bms) : base(bms)
        {
            //如果不是自定义协议，此处的协议版本需要定义,自定义串口号和版本号默认为0
            ProtocolSerial = 0x17;
            ProtocolVersion = 0x10;
            CustomSerial = 0;
            // Contains compares with the list's equality rules, so this guard only skips the add
            // when an equal object is already registered.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// Builds four groups in a fixed order: charge current (3 entries), battery parameters (3),
        /// discharge current (6) and balancing/sleep (4). Other code in this class addresses
        /// settings by position, for example BmsCfgs[0].Configs[2] for the charge delay and
        /// BmsCfgs[2].Configs[5] for the sixth discharge entry, and those positions match this
        /// order. Inserting or reordering an entry shifts every later index, so the Set methods and
        /// the D9, DB, E3, E5, AF, B6 and A0 handlers must change with it.
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // A new collection on each call, so callers get fresh config objects with no values
            // carried over from an earlier call.
            var packs = new ObservableCollection<BMSSettingPack>();
            BMSSettingPack pack1 = new BMSSettingPack();
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrent");
            pack1.IsEnable = true;
            // Each BMSConfig receives the shared BmsInstance.CheckRange callback, a localized
            // label and numeric arguments passed through unchanged. The first two entries here are
            // the warning and protection thresholds that SetChargeOverCurrentParameters writes as
            // 16-bit values, so any value it accepts must fit in 0 to 65535.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentWarnning"), 0, 1, 300, true));
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentProtect"), 0, 1, 300, true));
            // The seconds suffix is appended after the resource lookup. The range 500 to 2550
            // matches the one-byte encoding in SetChargeOverCurrentParameters: the value is
            // multiplied by 0.1, so 2550 becomes 255, the largest value a byte can hold, and 500
            // becomes 50.
            pack1.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ChargeCurrentProtectDelay") + "(S)", 0, 500, 2550, true));
            // This group becomes position 0, which SetChargeOverCurrentParameters and the 0xD9
            // reply handler read as BmsCfgs[0].
            packs.Add(pack1);

            BMSSettingPack pack2 = new BMSSettingPack();
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BatteryParameter");
            pack2.IsEnable = true;
            // Only the battery-parameter and balancing groups turn off CanSetEnable. The charge
            // and discharge groups keep the default, and their IsEnable flag is sent as the first
            // payload byte of the 0xD8 and 0xDA commands.
            pack2.CanSetEnable = false;
            // Like the balancing start voltage and single sleep voltage entries below, this entry
            // omits the trailing true argument the other entries pass. The 0xAF handler fills it
            // from a 16-bit value divided by 1000, so a raw 48000 shows as 48.
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Voltage"), 0, 20, 65));
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Current"), 0, 500, 5000, true));
            // Third entry of position 1; the 0xAF handler fills it straight from a single byte, so
            // values above 255 cannot come back from the device.
            pack2.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_LowWarnning"), 0, 0, 100, true));
            packs.Add(pack2);

            // Position 2 holds six entries: indices 0 to 2 go out through 0xDA, indices 3 and 4
            // through 0xE2, and index 5 is only read back, by the 0xE5 handler as a byte times 25.
            BMSSettingPack pack3 = new BMSSettingPack();
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrent");
            pack3.IsEnable = true;
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentWarnning"), 0, 1, 300, true));
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect1"), 0, 1, 300, true));
            // The literal 1 and 2 suffixes tell the two discharge delays apart in the UI. This
            // first delay shares the 500 to 2550 range and the same one-byte, times 0.1 encoding
            // as the charge delay.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay") + "1(S)", 0, 500, 2550, true));
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect2"), 0, 5, 300, true));
            // The 100 to 2000 range gives 10 to 200 after the 0.1 scaling in
            // SetDisChargeOverCurrent2Parameters, which fits the single delay byte.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay") + "2(S)", 0, 100, 2000, true));
            // Index 5 of this group. No Set method in this class writes it; the 0xE5 reply handler
            // sets it from one byte multiplied by 25, so byte 4 gives 100.
            pack3.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ShortCircleProtectDelay"), 0, 100, 500, true));
            packs.Add(pack3);

            // Position 3. The 0xB6 handler fills entries 0 and 1, and the 0xA0 handler fills
            // entries 2 and 3, each dividing the voltage by 1000 and taking the second value raw.
            BMSSettingPack pack4 = new BMSSettingPack();
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedSleepVoltageSetting");
            pack4.IsEnable = true;
            pack4.CanSetEnable = false;
            // Bounds of 3.3 to 4.5 match the 0xB6 handler dividing a raw 16-bit value by 1000, so
            // a raw 3400 shows as 3.4.
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltage"), 0, 3.3, 4.5));
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltageDiff"), 0, 20, 500, true));
            // Filled by the 0xA0 handler from a 16-bit value divided by 1000, so a raw 3000 shows
            // as 3; the delay after it is taken raw.
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepVoltage"), 0, 2, 4));
            pack4.Configs.Add(new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepDelay"), 0, 1, 120, true));
            packs.Add(pack4);

            return packs;
        }

        /// <summary>
        /// 设置充电过流参数
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetChargeOverCurrentParameters(BMS Instance)
        {
            // Builds the 0xD8 write from the first setting group. The payload is six bytes: enable
            // flag (1 or 0), warning value high and low byte, protection value high and low byte,
            // then the delay times 0.1 truncated to one byte. Example: warning "150", protect
            // "200", delay "1000" with the group enabled give 01 00 96 00 C8 64. Each NewValue
            // goes through double.Parse, which throws on text that is not a number, so no pack is
            // returned then.
            SendPack pack = new SendPack();
            // The device's answer comes back under the same byte and is handled by the 0xD8 case
            // of AnalyseData, which sets the progress text to step 5 of 15.
            byte Cmd = 0xD8;
            byte[] sendlist = new byte[2 * 3]
            {
                 (byte)(Instance.BmsCfgs[0].IsEnable==true?1:0),
                 //告警
                 (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue)>>8),
                 (byte)(int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue),
                 //保护阈值
                 (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue)>>8),
                 (byte)(int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue),
                 (byte)(int)(double.Parse(Instance.BmsCfgs[0].Configs[2].NewValue)*0.1)
            };
            // GenCommand receives the payload, the BMS address and the command byte. The returned
            // bytes become Command, and Cmd is kept beside them so the caller still knows which
            // command the pack carries.
            byte[] com = GenCommand(sendlist, Instance.Adr, Cmd);
            pack.Command = com;
            pack.Cmd = Cmd;
            return pack;
        }

        /// <summary>
        /// 设置放电过流1参数
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS Instance)
        {
            // Same six-byte layout as the 0xD8 write, but it reads the third group, BmsCfgs[2],
            // entries 0 to 2, and uses command 0xDA. The (int) cast truncates toward zero, so
            // "12.9" is sent as 12. The (byte) casts keep only the low eight bits, so values above
            // 65535 lose their upper bits. The 0xDB handler reads these values back as signed
            // 16-bit numbers and shows their magnitude.
            SendPack pack = new SendPack();
            byte Cmd = 0xDA;
            byte[] sendlist = new byte[2 * 3]
            {
                (byte)(Instance.BmsCfgs[2].IsEnable==true?1:0),
                //告警
                (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue)>>8),
                (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue),
                //保护阈值
                (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue)>>8),
                (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue),
                (byte)(int)(double.Parse(Instance.BmsCfgs[2].Configs[2].NewValue)*0.1)
            };
            // The reply is handled by the 0xDA case, which reports write step 6 of 15.
            byte[] com = GenCommand(sendlist, Instance.Adr, Cmd);
            pack.Command = com;
            pack.Cmd = Cmd;
            return pack;
        }

        /// <summary>
        /// 设置放电过流2参数
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetDisChargeOverCurrent2Parameters(BMS Instance)
        {
            // Uses entries 3 and 4 of BmsCfgs[2], the second protection threshold and its delay,
            // and sends them under 0xE2; the 0xE2 case of AnalyseData handles the answer as write
            // step 7 of 15.
            SendPack pack = new SendPack();
            byte Cmd = 0xE2;
            // The payload is 3 bytes: the protection threshold as big-endian 16 bits, then the
            // delay multiplied by 0.1, truncated to an int and then to one byte. There is no enable
            // byte here, unlike D8 and DA.
            byte[] sendlist = new byte[2 + 1]
            {
                //保护阈值
                (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue)>>8),
                (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue),
                (byte)(int)(double.Parse(Instance.BmsCfgs[2].Configs[4].NewValue)*0.1)
            };
            byte[] com = GenCommand(sendlist, Instance.Adr, Cmd);
            pack.Command = com;
            pack.Cmd = Cmd;
            return pack;
        }

        #region AnalyseData
        /// <summary>
        /// 解析数据包
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Every case first checks that Bytes is not null, so a reply without a payload is
            // ignored except by the A1 case, which then stops history reading. Many cases call
            // GlobalMaster.RestoreStatus only on the paths that accept the data; the early breaks
            // on rejected 0x42 and 0x44 data skip it. In the write and read parameter replies, a
            // nonzero num is treated as a failure and flashes ShowErr for two seconds on a pool
            // thread.
            Byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Accepts the reply only when it holds at least 20 bytes. The whole buffer is
                // decoded as ASCII, which turns bytes above 0x7F into '?', and NUL padding and
                // spaces are removed before the text is stored in OldProtocol. Shorter replies
                // leave OldProtocol unchanged and skip RestoreStatus.
                case 0x00:
                    #region  分析设备制造商信息
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");//转换字符串格式忽略\0，空格
                        }
                    }
                    #endregion
                    break;
                // The first byte is the pack count, and zero is ignored. A positive count rebuilds
                // the pack list through InitPACKS, then clears the communication and timeout
                // counters for the pack selected in SerialConnectViewModel and marks the
                // TaskManager as analysed. This case never calls RestoreStatus.
                case 0x90:
                    #region  分析系列数量
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes[0] > 0)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The counters are indexed by the SerialConnectViewModel's SelectPack
                            // rather than BmsInstance.SelectPack, so both must refer to a valid
                            // slot in those collections.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        }
                    }
                    #endregion
                    break;
                // Decodes the analog snapshot. PACKAnalog receives the payload, whether the first
                // PACKCOMMAND byte is 0xFF, the address and InfoLen. Only packs[0] is used, and
                // its values go to the MonitoringData entry of the currently selected pack.
                case 0x42:
                    #region   分析模拟量数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the request's first
                            // PACKCOMMAND byte was 0xFF; what PACKAnalog does with it is decided
                            // inside that type.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (analog != null)
                            {
                                if (analog.packs[0] != null)
                                {
                                    // Plausibility check before anything is stored: the sum of the
                                    // cell voltages must lie within 20 percent of the reported
                                    // pack voltage. With a pack value of 52000 the accepted window
                                    // is 41600 to 62400, so cells summing to 40000 are rejected. A
                                    // rejected frame is logged when logging is on, counted in
                                    // errIndex, and the break leaves the switch before
                                    // RestoreStatus is reached.
                                    double SumSingleVoltage = 0;
                                    foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                    {
                                        SumSingleVoltage += item;
                                    }

                                    if (SumSingleVoltage < analog.packs[0].PackAllVoltage * (1 - 0.2) || SumSingleVoltage > analog.packs[0].PackAllVoltage * (1 + 0.2))
                                    {
                                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                        {
                                            LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                        }
                                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                        // Leaving here skips the RestoreStatus call after this
                                        // block, so a rejected frame does not restore the status
                                        // the way an accepted one does.
                                        break;
                                    }
                                    else
                                    {
                                        // SelectPack is used as a 1-based pack number, hence the
                                        // minus one; a SelectPack of 0 would index -1 and throw.
                                        // The pack voltage is divided by 1000 and the current by
                                        // 100, so raw 52000 and 1234 become 52.0 and 12.34. A
                                        // negative raw current gives a negative SelectCurrent,
                                        // which the 0x44 handler reads as discharging.
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SelectSOH = analog.packs[0].SOH;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SelectSOC = analog.packs[0].SOC;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Cycles = analog.packs[0].Cycles;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                        // With no cells reported, the cell list and the max, min
                                        // and difference values are left as they were from the
                                        // previous frame.
                                        if (analog.packs[0].BatteryNum > 0)
                                        {
                                            // 请求将操作调度到UI线程，不用等待它是否已经执行
                                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                // When a cell list already exists, each cell's Alarm
                                                // and IsBalanced, which the 0x44 handler sets, are
                                                // saved before the list is rebuilt. They are
                                                // restored all at once, and only when the new cell
                                                // count is not larger than the old one. Example: 16
                                                // old entries and 16 new cells keep every flag; 15
                                                // old entries and 16 new cells reset every flag to
                                                // None and false.
                                                if (BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Count > 0)
                                                {
                                                    ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                                    ObservableCollection<Boolean> isAdjusts = new ObservableCollection<Boolean>();
                                                    foreach (var item in BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries)
                                                    {
                                                        alarms.Add(item.Alarm);
                                                        isAdjusts.Add(item.IsBalanced);
                                                    }
                                                    
                                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Clear();
                                                    // Cells are numbered from 1. The loop runs to
                                                    // BatteryNum and indexes SingleBatteryVoltages with
                                                    // i, so that array must hold at least BatteryNum
                                                    // values.
                                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                    {
                                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                            i + 1,
                                                            analog.packs[0].SingleBatteryVoltages[i],
                                                            analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : AlarmEnum.None,
                                                            analog.packs[0].BatteryNum <= isAdjusts.Count ? isAdjusts[i] : false,
                                                            false));
                                                    }
                                                }
                                                else
                                                {
                                                    // First frame for this pack: no earlier flags exist,
                                                    // so the two-argument constructor is used and the
                                                    // constructor's own defaults apply.
                                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Clear();
                                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                    {
                                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                            i + 1,
                                                            analog.packs[0].SingleBatteryVoltages[i]));
                                                    }
                                                }
                                            });
                                            // These run at once on the calling thread, whether or
                                            // not the queued list rebuild has run yet. Max and Min
                                            // cover the whole SingleBatteryVoltages array.
                                            // Array.IndexOf returns the first match, so on ties
                                            // the lowest cell wins, and the plus one makes the
                                            // index 1-based: voltages 3300, 3350, 3350 give max
                                            // 3350 at cell 2, min 3300 at cell 1 and a difference
                                            // of 50.
                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MaxSingleBatteryVoltage) + 1;
                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MinSingleBatteryVoltage) + 1;
                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].VoltageDifference = BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].MinSingleBatteryVoltage;
                                        }


                                        // The last two readings are labelled as the MOS and
                                        // environment sensors and all earlier ones as numbered
                                        // cell sensors. With six readings, indices 0 to 3 become
                                        // sensors 1 to 4, index 4 is MOS and index 5 is
                                        // environment. With only one reading it is labelled
                                        // environment. Each value is raw minus 2730, times 0.1,
                                        // rounded to one decimal, so 2980 shows as 25.0.
                                        if (analog.packs[0].TemperatureNum > 0)
                                        {

                                            // 请求将操作调度到UI线程，不用等待它是否已经执行
                                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                // Unlike the cell list, old temperature alarms are
                                                // kept per index: any position that existed before
                                                // keeps its alarm and any new position starts at
                                                // None. Six old entries and eight new readings keep
                                                // alarms for indices 0 to 5 only.
                                                if (BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Count > 0)
                                                {
                                                    ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                                    foreach (var item in BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures)
                                                    {
                                                        alarms.Add(item.Alarm);
                                                    }
                                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Clear();
                                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                    {
                                                        if (i < analog.packs[0].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                i < alarms.Count() ? alarms[i] : AlarmEnum.None));
                                                        }
                                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                i < alarms.Count() ? alarms[i] : AlarmEnum.None));
                                                        }
                                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                                i < alarms.Count() ? alarms[i] : AlarmEnum.None));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Clear();
                                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                    {
                                                        if (i < analog.packs[0].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                        }
                                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                        }
                                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                                        {
                                                            BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                                Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                        }
                                                    }
                                                }
                                            });
                                        }
                                        

                                        // Points CurrentMonitoringData at the selected pack's
                                        // entry only after the numeric fields are updated. The
                                        // queued cell and temperature rebuilds may still be
                                        // pending on the UI thread at this point.
                                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1];
                                    }

                                }
                                else
                                {
                                    // packs[0] is null here, which the log text reports as a wrong
                                    // data length. The frame is counted in errIndex, and the break
                                    // again skips RestoreStatus.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    break;
                                }
                            }
                            // Reached only when the frame passed every check, or when analog
                            // itself is null.
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    #endregion
                    break;
                // Decodes the protection and status frame. The whole decode sits in a try block,
                // so any exception, such as an index past the end of a short payload, is logged
                // when logging is on, counted in errIndex and leaves RestoreStatus uncalled.
                // Values go to the selected pack's MonitoringData and PackStates, and the state
                // strings are stored per pack and then copied to the Current properties.
                case 0x44:
                    #region   分析保护状态数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Built with the same arguments as PACKAnalog in the 0x42 case,
                                // and again only packs[0] is used.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (alarms != null)
                                {
                                    if (alarms.packs[0] != null)
                                    {
                                        BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                        //设置单体电压状态
                                        var isAdujsts = BalancedStatus2Array(new Byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                        // Alarms and balancing flags are copied only when the cell
                                        // list already has exactly as many entries as the frame
                                        // has alarms. Before a 0x42 reply has built the list, or
                                        // after the cell count changes, they are left untouched.
                                        // The 0x42 handler then carries these flags over when it
                                        // rebuilds the list.
                                        if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                        {
                                            for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                            {
                                                BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                                BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SingleBatteries[i].IsBalanced = isAdujsts[i];
                                            }
                                        }
                                        //设置温度状态
                                        if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                        {
                                            for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                            {
                                                BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                            }
                                        }
                                        //设置MOS等工作状态
                                        BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 128) == 128;
                                        BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
                                        BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
                                        BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                        BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 32) == 32;
                                        BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x1) == 0x1;
                                        // These come from the sign of SelectCurrent stored by the
                                        // last 0x42 frame, not from this frame; zero current
                                        // leaves both false.
                                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SelectCurrent > 0;
                                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[(BmsInstance.SelectPack) - 1].SelectCurrent < 0;
                                        // The LED-alarm and limit flags are enabled when their
                                        // bits (0x20 and 0x10) are clear, while the beep flag is
                                        // enabled when bit 0x01 is set. ControlStates 0x21
                                        // therefore gives LED alarm disabled, limit enabled and
                                        // beep enabled.
                                        BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 32) != 32);
                                        BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 16) != 16);
                                        BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
                                        //设置状态建议
                                        BmsInstance.MalfunctionState[(BmsInstance.SelectPack) - 1] = GetFaultStr(alarms.packs[0].ErrStates);
                                        // The 0xA1 history case calls the same helper with the
                                        // record's optional last byte in place of
                                        // InstructionsStates.
                                        BmsInstance.ProtectionState[(BmsInstance.SelectPack) - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                                        BmsInstance.WarnningState[(BmsInstance.SelectPack) - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[(BmsInstance.SelectPack) - 1];
                                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[(BmsInstance.SelectPack) - 1];
                                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[(BmsInstance.SelectPack) - 1];

                                        // DefaultStatus is a one-shot switch: the first successful
                                        // 0x44 frame copies ControlStates bit 0x08, inverted, into
                                        // the "0x99_0809" system config and clears the switch, so
                                        // later frames leave that setting as it is.
                                        if (DefaultStatus)
                                        {
                                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
                                            DefaultStatus = false;
                                        }
                                    }
                                    else
                                    {
                                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                        {
                                            LogHelper.WriteLog("解析44命令失败,丢弃");
                                        }
                                        BootStrapper.Resolve<TaskManager>().errIndex++;
                                        // A null packs[0] is logged and counted, and the break
                                        // skips RestoreStatus, as in the 0x42 case.
                                        break;
                                    }
                                }
                                GlobalMaster.RestoreStatus();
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
                    }
                    #endregion
                    break;
                // Takes exactly the first 20 bytes as ASCII, drops NULs and spaces, and stores the
                // result in SoftWareVersion. Bytes beyond 20 are ignored, and replies shorter than
                // 20 bytes change nothing and skip RestoreStatus.
                case 0xC1:
                    #region  解析BMS名称型号
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            String str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SoftWareVersion = str;
                        }

                    }

                    #endregion
                    break;
                // Splits one ASCII reply into two strings: characters 0 to 19 go to BMSInfo and
                // any characters from 20 up to total go to PACKInfo. The payload must hold at
                // least 40 bytes, but the split length comes from InfoLen halved, not from
                // Bytes.Length.
                case 0xC2:
                    #region   分析软件版本数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 40)
                            {
                                GlobalMaster.RestoreStatus();
                                // Example: InfoLen 80 gives total 40, so 20 characters go to each
                                // string. InfoLen 40 gives total 20, no pack characters, and
                                // PACKInfo keeps its old value.
                                int total = _rpack.InfoLen / 2;
                                var bmsInfos = new byte[20];
                                bool isExistPack = false;
                                var infoLen2 = total - 20;
                                var pakcInfos = new byte[infoLen2];
                                String strbms = "";
                                String strpack = "";
                                for (int i = 0; i < total; i++)
                                {
                                    if (i <= 19)
                                    {
                                        // The whole buffer is decoded on every pass and one
                                        // character at position i is taken from it. The result
                                        // matches decoding once and slicing, just repeated per
                                        // character.
                                        String str_1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        strbms += str_1;
                                    }
                                    else
                                    {
                                        isExistPack = true;
                                        if (i - 20 < infoLen2)
                                        {
                                            String str_2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                            strpack += str_2;
                                        }
                                    }
                                }

                                strbms = strbms.Replace("\0", "").Replace(" ", "");//转换字符串格式忽略\0，空格
                                // isExistPack is set only when total exceeds 20, so a reply that
                                // carries only the BMS part leaves PACKInfo unchanged while
                                // BMSInfo is always replaced.
                                if (isExistPack == true)
                                {
                                    strpack = strpack.Replace("\0", "").Replace(" ", "");//转换字符串格式忽略\0，空格
                                    BmsInstance.PACKInfo = strpack;
                                }
                                BmsInstance.BMSInfo = strbms;
                            }
                        }
                    }
                    #endregion
                    break;
                // Parses one stored history record and appends it to BoardData. An empty payload
                // signals the end: IsReadBoardRecords is cleared and the method returns at once.
                // Any exception during parsing also clears IsReadBoardRecords, so a short or
                // damaged record ends the reading instead of being added. The fields are read in
                // order with one running idx.
                case 0xA1:
                    #region  分析历史数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        //分析数据包
                        try
                        {
                            var datas = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int idx = 0;
                            var recordTime = String.Empty;
                            // A byte plus 2000 is integer addition done before the append, so the
                            // year text is the sum, not the byte followed by "2000". Month, day,
                            // hour, minute and second are appended without padding, so
                            // single-digit values stay one character, unlike the zero-padded 0xB1
                            // time.
                            recordTime += datas[idx++] + 2000;
                            recordTime += "-";
                            recordTime += datas[idx++];
                            recordTime += "-";
                            recordTime += datas[idx++];
                            recordTime += " ";
                            recordTime += datas[idx++];
                            recordTime += ":";
                            recordTime += datas[idx++];
                            recordTime += ":";
                            recordTime += datas[idx++];
                            data.DataTime = recordTime;
                            // A 1-based running number taken from the BoardData count at parse
                            // time. The record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            #region  电池电压
                            {
                                // A count byte followed by that many big-endian 16-bit cell
                                // voltages. C# evaluates operands left to right, so the first
                                // idx++ reads the high byte: 0x0C 0xE4 gives 3300. A count of 0
                                // leaves the list empty, and Max then throws, which the catch
                                // turns into the end of reading.
                                int cell = datas[idx++];
                                for (int i = 0; i < cell; i++)
                                {
                                    data.SingleBMSVoltages.Add((UInt16)((datas[idx++] << 8) + datas[idx++]));
                                }
                            }
                            #endregion
                            #region  NTC温度
                            {
                                // A count byte, then one 16-bit value per sensor, converted as raw
                                // minus 2730, divided by 10: raw 2980 gives 25.0. Unlike the 0x42
                                // case, the result is not rounded.
                                int cell1 = datas[idx++];
                                for (int i = 0; i < cell1; i++)
                                {
                                    var c = datas[idx++];
                                    var R = (UInt16)((c << 8) + datas[idx++]);
                                    double VT = ((double)R - 2730) / 10;
                                    data.Temperatures.Add(VT);
                                }
                            }
                            #endregion
                            // Current is cast to Int16 first, so 0xFF 0x38 is -200 and becomes
                            // -2.0 after dividing by 100. Total voltage is unsigned and divided by
                            // 1000, and both capacities are unsigned values multiplied by 10.
                            data.Current = (Int16)((datas[idx++] << 8) + datas[idx++]) / 100.0;
                            data.TotalVoltage = (UInt16)((datas[idx++] << 8) + datas[idx++]) / 1000.0;
                            data.RemainingCapacity = (UInt16)((datas[idx++] << 8) + datas[idx++]) * 10;
                            data.FullCapacity = (UInt16)((datas[idx++] << 8) + datas[idx++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded with
                            // Math.Round's default to-even rule and clamped to 0 to 100. Example:
                            // 5000 of 10000 gives 50, and 62.5 rounds to 62. A full capacity of 0
                            // gives infinity, clamped to 100, or NaN when remaining is also 0,
                            // which passes both checks unchanged.
                            var SOC = Math.Round(100.0 * data.RemainingCapacity / data.FullCapacity, 0);
                            if (SOC > 100)
                            {
                                SOC = 100;
                            }
                            if (SOC < 0)
                            {
                                SOC = 0;
                            }
                            data.SOC = SOC;
                            // Five status bytes follow in fixed order. protect1 and protect2 feed
                            // the protection text, add feeds the fault text, and adr and alarm
                            // feed the warning text.
                            byte protect1 = datas[idx++];
                            byte protect2 = datas[idx++];
                            byte add = datas[idx++];
                            byte adr = datas[idx++];
                            byte alarm = datas[idx++];
                            byte bms = 0;
                            // The sixth status byte is optional. It is read only when at least one
                            // byte remains; otherwise 0 goes into the protection text in its
                            // place.
                            if (datas.Count() >= idx + 1)
                            {
                                bms = datas[idx++];
                            }

                            // The maximum and minimum come from the parsed cell list, and the
                            // difference is max minus min: cells 3300, 3320 and 3290 give 3320,
                            // 3290 and 30.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(add);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, bms);
                            data.WarnningMsg = GetAlarmStr(adr, alarm);
                            // Sends the cell and temperature counts of this record under the
                            // "GenBoardColumn" token while isGenedSaveRecordsCloumn is false. This
                            // method never sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed only on the UI thread. The "ScrollLast1"
                            // message is sent right after each add so a listener can scroll to the
                            // newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                // 发送消息给操作Datagrid滚动条
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any failure while reading the record, typically an index past the
                            // end of the payload, drops the record and stops history reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A reply with no byte array also ends history reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    #endregion
                    break;
                // Formats six bytes as the device clock: the year byte plus 2000, then month, day,
                // hour, minute and second, each zero-padded to two digits. The text goes to
                // BMSTime, and ShowSuccess is raised for one second on a pool thread so the caller
                // is not blocked by the Sleep. Fewer than six bytes throw here, since this case
                // has no try block.
                case 0xB1:
                    #region 分析读取BMS时间数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var datas = _rpack.Bytes;
                            var str = String.Empty;
                            str += datas[0] + 2000;
                            str += "-";
                            str += datas[1].ToString("D2");
                            str += "-";
                            str += datas[2].ToString("D2");
                            str += " ";
                            str += datas[3].ToString("D2");
                            str += ":";
                            str += datas[4].ToString("D2");
                            str += ":";
                            str += datas[5].ToString("D2");

                            BmsInstance.BMSTime = str;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;
                // Write acknowledgement, and the pattern for every D, E, A8, B5 and AE write
                // reply: status is restored, a nonzero num hides ShowExecuting and shows ShowErr
                // for two seconds on a pool thread, and ReadStatu gets the step text. The step
                // labels give each write its place in a 15-step sequence: D0 1, D2 2, D6 3, D4 4,
                // D8 5, DA 6, E2 7, AE 8, DC 9, DE 10, E4 11, B5 12, A8 13, E0 14, with E6
                // clearing the text as the last step.
                case 0xD0:
                    #region 分析 读取限制充电电压
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Success does not set ShowSuccess here; the progress text is the only
                        // visible change.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    #endregion
                    break;
                // Read reply for the first FormCfg1 entry. The layout is an enable byte, three
                // big-endian 16-bit values (warning, protection, recovery) and a delay byte. Each
                // 16-bit value is divided by 1000 and formatted with three decimals, so 0x0E 0x10
                // shows as "3.600". The delay byte is multiplied by 100, so 20 shows as "2000".
                // The payload is still parsed when num is nonzero.
                case 0xD1:
                    #region 分析  读取充电超电流参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // Read steps follow the same 15-step numbering as the writes: D1 1, D3
                            // 2, D7 3, D5 4, D9 5, DB 6, E3 7, AF 8, DD 9, DF 10, E5 11, B6 12, A0
                            // 13, E1 14, with E7 clearing the text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            // Any nonzero byte counts as enabled. The payload needs at least eight
                            // bytes, since there is no length check before the fixed reads.
                            BmsInstance.FormCfg1[0].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            byte delay = datas[idx++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case 0xD2:
                    #region 分析  设置充电超电流参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    #endregion
                    break;
                // Same layout and scaling as the 0xD1 reply, written to FormCfg1[1].
                case 0xD3:
                    #region 分析 读取充电超电流参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg1[1].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            byte delay = datas[idx++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case 0xD4:
                    #region 分析 写入放电超电流参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    #endregion
                    break;
                // Same layout and scaling as the 0xD1 reply, written to FormCfg1[2].
                case 0xD5:
                    #region 分析 读取放电超电流参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg1[2].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            byte delay = datas[idx++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case 0xD6:
                    #region    写入最小过流保护延时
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    #endregion
                    break;
                // Same layout and scaling as the 0xD1 reply, written to FormCfg1[3].
                case 0xD7:
                    #region    分析读取最小过流保护延时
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg1[3].IsEnable= datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
                            byte delay = datas[idx++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case 0xD8:
                    #region 分析 写入充电过流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    #endregion
                    break;
                // Read-back of the values written by SetChargeOverCurrentParameters: an enable
                // byte, two unsigned 16-bit thresholds stored raw, and a delay byte multiplied by
                // 10, which undoes the 0.1 scaling of the write. A written delay of 1000 is sent
                // as 100 and comes back as 1000. A written delay of 1005 is sent as 100 and comes
                // back as 1000, because the write truncates.
                case 0xD9:
                    #region 分析 读取充电过流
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp);
                            byte delay = datas[idx++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 10);
                        }
                    }
                    #endregion
                    break;
                case 0xDA:
                    #region  分析  写入放电过流1参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    #endregion
                    break;
                // Read-back for SetDisChargeOverCurrent1Parameters. The thresholds are read as
                // signed 16-bit values and stored as their magnitude, so 0xFF 0x9C (-100) shows as
                // 100. Math.Abs throws OverflowException for 0x80 0x00 (-32768), and this case has
                // no catch. The delay byte is multiplied by 10, as in 0xD9.
                case 0xDB:
                    #region   分析读取放电过流1参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = datas[idx++] != 0;
                            Int16 temp = (Int16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                            temp = (Int16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));
                            byte delay = datas[idx++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 10);
                        }
                    }
                    #endregion
                    break;
                case 0xDC:
                    #region 分析  写入放电过流2参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    #endregion
                    break;
                // Reads two temperature triples into FormCfg2[0] and FormCfg2[2]. There is one
                // enable byte followed by six big-endian 16-bit values, thirteen bytes in all.
                // Each value is divided by 10, rounded to two decimals and has 273 subtracted, so
                // raw 2980 shows as "25.00".
                case 0xDD:
                    #region 分析  读取放电过流2参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg2[0].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own in this payload, so it
                            // copies the flag just read for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable= BmsInstance.FormCfg2[0].IsEnable;
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case 0xDE:
                    #region 分析  写入放电截止电压
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    #endregion
                    break;
                // Same thirteen-byte layout and conversion as 0xDD, filling FormCfg2[1] and
                // FormCfg2[3], with the second entry copying the first's enable flag.
                case 0xDF:
                    #region  分析 读取放电截止电压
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg2[1].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case 0xE2:
                    #region 分析 写入放电过流2参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    #endregion
                    break;
                // Read-back for SetDisChargeOverCurrent2Parameters: two threshold bytes and a
                // delay byte, with no enable byte, matching the three-byte write.
                case 0xE3:
                    #region   分析  读取放电过流2参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            // This value is signed and shown by magnitude, as in DB. The delay
                            // byte is scaled by 10 here, undoing the 0.1 scaling in
                            // SetDisChargeOverCurrent2Parameters.
                            Int16 temp = (Int16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));
                            byte delay = datas[idx++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue((delay * 10));
                        }
                    }
                    #endregion
                    break;
                case 0xE4:
                    #region   分析   写入放电过流1恢复时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    #endregion
                    break;
                // Reads only the first byte and multiplies it by 25 into the sixth discharge-group
                // entry, so byte 4 gives 100 and the largest value is 255 times 25, which is 6375.
                // Any further bytes are ignored, and idx is never advanced.
                case 0xE5:
                    #region   分析读取放电过流1恢复时间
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            byte delay = datas[idx];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);

                        }
                    }
                    #endregion
                    break;
                case 0xA8:
                    #region    分析写入温升速度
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    #endregion
                    break;
                // Despite the region label, this fills the balancing group's sleep voltage and
                // sleep delay, BmsCfgs[3] entries 2 and 3. The first 16-bit value is divided by
                // 1000, so 3000 gives 3, and the second is stored raw.
                case 0xA0:
                    #region   分析读取温升速度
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                        }
                    }
                    #endregion
                    break;
                case 0xB5:
                    #region   分析写入单体均衡启动电压、压差参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    #endregion
                    break;
                // Fills the balancing group's start voltage and voltage difference, BmsCfgs[3]
                // entries 0 and 1. The voltage is divided by 1000, so raw 3400 gives 3.4, and the
                // difference is stored raw.
                case 0xB6:
                    #region   分析   分析读取单体均衡启动电压、压差参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp / 1000.0);
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                        }
                    }
                    #endregion
                    break;
                case 0xAE:
                    #region 分析  写入单体休眠电压、延时参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    #endregion
                    break;
                // Fills the battery-parameter group, BmsCfgs[1], from two big-endian 16-bit values
                // and one byte. The first value is divided by 1000, so 48000 gives 48. The second
                // is stored raw, and the byte is stored unscaled, which limits the third entry to
                // 0 to 255.
                case 0xAF:
                    #region   分析读取单体休眠电压、延时参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp / 1000.0);
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);
                            byte delay = datas[idx++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                        }
                    }
                    #endregion
                    break;
                case 0xE0:
                    #region  分析   写入环境温度保护参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    #endregion
                    break;
                // Seven-byte layout: an enable byte and one temperature triple for FormCfg2[4],
                // each value converted as raw divided by 10, rounded to two decimals, minus 273.
                case 0xE1:
                    #region 分析     读取环境温度保护参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg2[4].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                // Last write step: unlike the other write replies, ShowExecuting is cleared
                // whether or not the write failed, and ReadStatu is emptied to end the progress
                // text.
                case 0xE6:
                    #region  写入环境最低温度保护参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    #endregion
                    break;
                // Last read step: ShowExecuting and ReadStatu are cleared as in 0xE6. The payload
                // is then parsed like 0xDD, but the first triple goes to FormCfg2[6] and the
                // second to FormCfg2[5], which copies the enable flag of index 6.
                case 0xE7:
                    #region   分析读取环境最低温度保护参数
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
                                    System.Threading.Thread.Sleep(1000 * 2);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = string.Empty;
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            BmsInstance.FormCfg2[6].IsEnable = datas[idx++] != 0;
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(temp / 10.0, 2)) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                // Reads three big-endian 16-bit values and stores each multiplied by 10 through a
                // SetValue property on SystemCfgs[5] entries 0 to 2, so raw 50 becomes 500. There
                // is no num check or progress text, and success is always flashed for one second.
                case 0xA6:
                    #region 分析   读取充放电控制逻辑参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            //单体0%最高可充
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            // SystemCfgs entries take SetValue by assignment, unlike the SetValue
                            // method calls used on BmsCfgs above.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp * 10;
                            //单体50%最高可充
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp * 10;
                            //单体100%最高可充
                            temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                    }
                    #endregion
                    break;
                // Stores one raw big-endian 16-bit value in SystemCfgs[3] entry 0, without
                // scaling, and flashes success for one second.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var datas = _rpack.Bytes;
                            int idx = 0;

                            //最低环境温度限制充电
                            UInt16 temp = (UInt16)((datas[idx++] << 8) + datas[idx++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                    }
                    break;
                // Expects exactly three bytes, assigned in order to the CAN protocol, RS-485
                // protocol and mode. Any other length sets all three to -1 rather than keeping the
                // old values.
                case 0xEB:
                    #region 分析读取通讯协议设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var datas = _rpack.Bytes;
                            int idx = 0;
                            if (datas.Length==3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = datas[idx++];
                                BmsInstance.ProtocolSetting.RS485Protocol = datas[idx++];
                                BmsInstance.ProtocolSetting.Mode = datas[idx++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    #endregion
                    break;
                // Only a reply with num equal to 0, more than 25 bytes and a first byte of 0xE5 is
                // examined further. Its first 25 bytes are compared with the fixed table: a full
                // match flashes success for one second, any difference flashes the error flag for
                // two seconds. Every other 0xFF reply only restores status.
                case 0xFF:
                    #region 写入失败
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var datas = _rpack.Bytes;
                            if (datas.Length > 25 && datas[0] == 0xE5)
                            {
                                Byte[] match = new Byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) with SequenceEqual compares byte by byte in order, so
                                // every one of the 25 bytes must match.
                                if (datas.Take(25).SequenceEqual(match))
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
                                        System.Threading.Thread.Sleep(1000 * 2);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    #endregion
                    break;
                // Any command not listed above is treated as a plain write acknowledgement: num of
                // 0 flashes ShowSuccess for one second, and any other value flashes ShowErr for
                // two seconds. Status is restored in both branches, and a reply without bytes is
                // ignored.
                default:
                    #region 写入成功
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(1000 * 2);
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
                    #endregion
                    break;
            }
        }
        #endregion
    }
}
