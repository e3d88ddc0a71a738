/*
 * Serial protocol handler for one BMS variant: it builds the settings page model, encodes three
 * over-current write commands, and decodes reply frames into the shared BMS instance.
 * GenSettingPack defines the editable packs; the Set methods read the user's NewValue strings from
 * BmsInstance.BmsCfgs, pack them big-endian into a payload and hand it to GenCommand with the
 * device address. AnalyseData switches on the reply command code and scales raw bytes into
 * monitoring data, alarm states, version strings, history records and configuration fields. It
 * also drives the ShowSuccess, ShowErr, ShowExecuting and ReadStatu flags that report each step,
 * rebuilding cell, temperature and history lists through the UI dispatcher.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Math;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 协议V1.0
    /// </summary>
    public class OT031_XH_UART_HS001_V10 : TALREBEX_232_BP_V21
    {
        #region 构造函数

        /// <summary>
        /// 协议V1.0
        /// </summary>
        /// <param name="bms"></param>
        public OT031_XH_UART_HS001_V10(BMS bms) : base(bms)
        {
            // Three identity values are set before the instance registers itself, so the protocol
            // is fully identified by the time it appears in BmsInstance.Protocols.
            ProtocolSerial = 0x39;
            ProtocolVersion = 0x10;
            CustomSerial = 0x00;
            // Registration is guarded by Contains, so constructing this object adds it to the
            // BMS's protocol list only if the collection's equality check does not already find it
            // there.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        #endregion

        #region 数据方法

        /// <summary>
        /// 生成BMS设置包集合
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // A new collection is built on every call. The positions of the four packs, fixed by
            // the Add calls at the end, match the BmsCfgs indexes used by the writers and reply
            // cases below: 0 charge, 1 battery parameters, 2 discharge, 3 balance and sleep.
            ObservableCollection<BMSSettingPack> Packs = new ObservableCollection<BMSSettingPack>();

            // Three entries, in the order the 0xD8 writer and 0xD9 reader use them: warning
            // current, protection current, then the delay, whose label gets a seconds suffix and
            // whose value travels divided by ten.
            BMSSettingPack ChargeOverCurrentPack = new BMSSettingPack
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrent"),
                IsEnable = true,
                Configs =
                {
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentWarnning"), 0, 1, 300, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ChargeCurrentProtect"), 0, 1, 300, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ChargeCurrentProtectDelay")+"(S)", 0,500, 2550, true)
                }
            };

            // CanSetEnable is false, so this pack carries values without its own enable switch;
            // the 0xAF reply fills its three entries as word divided by 1000, raw word and raw
            // byte, in that order.
            BMSSettingPack BatteryParameterPack = new BMSSettingPack
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BatteryParameter"),
                IsEnable = true,
                CanSetEnable = false,
                Configs =
                {
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Voltage"), 0, 20, 65),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_Cut_Off_Current"), 0, 500, 5000, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_LowWarnning"), 0, 0, 100, true)
                }
            };

            // Six entries at fixed positions: 0 to 2 are written by 0xDA and read by 0xDB, 3 and 4
            // are written by 0xE2 and read by 0xE3, and 5 is read by 0xE5 as a byte multiplied by
            // 25.
            BMSSettingPack DisChargeOverCurrentPack = new BMSSettingPack
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrent"),
                IsEnable = true,
                Configs =
                {
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentWarnning"), 0, 1, 300, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect1"), 0, 1, 300, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay")+"1(S)", 0,500, 2550, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_DisChargeCurrentProtect2"), 0, 5, 500, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("DisChargeCurrentProtectDelay")+"2(S)", 0,100, 2000, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_ShortCircleProtectDelay"), 0, 100, 500,true)
                }
            };

            // Four entries, none with an enable switch: 0xB6 fills positions 0 and 1 and 0xA0
            // fills 2 and 3, with the two voltage entries read as a word divided by 1000.
            BMSSettingPack BalancedSleepVoltageSettingPack = new BMSSettingPack
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedSleepVoltageSetting"),
                IsEnable = true,
                CanSetEnable = false,
                Configs =
                {
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltage"), 0, 3.3, 4.5),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_BalancedStartUpVoltageDiff"), 0, 20, 500, true),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepVoltage"), 0, 2, 4),
                    new BMSConfig(BmsInstance.CheckRange, ResourceManager.Current.GetStringResourceByKey("ParaConfig_SingleSleepDelay"), 0, 1, 120, true)
                }
            };

            // The add order defines the indexes, so moving any of these four lines shifts every
            // BmsCfgs[n] reference in the Set methods and the reply cases.
            Packs.Add(ChargeOverCurrentPack);
            Packs.Add(BatteryParameterPack);
            Packs.Add(DisChargeOverCurrentPack);
            Packs.Add(BalancedSleepVoltageSettingPack);
            return Packs;
        }

        /// <summary>
        /// 设置充电过流参数
        /// </summary>
        /// <param name="Instance">provides an BMS instance</param>
        /// <returns>返回一个指令数组</returns>
        public override SendPack SetChargeOverCurrentParameters(BMS Instance)
        {
            // Encodes the charge over-current settings as a six-byte payload for command 0xD8:
            // enable byte, warning current as a big-endian word, protection current as a
            // big-endian word, then the delay divided by ten. The 0xD9 reply decodes the same
            // layout back into BmsCfgs[0].
            SendPack pack = new SendPack();
            byte cmd = 0xD8;
            byte[] data = new byte[6];
            // The enable byte is 1 or 0 from the pack's IsEnable; the 0xD9 reader treats any
            // nonzero byte as enabled.
            data[0] = (byte)(Instance.BmsCfgs[0].IsEnable ? 0x01 : 0x00);
            // Each NewValue string is parsed as a double and truncated to int before splitting, so
            // 12.9 is sent as 12; a non-numeric string makes double.Parse throw out of this
            // method. High byte first: 300 is 0x012C, giving 0x01 here and 0x2C in the next byte.
            data[1] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue) >> 8);
            data[2] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[0].NewValue));
            // Protection current uses the same two-byte split; the byte casts keep only the low
            // eight bits of each part, so the pair carries values in 0..65535.
            data[3] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue) >> 8);
            data[4] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[1].NewValue));
            // The delay is divided by ten before being truncated to one byte: 2550 becomes 255,
            // the largest value a byte holds, and 500 becomes 50. 0xD9 multiplies by ten on the
            // way back, so an entered 1234 is sent as 123 and reads back as 1230.
            data[5] = (byte)(int)(double.Parse(Instance.BmsCfgs[0].Configs[2].NewValue) / 10);
            // GenCommand, from the base class, frames the payload with the BMS address and command
            // code; the same command byte is also kept in SendPack.Cmd beside the framed bytes.
            byte[] command = GenCommand(data, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 设置放电过流1参数
        /// </summary>
        /// <param name="Instance">provides an BMS instance</param>
        /// <returns>返回一个指令数组</returns>
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS Instance)
        {
            // Same six-byte layout as the 0xD8 writer, but taken from the discharge pack at
            // BmsCfgs[2], entries 0 to 2, under command 0xDA. The 0xDB reply reads the two
            // currents back as signed words and stores their absolute values.
            SendPack pack = new SendPack();
            byte cmd = 0xDA;
            byte[] data = new byte[6];
            // Index 2 is the discharge pack, the third one GenSettingPack adds; its single enable
            // flag is sent only with this first stage.
            data[0] = (byte)(Instance.BmsCfgs[2].IsEnable ? 0x01 : 0x00);
            data[1] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue) >> 8);
            data[2] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[0].NewValue));
            data[3] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue) >> 8);
            data[4] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[1].NewValue));
            // Example: a delay of 800 travels as 80, and 0xDB restores it as 800.
            data[5] = (byte)(int)(double.Parse(Instance.BmsCfgs[2].Configs[2].NewValue) / 10);
            byte[] command = GenCommand(data, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 设置放电过流2参数
        /// </summary>
        /// <param name="Instance">provides an BMS instance</param>
        /// <returns>返回一个指令数组</returns>
        public override SendPack SetDisChargeOverCurrent2Parameters(BMS Instance)
        {
            // Command 0xE2 carries the second discharge stage as a three-byte payload: the
            // protection current from Configs[3] as a big-endian word and the delay from
            // Configs[4]. No enable byte is included, and 0xE3 reads the same two fields back.
            SendPack pack = new SendPack();
            byte cmd = 0xE2;
            byte[] data = new byte[3];
            // Example: a current of 450 is 0x01C2, giving 0x01 here and 0xC2 in the next byte.
            data[0] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue) >> 8);
            data[1] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[3].NewValue));
            // The delay travels in units of 10, as in 0xD8. For example, 1500 is sent as 150.
            data[2] = (byte)(int)(double.Parse(Instance.BmsCfgs[2].Configs[4].NewValue) / 10);
            // The framed command and its code are returned together, as in the other two writers.
            byte[] command = GenCommand(data, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        #endregion

        #region 数据解析

        /// <summary>
        /// 协议处理程序
        /// </summary>
        /// <param name="_rpack">解包完成的一帧数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatches on the reply's command code. Most cases first require a non-null payload,
            // call GlobalMaster.RestoreStatus and treat a nonzero num as an error reply. The read
            // cases walk the payload with an index n that advances one byte per read, so the order
            // of the statements below is the wire order of the fields.
            byte FrameTypeErr = _rpack.cmd;

            switch (FrameTypeErr)
            {
                // num 0x09 raises an error notice; any other num flashes ShowSuccess. Both paths
                // call RestoreStatus first, and this case does not look at the payload.
                case 0x63:
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show works with UI elements, so it is queued through the
                        // dispatcher; CheckBeginInvokeOnUI runs it at once when already on the UI
                        // thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flash runs as a pool task, so Thread.Sleep blocks that task and not
                        // the caller. ShowSuccess stays true for about one second and is then
                        // reset; the same pattern recurs below, with two seconds for ShowErr.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case 0x00:
                    // Only payloads of at least 20 bytes are accepted. The whole payload, not just
                    // its first 20 bytes, is decoded as ASCII with NUL and space characters
                    // removed, so "AB 1" followed by NUL bytes becomes "AB1". Shorter or null
                    // payloads leave OldProtocol and the status untouched.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string oldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = oldProtocol;
                    }
                    break;

                // The first payload byte goes to InitPACKS. Then, on the shared TaskManager, the
                // communication counter for the pack selected in SerialConnectViewModel is reset
                // to zero and Analysed is set. RestoreStatus is not called in this case, and a
                // non-null but empty payload throws on Bytes[0].
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        byte PackNo = BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
                        taskManager.communication[PackNo] = 0;
                        taskManager.Analysed = true;
                    }
                    break;

                // Analog data for the selected pack. The frame passes two checks before anything
                // is shown: it must parse into a first pack, and the sum of its cell voltages must
                // fit the reported total.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the frame address and InfoLen. A
                        // result without a first pack is counted in TaskManager.errIndex and the
                        // frame is dropped, with a log line only when SysConfig.Log is on.
                        PACKAnalog pack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (pack == null || pack.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        //检查总电压
                        double r = 0;
                        // CurrentAdr is set before the voltage check, so it changes even for a
                        // frame that the check then discards.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        // The cell voltages are summed and compared with the reported total; the
                        // frame is kept only when the sum lies within 80% to 120% of it. Example:
                        // a total of 52000 gives a window of 41600 to 62400, so sixteen cells of
                        // 3250 (sum 52000) pass while half of them read as zero (sum 26000) fail.
                        foreach (double item in pack.packs[0].SingleBatteryVoltages)
                        {
                            r = r +item;
                        }
                        // With a reported total of zero both bounds are zero, so the frame passes
                        // only if every cell also reads zero.
                        if (r < pack.packs[0].PackAllVoltage * 0.8 || r > pack.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }

                        // Scaling: the total is divided by 1000 and currents by 100, so 52000
                        // becomes 52.0 and 1523 becomes 15.23. SelectPack is used as a 1-based
                        // index into MonitoringData, so a SelectPack of 0 throws here.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100.0;
                        // SOH, SOC, cycle count and both capacities are copied without scaling.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                        // The independent voltage and current use the same divisors as the pack
                        // total and pack current.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100.0;
                        // Cell work, including the maximum, minimum and difference below, runs
                        // only when the frame reports at least one cell, so those summaries keep
                        // their previous values otherwise.
                        if (pack.packs[0].BatteryNum > 0)
                        {
                            // The cell list is rebuilt on the UI thread through the dispatcher;
                            // the delegate reads SelectPack and pack when it runs, not when the
                            // frame arrived.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    // Alarm and balance flags are copied by position before Clear,
                                    // so the rebuild can carry over what the last 0x44 frame set.
                                    ObservableCollection<PACKData.AlarmEnum> oldAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> oldBalangced = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        oldAlarm.Add(item.Alarm);
                                        oldBalangced.Add(item.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                    for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                    {
                                        // Old flags are reused only when the old list had at least
                                        // BatteryNum entries; otherwise every cell starts with
                                        // alarm 0 and not balanced. Example: 16 old and 16 new
                                        // cells keep each flag at its index, while 15 old and 16
                                        // new reset all sixteen.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i], oldAlarm.Count < pack.packs[0].BatteryNum ? 0 : oldAlarm[i], oldBalangced.Count < pack.packs[0].BatteryNum ? false : oldBalangced[i], false));
                                    }
                                }
                                else
                                {
                                    // First fill for an empty list: each cell is numbered from 1
                                    // and created with only its voltage.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }
                            });

                            // These summaries are computed right away on the calling thread,
                            // outside the queued delegate, so they can be set before the rebuilt
                            // list appears.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Min();
                            // Array.IndexOf returns the first match, so ties go to the lowest
                            // cell, and +1 makes the result a 1-based cell number. Example:
                            // voltages 3.30, 3.35, 3.35 give a maximum of 3.35 at cell 2, a
                            // minimum of 3.30 at cell 1 and a difference of about 0.05.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // Temperatures are rebuilt only when the frame reports at least one
                        // sensor; otherwise the previous list stays as it is.
                        if (pack.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    // Alarms are copied by position before Clear so they can be
                                    // carried into the new list.
                                    ObservableCollection<PACKData.AlarmEnum> oldAlarm = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        oldAlarm.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                    {
                                        // The last two sensors get fixed names: with
                                        // TemperatureNum 6, indexes 0 to 3 become
                                        // TemperatureHeader 1 to 4, index 4 takes
                                        // MOSTemperatureHeader and index 5 ENVTemperatureHeader.
                                        // With a single sensor, index 0 equals TemperatureNum - 1
                                        // and takes the ENV name.
                                        if (i < pack.packs[0].TemperatureNum - 2)
                                        {
                                            // Raw values convert as (raw - 2730) * 0.1, rounded to
                                            // one decimal: 2980 becomes 25.0 and 2630 becomes
                                            // -10.0. An old alarm is kept for each index that the
                                            // old list still covers, unlike the cell rebuild,
                                            // which keeps all flags or none.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarm.Count ? oldAlarm[i] : 0));
                                        }
                                        else if (i == pack.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarm.Count ? oldAlarm[i] : 0));
                                        }
                                        else if (i == pack.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarm.Count ? oldAlarm[i] : 0));
                                        }
                                    }
                                }
                                else
                                {
                                    // First fill for an empty list: the same naming and conversion
                                    // as above, with each sensor created with no alarm value.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < pack.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == pack.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == pack.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData points at the selected pack's entry after the
                        // scalar updates; the queued list rebuilds change that same object later.
                        // RestoreStatus runs only after the frame has passed both checks.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    break;

                // Alarm and status frame for the selected pack. The whole case is inside a try, so
                // any exception from parsing or indexing is logged when enabled and counted in
                // errIndex instead of leaving AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms pack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pack == null || pack.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // VAlarm is taken directly from the pack voltage alarm field of the
                            // parsed frame.
                            BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded by BalancedStatus2Array,
                            // from the base class, into flags that are read by cell index below.
                            bool[] r = BalancedStatus2Array(new byte[] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                            // Cell alarms are applied only when the list built by 0x42 has exactly
                            // as many cells as this frame reports, so a 0x44 that arrives before
                            // any 0x42 changes no cell entries.
                            if (pack.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = r[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they land only when the
                            // sensor count from the last 0x42 matches this frame.
                            if (pack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Status bits: ProtectStates2 bit 0x80 sets FullyCharge; in
                            // InstructionsStates, 0x02 is charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin and 0x01 Limit. Example: InstructionsStates 0x26
                            // turns on charge MOS, discharge MOS and ACin.
                            BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01;
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 frame, not from this frame; a current of
                            // exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                            // The LED alarm bit 0x20 and the limit bit 0x10 of ControlStates are
                            // inverted, so a set bit means disabled; the beep bit 0x01 is used as
                            // it stands.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pack.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((pack.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning texts are built per pack and then
                            // copied into the Current properties for the selected pack. The fault
                            // text receives ErrStates and ErrStates2 here, while the history case
                            // passes 0 as the second byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2, pack.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus works as a one-shot: the first 0x44 handled while it
                            // is set writes the inverted ControlStates bit 0x08 into that system
                            // config and clears the flag, so later frames leave the config alone
                            // until DefaultStatus is set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.packs[0].ControlStates & 0x08)== 0x08);
                                DefaultStatus = false;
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
                    break;

                // Needs at least 20 payload bytes: only the first 20 are decoded, and
                // Encoding.GetString throws on a shorter array. NUL and space characters are
                // removed before the text is stored.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string versionSoftware = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = versionSoftware;
                    }
                    break;

                // The last 10 bytes hold the hardware version and everything before them the
                // software version: a 30-byte payload splits into bytes 0 to 19 and 20 to 29. A
                // payload shorter than 10 bytes gives a negative length, and GetString throws.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int len = _rpack.Bytes.Length - 10;
                        string versionPACEsoftware = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = versionPACEsoftware;
                        string versionHardware = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = versionHardware;
                    }
                    break;

                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the character count. The first 20 characters
                        // form the BMS info and any characters from index 20 on form the pack
                        // info. Example: InfoLen 80 gives 40 characters split 20 and 20, while
                        // InfoLen 40 gives 20 characters, so hasPackInfo stays false and PACKInfo
                        // keeps its previous value.
                        int infoLength = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = infoLength - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < infoLength; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded and one character taken at position
                                // i, so the payload must hold at least infoLength bytes or
                                // Substring throws.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }
                        // Both texts have NUL and space characters removed; BMSInfo is always
                        // written, PACKInfo only when characters past index 19 existed.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;

                // One history record per frame. An empty payload ends the read by clearing
                // IsReadBoardRecords, and a null payload does the same in the else branch below.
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
                            // Wire order: six timestamp bytes, a cell count followed by that many
                            // big-endian words, a temperature count followed by its words, signed
                            // current, total voltage, remaining and full capacity words, five
                            // status bytes, and an optional command byte.
                            byte[] ctx = _rpack.Bytes;
                            SinglePackData pack = new SinglePackData();
                            pack.PackNo = 1;
                            int n = 0;
                            string time = string.Empty;
                            // The first byte is added to 2000; the other five fields are printed
                            // without zero padding, so month 3 prints as "3", unlike the 0xB1
                            // time, which pads to two digits.
                            time += (ctx[n++] + 2000).ToString();
                            time += "-";
                            time += ctx[n++].ToString();
                            time += "-";
                            time += ctx[n++].ToString();
                            time += " ";
                            time += ctx[n++].ToString();
                            time += ":";
                            time += ctx[n++].ToString();
                            time += ":";
                            time += ctx[n++].ToString();
                            pack.DataTime = time;

                            // The record number is BoardData's count at this moment plus one, so
                            // the first record in an empty list is 1.
                            pack.Index = BmsInstance.BoardData.Count() + 1;

                            int VoltageCount = ctx[n++];
                            for (int i = 0; i < VoltageCount; i++)
                            {
                                // Each word is read high byte first, and the two n++ reads run
                                // left to right, so bytes 0x0C 0xE4 give 3300. Cell voltages are
                                // stored unscaled.
                                double vol = (ushort)((ctx[n++] << 8) + ctx[n++]);
                                pack.SingleBMSVoltages.Add(vol);
                            }
                            int TemperatureCount = ctx[n++];
                            for (int i = 0; i < TemperatureCount; i++)
                            {
                                // Temperatures use (raw - 2730) / 10.0, so 2980 becomes 25.0.
                                double tmp = ((ushort)((ctx[n++] << 8) + ctx[n++]) - 2730) / 10.0;
                                pack.Temperatures.Add(tmp);
                            }
                            // Current is cast to short so a set top bit makes it negative: 0xFA
                            // 0x24 is -1500 and becomes -15.0. Total voltage is divided by 1000,
                            // so 0xCB 0x20 (52000) becomes 52.0.
                            pack.Current = (double)((short)((ctx[n++] << 8) + ctx[n++])) / 100.0;
                            pack.TotalVoltage = (double)((ushort)((ctx[n++] << 8) + ctx[n++])) / 1000.0;
                            // Both capacities are multiplied by ten: a word of 500 stores 5000.
                            pack.RemainingCapacity = (ushort)((ctx[n++] << 8) + ctx[n++]) * 10;
                            pack.FullCapacity = (ushort)((ctx[n++] << 8) + ctx[n++]) * 10;
                            // SOC is recomputed from the two capacities rather than read from the
                            // frame, rounded to a whole number and clamped to 0..100.
                            double soc = Math.Round(pack.RemainingCapacity / pack.FullCapacity * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            pack.SOC = soc;

                            // Five status bytes follow in this order; only the first of the two
                            // fault bytes exists in this record, so the fault text is built with 0
                            // as its second byte.
                            byte ProtectState = ctx[n++];
                            byte ProtectState2 = ctx[n++];
                            byte ErrorState = ctx[n++];
                            byte AlarmState = ctx[n++];
                            byte AlarmState2 = ctx[n++];
                            byte CMD = 0;
                            // The command byte is read only if the payload still has a byte left
                            // after the status bytes; otherwise 0 is passed to GetProtectStr.
                            if (ctx.Count() >= n + 1)
                            {
                                CMD = ctx[n++];
                            }

                            // Max and Min throw on an empty sequence, so a record reporting zero
                            // cells ends in the catch block, which stops the history read.
                            pack.SingleMaxVoltage = pack.SingleBMSVoltages.Max();
                            pack.SingleMinVoltage = pack.SingleBMSVoltages.Min();
                            pack.SingleVoltageDiff = pack.SingleMaxVoltage - pack.SingleMinVoltage;
                            pack.ErrMsg = GetFaultStr(ErrorState, 0);
                            pack.ProtectMsg = GetProtectStr(ProtectState, ProtectState2, CMD);
                            pack.WarnningMsg = GetAlarmStr(AlarmState, AlarmState2);

                            // While isGenedSaveRecordsCloumn is false, a message asks for grid
                            // columns sized to this record's cell and temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(pack.SingleBMSVoltages.Count(), pack.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The fully built record is added on the UI thread, followed by a
                            // message that asks the view to scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(pack);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any read past the end of the payload or other error stops the
                            // history read instead of leaving AnalyseData.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BootStrapper.Resolve<TaskManager>();
                        // A null payload also ends the history read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                // Same six-byte timestamp layout as 0xA1, but each field after the year is padded
                // to two digits, so 5 prints as "05"; the stored time is followed by a success
                // flash.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tx = _rpack.Bytes;
                        string time = string.Empty;
                        time += (tx[0] + 2000).ToString();
                        time += "-";
                        time += tx[1].ToString("D2");
                        time += "-";
                        time += tx[2].ToString("D2");
                        time += " ";
                        time += tx[3].ToString("D2");
                        time += ":";
                        time += tx[4].ToString("D2");
                        time += ":";
                        time += tx[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                // Write acknowledgements in the fifteen-step parameter sequence set ReadStatu to
                // the localized writing text plus their step, here 1/15. Steps do not follow code
                // order: 0xD6/0xD7 is step 3, 0xD4/0xD5 step 4, and the 0xA8 write pairs with the
                // 0xA0 read at step 13.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // num carries the reply status: only 0x00 counts as success, and the step
                        // text is updated either way. On error, ShowExecuting is cleared and
                        // ShowErr flashes for two seconds.
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;

                // Read reply for FormCfg1[0]: enable byte, then warning, protection and recovery
                // words each divided by 1000 and shown with three decimals, then one delay byte
                // multiplied by 100. Example: 0x0E 0x10 is 3600 and shows as "3.600"; a delay byte
                // of 5 shows as "500".
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        // Any nonzero enable byte counts as enabled; the same rule applies in
                        // every read case below.
                        BmsInstance.FormCfg1[0].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Round(Hex1 / 1000.0, 3).ToString("F3"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Round(Hex2 / 1000.0, 3).ToString("F3"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Round(Hex3 / 1000.0, 3).ToString("F3"));
                        byte Hex4 = tmp[n++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((Hex4 * 100).ToString());
                    }
                    break;

                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;

                // Step 2 read: same layout and scaling as 0xD1, written into FormCfg1[1].
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[1].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Round(Hex1 / 1000.0, 3).ToString("F3"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Round(Hex2 / 1000.0, 3).ToString("F3"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Round(Hex3 / 1000.0, 3).ToString("F3"));
                        byte Hex4 = tmp[n++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((Hex4 * 100).ToString());
                    }
                    break;

                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;

                // Step 4 read: same layout and scaling as 0xD1, written into FormCfg1[2].
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[2].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Round(Hex1 / 1000.0, 3).ToString("F3"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Round(Hex2 / 1000.0, 3).ToString("F3"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Round(Hex3 / 1000.0, 3).ToString("F3"));
                        byte Hex4 = tmp[n++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((Hex4 * 100).ToString());
                    }
                    break;

                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;

                // Step 3 read: same layout and scaling as 0xD1, written into FormCfg1[3].
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[3].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Round(Hex1 / 1000.0, 3).ToString("F3"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Round(Hex2 / 1000.0, 3).ToString("F3"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Round(Hex3 / 1000.0, 3).ToString("F3"));
                        byte Hex4 = tmp[n++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((Hex4 * 100).ToString());
                    }
                    break;

                // Acknowledges the write built by SetChargeOverCurrentParameters; it reports step
                // 5.
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;

                // Read reply for the charge pack, the reverse of SetChargeOverCurrentParameters:
                // enable byte, two unsigned words stored unchanged, and a delay byte multiplied by
                // ten, so 150 becomes 1500.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Hex1);
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Hex2);
                        byte Hex3 = tmp[n++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Hex3 * 10);
                    }
                    break;

                // Acknowledges the write built by SetDisChargeOverCurrent1Parameters; it reports
                // step 6.
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;

                // Reverse of SetDisChargeOverCurrent1Parameters, except that the two current words
                // are read as signed and passed through Abs: 0xFF 0x9C is -100 and is stored as
                // 100, so the sign on the wire does not reach the settings page.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = tmp[n++] == 0 ? false : true;
                        short Hex1 = (short)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Abs(Hex1));
                        short Hex2 = (short)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Abs(Hex2));
                        byte Hex3 = tmp[n++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Hex3 * 10);
                    }
                    break;

                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;

                // Temperature thresholds: each word is divided by 10, rounded to two places and
                // reduced by 273, then shown with two decimals, so 3231 gives 323.1 - 273 =
                // "50.10". The first three words go to FormCfg2[0] and the next three to
                // FormCfg2[2].
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[0].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Round(Hex1 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Round(Hex2 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Round(Hex3 / 10.0, 2) - 273).ToString("F2"));

                        // Only one enable byte is sent, so FormCfg2[2] takes the flag just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort Hex4 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Round(Hex4 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex5 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Round(Hex5 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex6 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Round(Hex6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;

                // Step 10 read with the same threshold conversion as 0xDD: the first three words
                // fill FormCfg2[1], the next three FormCfg2[3], which copies [1]'s enable flag.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[1].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Round(Hex1 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Round(Hex2 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Round(Hex3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort Hex4 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Round(Hex4 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex5 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Round(Hex5 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex6 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Round(Hex6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Acknowledges the write built by SetDisChargeOverCurrent2Parameters; it reports
                // step 7.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;

                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        // The current word is read as signed and stored through Abs, as in 0xDB:
                        // 0xFF 0x38 is -200 and is stored as 200.
                        short Hex1 = (short)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Abs(Hex1));
                        byte Hex2 = tmp[n++];
                        // The delay byte is in units of 10, the inverse of the division in
                        // SetDisChargeOverCurrent2Parameters. For example, 150 becomes 1500.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Hex2 * 10);
                    }
                    break;

                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;

                // Step 11 read: one byte multiplied by 25 goes into discharge Configs[5], so 4
                // becomes 100.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        byte Hex1 = tmp[n++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Hex1 * 25);
                    }
                    break;

                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;

                // Step 13 read: the first word divided by 1000 goes into Configs[2] of the balance
                // pack and the second word, unchanged, into Configs[3]. Example: 0x0B 0xB8 is 3000
                // and becomes 3.0.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Hex1 / 1000.0);
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(Hex2);
                    }
                    break;

                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;

                // Step 12 read fills Configs[0] and Configs[1] of the same balance pack with the
                // same scaling as 0xA0: a word of 3400 gives 3.4.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Hex1 / 1000.0);
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(Hex2);
                    }
                    break;

                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;

                // Step 8 read into the battery parameter pack: a word divided by 1000, a raw word,
                // then a raw byte. Example: 0xBB 0x80 is 48000 and gives 48.0.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(Hex1 / 1000.0);
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(Hex2);
                        byte Hex3 = tmp[n++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Hex3);
                    }
                    break;

                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;

                // Step 14 read: one enable byte and three threshold words converted as in 0xDD,
                // all into FormCfg2[4]; no second group follows.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg2[4].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Round(Hex1 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Round(Hex2 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Round(Hex3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Final write step: ShowExecuting is cleared at once and ReadStatu emptied, ending
                // the progress text whether or not num reports an error.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;

                // Final read step. The groups come in the reverse order of 0xDD: the first three
                // words land in FormCfg2[6] and the next three in FormCfg2[5], which copies [6]'s
                // enable flag.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        // Thresholds use the same divide by 10, round and subtract 273 conversion
                        // as the other temperature reads.
                        BmsInstance.FormCfg2[6].IsEnable = tmp[n++] == 0 ? false : true;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Round(Hex1 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Round(Hex2 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Round(Hex3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort Hex4 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Round(Hex4 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex5 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Round(Hex5 / 10.0, 2) - 273).ToString("F2"));
                        ushort Hex6 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Round(Hex6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Three words, each multiplied by 10, are assigned to the SetValue property of the
                // SystemCfgs[5] entries, unlike the BmsCfgs entries, whose SetValue is a method.
                // Example: 0x01 0xF4 is 500 and stores 5000.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = Hex1 * 10;
                        ushort Hex2 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = Hex2 * 10;
                        ushort Hex3 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = Hex3 * 10;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                // One word is stored unchanged into the first SystemCfgs[3] entry, followed by a
                // success flash.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        ushort Hex1 = (ushort)((tmp[n++] << 8) + tmp[n++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Hex1;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                // Exactly three bytes give the CAN protocol, the RS485 protocol and the mode; any
                // other length sets all three to -1.
                case 0xEB: //读取协议设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        if (tmp.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = tmp[n++];
                            BmsInstance.ProtocolSetting.RS485Protocol = tmp[n++];
                            BmsInstance.ProtocolSetting.Mode = tmp[n++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                // Count-prefixed lists: one count byte followed by that many serial bytes for CAN,
                // then the same for RS485. Example: 02 05 07 01 03 gives CAN serials 5 and 7 and
                // RS485 serial 3. Entries are appended to the existing lists, which are not
                // cleared here.
                case 0x60: // 读协议序号(报文0060)
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        byte cn = tmp[n++];
                        BmsInstance.CANProtocolNumber = cn;
                        for (int i = 0; i < cn; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(tmp[n++]));
                        }
                        byte rn = tmp[n++];
                        BmsInstance.RS485ProtocolNumber = rn;
                        for (int i = 0; i < rn; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(tmp[n++]));
                        }
                    }
                    break;
                // Fills names for serials already listed by 0x60. PACKCOMMAND from the frame
                // selects how: element 0 equal to 0 means plain ASCII names, element 1 equal to 1
                // picks the RS485 list (otherwise CAN), and element 2 must equal the entry count
                // in the first payload byte or the frame is ignored.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        byte size = tmp[n++];
                        bool isASCIICommunication = _rpack.PACKCOMMAND[0] == 0;
                        if (size == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> lst = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < size; i++)
                            {
                                // Each entry is a serial byte followed by a name that ends with a
                                // 0 byte; the last name may also end at the end of the payload.
                                byte serial = tmp[n++];
                                string _name = "";
                                if (isASCIICommunication)
                                {
                                    while (n < tmp.Length)
                                    {
                                        string chr = System.Text.Encoding.ASCII.GetString(tmp, n++, 1);
                                        if (chr == "\0")
                                        {
                                            break;
                                        }
                                        _name += chr;
                                    }
                                }
                                else
                                {
                                    List<byte> bis = new List<byte>();
                                    while (n < tmp.Length)
                                    {
                                        byte chr = tmp[n++];
                                        if (chr == 0)
                                        {
                                            break;
                                        }
                                        bis.Add(chr);
                                    }
                                    // BitConverter turns the name bytes into hex text, so a first
                                    // byte of 0xE4 starts with "E" and selects UTF-8; any other
                                    // first byte, or an empty name, falls through to GB2312.
                                    if (BitConverter.ToString(bis.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        _name = Encoding.UTF8.GetString(bis.ToArray());
                                    }
                                    else
                                    {
                                        _name = Encoding.GetEncoding("GB2312").GetString(bis.ToArray());
                                    }
                                }
                                // A serial that is not in the list is skipped; if a serial appears
                                // twice, the first matching item gets the name.
                                ProtocolItem px = lst.FirstOrDefault(item => item.ProtocolSerial == serial);
                                if (px != null)
                                {
                                    px.ProtocolName = _name;
                                }
                            }
                        }
                    }
                    break;

                // Exactly two bytes give the CAN and RS485 serials, each mapped to its position in
                // the list loaded by 0x60: with a CAN list of 5 and 7, byte 7 sets CanProtocol to
                // 1. A serial that is not found leaves that field unchanged. Mode is -2 in both
                // branches, whereas 0xEB uses -1 for a malformed reply.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int n = 0;
                        if (tmp.Length == 2)
                        {
                            byte canSerial = tmp[n++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rsSeril = tmp[n++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsSeril)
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

                // Only a reply with num 0 and more than 25 bytes whose first byte is 0xE5 is
                // inspected; other 0xFF replies change no flags beyond RestoreStatus.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0x00)
                        {
                            byte[] tmp = _rpack.Bytes;
                            if (tmp.Length > 25 && tmp[0] == 0xE5)
                            {
                                byte[] d = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 payload bytes are compared with the fixed table
                                // byte for byte, and any bytes after them are ignored; a match
                                // flashes ShowSuccess for one second, a mismatch ShowErr for two.
                                if (tmp.Take(25).SequenceEqual(d))
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }
                    break;

                // Any code not listed is handled as a bare acknowledgement: num 0 flashes success
                // for one second and any other value an error for two seconds. A null payload
                // changes nothing, not even the status.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0x00)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
            }
        }


        #endregion
    }
}
