/*
 * Decodes reply frames from a battery management board over a serial link and writes the results
 * into the shared BmsInstance state and the settings pages that the UI binds to. AnalyseData
 * switches on the reply command byte. Monitoring replies (0x42 analog, 0x44 alarms) refresh the
 * selected pack's readings. Configuration replies read big-endian fields into threshold forms and
 * advance a numbered progress label. Module and pass-through replies fill network, module and
 * production-test fields. Bound collections are rebuilt through the UI dispatcher, while short
 * success, error or unsupported flags are raised and cleared on background tasks.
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
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Interface.PACKData;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT041_JS_UART_HS001_V10 : RS232Protocal
    { 
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base pages are built first and then passed through WithB35Pages. The handlers
            // for replies 0x64, 0x66 and 0x67 below write straight into SystemCfgs[8] to
            // SystemCfgs[11], so any change to the page order here must keep those indexes
            // pointing at the same pages.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Handles one decoded reply. _rpack.cmd picks the branch and _rpack.Bytes is the payload.
        /// In the write, read and module branches, _rpack.num is the reply status, and zero counts
        /// as success. The 0x42 and 0x44 parsers also take adr and InfoLen. Most branches call
        /// GlobalMaster.RestoreStatus once the reply is accepted and return without it when the
        /// payload is null. The pass-through branches instead clear the task manager's
        /// communication counter and set Analysed.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // A status of 9 is the one value handled as a failure for this command. It
                // restores status, shows a three-second fault notice and returns. Any other status
                // restores status and briefly raises the success flag. This branch never reads the
                // payload, so a null payload is also accepted.
                case 0x63://模式设置
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a UI call, so it is posted through CheckBeginInvokeOnUI
                        // instead of running on the thread that parses frames.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error));
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // The success flag is held true for one second and then cleared on a
                    // thread-pool task, so the parsing thread is not blocked by the sleep. Every
                    // other ShowSuccess, ShowErr and ShowUnSup pulse in this method works the same
                    // way, with one second for success and two seconds for error or unsupported.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0x00://获取BMS旧协议信息
                    // Payloads shorter than 20 bytes return before status is restored. Longer ones
                    // are decoded as ASCII in full, and NUL padding and spaces are removed before
                    // the result is stored in OldProtocol.
                    if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        return;
                     GlobalMaster.RestoreStatus();
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")?.Replace(" ", "");
                    break;
                case 0x90://PACK数量
                    if (_rpack.Bytes == null) return;
                    // The first payload byte is the pack count passed to InitPACKS. Status is
                    // restored only after the packs are set up.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    GlobalMaster.RestoreStatus();
                    break;
                case 0x42://模拟量数据
                    if (_rpack.Bytes == null) return;
                    // Only packs[0] of the parsed result is used. All of its values land in the
                    // MonitoringData slot SelectPack - 1, so SelectPack is treated as one-based
                    // and must be at least 1 for every index below.
                    PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, (_rpack.InfoLen));
                    // A missing first pack means the parser rejected the frame length. The frame
                    // is dropped and logged when logging is on, errIndex is incremented, and the
                    // method returns without restoring status, so the request still counts as
                    // outstanding.
                    if (analog == null || analog.packs[0] == null) //解析报文失败1
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                        return;
                    }
                    // This is a plausibility check: the sum of the raw cell voltages must lie
                    // within 80% to 120% of the raw pack voltage. For example, PackAllVoltage
                    // 52000 accepts a cell sum from 41600 to 62400, and any sum outside that range
                    // drops the frame the same way a parse failure does.
                    double cellVoltageSum = 0;
                    // CurrentAdr is updated before the voltage check, so a frame that fails that
                    // check still changes the current address.
                    BmsInstance.CurrentAdr = _rpack.adr;
                    for (int i = 0; i < analog.packs[0].SingleBatteryVoltages.Length; i++)
                    {
                        cellVoltageSum = cellVoltageSum + analog.packs[0].SingleBatteryVoltages[i];
                    }
                    if (cellVoltageSum < (analog.packs[0].PackAllVoltage * 0.8) || cellVoltageSum > (analog.packs[0].PackAllVoltage * 1.2))
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                        return;
                    }
                    // The pack voltage is scaled by 1/1000 and the currents by 1/100. For example,
                    // PackAllVoltage 53250 becomes 53.25 and PackCurrent -1520 becomes -15.2. The
                    // sign of SelectCurrent is later used by the 0x44 branch to set the charge and
                    // discharge flags.
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SelectSOH = analog.packs[0].SOH;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SelectSOC = analog.packs[0].SOC;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Cycles = analog.packs[0].Cycles;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].FullCapacity = analog.packs[0].PackFullyCapacity;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                    // The cell list is rebuilt only when cells are reported. SingleBatteries is a
                    // bound ObservableCollection, so the rebuild is posted to the UI thread, while
                    // the max, min and difference values below are computed right away on the
                    // parsing thread.
                    if (analog.packs[0].BatteryNum > 0)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Alarm and balance flags come from the 0x44 reply, not from this one,
                            // so the previous values are copied out by position before the list is
                            // cleared. They are reused only when the new cell count is no larger
                            // than the old one. For example, 16 old cells and 16 new keeps the
                            // flags, but 15 old and 16 new resets every cell to alarm 0 and not
                            // balanced.
                            if (BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries.Count > 0)
                            {
                                ObservableCollection<AlarmEnum> oldAlarms = new ObservableCollection<AlarmEnum>();
                                ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                foreach (var item in BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries)
                                {
                                    oldAlarms.Add(item.Alarm);
                                    oldBalanced.Add(item.IsBalanced);
                                }
                                BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries.Clear();
                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                {
                                    // Cells are numbered from one. Cell i takes the raw voltage
                                    // SingleBatteryVoltages[i] together with the alarm and balance
                                    // flags saved at the same position.
                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, analog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false));
                                }
                            }
                            else
                            {
                                // The first fill has no earlier flags to keep, so the
                                // constructor's defaults are used.
                                BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries.Clear();
                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                {
                                    BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i]));
                                }
                            }
                        });
                        // Max and Min run over the whole voltage array, and Array.IndexOf returns
                        // the first matching position plus one. For example, [3301, 3320, 3298]
                        // gives a max of 3320 at cell 2 and a min of 3298 at cell 3. The
                        // difference is computed from these raw values, giving 22 here.
                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MaxSingleBatteryVoltage) + 1;
                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MinSingleBatteryVoltage) + 1;
                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].VoltageDifference = BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].MinSingleBatteryVoltage;
                    }

                    // In the temperature list, the last two readings are the MOS and environment
                    // sensors and all earlier ones are numbered probes. Raw values are in tenths
                    // of a kelvin and are converted as (raw - 2730) × 0.1, rounded to one decimal
                    // place. For example, a raw value of 2981 becomes 25.1.
                    if (analog.packs[0].TemperatureNum > 0)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Count > 0)
                            {
                                // 用于存储报警信息
                                ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();

                                // 将现有温度的报警信息暂存
                                foreach (var item in BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures)
                                {
                                    // Temperature alarms are kept by position whenever that
                                    // position existed before, and new positions start as Normal.
                                    // This rule is looser than the cell rule above, which drops
                                    // every flag when the count grows.
                                    alarms.Add(item.Alarm);
                                }

                                // 清空原有的温度集合
                                BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Clear();

                                // 根据温度数量重新创建温度对象，考虑报警信息
                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                {
                                    // With TemperatureNum 6, positions 0 to 3 become probes 1 to
                                    // 4, position 4 becomes MOS and position 5 becomes
                                    // environment. With a count of 2, only MOS and environment
                                    // appear. With a count of 1, the single reading is labelled
                                    // environment, because 0 == 1 - 1.
                                    if (i < analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                            i < alarms.Count ? alarms[i] : AlarmEnum.Normal  // 保持旧的报警信息
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                            i < alarms.Count ? alarms[i] : AlarmEnum.Normal  // 保持旧的报警信息
                                        ));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(
                                            ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                            Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                            i < alarms.Count ? alarms[i] : AlarmEnum.Normal  // 保持旧的报警信息
                                        ));
                                    }
                                }
                            }
                            else
                            {
                                // On the first fill, the same labels and conversion are used
                                // without alarms, so the constructor's default alarm applies.
                                BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Clear();

                                // 根据温度数量重新创建温度对象
                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                {
                                    if (i < analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                    }
                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                    {
                                        BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                    }
                                }
                            }
                        });
                    }
                    // CurrentMonitoringData points at the selected pack's slot object. The cell
                    // and temperature rebuilds posted to the dispatcher may still be pending when
                    // this assignment and the status restore run.
                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[(BmsInstance.SelectPack - 1)];
                    GlobalMaster.RestoreStatus();
                    break;

                case 0x44://报警数据

                    // Every step of this branch is inside the try block, so an index or parse
                    // exception anywhere is logged (when logging is on) and counted in errIndex,
                    // and status is not restored.
                    if (_rpack.Bytes == null) return;
                    try
                    {
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, (_rpack.InfoLen));
                        if (alarms == null || alarms.packs[0] == null) //解析报文失败1
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // The next lines copy the pack voltage alarm value and expand the two
                        // equalisation bytes into per-cell balance flags.
                        BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                        // The two equalisation bytes are expanded into one flag per cell, and
                        // balanceFlags[i] is paired with cell i.
                        bool[] balanceFlags = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                        // Per-cell alarms and balance flags are applied only when the displayed
                        // cell count equals the alarm array length, which normally holds after a
                        // matching 0x42 reply. Otherwise they are skipped, and the flags are
                        // carried into the next rebuild by the 0x42 branch.
                        if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                        {
                            for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];

                            }
                        }
                        // Temperature alarms follow the same count rule. The displayed list ends
                        // with MOS and environment, so alarm position i must describe the same
                        // sensor as display position i.
                        if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                        {
                            for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                            }
                        }
                        // Each flag tests a single bit with (value & mask) == mask. For example,
                        // ProtectStates2 = 0x81 sets FullyCharge, and ProtectStates3 = 0x03
                        // reports both Bluetooth and network as connected.
                        BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80 ? true : false;//满充状态 为1时表示满充
                        BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01 ? true : false;//蓝牙状态 为1表示已连接
                        BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02 ? true : false;//网络状态 为1表示已连接

                        // The InstructionsStates bits are: 0x01 current limit, 0x02 charge MOS,
                        // 0x04 discharge MOS, 0x20 ACin and 0x80 heater. For example, 0x86 turns
                        // on charge MOS, discharge MOS and the heater, and leaves the limit and
                        // ACin off.
                        BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02 ? true : false);//充电MOS使能状态 为1时表示开启
                        BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04 ? true : false);//放电MOS使能状态 为1时表示开启
                        BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80 ? true : false);//加热指示信号 为1时表示开启
                        BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20 ? true : false;//AD使能信号 为1时表示开启

                        BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01 ? true : false;//充电限流信号 为1时表示限流（充电保护要求关闭时，BMS优先会关闭充电MOS）
                        BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40 ? true : false);//上锁、开锁信号状态 为1时表示上锁开启

                        // These flags come from the current stored by the most recent accepted
                        // 0x42 frame, not from this payload. A current of exactly zero leaves both
                        // flags false.
                        BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                        BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);
                        // Two ControlStates bits are inverted: LED alarm (0x20) and limiting
                        // (0x10) count as enabled when the bit is clear. Beeper (0x01) and lock
                        // (0x40) count as on when set. For example, 0x41 means beeper on, locked,
                        // and LED alarm and limiting both enabled.
                        BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) == 0x20 ? false : true);//LED报警功能状态 为0时表示LED报警功能开启
                        BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) == 0x10 ? false : true);//限流功能状态 为0时表示限流功能开启
                        BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01 ? true : false);//蜂鸣器使能状态 为1时表示蜂鸣器开启
                        //===============================================================================
                        #region 故障预警保护数据
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);

                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);

                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];

                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];

                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                        // The software-setting option is updated only from the first alarm frame
                        // after DefaultStatus is set. It is enabled when ControlStates bit 0x08 is
                        // clear. Clearing DefaultStatus keeps later polling frames from
                        // overwriting the option after that first frame.
                        if (DefaultStatus)//第一次获取监控数据更改软件设置选项
                        {
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                            DefaultStatus = false;
                        }
                        #endregion
                        // Status is restored only after every field was applied without an
                        // exception.
                        GlobalMaster.RestoreStatus();
                    }
                    catch (Exception e)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    break;
                // Status is restored before the length check, so a reply shorter than 20 bytes
                // still releases the request but leaves SoftWareVersion unchanged. Only the first
                // 20 bytes are decoded.
                case 0xC1://获取BMS版本
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes.Length < 20) break;
                    var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")?.Replace(" ", "");
                    BmsInstance.SoftWareVersion = softwareVersion;
                    break;
                case 0xC6://获取配置前MCU版本号
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes.Length < 10) break;
                    // The last 10 bytes hold the hardware version and everything before them holds
                    // the software version. For example, a 30-byte payload gives software bytes 0
                    // to 19 and hardware bytes 20 to 29. An exact 10-byte payload gives an empty
                    // software version.
                    int softwareVersionLength = _rpack.Bytes.Length - 10;//前段为软件版本号 后10位为硬件版本号
                    var paceSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength)?.Replace("\0", "")?.Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
                    var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10)?.Replace("\0", "")?.Replace(" ", "");
                    BmsInstance.HardwareVersion = hardwareVersion;
                    break;
                case 0xC2://获取BMS Info信息/PACK info信息
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    // The number of bytes used is InfoLen/2, capped at the payload length. The
                    // first 20 of those bytes form BMSInfo, and anything after them forms
                    // PACKInfo. For example, infoLength = 40 gives two 20-byte fields.
                    int infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                    // hasContent becomes true only when more than 20 bytes are used. When fewer
                    // are used, PACKInfo keeps its previous value and only BMSInfo is replaced.
                    bool hasContent = false;
                    var packInfoLength = Math.Max(infoLength - 20, 0);
                    var packInfoBytes = new byte[packInfoLength];
                    string bmsInfo = string.Empty;
                    string packInfo = string.Empty;
                    for (int i = 0; i < infoLength; i++)
                    {
                        if (i <= 19)
                        {
                            // The whole payload is decoded again for every character and then cut
                            // with Substring. ASCII decoding maps one byte to one character, so
                            // character i lines up with byte i.
                            var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            bmsInfo += character;
                        }
                        else
                        {
                            hasContent = true;
                            if ((i - 20) < packInfoLength)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packInfo += character;
                            }
                        }
                    }
                    bmsInfo = bmsInfo.Replace("\0", "")?.Replace(" ", "");
                    if (hasContent == true)
                    {
                        packInfo = packInfo.Replace("\0", "")?.Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }
                    BmsInstance.BMSInfo = bmsInfo;
                    break;
                case 0xA1://记录板数据回复
                    // A null or empty payload ends a records read by clearing IsReadBoardRecords.
                    // Only the empty case restores status first.
                    if (_rpack.Bytes == null)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                        try
                        {
                            // Record layout: six date-time bytes, then a cell count with two bytes
                            // per cell, then a temperature count with two bytes per probe, then
                            // current, total voltage, remaining capacity and full capacity, five
                            // status bytes, and optional trailing bytes. Reading past the payload
                            // end throws, and the catch below turns that into the end of reading.
                            SinglePackData boardrecord = new SinglePackData();
                            boardrecord.PackNo = 1;
                            int i = 0;
                            string dataTime = string.Empty;
                            // The year byte is an offset from 2000. The remaining parts are
                            // appended as plain integers without zero padding, unlike the 0xB1
                            // time reply, which pads each part to two digits.
                            dataTime += _rpack.Bytes[i++] + 2000;
                            dataTime += "-";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += "-";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += " ";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[i++];
                            boardrecord.DataTime = dataTime;
                            // Records are numbered from one, based on how many are already in
                            // BoardData. The new record is added to BoardData later, through the
                            // dispatcher.
                            boardrecord.Index = BmsInstance.BoardData.Count() + 1;
                            int singleBatterysCount = _rpack.Bytes[i++];
                            for (int k = 0; k < singleBatterysCount; k++)
                            {
                                // The left operand of + is evaluated first in C#, so the first i++
                                // reads the high byte. For example, 0x0C then 0xE4 gives 3300.
                                boardrecord.SingleBMSVoltages.Add(((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]));
                            }
                            int tempCount = _rpack.Bytes[i++];
                            for (int k = 0; k < tempCount; k++)
                            {
                                // Temperature is (raw - 2730) / 10. For example, bytes 0x0B and
                                // 0xA5 give 2981, which becomes 25.1.
                                double temperature = (((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) - 2730.0) / 10.0;
                                boardrecord.Temperatures.Add(temperature);
                            }
                            // The current is cast to short so it keeps its sign. For example, 0xFF
                            // and 0x38 give -200, which becomes -2.0. Voltage uses a 1/1000 scale,
                            // and both capacities are multiplied by 10.
                            boardrecord.Current = ((short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 100.0;
                            boardrecord.TotalVoltage = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 1000.0;
                            boardrecord.RemainingCapacity = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) * 10;
                            boardrecord.FullCapacity = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) * 10;
                            // SOC is the remaining-to-full ratio as a percentage, rounded to a
                            // whole number and clamped to the range 0 to 100. For example,
                            // remaining 5000 and full 10000 give 50.
                            double soc = Math.Round(boardrecord.RemainingCapacity / boardrecord.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            boardrecord.SOC = soc;
                            // The five status bytes always come in this order: two protection
                            // bytes, one fault byte and two warning bytes.
                            var R_Status = _rpack.Bytes[i++];/*保护状态*/ var R_Status2 = _rpack.Bytes[i++];
                            var F_Status = _rpack.Bytes[i++];
                            var W_Status = _rpack.Bytes[i++]; var W_Status2 = _rpack.Bytes[i++];
                            // Each trailing byte is read only if it is still present and otherwise
                            // stays 0. Two bytes are skipped after cmdStatus, so endType is taken
                            // from two bytes further on. For example, a record that ends right
                            // after cmdStatus leaves endType, fanStatus, codeKey and statusM all
                            // at 0.
                            byte cmdStatus = 0;
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                cmdStatus = _rpack.Bytes[i++];
                            }
                            i += 2;
                            byte endType = 0;
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                endType = _rpack.Bytes[i++];
                            }
                            byte fanStatus = 0;
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                fanStatus = _rpack.Bytes[i++];
                            }
                            byte codeKey = 0;
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                codeKey = _rpack.Bytes[i++];
                            }
                            byte statusM = 0;
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                statusM = _rpack.Bytes[i++];
                            }
                            #region MyRegion
                            // The max, min and difference are taken from the parsed cell list. A
                            // record with zero cells makes Max throw, and the catch then ends the
                            // reading.
                            boardrecord.SingleMaxVoltage = boardrecord.SingleBMSVoltages.Max();
                            boardrecord.SingleMinVoltage = boardrecord.SingleBMSVoltages.Min();
                            boardrecord.SingleVoltageDiff = boardrecord.SingleMaxVoltage - boardrecord.SingleMinVoltage;
                            boardrecord.ErrMsg = GetFaultStr(F_Status,endType,fanStatus);
                            boardrecord.ProtectMsg = GetProtectStr(R_Status, R_Status2, cmdStatus);
                            boardrecord.WarnningMsg = GetAlarmStr(W_Status, W_Status2);
                            boardrecord.RecordReason = GetStatusStr(codeKey, statusM);
                            #endregion
                            // The records table is sent the cell and temperature counts to build
                            // its columns while isGenedSaveRecordsCloumn is false. This branch
                            // never sets that flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(boardrecord.SingleBMSVoltages.Count(), boardrecord.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the add and the scroll-to-last
                            // message are posted to the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(boardrecord);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    
                    break;
                case 0xB1://read system time
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    string dtstr = string.Empty;
                    // Each part is padded to two digits with D2, while the year is written as 2000
                    // plus the first byte. For example, a month byte of 3 becomes "03".
                    dtstr += _rpack.Bytes[0] + 2000;
                    dtstr +="-";dtstr += _rpack.Bytes[1].ToString("D2");
                    dtstr +="-";dtstr += _rpack.Bytes[2].ToString("D2");
                    dtstr +=" ";dtstr += _rpack.Bytes[3].ToString("D2");
                    dtstr +=":";dtstr += _rpack.Bytes[4].ToString("D2");
                    dtstr +=":";dtstr += _rpack.Bytes[5].ToString("D2");
                    BmsInstance.BMSTime = dtstr;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                #region 配置1
                // Acknowledgements to write commands share one pattern: restore status, pulse the
                // error flag on a non-zero status, and always advance the progress label. The step
                // numbers follow the write sequence, not command order: D0 1, D2 2, D6 3, D4 4, D8
                // 5, DA 6, E2 7, AE 8, DC 9, DE 10, E4 11, B5 12, A8 13, E0 14, and E6 ends the
                // sequence.
                case 0xD0://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    // The label is updated even when the status is an error, so progress text
                    // alone does not show whether the step succeeded.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    break;
                case 0xD1:
                    if (_rpack.Bytes == null) return;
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
                    // Read layout for this page and the next three: one enable byte, then three
                    // big-endian values in millivolts (warning, protection, recovery), then one
                    // delay byte that is multiplied by 100. For example, 0x10 then 0x68 is 4200,
                    // shown as "4.200", and a delay byte of 20 becomes "2000".
                    int cellOverchargeOffset = 0;
                    BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[cellOverchargeOffset++] != 0 ? true : false;
                    ushort cellOverchargeWarning = (ushort)((_rpack.Bytes[cellOverchargeOffset++] << 8) + _rpack.Bytes[cellOverchargeOffset++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(cellOverchargeWarning / 1000.0, 3)).ToString("F3"));
                    ushort cellOverchargeProtect = (ushort)((_rpack.Bytes[cellOverchargeOffset++] << 8) + _rpack.Bytes[cellOverchargeOffset++]);
                    BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(cellOverchargeProtect / 1000.0, 3)).ToString("F3"));
                    ushort cellOverchargeRecovery = (ushort)((_rpack.Bytes[cellOverchargeOffset++] << 8) + _rpack.Bytes[cellOverchargeOffset++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(cellOverchargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte cellOverchargeDelay = _rpack.Bytes[cellOverchargeOffset++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((cellOverchargeDelay * 100).ToString());
                    break;
                #endregion
                #region 配置2
                case 0xD2://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xD3:
                    if (_rpack.Bytes == null) return;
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
                    int cellOverdischargeOffset = 0;
                    // This has the same layout as the D1 reply and fills FormCfg1[1].
                    BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[cellOverdischargeOffset++] != 0 ? true : false;
                    ushort cellOverdischargeWarning = (ushort)((_rpack.Bytes[cellOverdischargeOffset++] << 8) + _rpack.Bytes[cellOverdischargeOffset++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(cellOverdischargeWarning / 1000.0, 3)).ToString("F3"));
                    ushort cellOverdischargeProtect = (ushort)((_rpack.Bytes[cellOverdischargeOffset++] << 8) + _rpack.Bytes[cellOverdischargeOffset++]);
                    BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(cellOverdischargeProtect / 1000.0, 3)).ToString("F3"));
                    ushort cellOverdischargeRecovery = (ushort)((_rpack.Bytes[cellOverdischargeOffset++] << 8) + _rpack.Bytes[cellOverdischargeOffset++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(cellOverdischargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte cellOverdischargeDelay = _rpack.Bytes[cellOverdischargeOffset++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((cellOverdischargeDelay * 100).ToString());
                    break;
                #endregion
                #region 配置3
                case 0xD4://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xD5://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int totalOverdischargeOffset = 0;
                    // This has the same layout and fills FormCfg1[2]. In the progress label it
                    // counts as step 4, while the D7 reply counts as step 3.
                    BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[totalOverdischargeOffset++] != 0 ? true : false;
                    ushort totalOverdischargeWarning = (ushort)((_rpack.Bytes[totalOverdischargeOffset++] << 8) + _rpack.Bytes[totalOverdischargeOffset++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(totalOverdischargeWarning / 1000.0, 3)).ToString("F3"));
                    ushort totalOverdischargeProtect = (ushort)((_rpack.Bytes[totalOverdischargeOffset++] << 8) + _rpack.Bytes[totalOverdischargeOffset++]);
                    BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(totalOverdischargeProtect / 1000.0, 3)).ToString("F3"));
                    ushort totalOverdischargeRecovery = (ushort)((_rpack.Bytes[totalOverdischargeOffset++] << 8) + _rpack.Bytes[totalOverdischargeOffset++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(totalOverdischargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte totalOverdischargeDelay = _rpack.Bytes[totalOverdischargeOffset++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((totalOverdischargeDelay*100).ToString());
                    break;
                #endregion
                #region 配置4
                case 0xD6://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xD7://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int totalOverchargeOffset = 0;
                    // This has the same layout and fills FormCfg1[3].
                    BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[totalOverchargeOffset++] != 0 ? true : false;
                    ushort totalOverchargeWarning = (ushort)((_rpack.Bytes[totalOverchargeOffset++] << 8) + _rpack.Bytes[totalOverchargeOffset++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(totalOverchargeWarning / 1000.0, 3)).ToString("F3"));
                    ushort totalOverchargeProtect = (ushort)((_rpack.Bytes[totalOverchargeOffset++] << 8) + _rpack.Bytes[totalOverchargeOffset++]);
                    BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(totalOverchargeProtect / 1000.0, 3)).ToString("F3"));
                    ushort totalOverchargeRecovery = (ushort)((_rpack.Bytes[totalOverchargeOffset++] << 8) + _rpack.Bytes[totalOverchargeOffset++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(totalOverchargeRecovery / 1000.0, 3)).ToString("F3"));
                    byte totalOverchargeDelay = _rpack.Bytes[totalOverchargeOffset++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((totalOverchargeDelay * 100).ToString());
                    break;
                #endregion
                #region 配置5
                case 0xD8://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xD9://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int chargeCurrentOffset = 0;
                    // Layout: enable byte, warning value, protection value, then a delay byte
                    // multiplied by 100. The two current values are passed to SetValue unscaled,
                    // so any unit conversion belongs to the config items.
                    BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[chargeCurrentOffset++] != 0 ? true : false;
                    
                    ushort chargeCurrentWarning = (ushort)((_rpack.Bytes[chargeCurrentOffset++] << 8) + _rpack.Bytes[chargeCurrentOffset++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(chargeCurrentWarning);
                    ushort chargeCurrentProtect = (ushort)((_rpack.Bytes[chargeCurrentOffset++] << 8) + _rpack.Bytes[chargeCurrentOffset++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(chargeCurrentProtect);
                    byte chargeCurrentDelay = _rpack.Bytes[chargeCurrentOffset++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(chargeCurrentDelay*100);
                    break;
                #endregion
                #region 配置6
                case 0xDA://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xDB://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int dischargeCurrentOffset = 0;
                    // The discharge values are read as signed and stored as magnitudes, so the
                    // config items never see a negative number. For example, 0xFF then 0x9C is
                    // -100 and is stored as 100.
                    BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[dischargeCurrentOffset++] != 0 ? true : false;
                    
                    short dischargeCurrentWarning = (short)((_rpack.Bytes[dischargeCurrentOffset++] << 8) + _rpack.Bytes[dischargeCurrentOffset++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(dischargeCurrentWarning));
                    short dischargeCurrentProtect1 = (short)((_rpack.Bytes[dischargeCurrentOffset++] << 8) + _rpack.Bytes[dischargeCurrentOffset++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dischargeCurrentProtect1));
                    byte dischargeCurrentDelay1 = _rpack.Bytes[dischargeCurrentOffset++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(dischargeCurrentDelay1*100);
                    break;
                #endregion
                case 0xDC:
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xDD:
                    if (_rpack.Bytes == null) return;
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
                    // Temperature thresholds are in tenths of a kelvin and are shown as raw / 10 -
                    // 273 with two decimals. For example, 3180 becomes "45.00". There is one
                    // enable byte followed by six values: charge warning, protection and recovery,
                    // then the same three for discharge.
                    int highTemperatureOffset = 0;
                    BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[highTemperatureOffset++] != 0 ? true : false;
                    ushort chargeHighWarning = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeHighWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort chargeHighProtect = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeHighProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort chargeHighRecovery = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeHighRecovery / 10.0, 2) - 273).ToString("F2"));

                    // The charge and discharge high-temperature forms share the single enable byte
                    // of this reply.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    ushort dischargeHighWarning = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeHighWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort dischargeHighProtect = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeHighProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort dischargeHighRecovery = (ushort)((_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeHighRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                case 0xDE:
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xDF:
                    if (_rpack.Bytes == null) return;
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
                    int lowTemperatureOffset = 0;
                    // This has the same layout as the DD reply. Charge low-temperature values fill
                    // FormCfg2[1], and discharge values fill FormCfg2[3] with the shared enable
                    // flag.
                    BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[lowTemperatureOffset++] != 0 ? true : false;
                    ushort chargeLowWarning = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeLowWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort chargeLowProtect = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeLowProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort chargeLowRecovery = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeLowRecovery / 10.0, 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort dischargeLowWarning = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeLowWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort dischargeLowProtect = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeLowProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort dischargeLowRecovery = (ushort)((_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeLowRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                #region  配置7
                case 0xE2://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xE3:
                    if (_rpack.Bytes == null) return;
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
                    int dischargeCurrent2Offset = 0;
                    // This reply has no enable byte. The protection value is signed and stored as
                    // its magnitude. The delay byte is multiplied by 25 here instead of 100, so a
                    // byte of 8 becomes 200.
                    short dischargeCurrentProtect2 = (short)((_rpack.Bytes[dischargeCurrent2Offset++] << 8) + _rpack.Bytes[dischargeCurrent2Offset++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
                    byte dischargeCurrentDelay2 = _rpack.Bytes[dischargeCurrent2Offset++];
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
                    break;
                #endregion
                case 0xE4:
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xE5:
                    if (_rpack.Bytes == null) return;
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
                    // The single payload byte is the short-circuit delay, also multiplied by 25.
                    byte shortCircuitDelay = _rpack.Bytes[0];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    break;
                case 0xA8:
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xA0:
                    if (_rpack.Bytes == null) return;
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
                    int sleepOffset = 0;
                    // Two big-endian values: the sleep voltage, scaled by 1/1000, and the sleep
                    // delay, passed unscaled.
                    ushort sleepVoltage = (ushort)((_rpack.Bytes[sleepOffset++] << 8) + _rpack.Bytes[sleepOffset++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                    ushort sleepDelay = (ushort)((_rpack.Bytes[sleepOffset++] << 8) + _rpack.Bytes[sleepOffset++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    break;
                #region 配置8
                case 0xB5://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xB6://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int balanceOffset = 0;
                    // The balance start voltage is scaled by 1/1000. The balance voltage
                    // difference is passed unscaled.
                    ushort balanceVoltage = (ushort)((_rpack.Bytes[balanceOffset++] << 8) + _rpack.Bytes[balanceOffset++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                    ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[balanceOffset++] << 8) + _rpack.Bytes[balanceOffset++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    break;
                #endregion
                #region MOS开通时间
                case 0xAE://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xAF:
                    if (_rpack.Bytes == null) return;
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
                    int batteryParameterOffset = 0;
                    // The cut-off voltage is scaled by 1/1000, the cut-off current is passed
                    // unscaled, and one raw byte holds the low-warning value.
                    ushort cutOffVoltage = (ushort)((_rpack.Bytes[batteryParameterOffset++] << 8) + _rpack.Bytes[batteryParameterOffset++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                    ushort cutOffCurrent = (ushort)((_rpack.Bytes[batteryParameterOffset++] << 8) + _rpack.Bytes[batteryParameterOffset++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                    byte lowWarning = _rpack.Bytes[batteryParameterOffset++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    break;
                #endregion
                #region 配置9
                case 0xE0://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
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
                    break;
                case 0xE1://主机串数
                    if (_rpack.Bytes == null) return;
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
                    int mosHighOffset = 0;
                    // This has the same single-sensor layout as the DD reply (enable byte plus
                    // three values) and fills FormCfg2[4] for MOS temperature.
                    BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[mosHighOffset++] != 0 ? true : false;
                    ushort mosHighWarning = (ushort)((_rpack.Bytes[mosHighOffset++] << 8) + _rpack.Bytes[mosHighOffset++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(mosHighWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort mosHighProtect = (ushort)((_rpack.Bytes[mosHighOffset++] << 8) + _rpack.Bytes[mosHighOffset++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(mosHighProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort mosHighRecovery = (ushort)((_rpack.Bytes[mosHighOffset++] << 8) + _rpack.Bytes[mosHighOffset++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(mosHighRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                #endregion
                #region 配置10
                case 0xE6://主机串数及设置BMS
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    // This is the last write acknowledgement. It clears the executing indicator
                    // without waiting for the status and empties the progress label.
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
                    BmsInstance.ReadStatu=string.Empty;
                    break;
                case 0xE7://主机串数
                    if (_rpack.Bytes == null) return;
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
                    BmsInstance.ReadStatu = string.Empty;
                    int environmentOffset = 0;
                    // The environment high-temperature values fill FormCfg2[6] and the
                    // low-temperature values fill FormCfg2[5], in that order in the payload. Both
                    // share the one enable byte.
                    BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[environmentOffset++] != 0 ? true : false;
                    ushort environmentHighWarning = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(environmentHighWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort environmentHighProtect = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(environmentHighProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort environmentHighRecovery = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(environmentHighRecovery / 10.0, 2) - 273).ToString("F2"));

                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort environmentLowWarning = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(environmentLowWarning / 10.0, 2) - 273).ToString("F2"));
                    ushort environmentLowProtect = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(environmentLowProtect / 10.0, 2) - 273).ToString("F2"));
                    ushort environmentLowRecovery = (ushort)((_rpack.Bytes[environmentOffset++] << 8) + _rpack.Bytes[environmentOffset++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(environmentLowRecovery / 10.0, 2) - 273).ToString("F2"));
                    break;
                #endregion
                #region 系统设置
                case 0xA6://read system setting
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int capacityOffset = 0;
                    // Three big-endian capacities, each multiplied by 10 into SystemCfgs[5]. For
                    // example, 0x03 then 0xE8 is 1000 and becomes 10000.
                    ushort remainingCapacity = (ushort)((_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++]);
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                    ushort fullCapacity = (ushort)((_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                    ushort designCapacity = (ushort)((_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0xED:
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int startUpOffset = 0;
                    // The start-up current is stored unscaled in SystemCfgs[3].
                    ushort startUpCurrent = (ushort)((_rpack.Bytes[startUpOffset++] << 8) + _rpack.Bytes[startUpOffset++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0xEB://协议和硬件设置
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int protocolSettingOffset = 0;
                    // Only an exact 3-byte reply is taken as success: CAN protocol, RS485 protocol
                    // and mode, in that order. Any other length sets all three to -1.
                    if (_rpack.Bytes.Length == 3)//成功
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[protocolSettingOffset++];
                        BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[protocolSettingOffset++];
                        BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[protocolSettingOffset++];
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                    
                    break;
                case 0x60://协议编号读取
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int protocolListOffset = 0;
                    // Layout: a CAN count, that many CAN serial bytes, an RS485 count, then that
                    // many RS485 serials. For example, [2, 5, 7, 1, 3] passes every check: 2 + 2 =
                    // 4 ≤ 5, and Bytes[3] = 1 gives 5 ≤ 5. This branch adds to the existing lists
                    // without clearing them.
                    if (_rpack.Bytes.Length < 2 || _rpack.Bytes.Length < 2 + _rpack.Bytes[0] || _rpack.Bytes.Length < 2 + _rpack.Bytes[0] + _rpack.Bytes[1 + _rpack.Bytes[0]]) break;
                    byte CANnum = _rpack.Bytes[protocolListOffset++];
                    BmsInstance.CANProtocolNumber = CANnum;
                    for (int i = 0; i < CANnum; i++)
                    {
                        var item = new ProtocolItem(_rpack.Bytes[protocolListOffset++]);
                        BmsInstance.CANProtocolList.Add(item);
                    }
                    byte RS485num = _rpack.Bytes[protocolListOffset++];
                    BmsInstance.RS485ProtocolNumber = RS485num;
                    for (int i = 0; i < RS485num; i++)
                    {
                        var item = new ProtocolItem(_rpack.Bytes[protocolListOffset++]);
                        BmsInstance.RS485ProtocolList.Add(item);
                    }
                    break;
                case 0x61://协议编号和名称读取
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int nameOffset = 0;
                    if (_rpack.Bytes.Length == 0) break;
                    var entryCount = _rpack.Bytes[nameOffset++];
                    // The three PACKCOMMAND bytes come from the request. Byte 0 chooses how names
                    // are decoded (0x00 means plain ASCII), byte 1 chooses the list (0x01 means
                    // RS485, anything else CAN), and byte 2 is the expected entry count. The reply
                    // is ignored unless the count matches.
                    var isRS485 = _rpack.PACKCOMMAND[0] == 0x00 ? true : false;
                    if (entryCount == _rpack.PACKCOMMAND[2])
                    {
                        var list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (var entryIndex = 0; entryIndex < entryCount; entryIndex++)
                        {
                            // Each entry is a serial byte followed by a NUL-terminated name. The
                            // loop stops early if the payload runs out.
                            if (nameOffset >= _rpack.Bytes.Length)
                                break;
                            var protocolNumber = _rpack.Bytes[nameOffset++];
                            string target = "";
                            if (isRS485 == true)
                            {
                                while (nameOffset < _rpack.Bytes.Length)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes, nameOffset++, 1);
                                    if (character == "\0")
                                        break;
                                    target += character;
                                }
                            }
                            else
                            {
                                List<byte> bytes = new List<byte>();
                                while (nameOffset < _rpack.Bytes.Length)
                                {
                                    byte currentByte = _rpack.Bytes[nameOffset++];
                                    if (currentByte == 0x00)
                                        break;
                                    bytes.Add(currentByte);
                                }
                                // 将字节数组转换为字符串
                                if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    target = Encoding.UTF8.GetString(bytes.ToArray());
                                }
                                else
                                {
                                    target = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                }
                            }

                            // Names are matched to list items by serial. A name whose serial is
                            // not in the list is dropped.
                            var protocol = list.FirstOrDefault(pi => pi.ProtocolSerial == protocolNumber);
                            if (protocol != null)
                            {
                                protocol.ProtocolName = target;
                            }
                        }
                    }
                    break;
                case 0x62://协议编号配置
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    int protocolSerialOffset = 0;
                    // A 2-byte reply means success: the CAN serial, then the RS485 serial, each
                    // turned into its position in the matching list. A serial that is not found
                    // leaves the previous position in place. Mode is set to -2 whether the reply
                    // succeeds or fails.
                    if (_rpack.Bytes.Length == 2)//成功
                    {
                        var canPN = _rpack.Bytes[protocolSerialOffset++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPN)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        var rPN = _rpack.Bytes[protocolSerialOffset++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rPN)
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
                    break;
                #endregion
                #region 直通读写接口
                case 0x64://网络模块信息
                    if (_rpack.Bytes == null) return;
                    // Module replies do not call RestoreStatus. They clear the communication
                    // counter for the pack selected in SerialConnectViewModel and set Analysed,
                    // and a non-zero status only pulses the error flag.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        //返回异常
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    int moduleInfoOffset = 0;
                    // The first payload byte is a flag: 1 means data follows, 0 means unsupported,
                    // and any other value means error. An empty payload maps to 0xFF and is
                    // treated as an error. The data path needs at least 7 more bytes, one for the
                    // network state and six for the MAC.
                    byte moduleInfoFlag = _rpack.Bytes.Length > 0 ? _rpack.Bytes[moduleInfoOffset++] : (byte)0xFF;
                    if (moduleInfoFlag == 1 && _rpack.Bytes.Length >= moduleInfoOffset + 7)
                    {
                        byte netState = _rpack.Bytes[moduleInfoOffset++];
                        switch (netState)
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
                        // The six MAC bytes are written as twelve uppercase hex digits with the
                        // separators removed.
                        byte[] macBytes = new byte[6];
                        Array.Copy(_rpack.Bytes, moduleInfoOffset, macBytes, 0, 6);
                        string macStr = BitConverter.ToString(macBytes).Replace("-", "");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macStr;
                        moduleInfoOffset += 6;
                        string firmwareVersion = null, license = null, ssid = null, password = null;
                        byte rssi = 0;
                        // After the MAC come a firmware field, a license field, one RSSI byte, an
                        // SSID field and a password field, in that order. If any of them is short,
                        // the error flag is raised and none of them is stored, although the
                        // network state and MAC have already been written.
                        bool complete = TryReadAsciiField(_rpack.Bytes, ref moduleInfoOffset, out firmwareVersion) && TryReadAsciiField(_rpack.Bytes, ref moduleInfoOffset, out license) && moduleInfoOffset < _rpack.Bytes.Length;
                        if (complete)
                        {
                            rssi = _rpack.Bytes[moduleInfoOffset++];
                            complete = TryReadAsciiField(_rpack.Bytes, ref moduleInfoOffset, out ssid) && TryReadAsciiField(_rpack.Bytes, ref moduleInfoOffset, out password);
                        }
                        if (!complete)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion.Replace("\0", "").Replace(" ", "");
                        // Line breaks in the license are changed to CRLF, and NULs and spaces are
                        // removed.
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license.Replace("\n", "\r\n").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password.Replace("\0", "").Replace(" ", "");
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else if (moduleInfoFlag == 0)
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
                    break;
                case 0x66:
                    if (_rpack.Bytes == null) return;
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        //返回异常
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    int moduleSnOffset = 0;
                    // This uses the same flag scheme as the 0x64 reply. Flag 1 followed by one
                    // length-prefixed ASCII field is the module serial number, and a missing or
                    // short field counts as an error.
                    byte moduleSnFlag = _rpack.Bytes.Length > 0 ? _rpack.Bytes[moduleSnOffset++] : (byte)0xFF;
                    string moduleSn;
                    if (moduleSnFlag == 1 && TryReadAsciiField(_rpack.Bytes, ref moduleSnOffset, out moduleSn))
                    {
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = moduleSn.Replace("\0", "").Replace(" ", "");
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else if (moduleSnFlag == 0)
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
                    break;
                case 0x67:
                    if (_rpack.Bytes == null) return;
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        //返回异常
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    // Byte 5 is the result: 0 means success, 1 means unsupported, and any other
                    // value means error. On success, bytes 3 and 4 form a big-endian sub-command.
                    if (_rpack.Bytes[5] == 0)
                    {
                        int subCommand = (_rpack.Bytes[3] << 8) + _rpack.Bytes[4];
                        switch (subCommand)
                        {
                            case 0x0F03:
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                break;
                            case 0x0F04:
                                // For the 0x0F04 and 0x0F05 sub-commands, byte 8 is shown as a
                                // signal strength with the " dbm*(-1)" suffix. A value of 0 is
                                // treated as a failure and shows the name-error text instead.
                                if (_rpack.Bytes[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                }
                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            case 0x0F05:
                                if (_rpack.Bytes[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                }
                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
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
                    else if (_rpack.Bytes[5] == 1)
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
                    break;
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Layout: bytes 2 and 3 are the sub-command, byte 4 is the status, bytes 5
                        // and 6 are the data length, and data starts at byte 7. The << operator
                        // binds tighter than |, so each pair reads as big-endian. The length is
                        // capped at the bytes that remain. For example, a length field of 20 with
                        // a 25-byte payload gives Math.Min(20, 18) = 18.
                        byte status = _rpack.Bytes[4];//直通状态位
                        string info = "";
                        int len = Math.Min(_rpack.Bytes[5] << 8 | _rpack.Bytes[6], _rpack.Bytes.Length - 7);//直通命令字的长度
                        switch (_rpack.Bytes[2] << 8 | _rpack.Bytes[3])
                        {
                            case 0x0500:
                                // This status block reads fixed offsets 7 to 12 and 14 to 18. Byte
                                // 13 is not read.
                                BmsInstance.DMParameter.GpsSignal = _rpack.Bytes[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Signal = _rpack.Bytes[8].ToString();
                                BmsInstance.DMParameter.SimCard = _rpack.Bytes[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetworkReg = _rpack.Bytes[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Tcp = _rpack.Bytes[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ServerTimeOut = _rpack.Bytes[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetWork = _rpack.Bytes[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ModuleStatus = _rpack.Bytes[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                BmsInstance.DMParameter.GpsStatus = _rpack.Bytes[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                BmsInstance.DMParameter.SimStatus = _rpack.Bytes[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.ModuleSwitch = _rpack.Bytes[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                break;
                            case 0x0502:
                                // The address and port are fixed-width fields of 40 and 6 bytes
                                // starting at offset 7. Padding NULs are not stripped before they
                                // are joined with a colon.
                                string ipAddress = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40)?.ToString() ?? "";
                                string port = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6)?.ToString() ?? "";
                                BmsInstance.DMParameter.ReadIp = ipAddress + ":" + port;
                                break;
                            case 0x0503:
                                BmsInstance.DMParameter.ReadSatelliteNumOfBoard = _rpack.Bytes[7] << 8 | _rpack.Bytes[8];
                                break;
                            case 0x0505:
                                BmsInstance.DMParameter.ReadMileage = (_rpack.Bytes[7] << 8 | _rpack.Bytes[8]);
                                break;
                            case 0x0506:
                                BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x0507:
                                BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x0509:
                                BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x050B:
                                BmsInstance.DMParameter.ReadLoggingTime = _rpack.Bytes[7];
                                break;
                            case 0x050C:
                                BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x050F:
                                string ip = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40)?.ToString() ?? "";
                                string oneport = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6)?.ToString() ?? "";
                                BmsInstance.DMParameter.ReadOtherIp = ip + ":" + oneport;
                                break;
                            case 0x0511:
                                // Each frequency is a 32-bit big-endian value. For example, 0, 0,
                                // 0x0E, 0x10 is 3600.
                                BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (_rpack.Bytes[7] << 24) + (_rpack.Bytes[8] << 16) + (_rpack.Bytes[9] << 8) + _rpack.Bytes[10];
                                BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (_rpack.Bytes[11] << 24) + (_rpack.Bytes[12] << 16) + (_rpack.Bytes[13] << 8) + _rpack.Bytes[14];
                                break;
                            case 0x0513:
                                BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x0580:
                                BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                break;
                            case 0x0581:
                                BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(_rpack.Bytes, 7, len)?.ToString() ?? "";
                                // Only this sub-command maps the status byte to detail text. For
                                // any other sub-command, a non-zero status shows the failure
                                // notice with an empty detail.
                                switch (status)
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
                            default:
                                break;
                        }
                        // The notice is shown for every sub-command, including ones not handled
                        // above, and the executing indicator is cleared afterwards.
                        if (status == 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success));
                        }
                        else
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Error));
                        }
                        BmsInstance.ShowExecuting = false;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                case 0x69://生产测试

                    try
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Layout: an id byte, length bytes at offsets 1 and 2, then the data from
                        // offset 3. Take stops at the end of the payload if the length asks for
                        // more.
                        int id = _rpack.Bytes[0];
                        // 获取长度和数据片段
                        int length = _rpack.Bytes[1] | _rpack.Bytes[2];
                        var cmdData = _rpack.Bytes.Skip(3).Take(length).ToArray();
                        string info = null;
                        switch (id)
                        {
                            case 0x02:
                                BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(cmdData).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                break;
                            case 0x03:
                                switch (cmdData[0])
                                {
                                    case 0x00:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "In distribution mode" });
                                        break;
                                    case 0x01:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Wifi is already connected" });
                                        break;
                                    case 0x02:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Already connected to the platform" });
                                        break;
                                    case 0x03:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Wrong wifi password" });
                                        break;
                                    case 0x04:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "IConnected to wifi, but no extranet (not connected to the platform)" });
                                        break;
                                    case 0x05:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Can't find the wifi of the distribution network" });
                                        break;
                                }
                                BmsInstance.DMParameter.XcReadNetWorkStatus = info;
                                // For id 0x03, data byte 0 is the network state, byte 1 is the MAC
                                // text length, the MAC text follows, and then come a serial-number
                                // length and the serial number. The MAC text is split into
                                // two-character groups joined by colons, so "A1B2C3" becomes
                                // "A1:B2:C3", and an odd trailing character is dropped.
                                string hex = Encoding.ASCII.GetString(cmdData.Skip(2).Take(cmdData[1]).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                string mac = string.Join(":", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
                                BmsInstance.DMParameter.XcReadMac = mac;
                                // The serial-number length is read only when its position is
                                // inside the data. Otherwise no bytes are taken, and the serial
                                // number becomes an empty string.
                                BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(cmdData.Skip(3 + cmdData[1]).Take(2 + cmdData[1] < cmdData.Length ? cmdData[2 + cmdData[1]] : 0).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                break;
                            case 0x04:
                                BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(cmdData).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                break;
                            case 0x05:
                                // 获取第一个数据段的长度和数据
                                BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(cmdData.Skip(1).Take(cmdData[0]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                // 获取第二个数据段的长度和数据
                                BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(cmdData.Skip(1 + cmdData[0] + 1).Take(1 + cmdData[0] < cmdData.Length ? cmdData[1 + cmdData[0]] : 0).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                break;
                            case 0x07:
                                BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(cmdData).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                break;
                            case 0x30:
                                // For id 0x30, the production-test state is data byte 2. Values
                                // outside 1 to 7 leave info null, and XcReadRssi is set to null.
                                switch (cmdData[2])
                                {
                                    case 0x01:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "No production test WiFi was found" });
                                        break;
                                    case 0x02:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Weak WiFi signal in production testing" });
                                        break;
                                    case 0x03:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "It has been connected to the bright test WiFi and is connecting to the platform" });
                                        break;
                                    case 0x04:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Connection failure to exit the test (no license)" });
                                        break;
                                    case 0x05:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "It has been connected to the platform and passed the test" });
                                        break;
                                    case 0x06:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "It has been connected to the platform, and the version needs to be upgraded" });
                                        break;
                                    case 0x07:
                                        info = GlobalMaster.GetStringResourceByKey(new string[] { "Upgrading now" });
                                        break;
                                }
                                BmsInstance.DMParameter.XcReadRssi = info;
                                break;
                            case 0x31:
                                // 检查字节顺序并反转数组（读取的rssi为eb ff ff ff）
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(cmdData);
                                }
                                // For example, data bytes EB FF FF FF read as a little-endian
                                // Int32 give -21.
                                int rssi = BitConverter.ToInt32(cmdData, 0);
                                BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                case 0x80://MCU工作信息上报
                    if (_rpack.Bytes == null) return;
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        //返回异常
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    int mcuInfoOffset = 0;
                    BmsInstance.MCUFreqClockType = _rpack.Bytes[mcuInfoOffset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                    BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[mcuInfoOffset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                    ushort operatingTime = (ushort)((_rpack.Bytes[mcuInfoOffset++] << 8) + _rpack.Bytes[mcuInfoOffset++]);
                    BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });

                    break;
                #endregion
                #region 一致性管理
                case 0xF0://一致性管理设置
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        // On success, the first two payload bytes are converted by ByteArray2Int
                        // and multiplied by 10 to set the design capacity. The message window is
                        // told the result whether the reply succeeded or failed.
                        GlobalMaster.GetSystemConfig("SysConfig_ElectricitySysConfig_DesignCapacity").SetValue = (GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[0], _rpack.Bytes[1] })) * 10;
                    }
                    GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    break;
                case 0xFF://多pack通针，单pack引脚
                    if (_rpack.Bytes == null) return;
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {

                        //检查数据内容 
                        // The board replies with a fixed text prefix. Success is reported only
                        // when the first 25 bytes match it. Shorter replies, or replies with
                        // another first byte, show no result at all.
                        // 处理数据长度不足的情况
                        if (_rpack.Bytes.Length > 25)
                        {
                            // The first byte is checked before the 25-byte comparison, so a reply
                            // with a different first byte skips the comparison and shows nothing.
                            if (_rpack.Bytes[0] == 0xE5)
                            {
                                // 检查前25个字节是否与预期相同
                                byte[] expected =   // "复位寄存器的值是:" 的字节表示
                                {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, (byte)':'
                                };

                                if (_rpack.Bytes.Take(25).SequenceEqual(expected))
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
                default:
                    // Any other command with a payload restores status and pulses success when the
                    // status is zero or error when it is not. A null payload does nothing, not
                    // even a status restore.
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
                #endregion
            }
        }

        /// <summary>
        /// Reads one ASCII field made of a length byte followed by that many bytes, and advances
        /// offset past both. For example, bytes [3, 'a', 'b', 'c'] at offset 0 give "abc" and move
        /// offset to 4, and a length of 0 gives an empty string. If the length byte is missing or
        /// the field is longer than the remaining data, it returns false with value null and leaves
        /// offset unchanged.
        /// </summary>
        private static bool TryReadAsciiField(byte[] data, ref int offset, out string value)
        {
            value = null;
            if (offset < 0 || offset >= data.Length)
                return false;
            int count = data[offset];
            if (count > data.Length - offset - 1)
                return false;
            value = Encoding.ASCII.GetString(data, offset + 1, count);
            offset += 1 + count;
            return true;
        }
    }
}
