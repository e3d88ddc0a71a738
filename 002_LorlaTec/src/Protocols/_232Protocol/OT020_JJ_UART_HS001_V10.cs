/*
 * Decodes replies from a battery management system received over an RS-232 link and copies the
 * decoded values into the shared BmsInstance model that the monitoring and settings views bind to.
 * AnalyseData switches on the reply's command byte. Live readings (0x42 analog, 0x44 alarms)
 * update the selected pack's MonitoringData and state flags. A numbered series of write
 * acknowledgements and read replies moves ReadStatu through "(1/15)" to "(14/15)" and fills
 * entries of FormCfg1, FormCfg2 and BmsCfgs. Most branches call GlobalMaster.RestoreStatus once a
 * payload is present and give feedback by raising ShowSuccess, ShowErr or ShowUnSup on a
 * background task that clears the flag after a sleep. Changes to bound collections are marshalled
 * to the UI thread, while scalar properties are set on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// HS001 reply handler for the RS-232 transport. It relies on inherited members such as
    /// BmsInstance, DefaultStatus, PACKAnalog, GetFaultStr, GetProtectStr, GetAlarmStr and
    /// BalancedStatus2Array, none of which are defined in this class.
    /// </summary>
    public class OT020_JJ_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），应答 0xF0 的值（[13]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the base class's pages and lets WithB35Pages extend them. Pages are then
            // appended to this collection, so the order of the additions decides the index each
            // page ends up at.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // Appended last, after the B35 pages. The 0xF0 (240) branch of AnalyseData writes its
            // reply into SystemCfgs[13].Configs[0], so this page has to keep that position if more
            // pages are added.
            packs.Add(FramePage(0xF0, 1, 1));
            return packs;
        }

        /// <summary>
        /// V11 and V12 build on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public OT020_JJ_UART_HS001_V10(BMS bms)
        {
        }

        /// <summary>
        /// Entry point for every decoded reply. The switch on _rpack.cmd picks one handler, and
        /// each handler reads its payload from _rpack.Bytes starting at offset 0, with 16-bit
        /// fields in big-endian order (high byte first). Most handlers do nothing when Bytes is
        /// null. The exceptions are 0x63, which looks only at the status number, and 0xA1, which
        /// treats null as the end of the board records. In the parameter branches a non-zero
        /// _rpack.num triggers the error flash, but the parsing that follows still runs on the same
        /// payload.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // The 0x63 reply is judged only by its status number, never by its payload. A num
                // of 9 shows a fault notice. Any other value, zero or not, gives the one-second
                // success flash. RestoreStatus is called first in both paths.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show builds UI elements, so it is posted through
                            // DispatcherHelper to the UI thread instead of being called from the
                            // thread that delivers the reply.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The flag is raised and cleared on a thread-pool task so that the
                            // one-second Sleep does not block reply handling. The same pattern
                            // recurs in every branch below, with ShowErr or ShowUnSup held for two
                            // seconds instead of one.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }


                    }
                    break;
                case 0x00://获取设备型号
                    {
                        // The model reply is accepted only with at least 20 bytes. All received
                        // bytes are decoded as ASCII and every NUL and space is removed, so "AB
                        // 12\0\0" is stored as "AB12". Shorter payloads are ignored without
                        // calling RestoreStatus.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }

                    }
                    break;
                case 0x90://获取从机数量
                    {
                        // Only the first payload byte is used, and it is passed to InitPACKS. Any
                        // further bytes are ignored.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                // The analog reply always updates the pack chosen in the UI, at
                // MonitoringData[SelectPack - 1], so SelectPack is 1-based. The responding address
                // is kept separately in CurrentAdr.
                case 0x42://获取电池信息
                    {
                        //电池信号

                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the payload for the responding address. A null
                            // result or a null first pack skips the whole update block and falls
                            // through to the log-and-count path below.
                            PACKAnalog _analog = this.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_analog != null && _analog.packs[0] != null)
                            {
                                double sum = 0;
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in _analog.packs[0].SingleBatteryVoltages)
                                {
                                    sum += item;
                                }
                                // Scaling: voltages arrive in thousandths and currents in
                                // hundredths. A raw PackAllVoltage of 53200 is shown as 53.2 and a
                                // PackCurrent of 1500 as 15.0. SOH, SOC, cycles and the capacity
                                // fields are copied without scaling. The independent voltage and
                                // current use the same divisors as the pack values.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _analog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _analog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _analog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _analog.packs[0].AllRemainingCapacity;

                                // Cell data is handled only when the reply reports at least one
                                // cell. With BatteryNum 0 the previous cell list and the min/max
                                // figures stay as they were.
                                if (_analog.packs[0].BatteryNum > 0)
                                {

                                    // SingleBatteries is bound to the view, so it is rebuilt on
                                    // the UI thread. The lambda runs later and reads the _analog
                                    // captured here, not a fresh reply.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // When cells already exist, their Alarm and IsBalanced
                                        // flags, which the 0x44 handler sets, are copied out
                                        // first. The rebuild then keeps them until the next alarm
                                        // reply refreshes them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                            foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarmEnums.Add(battery.Alarm);
                                                balances.Add(battery.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // The saved flags are reused only when the new cell
                                            // count is not larger than the saved one. With 16 old
                                            // cells and 16 new cells every flag is kept. With 16
                                            // old and 20 new, all 20 cells start as Normal and not
                                            // balanced, because the whole-list test fails rather
                                            // than a per-index one.
                                            for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i],
                                                    _analog.packs[0].BatteryNum <= alarmEnums.Count ? alarmEnums[i] : PACKData.AlarmEnum.Normal,
                                                    _analog.packs[0].BatteryNum <= balances.Count ? balances[i] : false
                                                    ));
                                            }
                                        }
                                        else
                                        {
                                            // First fill: each cell is numbered from 1 and gets
                                            // the default alarm and balance state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                            for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));
                                    // These figures are computed on the calling thread at once,
                                    // outside the queued lambda. They can therefore change before
                                    // the cell list on screen is rebuilt.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Min();
                                    // IndexOf returns the first matching cell, and +1 makes the
                                    // position 1-based. For voltages [3300, 3350, 3280], the
                                    // maximum 3350 is cell 2, the minimum 3280 is cell 3, and
                                    // VoltageDifference is 70, still in the raw unscaled unit.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Temperature probes are labelled by position: the last two are
                                // the MOS and environment probes, and all earlier ones get the
                                // numbered header.
                                if (_analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // Unlike the cell alarms, temperature alarms are kept per
                                        // index whenever the old list had that index. Growing from
                                        // 4 to 6 probes keeps the first 4 alarms and gives the 2
                                        // new entries Normal.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarmEnums.Add(temperature.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                            {
                                                // With TemperatureNum 6, indexes 0 to 3 get header+1
                                                // to header+4, index 4 gets the MOS label and index
                                                // 5 the environment label. With TemperatureNum 1 the
                                                // only probe fails the first two tests and is
                                                // labelled environment.
                                                if (i < _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are offset by 2730, scaled by 0.1 and
                                                    // rounded to one decimal: 2912 gives (2912 - 2730) *
                                                    // 0.1 = 18.2, and 2730 gives 0.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarmEnums.Count() ? alarmEnums[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarmEnums.Count() ? alarmEnums[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarmEnums.Count() ? alarmEnums[i] : PACKData.AlarmEnum.Normal));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill uses the constructor without an alarm
                                            // argument, with the same labels and conversion as
                                            // above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    }));
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry,
                                // so views reading the current pack see the values just stored.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                GlobalMaster.RestoreStatus();

                                // A return rather than a break, so that a successful decode skips
                                // the failure logging and error counting that follow this block.
                                return;
                            }
                            // Reached only when PACKAnalog gave no usable pack. The reply is
                            // dropped, logged only if SysConfig.Log is on, and
                            // TaskManager.errIndex is incremented. RestoreStatus is not called on
                            // this path.
                            if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            Service.BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and status reply. Everything runs inside try, so a decoding or indexing
                // exception is logged and counted like a rejected decode instead of leaving
                // AnalyseData.
                case 0x44://获取电池告警信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                PACKAlarms _alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                // A rejected decode is logged and counted. The break then leaves
                                // the switch from inside the try, and RestoreStatus is not called.
                                if (_alarms == null || _alarms.packs[0] == null)
                                {
                                    if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    Service.BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                                BmsInstance.VAlarm = _alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are turned into one balance flag per
                                // cell by BalancedStatus2Array. The flags are then read by cell
                                // index in the loop below.
                                bool[] _battBalances = BalancedStatus2Array(new byte[] { _alarms.packs[0].EqualisationStates1, _alarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the list built by the 0x42
                                // handler has exactly as many entries as this reply has alarms. On
                                // a mismatch, or before any 0x42 reply, the current flags stay
                                // unchanged.
                                if (_alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < _alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _battBalances[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are written only
                                // when the probe count matches the alarm count.
                                if (_alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < _alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Single-bit flags: ProtectStates2 bit 7 marks a full charge, and
                                // ProtectStates3 bits 0 and 1 give the Bluetooth and Wi-Fi states.
                                this.BmsInstance.PackStates.FullyCharge = (_alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                this.BmsInstance.PackStates.BTStatus = (_alarms.packs[0].ProtectStates3 & (1 << 0)) == (1 << 0);
                                this.BmsInstance.PackStates.WIFIStatus = (_alarms.packs[0].ProtectStates3 & (1 << 1)) == (1 << 1);
                                // InstructionsStates bits: bit 1 is the charge MOS, bit 2 the
                                // discharge MOS and bit 7 the heater, which go through Update
                                // methods. Bits 5 and 0 are assigned directly to ACin and Limit.
                                this.BmsInstance.PackStates.UpdateChargeMOSState((_alarms.packs[0].InstructionsStates & 0b0010) == 0b0010);
                                this.BmsInstance.PackStates.UpdateDisChargeMOSState((_alarms.packs[0].InstructionsStates & 0b0100) == 0b0100);
                                this.BmsInstance.PackStates.UpdateHeaterEnable((_alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                this.BmsInstance.PackStates.ACin = (_alarms.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);//外部电源激活
                                this.BmsInstance.PackStates.Limit = (_alarms.packs[0].InstructionsStates & (1 << 0)) == (1 << 0);//限流板
                                this.BmsInstance.PackStates.UpdateSystemLockEnable((_alarms.packs[0].ControlStates & (1 << 6)) == (1 << 6)); //电池模块是否开启系统锁
                                // Charging and discharging are not read from this reply. They come
                                // from the sign of SelectCurrent stored by the last 0x42 reply:
                                // positive sets the charge flag, negative the discharge flag, and
                                // zero clears both.
                                this.BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent) > 0; //正常充电电流1
                                this.BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0; //正常放电

                                // This bit is inverted: a cleared ControlStates bit 5 enables the
                                // LED alarm. Bit 4 below is read the same way for limiting, while
                                // bit 0 must be set to enable the beeper.
                                this.BmsInstance.PackStates.UpdateLEDAlarmEnable((_alarms.packs[0].ControlStates & (1 << 5)) != (1 << 5));

                                this.BmsInstance.PackStates.UpdateLimitEnable((_alarms.packs[0].ControlStates & (1 << 4)) != (1 << 4));
                                this.BmsInstance.PackStates.UpdateBeepAlarmEnable((_alarms.packs[0].ControlStates & (1 << 0)) == (1 << 0));
                                //init 告警信息
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_alarms.packs[0].ErrStates, _alarms.packs[0].ErrStates2);
                                // Protection text combines four status bytes, including
                                // ProtectStates3. Fault, protection and warning texts are stored
                                // per pack and then mirrored into the Current* properties for the
                                // selected pack.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_alarms.packs[0].ProtectStates1, _alarms.packs[0].ProtectStates2, _alarms.packs[0].InstructionsStates, _alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_alarms.packs[0].AlarmStates1, _alarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // Runs once while DefaultStatus is set. A cleared ControlStates
                                // bit 3 makes the config entry true, and DefaultStatus is then
                                // cleared so that later alarm replies leave that entry alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_alarms.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the block above ends here. Its text is logged
                                // when logging is on, the reply is counted in errIndex, and
                                // RestoreStatus is skipped.
                                if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                Service.BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0xC1: //软件版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The software version is taken from exactly the first 20 payload
                            // bytes, decoded as ASCII with every NUL and space removed.
                            string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                        }

                    }
                    break;
                case 0xC6: //获取硬件版本号，软件版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The payload is split ten bytes from the end. A 30-byte payload gives
                            // bytes 0 to 19 as the PACE software version and bytes 20 to 29 as the
                            // hardware version.
                            int PaceLien = _rpack.Bytes.Length - 10;
                            string PacekStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, PaceLien).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = PacekStr;
                            string HardStr = Encoding.ASCII.GetString(_rpack.Bytes, PaceLien, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = HardStr;
                        }
                    }
                    break;
                case 0xC2://获取电池芯型及参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. The first 20 characters form
                            // the BMS info and the rest the PACK info. For example, InfoLen 80
                            // gives 40 characters, 20 for each part. With InfoLen 40 there is no
                            // PACK part, and PACKInfo keeps its previous value.
                            int textLength = _rpack.InfoLen / 2;
                            byte[] data = new byte[20];
                            bool hasPackInfo = false;
                            int packInfoLength = textLength - 20;
                            byte[] data2 = new byte[Math.Max(packInfoLength, 0)];
                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            for (int i = 0; i < textLength; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each character is taken by decoding the whole payload as
                                    // ASCII and cutting one character out at position i.
                                    string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += ch;
                                    continue;
                                }
                                else
                                {
                                    hasPackInfo = true;
                                    // packInfoLength is textLength - 20, so this test holds for
                                    // every index past 19 and all remaining characters go to
                                    // packInfo.
                                    if (i - 20 < packInfoLength)
                                    {
                                        string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += ch;
                                        continue;
                                    }
                                }
                            }
                            // NULs and spaces are stripped only after the characters have been
                            // collected, so padding inside either 20-character part disappears
                            // too.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }

                            BmsInstance.BMSInfo = bmsInfo;
                        }

                    }
                    break;
                case 0xA1:
                    {
                        // Board history arrives as one record per reply. Both an empty payload and
                        // a null one clear IsReadBoardRecords, which ends the record reading.
                        // RestoreStatus runs before the empty check.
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
                                SinglePackData record = new SinglePackData();
                                record.PackNo = 1;
                                int index = 0;
                                string time = string.Empty;
                                // The timestamp is six bytes: year offset from 2000, month, day,
                                // hour, minute and second. They are written without zero padding,
                                // so a month byte of 5 gives "5", whereas the 0xB1 handler pads it
                                // to "05".
                                time += (_rpack.Bytes[index++] + 2000);
                                time += "-";
                                time += _rpack.Bytes[index++].ToString();
                                time += "-";
                                time += _rpack.Bytes[index++].ToString();
                                time += " ";
                                time += _rpack.Bytes[index++].ToString();
                                time += ":";
                                time += _rpack.Bytes[index++].ToString();
                                time += ":";
                                time += _rpack.Bytes[index++].ToString();
                                record.DataTime = time;
                                // Next 1-based row number, counted at decode time. The record
                                // itself is added later on the UI thread.
                                record.Index = BmsInstance.BoardData.Count(n => true) + 1;
                                // 电芯电压总数
                                int cellCount = _rpack.Bytes[index++];
                                for (int i = 0; i < cellCount; i++)
                                {
                                    //22.22V
                                    record.SingleBMSVoltages.Add((UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]));
                                }
                                int temperatureCount = _rpack.Bytes[index++];
                                for (int i = 0; i < temperatureCount; i++)
                                {
                                    //18.2℃
                                    double temperature = ((UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]) - 2730) / 10.0;
                                    record.Temperatures.Add(temperature);
                                }
                                // Current is signed: bytes 0xFF 0x38 read as -200 and give -2.0.
                                // Total voltage is in thousandths, and both capacities are
                                // multiplied by 10, so raw 500 becomes 5000.
                                record.Current = (Int16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]) / 100.0;
                                record.TotalVoltage = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]) / 1000.0;
                                record.RemainingCapacity = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]) * 10;
                                record.FullCapacity = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]) * 10;
                                // SOC is remaining capacity over full capacity as a percentage,
                                // rounded to a whole number and clamped to the range 0 to 100. For
                                // example, remaining 4000 and full 5000 give 80.
                                var soc = Math.Round((record.RemainingCapacity) / record.FullCapacity * 100, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                record.SOC = soc;

                                byte protectMsg1 = _rpack.Bytes[index++];
                                byte protectMsg2 = _rpack.Bytes[index++];
                                byte fault = _rpack.Bytes[index++];
                                byte alarm1 = _rpack.Bytes[index++];
                                byte alarm2 = _rpack.Bytes[index++];
                                byte instructionState = 0;
                                // The instruction-state byte is optional. It is read only when at
                                // least one byte remains after the five status bytes; otherwise 0
                                // is passed to GetProtectStr.
                                if (_rpack.Bytes.Length >= index + 1)
                                {
                                    instructionState = _rpack.Bytes[index++];
                                }
                                record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                                record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                                record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                                // A board record carries a single fault byte, so 0 is passed as
                                // the second fault byte and null as the fourth protection
                                // argument, unlike the live 0x44 decoding.
                                record.ErrMsg = GetFaultStr(fault, 0);
                                record.ProtectMsg = GetProtectStr(protectMsg1, protectMsg2, instructionState, null);
                                record.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // While isGenedSaveRecordsCloumn is false, a GenBoardColumn
                                // message carries this record's cell and temperature counts for
                                // building the grid columns. The flag is not changed here, so this
                                // branch alone does not stop the message from being sent again.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread, and ScrollLast1 is sent in
                                // the same callback right after it, so the scroll request always
                                // follows the new row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(record);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while parsing a record, such as a payload shorter
                                // than its counts require, stops the record reading. The partly
                                // built record is discarded.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    break;
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Device clock reply: six bytes rendered as year+2000 and zero-padded
                            // two-digit fields, so bytes 9 and 5 give "09" and "05". The text is
                            // stored in BMSTime and the success flash follows.
                            GlobalMaster.RestoreStatus();
                            string time = string.Empty;
                            time += (_rpack.Bytes[0] + 2000);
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Write acknowledgement for step 1 of the 15-step parameter transfer. Each ack
                // carries only the status number, and its matching read reply parses values. The
                // pairs are D0/D1 step 1, D2/D3 step 2, D6/D7 step 3, D4/D5 step 4, D8/D9 step 5,
                // DA/DB step 6, E2/E3 step 7, AE/AF step 8, DC/DD step 9, DE/DF step 10, E4/E5
                // step 11, B5/B6 step 12, A8/A0 step 13, E0/E1 step 14 and E6/E7 as the end.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero num is an error status. The executing indicator is
                            // cleared and ShowErr is raised for two seconds on a background task,
                            // but the progress text below is still set.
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
                            // Step numbers are fixed per command, not counted, so the progress
                            // text always shows the step of the reply just handled, whatever order
                            // replies arrive in.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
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
                            // Read reply for step 1. The fields below are parsed from the payload
                            // even when num reported an error.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            // Eight bytes: an enable flag, then warning, protection and recovery
                            // values as 16-bit numbers in thousandths, then a delay byte in units
                            // of 100. Any non-zero enable byte counts as enabled.
                            int index = 0;
                            BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            // Values are shown with three decimals, so raw 3650 gives "3.650" and
                            // raw 2500 gives "2.500".
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[index++];
                            // The delay byte is multiplied by 100 and passed as text, so a byte of
                            // 20 becomes "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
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
                            // Write acknowledgement for step 2. It only reports status and
                            // progress.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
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
                            // Read reply for step 2: the same eight-byte layout and scaling as
                            // 0xD1, stored in FormCfg1[1].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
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
                            // Write acknowledgement for step 4. The D4/D5 pair is step 4 and the
                            // D6/D7 pair step 3, so code order and step order differ here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read reply for step 4: the same layout as 0xD1, stored in
                            // FormCfg1[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD6:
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
                            // Write acknowledgement for step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                case 0xD7:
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
                            // Read reply for step 3: the same layout as 0xD1, stored in
                            // FormCfg1[3], the last of the four FormCfg1 entries filled by this
                            // handler.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                            byte delay = _rpack.Bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                    }
                    break;
                case 0xD8:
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
                            // Write acknowledgement for step 5.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xD9:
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
                            // Read reply for step 5, into BmsCfgs[0]. The layout is six bytes: an
                            // enable byte, warning and protection as raw unscaled 16-bit values,
                            // and a delay byte times 100. There is no recovery field here.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                            byte delay = _rpack.Bytes[index++];
                            // Unlike FormCfg1, BmsCfgs values are passed as numbers rather than
                            // formatted text. A delay byte of 30 is passed as 3000.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xDA:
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
                            // Write acknowledgement for step 6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xDB:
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
                            // Read reply for step 6, into BmsCfgs[2]. BmsCfgs[1] is filled by the
                            // 0xAF reply instead, and this same entry also receives the 0xE3 and
                            // 0xE5 values.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[index++] != 0;
                            // These two values are signed and stored as magnitudes: bytes 0xFF
                            // 0x9C read as -100 and are stored as 100. A positive value is stored
                            // unchanged.
                            var warning = (Int16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                            var protection = (Int16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                            byte delay = _rpack.Bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        }
                    }
                    break;
                case 0xDC:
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
                            // Write acknowledgement for step 9.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xDD:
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
                            // Read reply for step 9. One enable byte is followed by two triples of
                            // warning, protection and recovery, fourteen bytes in all. The first
                            // triple fills FormCfg2[0] and the second FormCfg2[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            // Temperature thresholds are raw / 10, rounded to two decimals, minus
                            // 273, and shown with two decimals. Raw 3230 gives 323.0 - 273 =
                            // "50.00", and raw 2730 gives "0.00".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own in this reply and takes
                            // FormCfg2[0]'s flag.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var secondWarning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xDE:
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
                            // Write acknowledgement for step 10.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                case 0xDF:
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
                            // Read reply for step 10: the same fourteen-byte layout and scaling as
                            // 0xDD. The first triple goes into FormCfg2[1] and the second into
                            // FormCfg2[3].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            int index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[3] shares the enable flag read for FormCfg2[1].
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var secondWarning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2:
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
                            // Write acknowledgement for step 7.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xE3:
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
                            // Read reply for step 7, with no enable byte. It holds a signed
                            // protection value, stored as its magnitude in BmsCfgs[2].Configs[3],
                            // and a delay byte.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            int index = 0;
                            var protection = (Int16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                            byte delay = _rpack.Bytes[index++];
                            // This delay uses a factor of 25 instead of 100, so a byte of 8 is
                            // stored as 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                        }
                    }
                    break;
                case 0xE4:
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
                            // Write acknowledgement for step 11.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xE5:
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
                            // Read reply for step 11: a single delay byte. index is read without
                            // being advanced because nothing follows it.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            int index = 0;
                            byte shortCircuitDelay = _rpack.Bytes[index];
                            // The delay is multiplied by 25, so a byte of 4 gives 100. It is
                            // stored in BmsCfgs[2].Configs[5], the last field of that entry.
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                        }
                    }
                    break;
                case 0xA8:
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
                            // Write acknowledgement for step 13. Its read counterpart is 0xA0, not
                            // the next code.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read reply for step 13, into BmsCfgs[3]. A 16-bit voltage in
                            // thousandths goes into Configs[2], and a raw 16-bit delay into
                            // Configs[3].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            int index = 0;
                            var sleepVoltage = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            // Raw 2800 is stored as 2.8. The delay below is passed without
                            // scaling.
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                            var sleepDelay = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        }
                    }
                    break;
                case 0xB5:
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
                            // Write acknowledgement for step 12. Its read counterpart is 0xB6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read reply for step 12. A start voltage in thousandths goes into
                            // BmsCfgs[3].Configs[0] and a raw 16-bit difference into Configs[1].
                            // Together with 0xA0, this fills four values of the same entry.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            int index = 0;
                            var balanceStartVoltage = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(Math.Abs(balanceStartVoltage / 1000.0));
                            var balanceVoltageDiff = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                        }
                    }
                    break;
                case 0xAE:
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
                            // Write acknowledgement for step 8. Its read counterpart is 0xAF.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read reply for step 8, into BmsCfgs[1]. It holds a voltage in
                            // thousandths, a raw 16-bit value and a single byte, five bytes in
                            // all.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            int index = 0;
                            var cutOffVoltage = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                            var cutOffCurrent = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                            byte lowSocWarning = _rpack.Bytes[index++];
                            // The one-byte value is passed as read, with no scaling.
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                        }
                    }
                    break;
                case 0xE0:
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
                            // Write acknowledgement for step 14.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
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
                            // Read reply for step 14: seven bytes, an enable byte and one
                            // temperature triple, into FormCfg2[4], with the same scaling as 0xDD.
                            // The break sits inside the braces here and in the cases after it,
                            // which does not change the flow.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Final write acknowledgement. ShowExecuting is cleared at once,
                            // whatever the status, and ReadStatu is emptied, which ends the
                            // progress text for the sequence.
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
                    }
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Final read reply. The executing indicator is cleared before the
                            // status check, so the error task below only needs to raise and clear
                            // ShowErr.
                            BmsInstance.ShowExecuting = false;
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
                            // Same fourteen-byte layout and scaling as 0xDD, but the first triple
                            // goes to FormCfg2[6] and the second to FormCfg2[5]. This is the
                            // reverse of the index order used by the DD and DF replies.
                            int index = 0;
                            BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[index++] != 0;
                            var warning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                            var protection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                            var recovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[5] takes the enable flag read for FormCfg2[6].
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var secondWarning = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                            var secondProtection = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                            var secondRecovery = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // 166 is 0xA6. Three 16-bit values for SystemCfgs[5] are each multiplied by 10, so
                // raw 250 is stored as 2500. SetValue is a property assignment here, unlike the
                // SetValue method calls on BmsCfgs.
                case 166:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            var arhDisVol = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = arhDisVol * 10;
                            var mosTH1 = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = mosTH1 * 10;
                            var mosTH2 = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = mosTH2 * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // 240 is 0xF0. One 16-bit value times 10 goes into SystemCfgs[13].Configs[0], the
                // page that GenSystemSettingPack appends last.
                case 240:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            var limit = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.SystemCfgs[13].Configs[0].SetValue = limit * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // 237 is 0xED. One 16-bit value goes unscaled into SystemCfgs[3].Configs[0].
                case 237:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            var mosCtrlT = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = mosCtrlT;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // 235 is 0xEB. Exactly three bytes are taken as the CAN protocol, RS-485 protocol
                // and mode numbers. Any other length sets all three to -1.
                case 235:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            if (_rpack.Bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
                                BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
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
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            // Protocol catalogue: a count byte and that many serial bytes for CAN,
                            // then the same for RS-485. For example, 02 05 07 01 03 gives CAN
                            // serials 5 and 7 and RS-485 serial 3.
                            byte canProtocolCount = _rpack.Bytes[index++];

                            BmsInstance.CANProtocolNumber = canProtocolCount;

                            for (int i = 0; i < canProtocolCount; i++)
                            {
                                // Items are appended to CANProtocolList as it stands. The 0x61 and
                                // 0x62 handlers then look protocols up in these lists by serial.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem((_rpack.Bytes[index++])));
                            }


                            // The RS-485 count byte sits right after the last CAN serial, so its
                            // offset depends on the CAN count.
                            byte rs485ProtocolCount = _rpack.Bytes[index++];
                            BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                            for (int i = 0; i < rs485ProtocolCount; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                            }
                        }
                        break;
                    }
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            byte nameCount = _rpack.Bytes[index++];
                            // The request's command bytes decide how to read the reply.
                            // PACKCOMMAND[0] equal to 0 means ASCII names. PACKCOMMAND[1] equal to
                            // 0x01 picks the RS-485 list, and any other value picks the CAN list.
                            bool isEnglish = _rpack.PACKCOMMAND[0] == 0;
                            // The count in the reply must equal PACKCOMMAND[2]. Otherwise the
                            // whole reply is ignored and no names change.
                            if (nameCount == _rpack.PACKCOMMAND[2])
                            {
                                var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < nameCount; i++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. The loop also stops at the end of the payload, so a
                                    // last name without a NUL is still read.
                                    byte protocolNumber = _rpack.Bytes[index++];
                                    string protocolName = "";
                                    if (isEnglish)
                                    {
                                        while (index < _rpack.Bytes.Length)
                                        {
                                            // Each byte is decoded on its own as ASCII, so bytes
                                            // of 0x80 and above become "?" in the name.
                                            string ch = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
                                            if (ch == "\0") break;
                                            protocolName += ch;
                                        }
                                    }
                                    else
                                    {

                                        List<byte> nameBytes = new List<byte>();
                                        while (index < _rpack.Bytes.Length)
                                        {
                                            byte nameByte = _rpack.Bytes[index++];
                                            if (nameByte == 0x00) break;
                                            nameBytes.Add(nameByte);
                                        }
                                        // The hex string starts with "E" exactly when the first
                                        // name byte is in the range 0xE0 to 0xEF. Such names are
                                        // decoded as UTF-8 and all others as GB2312. An empty name
                                        // gives an empty hex string and takes the GB2312 path.
                                        if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            // 固件导致的编码问题，临时处理
                                            protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                        }
                                        else
                                        {
                                            protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                        }
                                    }

                                    // Names are matched to items by ProtocolSerial. An entry whose
                                    // serial is not in the chosen list is skipped without error.
                                    var protocolItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (protocolItem != null)
                                    {
                                        protocolItem.ProtocolName = protocolName;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int ind = 0;
                            // Current protocol selection: exactly two bytes with the CAN and
                            // RS-485 serials, converted to positions in the catalogue lists. With
                            // CAN serials [5, 7] and a byte of 7, CanProtocol becomes 1.
                            if (_rpack.Bytes.Length == 2)
                            {
                                byte canProtocol = _rpack.Bytes[ind++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                    {
                                        // A serial with no match leaves CanProtocol at its
                                        // previous value. The same holds for RS485Protocol below.
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte rs485Protocol = _rpack.Bytes[ind++];

                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // This reply sets Mode to -2 in both outcomes, while the 0xEB
                                // reply uses -1 for an invalid length.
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
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Wi-Fi module information. Like 0x66, 0x67 and 0x80, this handler
                            // does not call RestoreStatus. It resets the communication counter for
                            // the pack selected in SerialConnectViewModel and sets
                            // TaskManager.Analysed, even when num reports an error.
                            Service.BootStrapper.Resolve<TaskManager>().communication[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // On an error status the break leaves the switch, so none of the
                            // payload is read.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            int index = 0;
                            // A first byte of 1 means data follows, and 0 means the module is not
                            // supported (ShowUnSup for two seconds). Any other value shows the
                            // error flash.
                            if (_rpack.Bytes[index++] == 1)
                            {
                                byte wifiStatus = _rpack.Bytes[index++];
                                // Status codes 0 to 4 map to localized text. Any other value shows
                                // the literal "Unknown", which is not localized.
                                switch (wifiStatus)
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
                                byte[] address = new byte[6];
                                Array.Copy(_rpack.Bytes, index, address, 0, 6);
                                // The six address bytes become twelve uppercase hex digits with
                                // the separators removed.
                                string macAddress = BitConverter.ToString(address).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                                index += 6;
                                // The rest of the payload is length-prefixed ASCII: name,
                                // password, a one-byte send interval, serial and a final field.
                                // Each string has its NULs and spaces removed, so a network name
                                // containing spaces is shown without them.
                                byte wifiNameLength = _rpack.Bytes[index++];

                                string wifiName = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiName;
                                index += wifiNameLength;
                                byte wifiPasswordLength = _rpack.Bytes[index++];
                                string wifiPassword = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiPasswordLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifiPassword;
                                index += wifiPasswordLength;
                                // The send interval is a single byte, shown as its decimal value.
                                byte intervalSend = _rpack.Bytes[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = intervalSend.ToString();

                                byte serialLength = _rpack.Bytes[index++];
                                string serial = Encoding.ASCII.GetString(_rpack.Bytes, index, serialLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = serial;
                                index += serialLength;
                                byte artistLength = _rpack.Bytes[index++];
                                string artist = Encoding.ASCII.GetString(_rpack.Bytes, index, artistLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = artist;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_rpack.Bytes[0] == 0)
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
                        break;
                    }
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            Service.BootStrapper.Resolve<TaskManager>().communication[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            int index = 0;
                            // Wi-Fi firmware version: a status byte of 1, then a length byte and
                            // that many ASCII characters, stored in SystemCfgs[9].Configs[0].
                            if (_rpack.Bytes[index++] == 1)
                            {
                                byte versionLength = _rpack.Bytes[index++];
                                string version = Encoding.ASCII.GetString(_rpack.Bytes, index, versionLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = version;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_rpack.Bytes[0] == 0)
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
                        break;
                    }
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            Service.BootStrapper.Resolve<TaskManager>().communication[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            // Register result: Bytes[5] of 0 is success, 1 is unsupported, and
                            // other values are errors. On success, the register number in Bytes[3]
                            // and Bytes[4], big-endian, chooses the action.
                            if (_rpack.Bytes[5] == 0x00)
                            {
                                switch (_rpack.Bytes[3] << 8 | _rpack.Bytes[4])
                                {
                                    // 0x0F03 only confirms; it stores nothing.
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // Bytes[8] is shown as a signal strength with a "
                                        // dbm*(-1)" suffix, so 60 becomes "60 dbm*(-1)". A value
                                        // of 0 is reported as an error against the Bluetooth name
                                        // entry of SystemCfgs[10].
                                        if (_rpack.Bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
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
                                    case 0x0F05:
                                        // Same handling for 0x0F05, stored in SystemCfgs[11], with
                                        // the SSID label used for the error text.
                                        if (_rpack.Bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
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
                                    // Any other register number shows the error flash.
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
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
                        break;
                    }
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            Service.BootStrapper.Resolve<TaskManager>().communication[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            // MCU status: a clock source byte (0 external, anything else
                            // internal), a status byte (0 normal, anything else abnormal) and a
                            // 16-bit operating time shown as a plain number.
                            int index = 0;
                            BmsInstance.MCUFreqClockType = _rpack.Bytes[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var operatingTime = (UInt16)(_rpack.Bytes[index++] << 8 | _rpack.Bytes[index++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // RestoreStatus runs for every non-null payload, whatever its status
                            // or content.
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                // Success is shown only when num is 0, the payload is longer than
                                // 25 bytes and its first 25 bytes equal resetReplyPrefix. A
                                // payload that starts with 0xE5 but differs afterwards gives the
                                // error flash. Any other reply shows nothing.
                                if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                                {
                                    byte[] resetReplyPrefix = new byte[] {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                    };
                                    // Take(25) with SequenceEqual compares element by element, so
                                    // the check fails at the first differing byte.
                                    if (_rpack.Bytes.Take(25).SequenceEqual(resetReplyPrefix))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    }
                                    //不匹配
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        // Any other command with a payload: RestoreStatus is called, and num
                        // decides between the two-second error flash and the one-second success
                        // flash. A null payload is ignored.
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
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
