/*
 * Decodes replies from a battery management board over a serial link and writes the decoded values
 * into the shared BMS instance that the monitoring and settings screens read. AnalyseData switches
 * on the reply's command byte. Live analog data (0x42) rebuilds the per-cell and per-temperature
 * lists, and alarm data (0x44) then marks alarms on those same lists, so 0x42 must have arrived
 * before per-cell alarms can show. The parameter read and write replies fill configuration rows
 * and move a "step n of 15" progress label forward, with 0xE6/0xE7 ending that run. Changes to
 * observable collections go through the UI dispatcher, while scalar fields are set on the calling
 * thread. The two Gen methods extend the base settings pages that these replies fill.
 */
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// LV220BPV15
    /// </summary>
    public partial class BS_PACE_232_BP_V15 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the parameter pages first, and the whole list is then handed
            // to WithChargeCurrentProtect2, so the returned collection is whatever that helper
            // produces from the base pages.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：通信防盗页，阈值、保护状态、使能状态按名称读写（Commlock 加各行键），同 BS_PACE_232_BP_V14。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = base.GenSystemSettingPack();
            // The communication-lock page is appended after every page the base class built, so it
            // appears last in the system settings list.
            packs.Add(CommlockPage());
            return packs;
        }

        /// <summary>
        /// BS_PACE_232_BP_V16 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public BS_PACE_232_BP_V15(BMS bms)
        {
        }

        public override void InitMonitoringData()
        {
            // Base initialisation runs first, and the two display flags are set after it. These
            // flags show the gyroscope lock and passive-enable current limit 1 indicators, which
            // the 0x44 branch below fills from AlarmStates[10] bit 0x80 and ControlStates bit
            // 0x40.
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowGyroscopeLock = true;
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each branch checks that Bytes is not null before touching it, so a reply without a
            // payload changes nothing. Most branches call GlobalMaster.RestoreStatus once the
            // reply is accepted, and a nonzero _rpack.num is treated as an error response from the
            // board.
            var cmd = _rpack.cmd;
            switch (cmd)
            {
                case 0x0:
                    // Replies shorter than 20 bytes are ignored. Otherwise the whole payload is
                    // decoded as ASCII, not just the first 20 bytes, and NUL and space characters
                    // are removed. For example, "AB 12" followed by two NULs becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte goes to InitPACKS. The selected pack's
                        // communication and timeout counters in TaskManager are then reset to zero
                        // and Analysed is set.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These TaskManager arrays are indexed directly by
                        // SerialConnectViewModel.SelectPack. The monitoring arrays further down
                        // use BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true only when the first PACKCOMMAND byte is
                        // 0xFF. Only packs[0] is read from the result, because _index stays 0.
                        PACKAnalog _packAnalog2 = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        var _index = 0;
                        // A missing or empty packs array drops to the else branch, which logs the
                        // frame as a length error and counts it.
                        if (_packAnalog2 != null && _packAnalog2.packs != null && _packAnalog2.packs.Length > _index && _packAnalog2.packs[_index] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            double volt1 = 0;
                            // The cell voltages are summed so they can be checked against the
                            // pack's own total voltage.
                            foreach (double volt in _packAnalog2.packs[_index].SingleBatteryVoltages)
                            {
                                volt1 += volt;
                            }
                            // A frame is accepted only when the cell sum is within 80% to 120% of
                            // PackAllVoltage. For a pack total of 52000, sums from 41600 to 62400
                            // pass, while a sum of 40000 is rejected.
                            if (volt1 < _packAnalog2.packs[_index].PackAllVoltage * 0.8 || volt1 > _packAnalog2.packs[_index].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // Rejected frames only increase errIndex. RestoreStatus is not
                                // called, and no monitoring value is changed.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // Raw values are scaled here. Voltages are divided by 1000 and
                                // currents by 100, so 52000 becomes 52.0 and a current of -1500
                                // becomes -15.0. SOH, SOC, cycles and capacities are copied
                                // unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packAnalog2.packs[_index].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packAnalog2.packs[_index].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packAnalog2.packs[_index].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packAnalog2.packs[_index].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packAnalog2.packs[_index].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packAnalog2.packs[_index].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packAnalog2.packs[_index].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _packAnalog2.packs[_index].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _packAnalog2.packs[_index].IndependentCurrent / 100.0;
                                // The cell list and its max/min figures are updated only when
                                // BatteryNum is above zero. Otherwise the previous list and
                                // figures stay as they were.
                                if (_packAnalog2.packs[_index].BatteryNum > 0)
                                {
                                    // SingleBatteries is an observable collection, so it is
                                    // rebuilt on the UI thread. CheckBeginInvokeOnUI runs the
                                    // lambda at once on the UI thread, and otherwise queues it.
                                    // When queued, the max/min lines below run before the list is
                                    // rebuilt.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // Clearing the list would lose the alarm and balance
                                            // flags that the last 0x44 reply set, so they are
                                            // copied out first and reapplied by cell index.
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var balances = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage sbv in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(sbv.Alarm);
                                                balances.Add(sbv.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _packAnalog2.packs[_index].BatteryNum; i++)
                                            {
                                                // Saved flags are reused only when the old list had
                                                // at least as many cells as the new frame. With 16
                                                // old and 16 new cells, all flags carry over. With
                                                // 15 old and 16 new cells, every cell starts with
                                                // alarm 0 and not balanced until the next 0x44
                                                // reply.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _packAnalog2.packs[0].SingleBatteryVoltages[i], _packAnalog2.packs[0].BatteryNum <= alarms.Count ? (PACKData.AlarmEnum)alarms[i] : 0, _packAnalog2.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _packAnalog2.packs[_index].BatteryNum; i++)
                                            {
                                                // On the first fill there are no earlier flags, so
                                                // each cell is created from its index and voltage
                                                // alone. Cells are numbered from 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), _packAnalog2.packs[_index].SingleBatteryVoltages[i]));
                                            }
                                        }

                                    });
                                    // Max, min and their positions come from the parsed array on
                                    // this thread, so they do not wait for the queued UI rebuild.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packAnalog2.packs[_index].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packAnalog2.packs[_index].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, and 1 is added to
                                    // make the position 1-based. For voltages [3300, 3350, 3350],
                                    // the maximum is at index 2, not 3.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packAnalog2.packs[_index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packAnalog2.packs[_index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The voltage difference is maximum minus minimum in raw
                                    // units. With 3350 and 3300 the difference is 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // The temperature list is rebuilt only when TemperatureNum is
                                // above zero, using the same UI-thread pattern as the cells.
                                if (_packAnalog2.packs[_index].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Only alarms are saved for temperatures. They are
                                            // reapplied to each index i below the old count, and
                                            // entries beyond it get alarm 0.
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo sbv in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(sbv.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog2.packs[_index].TemperatureNum; i++)
                                            {
                                                // The last two readings are labelled as MOS and
                                                // environment, and the earlier ones get a numbered
                                                // header. With TemperatureNum 6 the labels are
                                                // header1 to header4, then MOS, then ENV. With
                                                // TemperatureNum 1 only the ENV entry is produced.
                                                if (i < _packAnalog2.packs[_index].TemperatureNum - 2)
                                                {
                                                    // Each reading has 2730 subtracted and is scaled by
                                                    // 0.1, then rounded to one decimal. A raw 2980
                                                    // becomes 25.0, and a raw 2730 becomes 0.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                                }
                                                else if (i == _packAnalog2.packs[_index].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                                }
                                                else if (i == _packAnalog2.packs[_index].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? (PACKData.AlarmEnum)alarms[i] : 0));
                                                }

                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog2.packs[_index].TemperatureNum; i++)
                                            {
                                                if (i < _packAnalog2.packs[_index].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _packAnalog2.packs[_index].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _packAnalog2.packs[_index].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog2.packs[_index].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // only after its scalar fields have been written.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus is reached only for frames that passed the voltage
                                // plausibility check.
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        else
                        {
                            // This path covers a parse result with no usable first pack. The frame
                            // is logged when logging is on and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The whole alarm decode is inside try. Any exception while building
                            // or reading PACKAlarms is logged and counted instead of leaving the
                            // handler.
                            PACKAlarms _packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            int _index = 0;
                            // A break inside the try block leaves the switch, so none of the state
                            // below is updated for a rejected frame.
                            if (_packAlarm == null || _packAlarm.packs[_index] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.CurrentAdr = _rpack.adr;
                            BmsInstance.VAlarm = _packAlarm.packs[_index].PACKAllVoltage;
                            // The two equalisation bytes are combined into per-cell balance flags,
                            // which are indexed alongside the cell alarms below.
                            var equalStates = BalancedStatus2Array(new byte[] { _packAlarm.packs[_index].EqualisationStates1, _packAlarm.packs[_index].EqualisationStates2 });
                            // Cell alarms are applied only when the list built by 0x42 has exactly
                            // as many entries as this reply. Before the first 0x42, or after a
                            // cell count change, this step is skipped.
                            if (_packAlarm.packs[_index].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _packAlarm.packs[_index].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarm.packs[_index].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _packAlarm.packs[_index].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equalStates[i];
                                }
                            }
                            // Temperature alarms follow the same rule and require the count from
                            // the last 0x42 to match exactly.
                            if (_packAlarm.packs[_index].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _packAlarm.packs[_index].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarm.packs[_index].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _packAlarm.packs[_index].TemperatureAlarms[i];
                                }
                            }
                            // Single bits of the status bytes become pack states. ProtectStates2
                            // bit 0x80 means full charge. In InstructionsStates, bit 0x02 is the
                            // charge MOS, 0x04 the discharge MOS, 0x80 the heater, 0x20 AC in and
                            // 0x01 the limit.
                            BmsInstance.PackStates.FullyCharge = (_packAlarm.packs[_index].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((_packAlarm.packs[_index].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_packAlarm.packs[_index].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.Heater = (_packAlarm.packs[_index].InstructionsStates & 0x80) == 0x80;
                            // The gyroscope lock comes from bit 0x80 of AlarmStates[10], not from
                            // the named state bytes.
                            BmsInstance.PackStates.GyroscopeLock = (_packAlarm.packs[0].AlarmStates[10] & 0x80) == 0x80;
                            BmsInstance.PackStates.ACin = (_packAlarm.packs[_index].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (_packAlarm.packs[_index].InstructionsStates & 0x01) == 0x01;
                            // Charge and discharge direction comes from the sign of SelectCurrent,
                            // which the most recent accepted 0x42 frame set. A current of exactly
                            // 0 sets both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // Three ControlStates bits are read as they stand: 0x40 for passive
                            // limit 1 and 0x01 for the beep. Bits 0x20 (LED alarm) and 0x10
                            // (limit) are inverted, so a set bit reports the feature as disabled.
                            BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((_packAlarm.packs[_index].ControlStates & 0x40) == 0x40);
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_packAlarm.packs[_index].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((_packAlarm.packs[_index].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_packAlarm.packs[_index].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning texts are stored in the selected
                            // pack's slot and then copied into the Current* properties that the
                            // screen shows.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_packAlarm.packs[_index].ErrStates, _packAlarm.packs[_index].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_packAlarm.packs[_index].ProtectStates1, _packAlarm.packs[_index].ProtectStates2, _packAlarm.packs[_index].InstructionsStates, _packAlarm.packs[0].AlarmStates[10]);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_packAlarm.packs[_index].AlarmStates1, _packAlarm.packs[_index].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-shot step. The first 0x44 reply after
                            // it is set writes the system config entry from the inverted
                            // ControlStates bit 0x08, and later replies leave that entry alone
                            // until DefaultStatus is set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_packAlarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // On an exception the frame is logged with the exception text when
                            // logging is on and counted in errIndex. RestoreStatus is not called
                            // on this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    // The version reply must be exactly 20 bytes. The ASCII text has NULs and
                    // spaces removed before it is stored.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        var sw = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sw;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                case 0xC2: //读取BMS板号 + BMS管理板号
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // InfoLen halved gives the number of characters walked. With InfoLen
                            // 80, infoLength is 40: the first 20 characters form the board info
                            // and the next 20 form the pack info.
                            int infoLength = _rpack.InfoLen / 2;
                            byte[] bmsInfoBytes = new byte[20];
                            bool hasPackInfo = false;
                            int packInfoLength = infoLength - 20;
                            // When infoLength is 20 or less, packInfoLength is zero or negative,
                            // so Math.Max keeps the array size at 0.
                            byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;
                            // Each step takes one character from the ASCII decoding of the whole
                            // payload. Indices 0 to 19 go to bmsInfo, and later ones go to
                            // packInfo while they stay below packInfoLength.
                            for (int i = 0; i < infoLength; i++)
                            {
                                if (i <= 19)
                                {
                                    var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    hasPackInfo = true;
                                    if (i - 20 < packInfoLength)
                                    {
                                        var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is written only when the reply ran past 20 characters. A
                            // shorter reply leaves the previous PACKInfo untouched, while BMSInfo
                            // is replaced every time.
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                    }
                    break;
                case 0xA1: //读取10个历史记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the history records.
                            // IsReadBoardRecords is cleared and the handler returns.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                byte[] _msg = _rpack.Bytes;
                                SinglePackData recordData = new SinglePackData();
                                // Each record is tagged as pack 1. Its Index is the current
                                // BoardData count plus one, read before the queued UI add below.
                                recordData.PackNo = 1;
                                int startByte = 0;
                                string tmp = string.Empty;
                                // The first six bytes are year offset, month, day, hour, minute
                                // and second. The year byte is added to 2000 as an integer, and
                                // the other fields are not zero-padded, so a month byte of 3
                                // prints as "3".
                                tmp += _msg[startByte++] + 2000;
                                tmp += "-";
                                tmp += _msg[startByte++].ToString();
                                tmp += "-";
                                tmp += _msg[startByte++].ToString();
                                tmp += " ";
                                tmp += _msg[startByte++].ToString();
                                tmp += ":";
                                tmp += _msg[startByte++].ToString();
                                tmp += ":";
                                tmp += _msg[startByte++].ToString();
                                recordData.DataTime = tmp;
                                recordData.Index = (BmsInstance.BoardData.Count() + 1);
                                //单体
                                {
                                    // Cell voltages are count-prefixed. One byte gives n, followed
                                    // by n two-byte values.
                                    int n = _msg[startByte++];
                                    for (int i = 0; i < n; i++)
                                    {
                                        // C# evaluates operands left to right, so the first
                                        // startByte++ reads the high byte. The bytes 0x0C 0xE4
                                        // give 3300, which is stored unscaled.
                                        recordData.SingleBMSVoltages.Add((double)(UInt16)((_msg[startByte++] << 8) + _msg[startByte++]));
                                    }
                                }
                                //温度
                                {
                                    int n = _msg[startByte++];
                                    for (int i = 0; i < n; i++)
                                    {
                                        // Temperatures use the same offset as the live data, in
                                        // tenths. A raw 2980 becomes 25.0.
                                        double tmep_value = ((UInt16)((_msg[startByte++] << 8) + _msg[startByte++]) - 2730) / 10.0;
                                        recordData.Temperatures.Add(tmep_value);
                                    }
                                }
                                // Current is read as signed 16 bits and divided by 100. The bytes
                                // 0xFF 0x38 give -200, which becomes -2.0. Total voltage is
                                // unsigned and divided by 1000.
                                recordData.Current = (short)((_msg[startByte++] << 8) + _msg[startByte++]) / 100.0;
                                recordData.TotalVoltage = (ushort)((_msg[startByte++] << 8) + _msg[startByte++]) / 1000.0;
                                // Both capacities are stored as the raw unsigned value multiplied
                                // by 10.
                                recordData.RemainingCapacity = (ushort)((_msg[startByte++] << 8) + _msg[startByte++]) * 10;
                                recordData.FullCapacity = (ushort)((_msg[startByte++] << 8) + _msg[startByte++]) * 10;
                                // SOC is remaining over full capacity as a whole percentage. With
                                // 5000 remaining and 10000 full it is 50. Results above 100 or
                                // below 0 are clamped.
                                double soc = Math.Round((double)recordData.RemainingCapacity / (double)recordData.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }

                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                recordData.SOC = soc;
                                // Five status bytes follow the capacities in fixed order, and they
                                // are read whether or not they are used.
                                var errstate1 = _msg[startByte++];//保护故障1
                                var errstate2 = _msg[startByte++];//保护故障2
                                var addr = _msg[startByte++];//故障2
                                var Equalization = _msg[startByte++];
                                var SateBms = _msg[startByte++];
                                var w_reason = (byte)0;
                                // A sixth status byte is read only if the record still has one.
                                // Otherwise w_reason stays 0.
                                if (_msg.Count() >= startByte + 1)
                                {
                                    w_reason = _msg[startByte++];
                                }
                                // Max and Min throw on an empty voltage list. A record with zero
                                // cells therefore lands in the catch block, which stops history
                                // reading.
                                recordData.SingleMaxVoltage = recordData.SingleBMSVoltages.Max();
                                recordData.SingleMinVoltage = recordData.SingleBMSVoltages.Min();
                                recordData.SingleVoltageDiff = recordData.SingleMaxVoltage - recordData.SingleMinVoltage;
                                // The third status byte alone feeds the fault text. The first,
                                // second and optional sixth bytes feed the protection text, and
                                // the fourth and fifth feed the warning text.
                                recordData.ErrMsg = GetFaultStr(addr, 0);
                                recordData.ProtectMsg = GetProtectStr(errstate1, errstate2, w_reason);
                                recordData.WarnningMsg = GetAlarmStr(Equalization, SateBms);
                                // While isGenedSaveRecordsCloumn is false, a GenBoardColumn
                                // message carries this record's cell and temperature counts so the
                                // grid can build its columns.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(recordData.SingleBMSVoltages.Count(), recordData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread because BoardData is
                                // observable. ScrollLast1 is sent right after the add so the list
                                // can follow the newest entry.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(recordData);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any parse failure, such as a record shorter than its counts
                                // require, stops the history read in the same way as an empty
                                // payload.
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
                case 0xB1: //读取BMS时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The board time uses the same six-byte order as history records, but
                            // every field after the year is zero-padded to two digits, so a month
                            // byte of 3 prints as "03".
                            var _msg = _rpack.Bytes;
                            string tmp = string.Empty;
                            tmp += _msg[0] + 2000;
                            tmp += "-";
                            tmp += _msg[1].ToString("D2");
                            tmp += "-";
                            tmp += _msg[2].ToString("D2");
                            tmp += " ";
                            tmp += _msg[3].ToString("D2");
                            tmp += ":";
                            tmp += _msg[4].ToString("D2");
                            tmp += ":";
                            tmp += _msg[5].ToString("D2");
                            BmsInstance.BMSTime = tmp;
                            // The success flag is raised on a background task, held for one second
                            // and then cleared, without blocking this handler.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xD0: //修改关机电流 0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgements such as this one only report status. A nonzero
                        // num clears ShowExecuting and flashes ShowErr for two seconds, and the
                        // label still moves to the step number. The step numbers do not follow
                        // command order: 0xD4/0xD5 are step 4 and 0xD6/0xD7 are step 3.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case 0xD1: //读取关机电流 1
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        // This reply is an enable byte, then three big-endian 16-bit values for
                        // warning, protection and recovery, then a delay byte. The values are
                        // still parsed when num is nonzero.
                        var recv = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        // Each value is divided by 1000 and shown with three decimals. The bytes
                        // 0x0E 0x10 give 3600, which becomes "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        var protecttiondelay = recv[index++];
                        // The delay byte is multiplied by 100, so a byte of 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protecttiondelay * 100).ToString());
                    }
                    break;
                case 0xD2: //修改关机电流 2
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                case 0xD3: //读取关机电流 2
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling as the 0xD1 reply, applied to FormCfg1 row 1.
                        BmsInstance.FormCfg1[1].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        var protecttiondelay = recv[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protecttiondelay * 100).ToString());
                    }
                    break;
                case 0xD4: //修改关机电流 3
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                case 0xD5: //读取关机电流 3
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling again, applied to FormCfg1 row 2. This reply
                        // moves the label to step 4.
                        BmsInstance.FormCfg1[2].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        var protecttiondelay = recv[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protecttiondelay * 100).ToString());
                    }
                    break;
                case 0xD6: //修改开机电流 0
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                case 0xD7: //读取开机电流 0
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling again, applied to FormCfg1 row 3. This reply
                        // moves the label to step 3.
                        BmsInstance.FormCfg1[3].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)(ccp) / 1000, 3).ToString("F3"));
                        var protecttiondelay = recv[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protecttiondelay * 100).ToString());
                    }
                    break;
                case 0xD8: //修改电压阈值1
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // This reply fills BmsCfgs[0]. There is an enable byte, two unsigned
                        // 16-bit values passed unscaled, and a delay byte multiplied by 100, so a
                        // byte of 5 becomes 500.
                        BmsInstance.BmsCfgs[0].IsEnable = recv[index++] != 0;
                        var ccp = (UInt16)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(ccp);
                        ccp = (UInt16)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(ccp);
                        var pd = recv[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(pd * 100);
                    }
                    break;
                case 0xDA: //修改电压阈值2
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = recv[index++] != 0;
                        // The two values are read as signed 16 bits and stored as absolute values.
                        // The bytes 0xFF 0x38 give -200, which is stored as 200.
                        var ccp = (Int16)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(System.Math.Abs(ccp));
                        ccp = (Int16)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(System.Math.Abs(ccp));
                        var pd = recv[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(pd * 100);
                    }
                    break;
                case 0xDC:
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
                        // Write acknowledgement for step 9, handled the same way as the other
                        // write replies.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        // Each temperature value is divided by 10 and rounded to two decimals,
                        // then 273 is subtracted. A raw 3231 gives 323.1, which becomes "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        // One reply fills two FormCfg2 rows, 0 and then 2. Row 2 has no enable
                        // byte of its own and copies row 0's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Same two-row layout as 0xDD, here filling row 1 and then row 3, with row
                        // 3 copying row 1's enable state.
                        BmsInstance.FormCfg2[1].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2: //修改电压阈值3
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // This reply has no enable byte. A signed value is stored as its absolute
                        // value, and the delay byte is multiplied by 25, so a byte of 40 becomes
                        // 1000. The first pair fills BmsCfgs[2] items 3 and 4.
                        var ccp = (Int16)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(System.Math.Abs(ccp));
                        var pd = recv[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(pd * 25);
                        ccp = (Int16)((recv[index++] << 8) + recv[index++]);
                        // The second pair has the same encoding and lands in BmsCfgs[0] items 3
                        // and 4.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(System.Math.Abs(ccp));
                        pd = recv[index++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(pd * 25);
                    }
                    break;
                case 0xE4: //修改电压阈值3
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Only the first byte is read. It is multiplied by 25 into BmsCfgs[2] item
                        // 5, so a byte of 8 becomes 200.
                        byte pd = recv[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(pd * 25);
                    }
                    break;
                case 0xA8: //修改最大压差阈值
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                case 0xA0:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // The first value is divided by 1000 and the second is passed raw. Both go
                        // into BmsCfgs[3] items 2 and 3.
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((ccp / 1000.0));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(ccp);
                    }
                    break;
                case 0xB5: //设置均衡开启阈值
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                case 0xB6:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        // Same two-value encoding as the 0xA0 reply, but filling BmsCfgs[3] items
                        // 0 and 1, so 3400 becomes 3.4.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(ccp / 1000.0));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(ccp);
                    }
                    break;
                case 0xAE: //修改均衡控制和1档采样循环时间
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                case 0xAF:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // This reply fills BmsCfgs[1]. The first value is divided by 1000, the
                        // second is passed raw, and a trailing single byte is also passed raw.
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(ccp / 1000.0));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(ccp);
                        byte v = recv[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(v);
                    }
                    break;
                case 0xE0: //修改电压阈值4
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // A single temperature row, FormCfg2 row 4, with an enable byte and the
                        // usual divide-by-10, minus-273 conversion.
                        BmsInstance.FormCfg2[4].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6: //修改温度阈值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last write in the run sets ShowExecuting false immediately instead
                        // of inside the error task. ReadStatu is emptied, which ends the progress
                        // label.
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
                    }
                    break;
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
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // The last read fills row 6 first and then row 5, which copies row 6's
                        // enable state. It also clears ShowExecuting and the progress label.
                        BmsInstance.FormCfg2[6].IsEnable = recv[index++] != 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)ccp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var recv = _rpack.Bytes;
                        var index = 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        // The three values are multiplied by 10 and assigned to the SetValue
                        // property of SystemCfgs[5]. There is no num check, so the success flash
                        // always follows.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = ccp * 10;
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = ccp * 10;
                        ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = ccp * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var recv = _rpack.Bytes;
                        var index = 0;
                        var ccp = (ushort)((recv[index++] << 8) + recv[index++]);
                        // A single raw 16-bit value is written to SystemCfgs[3] item 0, and the
                        // success flash follows without any num check.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = ccp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var recv = _rpack.Bytes;
                        var index = 0;
                        // Only a 3-byte reply is decoded, in the order CAN code, RS485 code, mode.
                        // Any other length sets all three settings to -1.
                        if (recv.Length == 3)
                        {
                            byte canCode = recv[index++];
                            byte rs485Code = recv[index++];
                            BmsInstance.ProtocolSetting.Mode = recv[index++];
                            // The codes are mapped back to list positions by linear search. If
                            // several entries share a code the last one wins, and if none matches
                            // the previous index stays.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xFF: //取随机数，加密响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only error-free, non-empty replies are handled. The first byte chooses
                        // the layout: 0xE5 means a fixed acknowledgement, 0xEF means anti-theft
                        // status, and otherwise a 6-byte payload is treated as a random value.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var recv = _rpack.Bytes;
                            if (recv[0] == 0xE5)
                            {
                                if (recv.Length > 25)
                                {
                                    byte[] res = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3a };
                                    // The first 25 bytes must equal the fixed table exactly for
                                    // the success flash, and any difference flashes the error.
                                    // Replies of 25 bytes or fewer show neither.
                                    bool resp = recv.Take(25).SequenceEqual(res);
                                    if (resp)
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
                            else if (recv[0] == 0xEF)
                            {
                                // The threshold is big-endian in bytes 1 and 2. Bytes 3 and 4
                                // become "Enable" only when they equal 0x01, and any other value
                                // reads as "Disable".
                                CommunicationAntiTheftThreshold = ((recv[1] << 8) + recv[2]);
                                CommunicationAntiTheftEnableState = recv[3] == 0x01 ? ("Enable") : ("Disable");
                                CommunicationAntiTheftProtectedState = recv[4] == 0x01 ? ("Enable") : ("Disable");
                            }
                            else if (recv.Length == 6)
                            {
                                // A reply of exactly six bytes that does not start with 0xE5 or
                                // 0xEF is passed to GlobalMaster.Jiami, and the result is kept in
                                // RandomChar.
                                RandomChar = GlobalMaster.Jiami(recv).ToArray();
                            }
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command is treated as a plain acknowledgement. A nonzero num
                        // gives a two-second error flash, and zero gives a one-second success
                        // flash. RestoreStatus runs in both cases.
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
