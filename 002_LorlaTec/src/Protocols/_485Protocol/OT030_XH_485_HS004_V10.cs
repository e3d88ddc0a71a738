/*
 * Drives one battery-management board over RS-485. It describes the editable settings as grouped
 * packs for the UI, builds the framed write commands for the charge and discharge over-current
 * settings, and decodes every reply the board sends back. Replies enter AnalyseData keyed by a
 * command byte. Each branch reads big-endian fields by advancing a running index, scales them, and
 * writes the results into the shared BMS instance, its per-pack monitoring slots and its
 * configuration lists. Write commands scale delays down by 0.1 and the matching read branches
 * multiply by 10, so a setting round-trips unchanged. Most branches call
 * GlobalMaster.RestoreStatus and briefly raise a success, error or unsupported flag on a
 * background task.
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
using Panuon.UI.Silver.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// Protocol handler that reuses the framing and helpers of HS004_PC_485_MS_UN_DATA_V10, such as
    /// GenCommand, GetFaultStr, GetProtectStr, GetAlarmStr and BalancedStatus2Array. It overrides
    /// only the settings layout, three write commands and reply decoding. Every method reads and
    /// writes through BmsInstance, so one handler serves exactly one BMS object.
    /// </summary>
    public class OT030_XH_485_HS004_V10 : HS004_PC_485_MS_UN_DATA_V10
    {
        /// <summary>
        /// The identifying numbers are set before registration, so whatever scans
        /// BmsInstance.Protocols sees them filled in as soon as this object joins the list.
        /// </summary>
        public OT030_XH_485_HS004_V10(BMS bms) : base(bms)
        {
            ProtocolSerial = 22;
            ProtocolVersion = 16;
            CustomSerial = 0;

            // Registration happens once per instance. Constructing the handler again for the same
            // BMS adds a second entry only if Contains does not treat the two objects as equal.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        #region 系统参数
        /// <summary>
        /// Builds a fresh collection on every call, with four setting packs in a fixed order:
        /// charge current, battery parameters, discharge current, and balance/sleep voltage. The
        /// write methods and read branches below reach rows by position (BmsCfgs[0], [1], [2], [3]
        /// and Configs[n]), and those positions match this order. Inserting or reordering a pack or
        /// row here therefore shifts every index used by SetChargeOverCurrentParameters,
        /// SetDisChargeOverCurrent1Parameters, SetDisChargeOverCurrent2Parameters and the 0xD9,
        /// 0xDB, 0xE3, 0xE5, 0xA0, 0xB6 and 0xAF branches.
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Every row passes BmsInstance.CheckRange plus its numbers to BMSConfig. Delay rows
            // build their label by interpolation so "(S)" or "1(S)"/"2(S)" follows the localized
            // text. For the charge delay row, the top figure 2550 times the 0.1 applied on write
            // is 255, the largest value that fits the single delay byte sent in command 0xD8.
            ObservableCollection<BMSSettingPack> list = new ObservableCollection<BMSSettingPack>()
            {
                new BMSSettingPack()
                {
                    // Titles and labels are looked up by key from ResourceManager.Current at build
                    // time, except the charge delay label, which goes through GlobalMaster. A
                    // language switch after this call does not relabel an already built
                    // collection.
                    Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrent"),
                    IsEnable=true,
                    Configs =
                    {
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentWarnning"),0,1,300, true) ,
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentProtect"),0,1,300, true),
                    new BMSConfig(BmsInstance.CheckRange,$"{GlobalMaster.GetStringResourceByKey("ChargeCurrentProtectDelay")}(S)",0,500,2550, true)}
                },
                new BMSSettingPack()
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BatteryParameter"),
                    IsEnable=true,
                    CanSetEnable=false,
                    Configs =
                    {
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Voltage"),0,20,65) ,
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Current"),0,500,5000, true),
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_LowWarnning"),0,0,100, true)
                    }
                },
                new BMSSettingPack()
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrent"),
                    IsEnable=true,
                    Configs =
                    {
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentWarnning"),0,1,300, true) ,
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect1"),0,1,300, true),
                        new BMSConfig(BmsInstance.CheckRange,$"{ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay")}1(S)",0,500,2550, true),
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect2"),0,5,300, true),
                        new BMSConfig(BmsInstance.CheckRange,$"{ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay")}2(S)",0,100,2000, true),
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_ShortCircleProtectDelay"),0,100,500, true)
                    }
                },
                 new BMSSettingPack()
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedSleepVoltageSetting"),
                     IsEnable=true,
                    CanSetEnable=false,
                    Configs =
                    {
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltage"),0,3.3,4.5) ,
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltageDiff"),0,20,500, true),
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepVoltage"),0,2,4),
                        new BMSConfig(BmsInstance.CheckRange,ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepDelay"),0,1,120, true)
                    }
                }
            };

            // The caller owns the returned collection. The two packs with CanSetEnable=false still
            // report IsEnable=true, so their rows can be edited without exposing an enable switch.
            return list;
        }
        #endregion

        #region 参数设置与读取
        // 充电过流保护参数
        public override SendPack SetChargeOverCurrentParameters(BMS Instance)
        {
            // Encodes the first setting pack into command 0xD8. The body is 6 bytes: enable flag,
            // warning value as a big-endian 16-bit number, protect value the same way, and one
            // delay byte.
            SendPack sendPack = new SendPack();
            #region 充电过流保护参数
            // The 0xD9 branch of AnalyseData decodes the same six-byte layout when the board
            // reports these settings back.
            byte cmd = 0xD8;
            // Positions are fixed. The board parses by offset, so the order enable, warning high,
            // warning low, protect high, protect low, delay must not change.
            byte[] send = new byte[6];//消息体数据

            // IsEnable of the pack, not of a single row, becomes byte 0: 1 for enabled, 0
            // otherwise.
            send[0] = (byte)(Instance.BmsCfgs[0].IsEnable ? 1 : 0);     // 使能与否
            // NewValue is parsed with double.Parse and truncated to int before splitting. For
            // example, "300" gives 0x01 in this byte and 0x2C in the next; "12.7" is sent as 12. A
            // blank or non-numeric entry makes double.Parse throw before any command is built.
            send[1] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue) >> 8);    // 报警值
            send[2] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue));
            send[3] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue) >> 8);    // 保护值
            send[4] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue));
            // Delay is sent in tenths. An entry of 500 becomes 50 and the 0xD9 reply multiplies it
            // back to 500. The (byte) cast keeps only the low 8 bits, so anything above 2559
            // wraps.
            send[5] = (byte)((int)(double.Parse(Instance.BmsCfgs[0].Configs[2].NewValue) * 0.1)); // 延迟时间

            // GenCommand receives the body, the board address and the command code and returns the
            // full frame. Cmd is stored alongside, presumably so the reply can be matched back to
            // this request.
            byte[] bytes =  GenCommand(send, Instance.Adr, cmd);
            sendPack.Command = bytes;
            sendPack.Cmd = cmd;
            #endregion

            return sendPack;
        }

        // 放电过流1保护 外控开启 整机温度保护检查接通 均衡不设置 断开使能不设置
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS Instance)
        {
            // Same six-byte layout as command 0xD8, but taken from the third setting pack
            // (discharge current) and sent as 0xDA. Only rows 0 to 2 of that pack are used here;
            // rows 3 and 4 go out through SetDisChargeOverCurrent2Parameters and row 5 through
            // neither method.
            SendPack sendPack = new SendPack();

            byte cmd = 0xDA;
            byte[] send = new byte[6];//消息体数据

            // The pack-level enable of the discharge-current pack decides byte 0. Stage two (0xE2)
            // carries no enable byte, so this single flag is the only enable this handler sends
            // for discharge over-current.
            send[0] = (byte)(Instance.BmsCfgs[2].IsEnable ? 1 : 0);     // 使能与否
            send[1] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue) >> 8);    // 报警值
            send[2] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue));
            send[3] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue) >> 8);    // 保护值
            send[4] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue));
            // A delay of 2550 goes out as 255, the full byte. The 0xDB branch reads it back as 255
            // * 10.
            send[5] = (byte)((int)(double.Parse(Instance.BmsCfgs[2].Configs[2].NewValue) * 0.1)); // 延迟时间

            byte[] bytes = GenCommand(send, Instance.Adr, cmd);
            sendPack.Command = bytes;
            sendPack.Cmd = cmd;

            return sendPack;
        }

        // 放电过流2保护 瞬时等待断开使能不设置
        public override SendPack SetDisChargeOverCurrent2Parameters(BMS Instance)
        {
            // Builds command 0xE2 from rows 3 and 4 of the discharge-current pack: a 16-bit
            // big-endian protect value followed by one delay byte, three bytes in all.
            SendPack sendPack = new SendPack();

            #region 放电过流2保护
            byte cmd = 0xE2;
            // There is no enable byte and no warning value for this stage, unlike the six-byte
            // body of 0xDA.
            byte[] send = new byte[3];//消息体数据

            // Truncated like the other values. For example, 150 gives 0x00 then 0x96.
            send[0] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue) >> 8);    // 保护值
            send[1] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue)); ;
            // Same tenth scaling as the first stage. 0xE3 multiplies by 10 on read, so 500 goes
            // out as 50 and reads back as 500.
            send[2] = (byte)((int)(double.Parse(Instance.BmsCfgs[2].Configs[4].NewValue) * 0.1)); // 延迟时间

            // Framed with the same board address as the other writes, so the board replies with
            // 0xE2, which AnalyseData reports as write step 7 of 15.
            byte[] bytes = GenCommand(send, Instance.Adr, cmd);
            sendPack.Command = bytes;
            sendPack.Cmd = cmd;
            #endregion

            return sendPack;
        }
        #endregion
    
        #region 数据解析
        /// <summary>
        /// Central reply decoder. The command byte selects a branch, and each branch treats Bytes
        /// as the payload and num as the board's result code (0 for success). Every branch first
        /// checks Bytes for null and does nothing useful without it. Monitoring (0x42) and alarm
        /// (0x44) replies fill the slot at SelectPack - 1, so SelectPack is taken as 1-based.
        /// Setting replies come in pairs: even codes acknowledge a write and odd codes carry values
        /// read back.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Steps in ReadStatu follow the order in which a full write or read of all settings is
            // expected to arrive: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7,
            // AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14. The E6/E7 pair
            // then clears the text and ends the progress display.
            switch (_rpack.cmd)
            {
                // The reply holds the protocol name as ASCII text.
                case 0x00:  // 获取协议 ANSCII
                    if (_rpack.Bytes is not null)// 通信正常
                    {
                        // Replies shorter than 20 bytes are ignored, so OldProtocol keeps its
                        // previous value and status is not restored.
                        if (_rpack.Bytes is not null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // All bytes are decoded, then NUL padding and spaces are removed, so a
                            // padded field becomes a compact string.
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                    break;
                // The first payload byte is the number of packs on the bus.
                case 0x90:
                    if (_rpack.Bytes is not null)
                    {
                        // A count of zero leaves the pack list untouched and returns before the
                        // communication counters are reset.
                        if (_rpack.Bytes[0] <= 0)
                        {
                            return;
                        }
                        // InitPACKS is given the reported pack count. The counters below are then
                        // reset for the pack chosen in the serial-connection view model, which
                        // marks that pack as answering.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Resetting communication, setting Analysed and clearing TimeOutTimes for
                        // that index marks a good exchange, presumably for the task manager's
                        // retry logic.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Monitoring data for the selected pack. It is decoded into PACKAnalog, checked
                // for plausibility, copied into MonitoringData[SelectPack - 1], and the cell and
                // temperature lists are then rebuilt on the UI thread.
                case 0x42: // 监控数据
                    if (_rpack.Bytes is not null)
                    {
                        // PACKCOMMAND[0] == 0xFF is passed as a flag together with the address and
                        // InfoLen; PACKAnalog decides from them how to split the payload.
                        var _packData = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (_packData is not null && _packData.packs[0] is not null)
                        {
                            // The sum of the individual cell voltages is compared with the
                            // reported pack total, which catches a misaligned or corrupted frame.
                            double ssss = 0;
                            foreach (var vol in _packData.packs[0].SingleBatteryVoltages)
                            {
                                ssss = ssss + vol;
                            }

                            // A frame passes when the cell sum lies within 80%..120% of
                            // PackAllVoltage. For example, with a total of 52800, sums from 42240
                            // to 63360 are accepted; 40000 is rejected. Cells and total must use
                            // the same raw unit for this test to work.
                            if (ssss < _packData.packs[0].PackAllVoltage*(0.8)||ssss> _packData.packs[0].PackAllVoltage * (1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                   LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // errIndex counts discarded frames, and nothing in MonitoringData
                                // changes for this reply.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            // PACK端信息                          
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packData.packs[0].PackAllVoltage/1000d;        // 总电压
                            // Raw values are scaled here: total voltage / 1000 and current / 100,
                            // so a raw current of -1550 shows as -15.5. A negative SelectCurrent
                            // is later read by the 0x44 branch as discharging.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packData.packs[0].PackCurrent/ 100d;        // 当前电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packData.packs[0].SOH;              // 当前SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packData.packs[0].SOC;              // 当前SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packData.packs[0].Cycles;            // 循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packData.packs[0].PackRemainingCapacity; // 剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packData.packs[0].PackFullyCapacity;       // 满充容量

                            // With BatteryNum 0 the old cell list and its max/min figures stay as
                            // they were.
                            if (_packData.packs[0].BatteryNum > 0)
                            {
                                // The cell list is an ObservableCollection that is presumably
                                // bound to the UI, so it is cleared and refilled through the
                                // dispatcher. CheckBeginInvokeOnUI may queue the work, so the list
                                // can update after the max/min fields below are set.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    #region 设置单体信息
                                    // Alarm and balance flags are written by the 0x44 branch, not
                                    // by this reply. They are copied out before Clear so the
                                    // rebuild does not lose them between alarm frames.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0) // 保留上次的告警信息
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> Balances = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarmEnums.Add(item.Alarm);
                                            Balances.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < _packData.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // no larger than the old one; otherwise every cell
                                            // starts with alarm 0 and not balanced. For example,
                                            // going from 16 cells to 15 keeps the first 15 flags,
                                            // while going from 15 to 16 resets all 16.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _packData.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(_packData.packs[0].BatteryNum <= alarmEnums.Count ? alarmEnums[i] : 0), _packData.packs[0].BatteryNum <= Balances.Count ? Balances[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first frame there is nothing to keep, so cells
                                        // are created with only their 1-based number and voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < _packData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _packData.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                    #endregion
                                });

                                // Max, min and their positions are taken from the raw voltage
                                // array, not from the UI list, so they are correct even if the
                                // dispatched rebuild has not run yet.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packData.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packData.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and + 1 turns it into the
                                // 1-based cell number. For voltages 3300, 3310, 3310 the max index
                                // is 2, because ties go to the lowest cell.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                   BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures follow the same pattern as cells. The last two sensors
                            // get fixed MOS and environment labels, and every earlier sensor is
                            // numbered.
                            if (_packData.packs[0].TemperatureNum > 0)
                            {
                                // Raw readings are in tenths of a kelvin with an offset of 2730:
                                // (2980 - 2730) * 0.1 = 25.0 °C, rounded to one decimal place.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    #region 设置温度信息
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0) // 保存原来的告警信息
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _packData.packs[0].TemperatureNum; i++)
                                        {
                                            // Numbering depends only on position. With 5 sensors,
                                            // indices 0..2 become TemperatureHeader1..3, index 3
                                            // is MOS and index 4 is environment. With a single
                                            // sensor, only the environment entry exists.
                                            if (i < _packData.packs[0].TemperatureNum - 2)
                                            {
                                                // Unlike the cell list, alarm reuse here is per
                                                // index: with 3 old entries and 5 new, the first 3
                                                // keep their alarms and the last 2 start at 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == _packData.packs[0].TemperatureNum - 2)
                                            {
                                                // Second-to-last sensor, labelled as the MOS
                                                // temperature.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == _packData.packs[0].TemperatureNum - 1)
                                            {
                                                // Last sensor, labelled as the environment
                                                // temperature.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _packData.packs[0].TemperatureNum; i++)
                                        {
                                            // First frame or empty list: the same label rules
                                            // apply but without alarm values.
                                            if (i < _packData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _packData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _packData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }

                                    #endregion
                                });
                            }
                            // CurrentMonitoringData is pointed at the slot just filled, so views
                            // that follow the current pack switch to it.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            break;
                        }
                        else
                        {
                            // PACKAnalog returned null or produced no first pack. The frame is
                            // dropped and counted in errIndex without touching MonitoringData.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                    }
                    break;
                // Alarm and status frame for the selected pack. It updates per-cell and per-sensor
                // alarm flags, balancing flags, pack state bits and the fault, protection and
                // warning texts. Any exception while decoding is caught below, logged if enabled,
                // and counted in errIndex.
                case 0x44:
                    if (_rpack.Bytes is not null)
                    {
                        try
                        {
                            // Same constructor arguments as PACKAnalog in the 0x42 branch, so both
                            // frames are split by the same rules.
                            PACKAlarms _packData = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (_packData is null || _packData.packs[0] is null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // VAlarm takes the pack-voltage alarm value as it is, without scaling.
                            BmsInstance.VAlarm = _packData.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into one bool per bit by the
                            // base-class helper and indexed by cell position below.
                            bool[] bAirBalanceds = BalancedStatus2Array(new byte[] { _packData.packs[0].EqualisationStates1, _packData.packs[0].EqualisationStates2 });

                            #region 告警信息 充放电状态信息
                            // Flags are applied only when the alarm count equals the cell list
                            // built by the last 0x42 frame. A mismatch, such as before the first
                            // monitoring frame, skips the update, and the next 0x42 rebuild keeps
                            // what was applied here.
                            if (_packData.packs[0].SingleBatteryAlarms is not null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _packData.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _packData.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _packData.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bAirBalanceds[i];
                                }
                            }
                            // The same count check applies to temperatures, with alarm entries
                            // matched by position to the sensor list built in 0x42.
                            if (_packData.packs[0].TemperatureAlarms is not null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _packData.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _packData.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _packData.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Individual bits decide each state: ProtectStates2 bit 7 for fully
                            // charged; InstructionsStates bit 1 for the charge MOS, bit 2 for the
                            // discharge MOS, bit 7 for the heater, bit 5 for AC-in and bit 0 for
                            // Limit. For example, InstructionsStates 0x06 means both MOS on,
                            // heater off.
                            BmsInstance.PackStates.FullyCharge = (_packData.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7);         // 电池管理已充满一次
                            BmsInstance.PackStates.UpdateChargeMOSState((_packData.packs[0].InstructionsStates & (1 << 1)) == (1 << 1));  // 充电MOS开启
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_packData.packs[0].InstructionsStates & (1 << 2)) == (1 << 2));// 放电MOS开启
                            BmsInstance.PackStates.UpdateHeaterEnable((_packData.packs[0].InstructionsStates & (1 << 7)) == (1 << 7));// 加热器使能
                            BmsInstance.PackStates.ACin = (_packData.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);             // AC插入提示
                            BmsInstance.PackStates.Limit = (_packData.packs[0].InstructionsStates & (1 << 0)) == (1 << 0);            // 遥信状态
                            // Charging and discharging are judged from the current sign stored by
                            // the last 0x42 frame. A current of exactly 0 sets both to false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;   // 正常充电电流
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0; // 正常放电电流
                            // In ControlStates, bits 5 and 4 are inverted: a set bit turns LED
                            // alarm or current limiting off. Bit 0 is direct, and a set bit turns
                            // the beeper alarm on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_packData.packs[0].ControlStates & (1 << 5)) == (1 << 5)));          // 灯光报警开启
                            BmsInstance.PackStates.UpdateLimitEnable(!((_packData.packs[0].ControlStates & (1 << 4)) == (1 << 4)));             // 限流开启
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_packData.packs[0].ControlStates & (1 << 0)) == (1 << 0));        // 蜂鸣器报警开启
                            #endregion

                            #region 更新故障信息
                            // Texts are stored per pack at SelectPack - 1 and then copied to the
                            // Current* properties. InstructionsStates is passed as the third
                            // protect argument, matching how the 0xa1 record passes its sixth
                            // status byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_packData.packs[0].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_packData.packs[0].ProtectStates1, _packData.packs[0].ProtectStates2, _packData.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_packData.packs[0].AlarmStates1, _packData.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            #endregion
                            // DefaultStatus works as a one-shot. Only the first alarm frame after
                            // it is set copies ControlStates bit 3, inverted, into the system
                            // config "0x99_0809"; later frames leave that setting to the user.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_packData.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Out-of-range indexing, for example a balance array shorter than the
                            // alarm array, ends up here. The whole frame is dropped, but
                            // assignments made before the failure stay in place.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Reply carrying module network details. The task-manager counters are reset
                // first, so even an error reply counts as a good exchange.
                case 0x64:// 06设置485地址
                    if (_rpack.Bytes is not null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero result code shows the error notice for 2 seconds and parses
                        // nothing.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        // Payload layout, read with a running index: status byte, network state,
                        // 6-byte node id, length-prefixed module type, length-prefixed version,
                        // one signal byte, length-prefixed location, and length-prefixed serial
                        // number.
                        byte[] zigbee = _rpack.Bytes;
                        int index = 0;
                        // Status 0x01 means success. The post-increment moves index to the network
                        // state byte even if the test fails.
                        if (zigbee[index++] == 0x01) // 成功
                        {
                            byte zigbeestaut = zigbee[index++];
                            // States 0..4 map to localized Offline, DistributionNetwork,
                            // Connecting, Online and Unbound texts; any other value shows the
                            // literal "Unknown". Row 0 of system config 8 holds the result.
                            switch (zigbeestaut)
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
                            // The node id is always exactly 6 bytes. A shorter payload makes
                            // Array.Copy throw here.
                            byte[] slaveNode = new byte[6];
                            Array.Copy(_rpack.Bytes, index, slaveNode, 0, 6);
                            // The bytes are rendered as uppercase hex with the dashes removed, so
                            // 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E becomes "001A2B3C4D5E".
                            string slaveNodestr = BitConverter.ToString(slaveNode).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = slaveNodestr;
                            index += 6;
                            // Each text field is preceded by its own length byte. index is
                            // advanced past the text so the next length byte is read from the
                            // right offset. Removing spaces also merges words, so "AB 12" is shown
                            // as "AB12".
                            byte MLen = zigbee[index++];
                            string moduleType = Encoding.ASCII.GetString(_rpack.Bytes, index, MLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = moduleType;
                            index += MLen;
                            byte VLen = zigbee[index++];
                            string strVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, VLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = strVersion;
                            index += VLen;
                            // The signal byte is shown as a plain decimal number without a unit or
                            // sign.
                            byte DB = zigbee[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = DB.ToString();
                            // The location and serial fields are the last two, so the serial
                            // length byte must still be inside the payload.
                            byte LLen = zigbee[index++];
                            string locate = Encoding.ASCII.GetString(_rpack.Bytes, index, LLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = locate;
                            index += LLen;
                            byte SLen = zigbee[index++];
                            string SNCode = Encoding.ASCII.GetString(_rpack.Bytes, index, SLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = SNCode;

                            // Success shows for 1 second and errors for 2. The sleeping happens on
                            // a pool thread, so the reply handler itself is not delayed.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        // This tests the status byte again.
                        if (zigbee[0] == 0x00)// 不支持
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        // Any status other than 0x01 or 0x00 is shown as an error.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                // Bluetooth-name reply, with the same result-code and status-byte handling as
                // 0x64.
                case 0x66:// 07设置蓝牙名称
                    if (_rpack.Bytes is not null)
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
                            break;
                        }
                        byte[] zigbee = _rpack.Bytes;
                        int index = 0;
                        if (zigbee[index++] == 0x01) // 成功
                        {
                            // A single length-prefixed ASCII name follows the status byte and goes
                            // to row 0 of system config 9, with NUL bytes and spaces removed.
                            byte BLen = zigbee[index++];
                            string BluetoothName = Encoding.ASCII.GetString(_rpack.Bytes, index, BLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = BluetoothName;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        if (zigbee[0] == 0x00)// 不支持
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                // Reply to one of several sub-commands. Byte 5 says whether it is supported and
                // bytes 3..4 name the sub-command.
                case 0x67: // 09蓝牙信号强度（扫描周边蓝牙）
                    if (_rpack.Bytes is not null)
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
                            break;
                        }
                        byte[] useg = _rpack.Bytes;
                        // Here 0x00 means supported and 0x01 unsupported, the reverse of the
                        // status convention used by 0x64 and 0x66.
                        if (useg[5] == 0x00)// 支持
                        {
                            // Big-endian join: 0x0F and 0x04 give 0xF04.
                            int command = (useg[3] << 8) + useg[4];
                            switch (command)
                            {
                                case 0XF03: // 命令1
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0XF04://命令2
                                    // Byte 8 holds the signal strength as a positive magnitude. 0
                                    // is treated as a failed reading.
                                    if (useg[8] > 0)// 正常值
                                    {
                                        // The magnitude goes into row 1 of system config 10 with
                                        // "dbm*(-1)" appended, so 65 is shown as "65 dbm*(-1)",
                                        // meaning -65.
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = useg[8] + " dbm*(-1)";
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
                                // Same handling as 0xF04, but the result goes to system config 11
                                // and the error text is built from the SSID label.
                                case 0XF05:// 命令3
                                    if (useg[8] > 0)// 正常值
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = useg[8] + " dbm*(-1)";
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
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (useg[5] == 0x01)// 不支持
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
                            // Support byte values other than 0 and 1 are shown as errors.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Software version reply: the first 20 bytes as ASCII with NUL padding and spaces
                // removed. Shorter replies are ignored.
                case 0xc1://获取版本
                    if (_rpack.Bytes is not null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string strVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = strVersion;
                    }
                    break;
                // Reply with two text blocks: the first 20 characters go to BMSInfo and the
                // following characters to PACKInfo.
                case 0xc2:
                    if (_rpack.Bytes is not null && _rpack.Bytes.Length >= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen / 2 is used as the character count. With InfoLen 80, len is 40,
                        // and characters 20..39 form the PACKInfo text.
                        int len = _rpack.InfoLen / 2;
                        bool chk = false;
                        int chklen = (len - 20);
                        byte[] buff = new byte[chklen];
                        string cmd = string.Empty;
                        string end = string.Empty;
                        // Characters are taken one at a time with Substring. Positions 0..19 build
                        // cmd and positions 20 and up build end, so Bytes must hold at least len
                        // characters.
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                cmd = cmd += str;
                            }
                            else
                            {
                                chk = true;
                                if (i - 20 < chklen)
                                {
                                    string str1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    end = end += str1;
                                }
                            }
                        }
                        cmd = cmd.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when len exceeds 20. Otherwise only BMSInfo
                        // changes.
                        if (chk)
                        {
                            end = end.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = end;
                        }
                        BmsInstance.BMSInfo = cmd;
                    }
                    break;
                // One stored history record per reply, appended to BoardData. An empty payload or
                // a missing one ends reading by clearing IsReadBoardRecords, presumably the signal
                // to stop requesting more.
                case 0xa1:// 获取数据库 单一
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A zero-length payload means there are no more records.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] data = _rpack.Bytes;
                            SinglePackData packData = new SinglePackData();
                            packData.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string dTime = string.Empty;
                            // Six timestamp bytes: year offset from 2000, then month, day, hour,
                            // minute and second. Unlike 0xb1 they are not zero-padded, so month 3
                            // prints as "3", not "03".
                            dTime += (data[index++] + 2000).ToString();
                            dTime += "-";
                            dTime += data[index++].ToString();
                            dTime += "-";
                            dTime += data[index++].ToString();
                            dTime += " ";
                            dTime += data[index++].ToString();
                            dTime += ":";
                            dTime += data[index++].ToString();
                            dTime += ":";
                            dTime += data[index++].ToString();
                            packData.DataTime = dTime;
                            // Index is 1-based and comes from the BoardData count at parse time.
                            // The add itself runs later on the UI thread.
                            packData.Index = BmsInstance.BoardData.Count() + 1;
                            #region  单体数据
                            // A count byte is followed by that many 16-bit big-endian cell
                            // voltages. The same pattern repeats for temperatures.
                            int n = data[index++];
                            for (int i = 0; i < n; i++)
                            {
                                packData.SingleBMSVoltages.Add((ushort)((data[index++] << 8) + data[index++]));
                            }
                            #endregion

                            #region 温度数据
                            int t = data[index++];
                            for (int i = 0; i < t; i++)
                            {
                                // The ushort cast keeps the raw value unsigned before the 2730
                                // offset is removed: 2980 gives 25.0 °C.
                                double temp = ((ushort)((data[index++] << 8) + data[index++]) - 2730) / 10d;/*产品要求，此处必须强制转换为ushort，否则会出现赋值错误*/
                                packData.Temperatures.Add(temp);
                            }
                            #endregion

                            // Current is cast to short, so it is signed: 0xFF, 0x9C gives -100,
                            // which is -1.00. Total voltage is unsigned and divided by 1000.
                            packData.Current = (short)((data[index++] << 8) + data[index++]) / 100d;
                            packData.TotalVoltage = (UInt16)((data[index++] << 8) + data[index++]) / 1000d;
                            // Both capacities are multiplied by 10, so raw 1000 becomes 10000.
                            packData.RemainingCapacity = (UInt16)((data[index++] << 8) + data[index++]) * 10;
                            packData.FullCapacity = (UInt16)((data[index++] << 8) + data[index++]) * 10;
                            // SOC is computed here rather than read, rounded to a whole percent
                            // and clamped to 0..100. For example, 7500 of 10000 gives 75.
                            double soc = Math.Round(packData.RemainingCapacity / packData.FullCapacity * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            packData.SOC = soc;
                            byte state1 = data[index++];
                            byte state2 = data[index++];
                            byte state3 = data[index++];
                            byte state4 = data[index++];
                            byte state5 = data[index++];
                            byte state6 = 0;
                            // A sixth status byte is optional. It is read only if at least one
                            // byte remains; otherwise 0 goes to GetProtectStr.
                            if (data.Count() >= index + 1)
                                state6 = data[index++];

                            #region 告警信息
                            // Cell count 0 makes Max throw on the empty list, and the catch below
                            // then stops reading.
                            packData.SingleMaxVoltage = packData.SingleBMSVoltages.Max();
                            packData.SingleMinVoltage = packData.SingleBMSVoltages.Min();
                            packData.SingleVoltageDiff = packData.SingleMaxVoltage - packData.SingleMinVoltage;
                            packData.ErrMsg = GetFaultStr(state3);
                            packData.ProtectMsg = GetProtectStr(state1, state2, state6);
                            packData.WarnningMsg = GetAlarmStr(state4, state5);
                            #endregion

                            // On the first record the column count is sent so the grid can create
                            // one column per cell and temperature. The flag is not set in this
                            // method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(packData.SingleBMSVoltages.Count(), packData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The add happens on the UI thread because BoardData is presumably
                            // bound there. ScrollLast1 then follows the newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(packData);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding failure, such as a truncated record, ends the reading
                            // run instead of skipping one record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the reading run.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // Board clock reply with six bytes in the same order as the 0xa1 timestamp.
                case 0xb1://获取时间
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] times = _rpack.Bytes;
                        string time = string.Empty;
                        time += (times[0] + 2000);
                        time += "-";
                        // D2 pads to two digits, so month 3 becomes "03". The year is 2000 plus
                        // the first byte and is not padded.
                        time += times[1].ToString("D2");
                        time += "-";
                        time += times[2].ToString("D2");
                        time += " ";
                        time += times[3].ToString("D2");
                        time += ":";
                        time += times[4].ToString("D2");
                        time += ":";
                        time += times[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Write acknowledgement, step 1. Failure shows the error and clears ShowExecuting,
                // while success leaves ShowExecuting set for the steps that follow.
                case 0xD0:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is updated whatever num says, so a failed step still
                        // advances the displayed counter.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read-back of the first cell-voltage setting group. The board's result is
                // reported but does not stop the decoding below.
                case 0xD1:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        // Layout shared by D1, D3, D5 and D7: an enable byte, three 16-bit
                        // big-endian voltages (warning, protect, recovery), then one delay byte.
                        BmsInstance.FormCfg1[0].IsEnable = datas[index++] != 0;
                        ushort Warnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        // Voltages are in thousandths: 0x0E, 0x74 gives 3700, shown as "3.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(Warnning / 1000d, 3).ToString("F3"));
                        ushort Protect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(Protect / 1000d, 3).ToString("F3"));
                        ushort ProtectionRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(ProtectionRecovery / 1000d, 3).ToString("F3"));
                        byte ProtectionDelay = datas[index++];
                        // The delay byte is multiplied by 100: 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((ProtectionDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement, step 2.
                case 0xD2:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back for FormCfg1[1], with the same layout and scaling as 0xD1.
                case 0xD3:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[1].IsEnable = datas[index++] != 0;
                        ushort Warnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(Warnning / 1000d, 3).ToString("F3"));
                        ushort Protect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(Protect / 1000d, 3).ToString("F3"));
                        ushort ProtectionRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(ProtectionRecovery / 1000d, 3).ToString("F3"));
                        byte ProtectionDelay = datas[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((ProtectionDelay * 100).ToString());
                    }
                    break;

                // Write acknowledgement, step 4. Step 3 belongs to 0xD6, so steps follow send
                // order, not command order.
                case 0xD4:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back for FormCfg1[2] at step 4, same layout as 0xD1.
                case 0xD5:// 单体电压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[2].IsEnable = datas[index++] != 0;
                        ushort Warnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(Warnning / 1000d, 3).ToString("F3"));
                        ushort Protect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(Protect / 1000d, 3).ToString("F3"));
                        ushort ProtectionRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(ProtectionRecovery / 1000d, 3).ToString("F3"));
                        byte ProtectionDelay = datas[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((ProtectionDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement, step 3.
                case 0xD6: // 单体欠压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back for FormCfg1[3] at step 3, same layout as 0xD1.
                case 0xD7: // 单体欠压保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[3].IsEnable = datas[index++] != 0;
                        ushort Warnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(Warnning / 1000d, 3).ToString("F3"));
                        ushort Protect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(Protect / 1000d, 3).ToString("F3"));
                        ushort ProtectionRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(ProtectionRecovery / 1000d, 3).ToString("F3"));
                        byte ProtectionDelay = datas[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((ProtectionDelay * 100).ToString());
                    }
                    break;
                // Acknowledges the frame built by SetChargeOverCurrentParameters, step 5.
                case 0xD8:// 充电过流保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back of the charge-current pack, BmsCfgs[0], in the same six-byte layout
                // that SetChargeOverCurrentParameters sends.
                case 0xD9:// 充电过流保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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

                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = datas[index++] != 0;     // 使能与否
                        // Warning and protect are read unsigned and stored without scaling,
                        // matching the integer values the write method sends.
                        ushort warnningcurr = (ushort)((datas[index++] << 8) + datas[index++]);    // 保护值
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnningcurr);
                        ushort ctcurr = (ushort)((datas[index++] << 8) + datas[index++]);    // 保护值
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(ctcurr);
                        byte ctdelay = datas[index++]; // 延迟时间
                        // The delay is multiplied by 10 to undo the 0.1 applied on write: 50 is
                        // shown as 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(ctdelay * 10);
                    }
                    break;
                // Acknowledges the frame from SetDisChargeOverCurrent1Parameters, step 6.
                case 0xDA: // 放电过流1保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back of rows 0..2 and the enable flag of the discharge-current pack,
                // BmsCfgs[2].
                case 0xDB: // 放电过流1保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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

                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = datas[index++] != 0;     // 使能与否
                        // Discharge values are read as signed shorts and stored as magnitudes:
                        // 0xFF, 0x38 is -200 and is stored as 200. A raw 0x8000 (-32768) makes
                        // Math.Abs throw OverflowException.
                        short warnningcurr = (short)((datas[index++] << 8) + datas[index++]);    // 保护值
                        // SetValue gets the positive magnitude, so the UI row always shows a
                        // positive current whatever sign the board uses.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnningcurr));
                        short ctcurr = (short)((datas[index++] << 8) + datas[index++]);    // 保护值
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(ctcurr));
                        byte ctdelay = datas[index++]; // 延迟时间
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(ctdelay * 10);
                    }
                    break;
                // Write acknowledgement for the over-temperature group, step 9.
                case 0xDC: // 充放电过温保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back for two FormCfg2 entries from one frame: charge over-temperature in
                // [0] and discharge over-temperature in [2].
                case 0xDD: // 充放电过温保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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

                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        // 充电过温 放电过温
                        BmsInstance.FormCfg2[0].IsEnable = datas[index++] != 0;
                        // Temperatures are tenths of a kelvin, divided by 10 and then reduced by
                        // 273: raw 3230 gives 50.00, formatted with two decimals.
                        ushort chargeTemperatureOverTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeTemperatureOverTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort chargeTemperatureOverTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeTemperatureOverTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort chargeTemperatureOverTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeTemperatureOverTempProtectRecovery / 10d, 2) - 273).ToString("F2"));

                        // The frame has a single enable byte, so the discharge entry simply copies
                        // the charge entry's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort dischargeTemperatureOverTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeTemperatureOverTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort dischargeTemperatureOverTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeTemperatureOverTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort dischargeTemperatureOverTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeTemperatureOverTempProtectRecovery / 10d, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for the low-temperature group, step 10.
                case 0xDE: // 充放电低温保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back for charge low temperature in FormCfg2[1] and discharge low
                // temperature in [3], with the same kelvin conversion as 0xDD.
                case 0xDF: // 充放电低温保护参数
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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

                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[1].IsEnable = datas[index++] != 0;
                        ushort chargeTemperatureLowTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeTemperatureLowTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort chargeTemperatureLowTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeTemperatureLowTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort chargeTemperatureLowTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeTemperatureLowTempProtectRecovery / 10d, 2) - 273).ToString("F2"));

                        // As in 0xDD, one enable byte covers both entries, so [3] mirrors [1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort dischargeTemperatureLowTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeTemperatureLowTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort dischargeTemperatureLowTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeTemperatureLowTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort dischargeTemperatureLowTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeTemperatureLowTempProtectRecovery / 10d, 2) - 273).ToString("F2"));
                    }
                    break;
                // Acknowledges the frame from SetDisChargeOverCurrent2Parameters, step 7.
                case 0xE2:// 放电过流2保护
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back of rows 3 and 4 of the discharge-current pack. The payload carries no
                // enable byte.
                case 0xE3:// 放电过流2保护
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        // The stage-2 protect value is signed and shown as a magnitude. The delay
                        // byte is multiplied by 10, the inverse of the 0.1 in
                        // SetDisChargeOverCurrent2Parameters, so 50 shows as 500.
                        short ctcurr = (short)((datas[index++] << 8) + datas[index++]);    // 保护值
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ctcurr));
                        byte ctdelay = datas[index++]; // 延迟时间
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(ctdelay * 10);
                    }
                    break;
                // Write acknowledgement for the short-circuit delay, step 11.
                case 0xE4:// 短路保护延时
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back of the short-circuit delay, row 5 of the discharge-current pack.
                case 0xE5:// 短路保护延时
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        byte ctdelay = datas[index]; // 延迟时间
                        // One byte multiplied by 25: 4 becomes 100 and 20 becomes 500.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(ctdelay * 25);
                    }
                    break;
                // Write acknowledgement for the sleep voltage and delay, step 13.
                case 0xA8: // 单体休眠电压 休眠延时
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back at step 13. The two 16-bit values fill rows 2 and 3 of the
                // balance/sleep pack, BmsCfgs[3].
                case 0xA0: // 单体休眠电压 休眠延时
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        ushort battery_Capacity = (ushort)((datas[index++] << 8) + datas[index++]);
                        // The first value is divided by 1000, so 3000 shows as 3.0. The second is
                        // stored unscaled.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(battery_Capacity / 1000d);
                        ushort Cycle_Capacity = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(Cycle_Capacity);


                    }
                    break;
                // Write acknowledgement for the balance start settings, step 12.
                case 0xB5: // 均衡开启电压 均衡开启压差
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back at step 12, filling rows 0 and 1 of BmsCfgs[3].
                case 0xB6: // 均衡开启电压 均衡开启压差
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        ushort chargerInitVoltage = (ushort)((datas[index++] << 8) + datas[index++]);
                        // The start voltage is in thousandths (3400 shows as 3.4), while the
                        // difference value is stored as raw.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(chargerInitVoltage / 1000d);
                        ushort rechargeMinVoltage = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(rechargeMinVoltage);
                    }
                    break;

                // Write acknowledgement for the battery-parameter pack, step 8.
                case 0xAE: // 截止电压 截止电流 低电量告警
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back of the battery-parameter pack, BmsCfgs[1]: two 16-bit values and one
                // byte.
                case 0xAF:// 截止电压 截止电流 低电量告警
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;

                        ushort voltage = (ushort)((datas[index++] << 8) + datas[index++]);
                        // Row 0 is divided by 1000 (48000 shows as 48.0). Row 1 stays raw. Row 2
                        // is a single byte, so it can only be 0..255.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(voltage / 1000d);
                        ushort current = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(current);
                        byte capacity = datas[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(capacity);
                    }
                    break;
                // Write acknowledgement for the load-temperature settings, step 14.
                case 0xE0: // 负载检测配置
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                // Read-back at step 14: enable byte plus warning, protect and recovery
                // temperatures for FormCfg2[4].
                case 0xE1: // 负载检测配置
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)// 命令执行失败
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
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = datas[index++] != 0;
                        ushort LoadTemperatureOverTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(LoadTemperatureOverTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort LoadTemperatureOverTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(LoadTemperatureOverTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort LoadTemperatureOverTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(LoadTemperatureOverTempProtectRecovery / 10d, 2) - 273).ToString("F2"));
                    }
                    break;

                // Final write acknowledgement. ShowExecuting is cleared here even on success, and
                // ReadStatu is emptied to end the progress display.
                case 0xE6:
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Unlike the earlier steps, ShowExecuting is cleared directly rather than
                        // inside the failure task.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)// 命令执行失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read-back. It clears progress like 0xE6 and fills FormCfg2[6] and [5] from
                // one frame.
                case 0xE7:
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)// 命令执行失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = datas[index++] != 0;
                        ushort TemperatureOverTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(TemperatureOverTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort TemperatureOverTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(TemperatureOverTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort TemperatureOverTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(TemperatureOverTempProtectRecovery / 10d, 2) - 273).ToString("F2"));

                        // As in the other two-entry temperature frames, [5] reuses the single
                        // enable flag read for [6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort LowTemperatureOverTempWarnning = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(LowTemperatureOverTempWarnning / 10d, 2) - 273).ToString("F2"));
                        ushort LowTemperatureOverTempProtect = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(LowTemperatureOverTempProtect / 10d, 2) - 273).ToString("F2"));
                        ushort LowTemperatureOverTempProtectRecovery = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(LowTemperatureOverTempProtectRecovery / 10d, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three 16-bit values, each multiplied by 10, go to rows 0..2 of system config 5:
                // raw 250 becomes 2500.
                case 0xA6: //充电过压保护告警25
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        ushort w = (ushort)((datas[index++] << 8) + datas[index++]);
                        // Unlike BmsCfgs rows, SystemCfgs rows take a plain SetValue assignment
                        // rather than a method call.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = w * 10;
                        ushort p = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = p * 10;
                        ushort r = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = r * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unscaled 16-bit value goes to row 0 of system config 3, followed by the
                // success notice.
                case 0xED:// SOP管理板拓展
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        ushort opt = (ushort)((datas[index++] << 8) + datas[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = opt;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol-selection reply: CAN protocol, RS-485 protocol and mode, one byte each.
                case 0xEB:// 查询协议
                    {
                        if (_rpack.Bytes is not null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] datas = _rpack.Bytes;
                            int index = 0;
                            // Exactly three bytes are required. Any other length sets all three to
                            // -1, so the settings view can tell an unreadable reply from a real
                            // value of 0.
                            if (datas.Length==3)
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
                    }
                // Upgrade-related reply. It is judged only when num is 0 and the payload is longer
                // than 25 bytes and starts with 0xE5; every other reply of this code leaves the
                // notices unchanged.
                case 0xff: // 升级
                    if (_rpack.Bytes is not null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                byte[] dj = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) is compared byte for byte with the fixed table. A full
                                // match shows success and any difference shows the error notice.
                                if (bytes.Take(25).SequenceEqual(dj))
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
                // Any command without its own branch only reports its result code, and status is
                // restored whichever way it went.
                default:
                    #region 获取其他命令的执行结果
                    if (_rpack.Bytes is not null)
                    {
                        // Non-zero num shows the error notice for 2 seconds, and zero shows
                        // success for 1 second.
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
                    #endregion
                    break;
            }
        }
        #endregion
    }
}
