/*
 * Decodes reply frames from the RS-232 battery management link and writes their values into the
 * shared BmsInstance model that the monitoring, record and settings views read. AnalyseData
 * switches on the reply's command byte, and most branches call GlobalMaster.RestoreStatus before
 * reading Bytes as big-endian fields. Collection edits to cell, temperature and record lists are
 * posted to the UI thread through DispatcherHelper, while scalar fields are set at once on the
 * calling thread. The alarm reply (0x44) relies on the analog reply (0x42) having built the cell
 * and temperature lists first, because alarms are applied only when the counts match. Parameter
 * replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs slots, advance a "(n/15)" progress text,
 * and briefly raise ShowSuccess or ShowErr on background tasks.
 */
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Protocols;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_CP_V1 : 
        Abstract.RS232Protocal
    {
        /// <summary>
        /// 系统设定页：0xFF 子命令 0xE5 读回的关机设定（SystemCfgs[8]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the base class list, so every base page keeps its place and order, and
            // the page added below ends up last.
            var packs = base.GenSystemSettingPack();
            // The key page is built with the label "Toggle", a false flag and the key "Toggle";
            // any lookup by that key depends on the exact spelling used here.
            packs.Add(KeyPage("Toggle", false, "Toggle"));
            return packs;
        }

        /// <summary>
        /// Each case tests _rpack.Bytes for null first, and a null payload leaves the model
        /// untouched. In the parameter cases a nonzero _rpack.num is treated as a failed reply.
        /// Two-byte fields are read high byte first, so the bytes 0x0C, 0xE4 give 0x0CE4 = 3300.
        /// Because index++ is evaluated left to right inside each expression, the high byte is
        /// always read before the low byte.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // A payload shorter than 20 bytes is ignored without calling RestoreStatus. A
                // payload of 20 bytes or more is stored as the old-protocol text.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded, not only its first 20 bytes, and every NUL
                        // and space is removed. A padded reply such as "V1.0" followed by zeros
                        // and spaces is therefore stored as "V1.0".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // The first payload byte is passed to InitPACKS. The TaskManager counters for the
                // pack selected in SerialConnectViewModel are then reset. That index comes from
                // the view model, not from BmsInstance.SelectPack.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {

                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        var serialConnect = BootStrapper.Resolve<SerialConnectViewModel>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        // Zeroing the communication counter and TimeOutTimes for this pack and
                        // setting Analysed tells the task loop that this link answered.
                        taskManager.communication[serialConnect.SelectPack] = 0;
                        taskManager.Analysed = true;
                        taskManager.TimeOutTimes[serialConnect.SelectPack] = 0;
                    }
                    break;
                // The second PACKAnalog argument is true only when the request's first command
                // byte was 0xFF. That flag, together with adr and InfoLen, tells the parser how to
                // split the payload into packs.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        var packAnalog = new Interface.PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        // Only packs[0] is used from here on. A null first pack falls through to
                        // the else branch, which logs the problem and counts one error.
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // The per-cell readings are summed so the pack total can be checked
                            // against them before anything is written to the model.
                            double sumSignleVot = 0;
                            // CurrentAdr is updated before the voltage check, so a frame that is
                            // rejected below still changes the current address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double vol in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sumSignleVot += vol;
                            }  // 获取单体总和
                            // A frame is accepted only when the cell sum lies within 80% to 120%
                            // of the reported pack voltage. For example, with PackAllVoltage 52000
                            // the accepted range is 41600 to 62400, and 16 cells of 3300 (sum
                            // 52800) pass. A zero pack voltage accepts only a zero sum.
                            if (sumSignleVot < packAnalog.packs[0].PackAllVoltage * 0.8 || sumSignleVot > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame returns from the whole method instead of
                                // breaking. RestoreStatus is therefore skipped and no monitoring
                                // field changes; only errIndex grows by one.
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                taskManager.errIndex += 1;
                                return;
                            }
                            // SelectPack is 1-based, so slot SelectPack - 1 is written. The raw
                            // total is divided by 1000 and the current by 100. For example, 52800
                            // becomes 52.8 and -1250 becomes -12.5, and the sign of the current is
                            // kept for the charge and discharge flags set in the 0x44 case.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            // Single Analog
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The list rebuild is posted to the UI thread because
                                // SingleBatteries is an observable collection. The max, min and
                                // difference fields below are computed from the raw array on this
                                // thread and can update before the list itself does.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // 不断开时
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Alarm and balance flags from the previous list are
                                        // copied out in cell order before the list is cleared, so
                                        // values set by the 0x44 reply survive the rebuild.
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        // The list is cleared and refilled rather than updated in
                                        // place, so its length always equals the new BatteryNum.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Old flags are carried over only when the new cell count
                                        // is no larger than the saved count. With 16 saved and 16
                                        // new, every cell keeps its alarm and balance state. With
                                        // 16 saved and 20 new, all 20 cells start as Normal and
                                        // not balanced.
                                        for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
                                        {
                                            // Cell numbers start at 1, so array entry j is shown
                                            // as cell j + 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j],
                                                packAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[j] : PACKData.AlarmEnum.Normal,
                                                packAnalog.packs[0].BatteryNum <= balances.Count ? balances[j] : false,
                                                false)); // 均衡状态单独处理
                                        }
                                    }
                                    else // 断开过
                                    {
                                        // This branch runs when the list was empty, so the cells
                                        // are built with the constructor's default alarm and
                                        // balance values. A later 0x44 reply fills those values
                                        // in.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
                                        {
                                            // The shorter constructor is used here because no
                                            // earlier alarm or balance state exists to carry over.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j])); // 均衡状态单独处理
                                        }
                                    }
                                }));

                                // Max and Min read the raw voltage array and not the UI list, so
                                // they do not wait for the posted rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so ties go to the lowest
                                // cell, and adding 1 makes the index 1-based. For example, [3300,
                                // 3310, 3290] gives max 3310 at cell 2, min 3290 at cell 3 and a
                                // difference of 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }


                            // Emperatures
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt with the same carry-over pattern
                                // as the cells. The last two channels always get the MOS and ENV
                                // headers, and every earlier channel gets a numbered header.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // Unlike the cell list, each temperature keeps its old alarm
                                    // whenever its own index existed before. Growing from 4 to 6
                                    // channels therefore keeps alarms for indexes 0 to 3 and sets
                                    // indexes 4 and 5 to Normal.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Only alarm states are saved for temperatures, because
                                        // the temperature entries here carry no balance flag.
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear(); // 清空一下防止第一次断开连接导致数量翻番
                                        // With TemperatureNum 6, indexes 0 to 3 become numbered
                                        // sensors 1 to 4, index 4 is MOS and index 5 is ENV. With
                                        // a single channel, index 0 equals N - 1 and is labelled
                                        // ENV, with no MOS entry.
                                        for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
                                        {
                                            // Indexes below N - 2 are ordinary sensors; the header
                                            // text comes from the resource table and is followed
                                            // by the 1-based sensor number.
                                            if (j < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw reading is converted as (raw - 2730) × 0.1
                                                // and rounded to one decimal. For example, 2980
                                                // gives 25.0 and 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                    j < alarms.Count() ? alarms[j] : PACKData.AlarmEnum.Normal));

                                            }
                                            else if (j == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Index N - 2 is always labelled with the MOS header
                                                // and uses the same conversion as the other sensors.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                   new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                   Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                   j < alarms.Count() ? alarms[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                // Index N - 1, the last channel, is always labelled
                                                // with the ENV header.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                   new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                   Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                    j < alarms.Count() ? alarms[j] : PACKData.AlarmEnum.Normal));

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This branch covers an empty list, so all entries are
                                        // built without an alarm argument and keep the constructor
                                        // default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The label rules match the branch above (numbered
                                        // sensors, then MOS, then ENV); only the alarm carry-over
                                        // is absent.
                                        for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));

                                            }
                                            else if (j == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                   new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                   Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                   new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                   Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));

                                            }
                                        }
                                    }
                                }));

                            }
                            // CurrentMonitoringData is pointed at the selected pack's slot object,
                            // and RestoreStatus runs only on this success path. A rejected or
                            // unparsed frame calls neither.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // Reached when the parser produced no first pack. The frame is dropped
                            // and errIndex is increased by one, as in the voltage check above.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            taskManager.errIndex += 1;
                        }
                    }
                    break;
                // The whole alarm decode runs inside try, so any exception from parsing or from
                // indexing the lists is logged and counted in errIndex instead of escaping
                // AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The parser receives the same arguments as in the 0x42 case, so it
                            // splits the payload into packs in the same way.
                            var alarmInfo = new Interface.PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is logged and counted. The break then leaves
                            // the switch, so RestoreStatus is not called.
                            if (alarmInfo == null || alarmInfo.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                taskManager.errIndex++;
                                break;
                            }

                            // VAlarm takes the pack-voltage alarm value as it is, without scaling.
                            BmsInstance.VAlarm = alarmInfo.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are passed in the order states1 then
                            // states2 to build one flag per cell. That array is indexed by cell
                            // number in the loop below.
                            bool[] balancedStatus = BalancedStatus2Array(new byte[] { alarmInfo.packs[0].EqualisationStates1, alarmInfo.packs[0].EqualisationStates2 });

                            // 告警
                            if (alarmInfo.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmInfo.packs[0].SingleBatteryAlarms.Length)
                            {
                                // Per-cell alarms and balance flags are written only when the
                                // alarm array has exactly as many entries as the cell list built
                                // by the 0x42 reply. A mismatch skips this block without any
                                // error.
                                for (int j = 0; j < alarmInfo.packs[0].SingleBatteryAlarms.Length; j++)
                                {
                                    // Writing to the existing cell objects, instead of rebuilding
                                    // the list, keeps the voltages set by 0x42 and lets the next
                                    // 0x42 rebuild carry these flags forward.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].Alarm = alarmInfo.packs[0].SingleBatteryAlarms[j];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].IsBalanced = balancedStatus[j];
                                }
                            }
                            // Temperature alarms follow the same rule: they are applied only when
                            // the counts match the temperature list exactly.
                            if (alarmInfo.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmInfo.packs[0].TemperatureAlarms.Length)
                            {
                                for (int j = 0; j < alarmInfo.packs[0].TemperatureAlarms.Length; j++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarmInfo.packs[0].TemperatureAlarms[j];

                                }
                            }
                            // 状态类
                            BmsInstance.PackStates.FullyCharge = (alarmInfo.packs[0].ProtectStates2 & 0b10000000) == 0b10000000;
                            // FullyCharge comes from bit 7 of ProtectStates2. Bits of
                            // InstructionsStates give charge MOS (bit 1), discharge MOS (bit 2),
                            // heater (bit 7), ACin (bit 5) and Limit (bit 0). For example, 0x06
                            // sets both MOS states on and everything else off.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0b10) == 0b10);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0b100) == 0b100);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarmInfo.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                            BmsInstance.PackStates.ACin = (alarmInfo.packs[0].InstructionsStates & 0b100000) == 0b100000;
                            BmsInstance.PackStates.Limit = (alarmInfo.packs[0].InstructionsStates & 0b00000001) == 1;
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly zero sets both flags to false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // Bits 5 and 4 of ControlStates are inverted (a set bit turns LED
                            // alarm or limit off), while bit 0 turns the beep alarm on directly.
                            // For example, ControlStates 0x21 gives LED alarm off, limit on and
                            // beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarmInfo.packs[0].ControlStates & 0b100000) != 0b100000);
                            BmsInstance.PackStates.UpdateLimitEnable((alarmInfo.packs[0].ControlStates & 0b10000) != 0b10000);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmInfo.packs[0].ControlStates & 0b00000001) == 1);
                            // 异常、保护、告警
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmInfo.packs[0].ErrStates);
                            // Fault, protection and warning texts are stored per pack and then
                            // copied into the Current fields that the view shows for the selected
                            // pack. The protection text takes InstructionsStates as its third
                            // input.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                alarmInfo.packs[0].ProtectStates1, alarmInfo.packs[0].ProtectStates2, alarmInfo.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmInfo.packs[0].AlarmStates1, alarmInfo.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // 设置控件初始状态
                            if (DefaultStatus)
                            {
                                // Only while DefaultStatus is true, system config "0x99_0809" is
                                // seeded from bit 3 of ControlStates, inverted, so a clear bit
                                // gives true. DefaultStatus is then cleared, so later 0x44 replies
                                // leave that config unchanged.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarmInfo.packs[0].ControlStates & 0b1000) != 0b1000;
                                DefaultStatus = false;
                            }
                            // RestoreStatus is reached only when the full decode finished without
                            // an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the decode, such as a list shorter than an alarm
                            // array, lands here. It is logged only when logging is switched on in
                            // SysConfig, and it is always counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            taskManager.errIndex++;
                        }
                    }
                    break;
                // Exactly the first 20 bytes are decoded as ASCII, with NULs and spaces removed,
                // so a payload shorter than 20 bytes throws from GetString.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                // Only the first 6 bytes are decoded, trimmed in the same way, and stored as
                // FangDaoPassword.
                case 0x69:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string fangda = Encoding.ASCII.GetString(_rpack.Bytes, 0, 6).Replace("\0", "").Replace(" ", "");
                        BmsInstance.FangDaoPassword = fangda;
                    }
                    break;
                // Half of InfoLen is taken as the character count. The first 20 characters form
                // BMSInfo and the rest form PACKInfo. For example, InfoLen 80 gives 40 characters:
                // 0 to 19 for BMS and 20 to 39 for the pack.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int length = _rpack.InfoLen / 2;
                        byte[] bmsBytes = new byte[20];
                        bool isBMSPack = false;
                        int packlength = length - 20;
                        // packBytes and bmsBytes are allocated but never filled. The text is built
                        // character by character from the decoded payload instead.
                        byte[] packBytes = new byte[Math.Max(packlength, 0)];
                        var BMSInfo = String.Empty;
                        var PACKInfo = String.Empty;
                        // When the length is 20 or less, isBMSPack stays false and the previous
                        // PACKInfo is kept; only BMSInfo is replaced.
                        for (int i = 0; i < length; i++)
                        {

                            if (i <= 19)
                            {
                                // The whole payload is decoded again on every pass and one
                                // character is cut at position i, so the payload must hold at
                                // least InfoLen / 2 bytes or Substring throws.
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);  //截取其中的一部分字符串
                                BMSInfo += s;
                            }
                            else
                            {
                                isBMSPack = true;
                                if (i - 20 < packlength)
                                {
                                    string s1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);  //截取其中的一部分字符串
                                    PACKInfo += s1;
                                }
                            }
                        }
                        // Padding is removed only after the fixed-width field has been assembled,
                        // so the stored text carries no NULs or spaces.
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                        if (isBMSPack)
                        {
                            PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKInfo;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                // One stored board record is decoded per reply. An empty payload means there are
                // no more records to read, so IsReadBoardRecords is cleared and the method
                // returns.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0) // 遍历不到记录
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // The record layout is: 6 time bytes, a cell count, that many 2-byte
                            // cell voltages, a temperature count, that many 2-byte temperatures,
                            // current, total voltage, remaining and full capacity, five status
                            // bytes, and an optional control byte.
                            var vaildBytes = _rpack.Bytes;
                            var sinleData = new SinglePackData();
                            sinleData.PackNo = 1;
                            int index = 0;
                            string Dtime = string.Empty;
                            // The first byte is added to 2000 for the year, and the other fields
                            // are written without zero padding, so a single-digit month or minute
                            // stays one character, unlike the 0xB1 time below.
                            Dtime += (2000 + vaildBytes[index++]).ToString();
                            Dtime += "-";
                            Dtime += vaildBytes[index++].ToString();
                            Dtime += "-";
                            Dtime += vaildBytes[index++].ToString();
                            Dtime += " ";
                            Dtime += vaildBytes[index++].ToString();
                            Dtime += ":";
                            Dtime += vaildBytes[index++].ToString();
                            Dtime += ":";
                            Dtime += vaildBytes[index++].ToString();
                            sinleData.DataTime = Dtime;
                            // Index is the 1-based position the record will have, taken from
                            // BoardData.Count at parse time.
                            sinleData.Index = BmsInstance.BoardData.Count() + 1;
                            // The count byte is followed by two bytes per cell, so a count of 16
                            // consumes 32 bytes.
                            int infoALength = vaildBytes[index++];
                            for (int i = 0; i < infoALength; i++)
                            {
                                sinleData.SingleBMSVoltages.Add((UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]));
                            }

                            // Temperatures use (raw - 2730) / 10 without rounding. For example,
                            // 2985 gives 25.5.
                            int infoBLength = vaildBytes[index++];
                            for (int i = 0; i < infoBLength; i++)
                            {
                                double temp = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                                temp = (temp - 2730) / 10;
                                sinleData.Temperatures.Add(temp);
                            }
                            // Current is read as a signed 16-bit value and divided by 100. For
                            // example, the bytes 0xFB, 0x1E form 0xFB1E, which is -1250 as Int16
                            // and gives -12.5.
                            sinleData.Current = (Int16)((vaildBytes[index++] << 8) + vaildBytes[index++]) / 100.0;   //电流
                            // Voltage is divided by 1000 and both capacities are multiplied by 10,
                            // matching the scales used when the record was stored.
                            sinleData.TotalVoltage = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]) / 1000.0;   //电压
                            sinleData.RemainingCapacity = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]) * 10;    // 剩余容量

                            sinleData.FullCapacity = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]) * 10; // 满充容量
                            // SOC is remaining over full capacity, times 100 and rounded to a
                            // whole number, then clamped into the range 0 to 100.
                            double soc = Math.Round(sinleData.RemainingCapacity / sinleData.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            else if (soc < 0)
                            {
                                soc = 0;
                            }
                            sinleData.SOC = soc; // soc

                            // Bytes 1 and 2 feed the protection text, byte 3 the fault text and
                            // bytes 4 and 5 the warning text. The mapping is set by the calls
                            // further down, not by the order in which the bytes are read.
                            byte dataAlarm1 = vaildBytes[index++];
                            byte dataAlarm2 = vaildBytes[index++];
                            byte dataAlarm3 = vaildBytes[index++];
                            byte dataAlarm4 = vaildBytes[index++];
                            byte dataAlarm5 = vaildBytes[index++];
                            byte controler = 0;
                            // The control byte is optional. When the record ends right after the
                            // five status bytes, controler stays 0 and the protection text is
                            // built with that 0.
                            if (vaildBytes.Count() >= index + 1) // 防止索引越
                            {
                                controler = vaildBytes[index++];
                            }
                            // A record with a zero cell count makes Max throw on an empty list.
                            // The catch below then stops record reading.
                            sinleData.SingleMaxVoltage = sinleData.SingleBMSVoltages.Max();
                            sinleData.SingleMinVoltage = sinleData.SingleBMSVoltages.Min();
                            sinleData.SingleVoltageDiff = sinleData.SingleMaxVoltage - sinleData.SingleMinVoltage;
                            sinleData.ErrMsg = GetFaultStr(dataAlarm3);
                            sinleData.ProtectMsg = GetProtectStr(dataAlarm1, dataAlarm2, controler);
                            sinleData.WarnningMsg = GetAlarmStr(dataAlarm4, dataAlarm5);
                            // The column-layout message is sent while isGenedSaveRecordsCloumn is
                            // false, carrying this record's cell and temperature counts; this
                            // method never sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(sinleData.SingleBMSVoltages.Count(), sinleData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and a "ScrollLast1" message
                            // follows it, so listeners see the new row before they scroll.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(sinleData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            }));
                        }
                        catch (Exception)
                        {
                            // Any exception, such as a record shorter than its counts require,
                            // ends record reading instead of skipping only this record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, just like an empty one.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // The BMS clock reply holds six bytes. The year byte is added to 2000 and every
                // other field is zero-padded with D2, so a month byte of 3 is shown as "03".
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] vaildBytes = _rpack.Bytes;
                        string Dtime = string.Empty;
                        Dtime += (2000 + vaildBytes[0]).ToString();
                        Dtime += "-";
                        Dtime += vaildBytes[1].ToString("D2");
                        Dtime += "-";
                        Dtime += vaildBytes[2].ToString("D2");
                        Dtime += " ";

                        Dtime += vaildBytes[3].ToString("D2");
                        Dtime += ":";
                        Dtime += vaildBytes[4].ToString("D2");
                        Dtime += ":";
                        Dtime += vaildBytes[5].ToString("D2");
                        BmsInstance.BMSTime = Dtime;
                        // ShowSuccess is raised for one second on a background task, so this
                        // handler does not block while the flag is shown.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Even codes from 0xD0 to 0xDE, and 0xE2, 0xE4, 0xB5, 0xA8, 0xAE and 0xE0,
                // acknowledge one write step and only advance the "Writing (n/15)" text. The step
                // numbers are fixed per code, so 0xD6 is step 3 and 0xD4 is step 4, even though
                // they appear here in the other order.
                case 0xD0:  // 保护参数1设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num shows the error flag for two seconds and clears
                        // ShowExecuting. The progress text below is still advanced, so the
                        // sequence text keeps moving even after a failed step.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                // Layout: an enable byte, then warning, protect and recovery values as 2-byte
                // fields divided by 1000 and shown with three decimals, then a delay byte times
                // 100. For example, 0x0E, 0x10 gives 3600, shown as "3.600", and a delay byte of
                // 20 gives "2000".
                case 0xD1:  // D0的响应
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
                        // Read replies advance the "Reading (n/15)" text with the same step number
                        // as the matching write acknowledgement.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled. This handler fills FormCfg1
                        // slot 0.
                        BmsInstance.FormCfg1[0].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recover / 1000.0, 3).ToString("F3"));
                        byte delay = vaildBytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2:  // D1的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                // Same layout as 0xD1, written into FormCfg1 slot 1 as read step 2.
                case 0xD3:  // D2的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // The field order matches 0xD1: enable, warning, protect, recovery, delay.
                        BmsInstance.FormCfg1[1].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recover / 1000.0, 3).ToString("F3"));
                        byte delay = vaildBytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4:  // 保护参数3设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                // Same layout as 0xD1, written into FormCfg1 slot 2, but reported as read step 4.
                case 0xD5:  // D4的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // Slot 2 is filled here and slot 3 by 0xD7, which is the opposite of their
                        // step numbers.
                        BmsInstance.FormCfg1[2].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recover / 1000.0, 3).ToString("F3"));
                        byte delay = vaildBytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6:  // 保护参数2设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                // Same layout as 0xD1, written into FormCfg1 slot 3 and reported as read step 3.
                case 0xD7:  // D6的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recover / 1000.0, 3).ToString("F3"));
                        byte delay = vaildBytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8:  // 均衡启停参数设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                // Balance settings: an enable byte, two 2-byte values stored raw in Configs 0 and
                // 1, then one byte times 100 in Configs 2. For example, 0x0D, 0x48 gives 3400
                // stored unchanged.
                case 0xD9:  // D8的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = vaildBytes[index++] != 0;
                        UInt16 start = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(start);
                        UInt16 balance = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(balance);
                        byte delta = vaildBytes[index++];
                        // Only this last field is scaled. For example, a byte of 5 is stored as
                        // 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delta * 100);
                    }
                    break;
                case 0xDA:  // 放电电流设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                // Both values are read as signed 16-bit numbers and stored as absolute values, so
                // a discharge limit sent negative shows as positive. For example, 0xFF, 0x38 is
                // -200 and is stored as 200. The delay byte is multiplied by 100.
                case 0xDB:  // DA的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // This reply fills BmsCfgs slot 2, which 0xE3 and 0xE5 also extend with
                        // Configs 3 to 5.
                        BmsInstance.BmsCfgs[2].IsEnable = vaildBytes[index++] != 0;
                        var current1 = (Int16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(current1));
                        var current2 = (Int16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(current2));
                        byte delay = vaildBytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);

                    }
                    break;
                case 0xE2:  // 电流校准设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                // One signed 2-byte value is stored as an absolute value in Configs 3, and one
                // byte times 25 is stored in Configs 4. For example, a byte of 4 becomes 100.
                case 0xE3:  // E2的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        var dischargeCurrent = (Int16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrent));
                        byte toleran = vaildBytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(toleran * 25);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                // Two temperature groups share one enable byte: slot 0 is read first and slot 2
                // copies its enable state. Each value is divided by 10, rounded to two decimals,
                // then 273 is subtracted. For example, 3231 gives 323.1 - 273, shown as "50.10".
                case 0xDD:  // DC的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recover / 10.0, 2) - 273).ToString("F2"));
                        // Slot 2 has no enable byte of its own in this reply, so it always follows
                        // slot 0.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 warning2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warning2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recover2 / 10.0, 2) - 273).ToString("F2"));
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                // Same layout as 0xDD, filling FormCfg2 slot 1 and then slot 3, with slot 3
                // copying slot 1's enable state.
                case 0xDF:  // DE的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recover / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 warning2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warning2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recover2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                // The payload holds a single byte, multiplied by 25 and stored in BmsCfgs slot 2,
                // Configs 5. For example, 6 becomes 150.
                case 0xE5:  // E4的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        byte toleran = vaildBytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(toleran * 25);
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                // Two 2-byte values: the first is divided by 1000 into BmsCfgs slot 3, Configs 2,
                // and the second is stored raw in Configs 3. For example, 0x0C, 0xE4 gives 3.3.
                case 0xA0:  // A8的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 value1 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value1 / 1000.0);
                        UInt16 value2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value2);
                    }
                    break;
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                // Same layout as 0xA0, filling Configs 0 and 1 of BmsCfgs slot 3 as read step 12.
                case 0xB6:  // B5的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 value1 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(value1 / 1000.0);
                        UInt16 value2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value2);
                    }
                    break;
                case 0xAE:  // 充电电流设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                // The first current is divided by 1000, the second is stored raw, and the delay
                // byte is stored without scaling, unlike the ×100 delays in the D-series replies.
                case 0xAF:  // AE的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // These currents are read as unsigned values, so no absolute value is
                        // needed, unlike 0xDB.
                        UInt16 current1 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(current1 / 1000.0);
                        UInt16 current2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(current2);
                        byte delay = vaildBytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                    }
                    break;
                case 0xE0:  // 绝对值参数1设置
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                // Same temperature conversion as 0xDD, but with a single group filling FormCfg2
                // slot 4 with its own enable byte.
                case 0xE1:  // E0的响应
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // The final write acknowledgement clears ShowExecuting right away, whatever num
                // is, and empties the progress text, which ends the write sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                // The final read reply also ends the sequence. It fills FormCfg2 slot 6 first and
                // then slot 5, which copies slot 6's enable state, the reverse of the order used
                // in 0xDD and 0xDF.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = "";
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // The temperature conversion matches 0xDD: raw / 10, rounded to two
                        // decimals, minus 273.
                        BmsInstance.FormCfg2[6].IsEnable = vaildBytes[index++] != 0;
                        UInt16 warning = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recover / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 warning2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warning2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recover2 = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recover2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three 2-byte values are each multiplied by 10 and assigned to the SetValue
                // property of SystemCfgs slot 5. For example, 0x00, 0x32 is 50 and is stored as
                // 500.
                case 0xA6:  // 读系统参数设置2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 soc = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = soc*10;
                        UInt16 soh = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = soh * 10;
                        UInt16 consum = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = consum*10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The type value is one 2-byte field stored unscaled in SystemCfgs slot 3,
                // followed by a one-second success flag.
                case 0xED:  // 电池类型B的响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 type = (UInt16)((vaildBytes[index++] << 8) + vaildBytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = type;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Only a 3-byte payload is decoded: a CAN code, an RS485 code and a mode byte. Any
                // other length sets all three settings to -1.
                case 0xEB:  // 协议配置响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] vaildBytes = _rpack.Bytes;
                        int index = 0;
                        // 协议
                        if (vaildBytes.Length == 3)
                        {
                            var canIndex = vaildBytes[index++];
                            var rsIndex = vaildBytes[index++];
                            BmsInstance.ProtocolSetting.Mode = vaildBytes[index++];

                            // The stored protocol is the list position whose Code equals the
                            // received byte, not the byte itself. When several entries match, the
                            // last one wins; when none matches, the previous value is kept.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canIndex)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rsIndex)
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
                // This reply is processed only when num is nonzero. With num equal to 0 nothing is
                // updated and RestoreStatus is not called.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] vaildBytes = _rpack.Bytes;
                            // Index starts at 1 because byte 0 selects the kind of reply and the
                            // value follows it.
                            int index = 1;
                            bool isShutText = false;
                            // A payload longer than 25 bytes has its first 25 bytes compared with
                            // the fixed sequence below. A match raises the success flag; a
                            // mismatch raises the error flag.
                            if (vaildBytes.Length > 25)
                            {
                                byte[] ShutResponse = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8,
                            0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // SequenceEqual needs both the length and every byte to match, and
                                // Take(25) guarantees exactly 25 bytes here.
                                isShutText = vaildBytes.Take(25).SequenceEqual(ShutResponse);
                                if (isShutText)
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
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                            // A first byte of 0xE5 marks a read reply, and the value is taken from
                            // byte 1 unless the reply is the fixed text. Otherwise an E4 command
                            // counts as success and any other command as error.
                            if (vaildBytes.Length > 0 && vaildBytes[0] == 0xE5) // 读取关机
                            {
                                // The value byte is read even for the fixed-text reply, but it is
                                // stored only when the text did not match.
                                byte v0 = vaildBytes[index];
                                // The shutdown setting goes into SystemCfgs slot 8, Configs 0, as
                                // the raw byte.
                                if (!isShutText) BmsInstance.SystemCfgs[8].Configs[0].SetValue = v0;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_rpack.PACKCOMMAND[0] == 0xE4) // 修改关机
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }

                    }
                    break;
                // Any command without its own case is treated as a plain acknowledgement: a
                // nonzero num shows the error flag for two seconds, and zero shows success for one
                // second. RestoreStatus runs in both cases.
                default:
                    {//ACK
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//暂停2秒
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
                            // This break ends the case early when Bytes is present; a null payload
                            // reaches the outer break with no change.
                            break;
                        }
                    }
                    break;

            }

        }
    }
}
