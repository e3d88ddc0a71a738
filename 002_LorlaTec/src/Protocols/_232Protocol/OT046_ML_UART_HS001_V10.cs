/*
 * Decodes reply frames from a battery management board and writes the decoded values into the
 * shared BMS model, the task manager and transient UI flags. AnalyseData switches on the reply's
 * command byte. Monitoring replies (0x42 analog, 0x44 alarms) rebuild per-pack cell and
 * temperature lists and state strings. Paired write/read replies walk a fifteen-step parameter
 * sequence shown as "Writing/Reading (n/15)". Module and pass-through replies fill DMParameter,
 * and any unlisted command counts as a setting acknowledgement. Most branches call
 * GlobalMaster.RestoreStatus and flash ShowSuccess, ShowErr or ShowUnSup from an untracked
 * background task. The two page builders at the top wrap the base pages so that the indexed config
 * slots these branches write exist.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using log4net;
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
    public partial class OT046_ML_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The 0xE3 branch writes BmsCfgs[0].Configs[3] and [4] by position, so it depends on
            // the wrapped page list containing those two extra items in that order. If the items
            // are removed or reordered, 0xE3 replies land in the wrong slots or fail on indexing.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The 0x64, 0x66 and 0x67 branches write SystemCfgs[8], [9], [10] and [11] by fixed
            // index. The wrapped system pages must keep those positions for the module status,
            // version and signal texts to reach the right rows.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// OT046_ML_UART_HS001_V10_51646 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public OT046_ML_UART_HS001_V10(BMS bms)
        {
        }

        /// <summary>
        /// Entry point for every parsed reply. _rpack.cmd selects the branch, and Bytes is the
        /// payload. num is treated as a status code: non-zero raises the error flash. adr and
        /// InfoLen feed the analog and alarm parsers, and PACKCOMMAND carries the request that 0x61
        /// answers. No code follows the switch, so a return inside a case has the same effect as
        /// break. Multi-byte fields are assembled high byte first throughout, and each branch
        /// indexes the payload directly. A payload shorter than a branch expects throws, and only
        /// 0x44, 0xA1 and 0x68/0x69 catch that.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case owns one reply type. Cases that touch the task manager's communication
            // slot (0x63, 0x64, 0x66, 0x67, 0x68, 0x69, 0x80) use the SerialConnectViewModel's
            // SelectPack as the index. Monitoring data instead uses BmsInstance.SelectPack - 1,
            // which comes from a different object.
            switch (_rpack.cmd)
            {
                    #region 读取数据    
                case 0x63:
                    // A status of 9 on 0x63 means the board rejected the request. The branch then
                    // falls back to 0x42 monitoring, as the original comment says. It clears the
                    // communication slot and the timeout counter for the selected pack, marks the
                    // exchange as analysed and shows a notice. RestoreStatus is not called on this
                    // path.
                    if (_rpack.num == 9)
                    {
                        ///协议不支持，重新使用42协议监测数据
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The notice is a UI element, so it is queued to the dispatcher.
                        // CheckBeginInvokeOnUI runs it immediately when already on the UI thread
                        // and posts it otherwise, so the serial thread does not block.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    // Any other status on 0x63 is a plain success: status is restored and the
                    // success flag flashes for one second.
                    GlobalMaster.RestoreStatus();                    
                    // This is the flash pattern used throughout: a pool task sets the flag, sleeps
                    // and clears it. The sleep never blocks the caller. The tasks are not tracked
                    // or cancelled, so back-to-back replies each start their own timer on the same
                    // flag.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    return;
                // 0x90 hands only the first payload byte to InitPACKS. Any further bytes are
                // ignored, and a null payload leaves the pack setup and status untouched.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x00:
                    // 0x00 is accepted only with at least 20 payload bytes. A shorter payload is
                    // ignored entirely, including RestoreStatus. The whole payload, not just 20
                    // bytes, becomes OldProtocol.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // All NUL and space characters are stripped, including those inside the
                        // text. A payload reading "AB 12" followed by NUL padding becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // 0x42 is the analog monitoring reply. A frame is used only if it parses into a
                // first pack and passes the voltage consistency check. Otherwise it is logged when
                // logging is enabled, errIndex is incremented and nothing else changes.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog turns the raw payload into pack records using the reply
                        // address and info length. Only packs[0] is read here, whatever the number
                        // of packs parsed.
                        PACKAnalog packAnalog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null&&packAnalog.packs[0] !=null)
                        {
                            /////数据异常进行丢弃处理
                            double currentVoltage = 0;
                            // CurrentAdr is updated before the consistency check, so a frame that
                            // is then discarded still changes the current address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cell voltages are summed in the same raw units as PackAllVoltage
                            // so the two can be compared directly.
                            foreach (var volt in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                currentVoltage += volt;
                            }
                            // The frame is rejected when the cell sum is outside 80% to 120% of
                            // the reported pack total. Example: a total of 53000 allows sums from
                            // 42400 to 63600, so 16 cells of 3300 (sum 52800) pass. A total of 0
                            // with any positive cell sum always fails, because the upper bound is
                            // also 0.
                            if(currentVoltage < (packAnalog.packs[0].PackAllVoltage*0.8) || currentVoltage > (packAnalog.packs[0].PackAllVoltage * 1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // errIndex counts discarded frames for the task manager. Returning
                                // here leaves every monitoring field from the previous good frame
                                // in place.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Raw pack values are scaled for display: voltages by 1/1000 and
                            // currents by 1/100. Example: 52800 becomes 52.8 and a current of
                            // -1250 becomes -12.5. The sign of SelectCurrent is read later by the
                            // 0x44 branch. SOH, SOC, cycles and capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;

                            // The cell list is an ObservableCollection, so it is rebuilt on the
                            // dispatcher thread. This rebuild runs later than the scalar
                            // assignments after it, so code reading SingleBatteries right after
                            // this method may still see the old list.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    //上下限报警状态读取后，进行监测数据状态的更新
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // The alarm and balance states set by the last 0x44 reply
                                        // are snapshotted before the list is cleared. This lets
                                        // the rebuilt cells keep them until the next 0x44 arrives.
                                        ObservableCollection<AlarmEnum> SingleVAlarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                        foreach (var singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {

                                            SingleVAlarms.Add(singleBattery.Alarm);
                                            IsBalanced.Add(singleBattery.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old states are reused only when the new cell count
                                            // is not larger than the old one. Example: 16 old
                                            // cells and 16 new cells keep their alarms. 15 old
                                            // cells and 16 new cells reset every cell to alarm 0
                                            // and not balanced. Cell numbers are 1-based.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], (AlarmEnum)(packAnalog.packs[0].BatteryNum <= SingleVAlarms.Count ? (int)SingleVAlarms[i] : 0),
                                                (packAnalog.packs[0].BatteryNum <= IsBalanced.Count ? IsBalanced[i] : false),false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first frame there are no earlier cells, so every
                                        // cell starts with default alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }

                                });

                                // The extremes come from the raw voltage array on the calling
                                // thread, so they do not wait for the UI rebuild. They stay in raw
                                // units, unlike AllVoltage. Array.IndexOf returns the first match,
                                // so equal values report the lower cell. Example: [3301, 3305,
                                // 3298, 3305] gives max 3305 at cell 2, min 3298 at cell 3, and a
                                // difference of 7.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature entries follow the same UI-thread rebuild. The last two
                            // readings are labelled as MOS and ambient, and the rest are numbered
                            // 1 to N-2. With a single reading, N-2 is -1, so the only entry gets
                            // the ambient label.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    //上下限报警状态读取后，进行监测数据状态的更新
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell list, alarms are kept per index whenever
                                        // that index existed before, not only when the whole list
                                        // is no larger. With 4 old entries and 6 new ones, entries
                                        // 0 to 3 keep their alarms and entries 4 and 5 start at 0.
                                        ObservableCollection<AlarmEnum> TemperatureAlarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {

                                            TemperatureAlarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are offset by 2730 and scaled by 0.1,
                                                // then rounded to one decimal. Example: 2980 gives
                                                // (2980 - 2730) * 0.1 = 25.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < TemperatureAlarms.Count() ? TemperatureAlarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < TemperatureAlarms.Count() ? TemperatureAlarms[i] : 0)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (i < TemperatureAlarms.Count() ? TemperatureAlarms[i] : 0)));
                                            }

                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // The first-fill path uses the same labelling and
                                                // conversion as above, without carrying alarm
                                                // states.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }

                                });
                                
                            }
                            // CurrentMonitoringData is pointed at the selected pack's object, not
                            // a copy. The cell and temperature rebuilds queued above fill that
                            // same object once the dispatcher runs them.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only for frames that passed both the parse
                            // check and the voltage check.
                            GlobalMaster.RestoreStatus();
                        }      
                        else
                        {
                            /////数据异常进行丢弃处理
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }       
                    }
                    break;
                // 0x44 carries alarm, balance, protection and control bits. The whole branch is
                // wrapped in a try, so a malformed payload or an index past the current lists is
                // logged when logging is enabled and counted in errIndex instead of propagating.
                case 0x44:   /////读保护报警数据时，均衡状态使用输出比较安全
                    if (_rpack.Bytes != null)
                    {
                        try
                        {   
                            // PACKAlarms parses the payload with the reply address and info
                            // length. Only packs[0] is used, mirroring the 0x42 branch.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms == null|| packAlarms.packs[0] ==null)
                            {
                                /////解析数据异常
                                /////数据异常进行丢弃处理
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                            // The two balance status bytes are turned into one flag array, first
                            // byte first. Cell i takes the flag at index i of that array.
                            bool[] blancedStates = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balance flags are copied only when the alarm
                            // array length equals the current cell count. If 0x44 arrives before
                            // any 0x42 has built the list, or the counts differ, cell states are
                            // left as they were.
                            if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                
                                for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = blancedStates[i];
                                }
                            }
                            // Temperature alarms follow the same rule, matched by length against
                            // the current temperature list. The order is that list's order:
                            // numbered sensors, then MOS, then ambient.
                            if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // The bits are read from different bytes. ProtectStates2 bit 7 is
                            // fully charged. ProtectStates3 bit 0 is Bluetooth and bit 1 is Wi-Fi.
                            // InstructionsStates bit 1 is the charge MOS, bit 2 the discharge MOS,
                            // bit 7 the heater, bit 5 ACin and bit 0 Limit. Example:
                            // InstructionsStates 0x06 marks both MOS paths on and everything else
                            // off.
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;//充满状态

                            BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3& 0x02) == 0x02;

                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);//是否打开充电回路
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);//是否打开放电回路
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin =(packAlarms.packs[0].InstructionsStates & 0x20)==0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bit 6 sets system lock and bit 0 the beeper. Bits 5
                            // and 4 are inverted: a set bit disables the LED alarm or the limit.
                            // Example: ControlStates 0x21 enables the beeper and disables the LED
                            // alarm.
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last accepted 0x42 frame, not from this payload. A
                            // current of exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent<0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates &0x20)==0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                            // Fault, protection and warning texts are built per pack and then
                            // mirrored into the Current* properties for the selected pack. The
                            // protection text combines four status bytes, including
                            // InstructionsStates.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus is a one-shot. The first 0x44 handled while it is set
                            // copies ControlStates bit 3, inverted, into the "0x99_0809" system
                            // setting. The flag is then cleared, so later 0x44 replies leave that
                            // setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((packAlarms.packs[0].ControlStates & 0x08) != 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，"+ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                        
                    }
                    break;
                // 0xC1 reads the board version from exactly the first 20 payload bytes. A shorter
                // payload makes GetString throw, and this branch has no catch.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //解析
                        string boardVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = boardVersion;
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xC6 splits the payload: the last 10 bytes are the hardware version and
                        // everything before them is the software version. Example: a 30-byte
                        // payload gives 20 bytes of software text and 10 of hardware text. A
                        // payload under 10 bytes gives a negative length, which GetString rejects.
                        int versionLength = _rpack.Bytes.Length - 10;
                        string PACSosftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = PACSosftWareVersion;
                        string HardWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = HardWareVersion;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count comes from InfoLen rather than the payload length.
                        // InfoLen minus 4, halved, is the number of characters. Example: InfoLen
                        // 84 gives 40 characters: 0 to 19 for the BMS text and 20 to 39 for the
                        // pack text.
                        int count = (_rpack.InfoLen - 4) / 2;
                        byte[] bmsBytes = new byte[20];
                        bool PackThree = false;
                        int packThreeLength = count - 20;
                        byte[] packBytes = new byte[Math.Max(packThreeLength, 0)];
                        string strBMSDevice = string.Empty;
                        string strPackDevice = string.Empty;
                        // The first two payload bytes are skipped before the text starts, so
                        // character i is payload byte i + 2.
                        byte[] relArr = _rpack.Bytes.Skip(2).ToArray();
                        for (int i = 0; i < count; i++)
                        {
                            // The first 20 characters always go to the BMS text. PackThree turns
                            // true only when the count exceeds 20, so a 20-character reply leaves
                            // PACKInfo unchanged.
                            if (i <= 19)
                            {
                                // The whole array is decoded on every iteration and one character
                                // is taken. If count exceeds the decoded length, Substring throws.
                                strBMSDevice += Encoding.ASCII.GetString(relArr).Substring(i, 1);
                            }
                            else
                            {
                                PackThree = true;
                                if (i - 20 < packThreeLength)
                                {
                                    strPackDevice += Encoding.ASCII.GetString(relArr).Substring(i, 1);
                                }
                            }

                        }
                        // Padding NULs and spaces are removed only after both texts are assembled,
                        // so embedded spaces are lost as well.
                        strBMSDevice = strBMSDevice.Replace("\0", "").Replace(" ", "");
                        if (PackThree)
                        {
                            strPackDevice = strPackDevice.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strPackDevice;
                        }
                        BmsInstance.BMSInfo = strBMSDevice;
                    }
                    break;
                    ///主机记录模块
                case 0xA1:
                    {
                        // 0xA1 returns one stored board record per reply. A null or empty payload
                        // ends the reading loop by clearing IsReadBoardRecords. Any exception
                        // while parsing a record also ends it, so a truncated record stops the
                        // whole read.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                ///没有更多数据了
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                SinglePackData singleData = new SinglePackData();
                                // Records from this reply are always tagged as pack 1.
                                singleData.PackNo = 1;
                                int i = 0;
                                string strTime = string.Empty;
                                // The timestamp is six bytes: year offset from 2000, month, day,
                                // hour, minute and second. Unlike the 0xB1 branch, fields are not
                                // zero-padded, so a minute byte of 7 prints as 7, not 07.
                                strTime += (_rpack.Bytes[i++] + 2000).ToString();
                                strTime += "-";
                                strTime += _rpack.Bytes[i++].ToString();
                                strTime += "-";
                                strTime += _rpack.Bytes[i++].ToString();
                                strTime += " ";
                                strTime += _rpack.Bytes[i++].ToString();
                                strTime += ":";
                                strTime += _rpack.Bytes[i++].ToString();
                                strTime += ":";
                                strTime += _rpack.Bytes[i++].ToString();
                                singleData.DataTime = strTime;
                                // The record number is one more than the number of records already
                                // in BoardData when this reply is parsed. The add itself happens
                                // later on the UI thread.
                                singleData.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte is followed by that many big-endian 16-bit cell
                                // values. They are stored raw, without the /1000 scaling used for
                                // the total voltage.
                                int bmsNum = _rpack.Bytes[i++];
                                for (int j = 0; j < bmsNum; j++)
                                {
                                    double voltage = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                                    singleData.SingleBMSVoltages.Add(voltage);
                                }
                                int temperNum = _rpack.Bytes[i++];
                                for (int j = 0; j < temperNum; j++)
                                {
                                    // Temperatures use the same offset of 2730 in tenths as the
                                    // monitoring path. Example: 0x0BA4 = 2980 gives 25.0.
                                    double temperature = (((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730) / 10D);
                                    singleData.Temperatures.Add(temperature);
                                }
                                // The current is four bytes assembled into a signed int, then
                                // divided by 100. Example: FF FF FB 1E is -1250, giving -12.5.
                                singleData.Current = ((_rpack.Bytes[i++] << 24 | _rpack.Bytes[i++] << 16 | _rpack.Bytes[i++] << 8 | _rpack.Bytes[i++])) / 100D; ;
                                // The total voltage is divided by 1000. The remaining and full
                                // capacities are raw 16-bit values multiplied by 10.
                                singleData.TotalVoltage = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 1000D;
                                singleData.RemainingCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
                                singleData.FullCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10; ;
                                // SOC is recomputed from the capacities and clamped to 0..100, so
                                // a remaining value above full capacity still shows 100.
                                double soc = Math.Round(singleData.RemainingCapacity / singleData.FullCapacity * 100, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                singleData.SOC = soc;
                                //读取状态
                                byte SYSPRO = _rpack.Bytes[i++];
                                byte SYSALM1 = _rpack.Bytes[i++];
                                byte SYSALM2 = _rpack.Bytes[i++];
                                byte SYSSTS = _rpack.Bytes[i++];
                                byte cmd = _rpack.Bytes[i++];
                                byte SYSPRO2 = 0;
                                // Each tail byte is read only if the payload still has a byte at
                                // index i; otherwise it stays 0. The condition Count() >= i + 1 is
                                // the same as i < Count(). This lets shorter records parse with
                                // zeroed error and reason fields.
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    SYSPRO2 = _rpack.Bytes[i++];
                                }
                                // Two bytes are skipped unconditionally between the second
                                // protection byte and the first error byte. This keeps the error
                                // bytes at the offsets the record layout uses.
                                i++;
                                i++;
                                byte SYSERR1 = 0;
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    SYSERR1 = _rpack.Bytes[i++];
                                }
                                byte SYSERR2 = 0;
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    SYSERR2 = _rpack.Bytes[i++];
                                }
                                byte SYSERR3 = 0;
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    SYSERR3 = _rpack.Bytes[i++];
                                }
                                byte reasonInfo = 0;
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    reasonInfo = _rpack.Bytes[i++];
                                }
                                byte oldReason = 0;
                                if (_rpack.Bytes.Count() >= i + 1)
                                {
                                    oldReason = _rpack.Bytes[i++];
                                }
                                // Max and Min on an empty cell list throw. A record with zero
                                // cells is therefore caught below and stops the record read.
                                singleData.SingleMaxVoltage = singleData.SingleBMSVoltages.Max();
                                singleData.SingleMinVoltage = singleData.SingleBMSVoltages.Min();
                                singleData.SingleVoltageDiff = singleData.SingleMaxVoltage - singleData.SingleMinVoltage;
                                singleData.ErrMsg = GetFaultStr(SYSERR1, SYSERR2, SYSERR3);
                                // The record has no fourth protection byte, so null is passed
                                // where the 0x44 branch passes ProtectStates3.
                                singleData.ProtectMsg = GetProtectStr(SYSPRO, SYSPRO2, SYSSTS, null);
                                singleData.WarnningMsg = GetAlarmStr(SYSALM1, SYSALM2);
                                singleData.RecordReason = GetStatusStr(reasonInfo, oldReason);
                                // A column layout request sized by the first record's cell and
                                // temperature counts is sent while isGenedSaveRecordsCloumn is
                                // false. This method never sets that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singleData.SingleBMSVoltages.Count(), singleData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is observable, so the record is added on the
                                // dispatcher. The view is then told to scroll to the last row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(singleData);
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
                            break;
                        }
                    }
                    break;
                // 0xB1 formats six bytes as a clock string with two-digit fields after the year
                // offset from 2000. Example: hour byte 9 and minute byte 7 give "09:07".
                case 0xB1://读取系统时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //解析
                        string time = string.Empty;
                        time += (_rpack.Bytes[0] + 2000).ToString();
                        time += "-";
                        time += _rpack.Bytes[1].ToString("D2");
                        time += "-";
                        time += _rpack.Bytes[2].ToString("D2");
                        time += " ";
                        time += _rpack.Bytes[3].ToString("D2");
                        time += ":";
                        time += _rpack.Bytes[4].ToString("D2");
                        time += ":";
                        time += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // A successful time read also flashes success for one second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                    #endregion
                    #region 参数设置
                // From here on, write and read replies come in pairs. Each pair reports one step
                // of a fifteen-step parameter exchange through ReadStatu. The step numbers do not
                // follow command order: 0xd0/0xd1 is step 1, 0xd2/0xd3 step 2, 0xd6/0xd7 step 3,
                // 0xd4/0xd5 step 4, and 0xe6/0xe7 closes the sequence.
                case 0xd0:///下位机将控制状态设置为禁止          
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero status turns off the executing indicator and flashes the
                        // error flag for two seconds. Processing continues anyway, so the progress
                        // text is still advanced.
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1: ///读取下位机的控制状态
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
                        // In read replies the payload is still parsed after an error status, so
                        // the fields get whatever bytes the board returned.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int readBytesIndex = 0;
                        // The layout is an enable byte, three big-endian 16-bit thresholds
                        // (warning, protect, recovery) and a one-byte delay. Voltages are divided
                        // by 1000 and shown with three decimals. Example: 0x0E10 = 3600 gives
                        // "3.600".
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        // The delay byte counts steps of 100. Example: 20 gives "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd2:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xd3: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int readBytesIndex = 0;
                        // Same layout as the 0xd1 reply, targeting the second voltage group,
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd4:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xd5: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int readBytesIndex = 0;
                        // Same layout, for FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd6:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xd7: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int readBytesIndex = 0;
                        // Same layout, for FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                        ushort recovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd8:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xd9: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int readBytesIndex = 0;
                        // This group has no recovery value: enable, warning and protect as raw
                        // 16-bit numbers without scaling, then the delay in steps of 100. It feeds
                        // BmsCfgs[0], the group whose items 3 and 4 come from 0xE3.
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xda:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xdb: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int readBytesIndex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable =_rpack.Bytes[readBytesIndex++]!=0;
                        // These thresholds are signed 16-bit values and the magnitude is stored.
                        // Example: FF 9C is -100, so 100 is shown. Results go to BmsCfgs[2], which
                        // 0xE3 and 0xE5 also extend.
                        short warning = (short)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protect = (short)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xdc:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xdd: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int readBytesIndex = 0;
                        // The temperature thresholds are tenths with an offset of 273 removed,
                        // shown with two decimals. Example: 0x0BA4 = 2980 gives 298.0 - 273 =
                        // 25.00. One enable byte drives both the charge group FormCfg2[0] and the
                        // discharge group FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort chargeWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)chargeWarning / 10,2) - 273).ToString("F2"));
                        ushort chargeProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)chargeProtect / 10, 2) - 273).ToString("F2"));
                        ushort chargeRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)chargeRecovery / 10, 2) - 273).ToString("F2"));
                        // The discharge group has no enable byte of its own and copies the charge
                        // group's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort dischargeWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)dischargeWarning / 10, 2) - 273).ToString("F2"));
                        ushort dischargeProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)dischargeProtect / 10, 2) - 273).ToString("F2"));
                        ushort dischargeRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)dischargeRecovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xdf: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int readBytesIndex = 0;
                        // Same layout as 0xdd, pairing FormCfg2[1] with FormCfg2[3] under one
                        // enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort chargeWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)chargeWarning / 10, 2) - 273).ToString("F2"));
                        ushort chargeProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)chargeProtect / 10, 2) - 273).ToString("F2"));
                        ushort chargeRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)chargeRecovery / 10, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort dischargeWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)dischargeWarning / 10, 2) - 273).ToString("F2"));
                        ushort dischargeProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)dischargeProtect / 10, 2) - 273).ToString("F2"));
                        ushort dischargeRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)dischargeRecovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xe3: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        int readBytesIndex = 0;
                        // 0xE3 has no enable byte. It carries the second discharge protection
                        // threshold (signed, magnitude stored) and its delay, then the matching
                        // charge pair. These delays use steps of 25, not 100. Example: a delay
                        // byte of 8 gives 200.
                        short dischargeProtect2 = (short)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeProtect2));
                        byte dischargeDelay2 = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeDelay2 * 25);
                        short chargeProtect2 = (short)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        // The charge pair goes into BmsCfgs[0] items 3 and 4. These are the slots
                        // the page builder at the top adds.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(chargeProtect2));
                        byte chargeDelay2 = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(chargeDelay2 * 25);
                    }
                    break;
                case 0xe4:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xe5: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        // The single payload byte is the short-circuit delay in steps of 25,
                        // stored as item 5 of the BmsCfgs[2] group.
                        byte shortCircuitDelay = _rpack.Bytes[0];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                case 0xa8:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        int readBytesIndex = 0;
                        // The sleep voltage is divided by 1000, and the sleep delay is stored raw.
                        // They go to items 2 and 3 of BmsCfgs[3]; the 0xB6 reply fills items 0 and
                        // 1 of the same group.
                        ushort sleepVoltage = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)sleepVoltage / 1000);
                        ushort sleepDelay = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                case 0xB5:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        int readBytesIndex = 0;
                        // The balance start voltage is divided by 1000, and the balance voltage
                        // difference is stored raw. Both go to BmsCfgs[3] items 0 and 1.
                        ushort balanceVoltage = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceVoltage / 1000);
                        ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                case 0xAE:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        int readBytesIndex = 0;
                        // The cut-off voltage is divided by 1000. The cut-off current and the
                        // one-byte low warning are stored raw in BmsCfgs[1].
                        ushort cutOffVoltage = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)cutOffVoltage / 1000);
                        ushort cutOffCurrent = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xe0:///下位机将控制状态设置为禁止          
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xe1: ///读取下位机的控制状态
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int readBytesIndex = 0;
                        // Single temperature group with its own enable byte, same tenths-minus-273
                        // conversion as 0xdd.
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warning / 10, 2) - 273).ToString("F2"));
                        ushort protect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6:///下位机将控制状态设置为禁止          
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE6 is the last write step. It clears the executing indicator on the
                        // calling thread whatever the status, and empties the progress text
                        // instead of showing a step number.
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
                case 0xe7: ///读取下位机的控制状态
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE7 is the last read step. The executing indicator is cleared here
                        // directly, so the error task below only flashes ShowErr.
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
                        int readBytesIndex = 0;
                        // The high group FormCfg2[6] is read first and its enable byte is copied
                        // to the low group FormCfg2[5], which follows it in the payload.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[readBytesIndex++] != 0;
                        ushort highWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)highWarning / 10, 2) - 273).ToString("F2"));
                        ushort highProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)highProtect / 10, 2) - 273).ToString("F2"));
                        ushort highRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)highRecovery / 10, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort lowWarning = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)lowWarning / 10, 2) - 273).ToString("F2"));
                        ushort lowProtect = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)lowProtect / 10, 2) - 273).ToString("F2"));
                        ushort lowRecovery = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)lowRecovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6://读取充电电流保护点
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Three big-endian 16-bit capacities (remaining, full, design) are
                        // multiplied by 10 into SystemCfgs[5]. System configs are updated through
                        // a SetValue property assignment rather than the SetValue call used for
                        // the BmsCfgs groups.
                        int readBytesIndex = 0;
                        ushort remainingCapacity = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity*10;
                        ushort fullCapacity = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity*10;
                        ushort designCapacity = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity*10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:///读取灵敏度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int readBytesIndex = 0;
                        // A single raw 16-bit value fills the first item of SystemCfgs[3],
                        // unscaled.
                        ushort startUpCurrent = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb://读取协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int readBytesIndex = 0;
                        // Only a three-byte reply is accepted, as CAN protocol, RS485 protocol and
                        // mode bytes. These are stored as raw values. Any other length sets all
                        // three to -1 as an "unknown" marker.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[readBytesIndex++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[readBytesIndex++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[readBytesIndex++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                        
                    }
                    break;
                case 0x60:///下位机读取协议列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int readBytesIndex = 0;
                        // The reply holds a CAN count followed by that many protocol serials, then
                        // an RS485 count and its serials. The items are appended; the lists are
                        // not cleared here, so a repeated 0x60 adds to what is already there.
                        byte canCount = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[readBytesIndex++]));
                        }
                        byte rs485Count = _rpack.Bytes[readBytesIndex++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[readBytesIndex++]));
                        }
                    }
                    break;
                case 0x61:///读取协议大类标题
                    if(_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int readBytesIndex = 0;
                        byte nameCount = _rpack.Bytes[readBytesIndex++];
                        // The request in PACKCOMMAND decides how the reply is read. Byte 0 equal
                        // to 0 means ASCII names. Byte 1 equal to 1 selects the RS485 list, and
                        // anything else selects CAN. Byte 2 is the expected name count. A reply
                        // whose count differs is ignored after status is restored.
                        bool IsAscII = _rpack.PACKCOMMAND[0] == 0x00;
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocoList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                // Each entry is a protocol serial byte followed by a
                                // NUL-terminated name. If the payload ends before a NUL, the name
                                // runs to the end of the payload.
                                byte protocolNumber = _rpack.Bytes[readBytesIndex++];
                                string name = "";
                                if (IsAscII)
                                {
                                    while (readBytesIndex < _rpack.Bytes.Length)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex++, 1);
                                        if (character == "\0")
                                            break;
                                        name += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (readBytesIndex < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[readBytesIndex++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }
                                    // Non-ASCII names are sniffed from the first byte's high hex
                                    // digit. A first byte of 0xE0 to 0xEF, for example 0xE5,
                                    // selects UTF-8; anything else, for example 0xC4, selects
                                    // GB2312. An empty name gives an empty hex string, goes to
                                    // GB2312 and decodes to an empty name.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-","").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }

                                // Names are matched to list items by serial, not by position. A
                                // serial not listed by a prior 0x60 reply is silently dropped, so
                                // 0x60 must be handled before 0x61.
                                ProtocolItem protocolItem = protocoList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name;
                                }
                            }
                        }                        
                    }
                    break;
                case 0x62:///下位机读取当前协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int readBytesIndex = 0;
                        // The current protocol reply must be exactly two bytes, CAN serial then
                        // RS485 serial. Each serial is turned into its position in the list built
                        // by 0x60, so ProtocolSetting holds list indexes here but raw bytes after
                        // 0xeb. A serial not found leaves the previous value in place.
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte canProtocolId = _rpack.Bytes[readBytesIndex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocolId)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485ProtocolId = _rpack.Bytes[readBytesIndex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485ProtocolId)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths. This distinguishes a 0x62 result
                            // from the -1 that 0xeb uses for a malformed reply.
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
                        // 0x64 clears the selected pack's communication slot and marks the
                        // exchange analysed before looking at the status, so even an error reply
                        // counts as answered.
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
                        
                        int readBytesIndex = 0;
                        // The first payload byte tells the outcome: 1 means data follows, 0 means
                        // the board does not support the query (ShowUnSup), and any other value is
                        // an error.
                        if (_rpack.Bytes[readBytesIndex++] == 0x01)
                        {
                            byte state = _rpack.Bytes[readBytesIndex++];
                            // The connection state byte maps 0 to 4 onto localized texts. Any
                            // other value shows the literal "Unknown".
                            switch (state)
                            {
                                case 0:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Offline"); break;
                                case 1:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break;
                                case 2:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Connecting"); break;
                                case 3:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Online"); break;
                                case 4:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Unbound"); break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";break;
                            }
                            // Six bytes are formatted as twelve uppercase hex characters with no
                            // separators.
                            byte[] mac = new byte[6];
                            Array.Copy(_rpack.Bytes, readBytesIndex, mac, 0, 6);
                            string macAddress = BitConverter.ToString(mac).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                            readBytesIndex += 6;
                            // The IMEI, IMSI, app version and SDK version are each a length byte
                            // followed by that many ASCII bytes. The offset advances by the length
                            // after each one, so one wrong length shifts every later field. A
                            // single signal byte sits between the IMSI and the app version.
                            byte imeiLen = _rpack.Bytes[readBytesIndex++];
                            string imei = Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex, imeiLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = imei;
                            readBytesIndex += imeiLen;
                            byte imsiLen = _rpack.Bytes[readBytesIndex++];
                            string imsi = Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex, imsiLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = imsi;
                            readBytesIndex += imsiLen;
                            byte rssi = _rpack.Bytes[readBytesIndex++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                            byte appVersionLen = _rpack.Bytes[readBytesIndex++];
                            string appVersion = Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex, appVersionLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = appVersion;
                            readBytesIndex += appVersionLen;
                            byte sdkVersionLen = _rpack.Bytes[readBytesIndex++];
                            string sdkVersion = Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex, sdkVersionLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = sdkVersion;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }else if(_rpack.Bytes[0] == 0x00)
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
                case 0x66:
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
                        int readBytesIndex = 0;
                        if (_rpack.Bytes[readBytesIndex++] == 0x01)
                        {
                            // The version is a length byte followed by that many ASCII bytes,
                            // written to the first item of SystemCfgs[9].
                            byte versionLength = _rpack.Bytes[readBytesIndex++];
                            string version = (Encoding.ASCII.GetString(_rpack.Bytes, readBytesIndex, versionLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = version;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (_rpack.Bytes[0] == 0x00)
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
                case 0x67://修改扬声器设备配置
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
                        // Byte 5 is the result code. 0 means handled, 1 means unsupported, and
                        // anything else is an error. On success, bytes 3 and 4 form the
                        // sub-command, high byte first.
                        if (_rpack.Bytes[5] == 0x00)
                        {
                            int cmd = _rpack.Bytes[3] << 8 | _rpack.Bytes[4];
                            switch (cmd)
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
                                    // For sub-commands 0x0F04 and 0x0F05, byte 8 is a signal
                                    // value. It is shown as a positive number with the suffix "
                                    // dbm*(-1)", so 45 displays as "45 dbm*(-1)". A value of 0
                                    // writes an error text into the same row and flashes the error
                                    // flag.
                                    if (_rpack.Bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05:
                                    if (_rpack.Bytes[8] > 0)
                                    {
                                        // Same handling as 0x0F04, but written to SystemCfgs[11]
                                        // with the SSID error label.
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("SSID") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                // Any sub-command other than the three above is reported as a
                                // failed operation.
                                default://操作失败
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (_rpack.Bytes[5] == 0x01)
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
                case 0x68://配置模块信息
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Besides the usual acknowledgement, 0x68 sets IsPassThrough and
                            // clears the timeout counter for the selected pack.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // The frame holds a sub-command in bytes 2 and 3, an error code in
                            // byte 4, a response length in bytes 5 and 6, and data from byte 7.
                            byte Error = _rpack.Bytes[4];
                            string info = "";
                            int responseLen = _rpack.Bytes[5] << 8 | _rpack.Bytes[6];
                            switch ((_rpack.Bytes[2] << 8 | _rpack.Bytes[3]))
                            {
                                case 0x0500:
                                    // The status reply is a fixed run of single-byte flags from
                                    // byte 7 to byte 18. A value of 1 selects the positive text.
                                    // Byte 8 is shown as a raw number, and byte 13 is not read.
                                    BmsInstance.DMParameter.GpsSignal = _rpack.Bytes[7] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = _rpack.Bytes[8].ToString();
                                    BmsInstance.DMParameter.SimCard = _rpack.Bytes[9] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = _rpack.Bytes[10] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = _rpack.Bytes[11] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = _rpack.Bytes[12] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = _rpack.Bytes[14] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = _rpack.Bytes[15] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = _rpack.Bytes[16] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = _rpack.Bytes[17] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = _rpack.Bytes[18] == 0x01 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    {
                                        // The address field is 40 ASCII bytes at offset 7 and the
                                        // port field is 6 bytes at offset 47. They are joined with
                                        // ":" without removing NUL padding, so any padding stays
                                        // in ReadIp.
                                        string IP = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "";
                                        string Port = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "";
                                        BmsInstance.DMParameter.ReadIp = IP + ":" + Port;
                                    }
                                    break;
                                case 0x0503:
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = _rpack.Bytes[7] << 8 | _rpack.Bytes[8];
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = _rpack.Bytes[7] << 8 | _rpack.Bytes[8];
                                    break;
                                case 0x0506:
                                    // The text replies use the response length from bytes 5 and 6.
                                    // If that length runs past the payload, GetString throws and
                                    // the catch below rethrows it to the caller.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x050B:
                                    BmsInstance.DMParameter.ReadLoggingTime = _rpack.Bytes[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x050F:
                                    {
                                        string IP = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "";
                                        string Port = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "";
                                        BmsInstance.DMParameter.ReadOtherIp = IP+":"+Port;
                                    }
                                    break;
                                case 0x0511:
                                    // Two 32-bit big-endian frequencies follow one another, at
                                    // bytes 7 to 10 and 11 to 14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (_rpack.Bytes[7] << 24) + (_rpack.Bytes[8] << 16) + (_rpack.Bytes[9] << 8) + _rpack.Bytes[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (_rpack.Bytes[11] << 24) + (_rpack.Bytes[12] << 16) + (_rpack.Bytes[13] << 8) + _rpack.Bytes[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(_rpack.Bytes, 7, responseLen) ?? "";
                                    // The error code is turned into text only for sub-command
                                    // 0x0581. For other sub-commands a failure shows the generic
                                    // failed notice with an empty detail.
                                    switch (Error)
                                    {
                                        case 0x00:
                                            info = Model.ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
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
                            // The notice depends only on the error byte, so it is shown for every
                            // sub-command, including ones not matched above.
                            if (Error == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Bookmark);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                            }
                            // The executing indicator is cleared after the notice is queued, on
                            // every non-null 0x68 reply.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The catch rethrows unchanged, so a malformed 0x68 reply still propagates
                        // out of AnalyseData after any state already written.
                        throw;
                    }
                    break;
                case 0x69://新蓝牙透传协议
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Pass-through frame: byte 0 is the sub-command, bytes 1 and 2 are a
                            // big-endian data length, and the data follows. Take stops at the
                            // payload end, so a length larger than what arrived gives a shorter
                            // array, not an exception.
                            byte XCCommand = _rpack.Bytes[0];
                            int XCResponseLen = _rpack.Bytes[1] << 8 | _rpack.Bytes[2];
                            byte[] XCValidData = _rpack.Bytes.Skip(3).Take(XCResponseLen).ToArray();
                            string resultInfo = null;
                            switch (XCCommand)
                            {
                                // Sub-commands 1, 6 and 8 need no decoding beyond the
                                // acknowledgement done above.
                                case 1:
                                case 6:
                                case 8:
                                    break;
                                case 2: // 读取设备ID
                                    BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(XCValidData).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 3:///读取设备入网状态
                                    // Unknown network status codes leave resultInfo null, and that
                                    // null is stored.
                                    switch (XCValidData[0])
                                    {
                                        case 0:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                            break;
                                        case 1:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                            break;
                                        case 2:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                            break;
                                        case 3:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                            break;
                                        case 4:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                            break;
                                        case 5:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                            break;
                                        default:
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = resultInfo;
                                    // The data is laid out as: status byte, MAC length L, L MAC
                                    // characters, serial length at index 2+L, then the serial from
                                    // index 3+L. Example: with L = 12, the MAC is bytes 2 to 13,
                                    // the serial length is byte 14 and the serial starts at byte
                                    // 15.
                                    byte[] macBytes = XCValidData.Skip(2).Take(XCValidData[1]).ToArray();
                                    string readMacOri = Encoding.ASCII.GetString(macBytes).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    // The MAC text is split into two-character groups joined by
                                    // ":", so "AABBCC" becomes "AA:BB:CC". With an odd length the
                                    // last character is dropped by the integer division.
                                    string readMac = string.Join(":",
                                        Enumerable.Range(0, readMacOri.Length / 2).Select(i => readMacOri.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = readMac;
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(XCValidData.Skip(3 + XCValidData[1]).Take(XCValidData[2 + XCValidData[1]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 4://读取设备软件版本
                                    BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(XCValidData).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 5:///读取SSID用户名和配网密码
                                    // Byte 0 is the SSID length S, and the SSID follows. The
                                    // password length sits at index 1+S and the password starts at
                                    // 2+S.
                                    BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(XCValidData.Skip(1).Take(XCValidData[0]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(XCValidData.Skip(1 + XCValidData[0] + 1).Take(XCValidData[1 + XCValidData[0]]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 7://读取License
                                    BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(XCValidData).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 48://立即连接的WIFI信号强度
                                    // Only the third data byte carries the test result. An
                                    // unlisted code leaves resultInfo null, which then replaces
                                    // the previous XcReadRssi text.
                                    switch (XCValidData[2])
                                    {
                                        case 1:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                            break;
                                        case 2:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                            break;
                                        case 3:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                            break;
                                        case 4:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                            break;
                                        case 5:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                            break;
                                        case 6:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                            break;
                                        case 7:
                                            resultInfo = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = resultInfo;
                                    break;
                                case 49:///立即连接的Access_point信号强度
                                    // The whole data array is reversed on little-endian hosts so
                                    // ToInt32 reads the value as big-endian. Example: 00 00 00 2D
                                    // gives 45. With more than four bytes, the value comes from
                                    // the last four bytes received.
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        Array.Reverse(XCValidData);
                                    }
                                    int rssi = BitConverter.ToInt32(XCValidData, 0);
                                    BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                    break;
                                default:
                                    break;
                            }

                        }

                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                case 0x80://MCU时钟源 Bit0-1 时钟源配置 0-外部时钟源 1- 内置时钟源
                    if (_rpack.Bytes != null)
                    {
                        // As with 0x64, the exchange is marked answered before the status is
                        // checked.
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
                        int readBytesIndex = 0;
                        // Byte 0 gives the clock source (0 external, otherwise internal), byte 1
                        // gives the MCU state (0 normal), and bytes 2 and 3 form the operating
                        // time, high byte first.
                        BmsInstance.MCUFreqClockType = _rpack.Bytes[readBytesIndex++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("external") : Model.ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[readBytesIndex++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("normal") : Model.ResourceManager.Current.GetStringResourceByKey("abnormal");
                        ushort operatingTime = (ushort)((_rpack.Bytes[readBytesIndex++] << 8) + _rpack.Bytes[readBytesIndex++]);
                        BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xFF: ///升级指令
                    if (_rpack.Bytes != null)
                    {
                        // The upgrade reply is examined only when the status is non-zero. With
                        // status 0 nothing happens at all, not even RestoreStatus.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            int readBytesIndex = 0;
                            // A first byte of 0xE5 with more than 25 payload bytes is compared
                            // against a fixed 25-byte sequence. A match flashes success and a
                            // mismatch flashes error. With 0xE5 and 25 bytes or fewer, no flag is
                            // shown.
                            if (_rpack.Bytes[readBytesIndex++] == 0xE5)
                            {
                                if (_rpack.Bytes.Length > 25)
                                {
                                    byte[] Matchbyte = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    if (_rpack.Bytes.Take(25).SequenceEqual(Matchbyte))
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
                    }
                    break;
                default:///设置指令
                    // Every command without its own case is treated as a setting acknowledgement:
                    // a non-zero status flashes the error flag for two seconds, and zero flashes
                    // success for one second. Both paths restore status first, and a null payload
                    // does neither.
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
    }
}
