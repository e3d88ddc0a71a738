/*
 * Decodes reply frames from a battery management device on a serial link and copies the values
 * into shared state on BmsInstance, GlobalMaster and the TaskManager. AnalyseData switches on the
 * reply's command byte. Live data (0x42) rebuilds the cell and temperature lists, and alarm
 * replies (0x44) then write their flags into those same rows, but only when the row counts match.
 * Parameter read and write replies come in pairs that advance a "(k/15)" progress text, the 0xA1
 * branch appends history rows, and other branches fill in identity, clock and system settings.
 * Lists bound to the UI are changed on the dispatcher, and a short-lived background task raises
 * and then clears each success or error flag.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_WL_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：应答带回的端口（SystemCfgs[8]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the base class's settings list, so the base pages come first and the
            // extra Port page is appended at the end. The 0xEC branch below is the one that writes
            // the port value that comes back in a reply.
            var packs = base.GenSystemSettingPack();
            packs.Add(KeyPage("Port", false, "Port"));
            return packs;
        }

        /// <summary>
        /// Handles a single reply. If the payload is null, every branch does nothing, except 0xA1,
        /// which also clears IsReadBoardRecords. Branches that reject a frame add one to
        /// TaskManager.errIndex and log a message when SysConfig.Log is on. Most accepted frames
        /// call GlobalMaster.RestoreStatus.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Any command value without a case below falls through to the default branch, which
            // only shows success or error based on the reply's num field.
            byte b = _rpack.cmd;
            switch (b)
            {
                // Reply to the identification query. A text payload of 20 bytes or more is stored
                // as OldProtocol. A shorter payload is ignored, and RestoreStatus is not called
                // for it.
                case 0x00:
                    {
                        if (_rpack.Bytes != null)
                        {

                            if (_rpack.Bytes.Length >= 20)
                            {
                                GlobalMaster.RestoreStatus();
                                // Decodes the whole payload as ASCII and removes both NUL padding
                                // and spaces. For example, "AB 12\0\0" becomes "AB12".
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            }
                        }
                        break;
                    }
                // Reply to initialisation. Only the first payload byte is passed to InitPACKS. The
                // pack's communication and timeout counters are then reset. This branch does not
                // call RestoreStatus.
                case 144: //初始化解析
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // This SelectPack comes from SerialConnectViewModel, not from
                            // BmsInstance.SelectPack as used by the other branches. It is the key
                            // for TaskManager's per-pack communication and TimeOutTimes entries.
                            var SelectPack = Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
                            Service.BootStrapper.Resolve<TaskManager>().communication[SelectPack] = 0;
                            // Setting Analysed and zeroing both counters marks the selected pack
                            // as having answered. The 0xEC branch performs the same three updates.
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            Service.BootStrapper.Resolve<TaskManager>().TimeOutTimes[SelectPack] = 0;
                        }
                        break;
                    }
                // Live data reply. It is checked for plausibility first. Scalar values are then
                // copied straight into the selected pack's MonitoringData entry, while the cell
                // and temperature lists are rebuilt on the UI thread.
                case 0x42: //模拟data数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when PACKCOMMAND[0] is 0xFF, and
                            // adr and InfoLen are passed through unchanged. Only packs[0] is used
                            // after this, so any further parsed packs are ignored.
                            PACKAnalog packs = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (packs != null && packs.packs[0] != null)
                            {
                                double TotalVol = 0;
                                // CurrentAdr is set before the voltage check, so it changes even
                                // for a frame that is rejected just below.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Adds up the raw cell voltages so the total can be compared with
                                // the pack voltage the device reports, in the same raw units.
                                foreach (var item in packs.packs[0].SingleBatteryVoltages)
                                {
                                    TotalVol += item;
                                }
                                // Accepts the frame only when the cell sum lies within 80% to 120%
                                // of PackAllVoltage. For example, with PackAllVoltage 52000 the
                                // accepted window is 41600 to 62400, so a sum of 40000 is
                                // rejected. A rejected frame returns early without touching
                                // MonitoringData or calling RestoreStatus.
                                if (TotalVol < packs.packs[0].PackAllVoltage * 0.8 || TotalVol > packs.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    // errIndex counts every parse failure in this method. Here, in
                                    // the null-pack branch and in both 0x44 failure paths, it is
                                    // increased by one.
                                    Service.BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                // SelectPack is used 1-based, so pack 1 is stored at index 0. The
                                // raw pack voltage is divided by 1000, so 52000 becomes 52.0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packs.packs[0].PackAllVoltage / 1000.0;
                                // The raw current is divided by 100, so -1250 becomes -12.5. The
                                // 0x44 branch later reads the sign of this value to set the charge
                                // and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packs.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, Cycles and both capacities are copied without any
                                // scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packs.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packs.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packs.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packs.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packs.packs[0].PackFullyCapacity;
                                // The cell list is rebuilt only when the device reports at least
                                // one cell. With a count of 0, the previous rows and the max/min
                                // figures stay as they were.
                                if (packs.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an observable collection shown by the UI,
                                    // so it is changed through the dispatcher.
                                    // CheckBeginInvokeOnUI runs the lambda at once when already on
                                    // the UI thread and queues it otherwise, so the rows may be
                                    // rebuilt after this method has returned.
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                        // When rows already exist, their alarm and balance flags,
                                        // which were set by earlier 0x44 replies, are saved before
                                        // the list is cleared. This lets them survive the refresh.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var Alaram = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                            var Balanced = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                Alaram.Add(item.Alarm);
                                                Balanced.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the old list had at
                                            // least BatteryNum rows. For example, 16 old rows and
                                            // 16 new cells keep their flags, while 8 old rows and
                                            // 16 new cells give every new row alarm 0 and not
                                            // balanced. Rows are numbered from 1.
                                            for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i], packs.packs[0].BatteryNum <= Alaram.Count ? Alaram[i] : 0, packs.packs[0].BatteryNum <= Balanced.Count ? Balanced[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill there are no flags to keep, so
                                            // each row is created from its number and voltage
                                            // only.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packs.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                    // Max, Min and IndexOf run over the whole voltage array, and
                                    // IndexOf finds the first match, turned 1-based. For example,
                                    // [3300, 3350, 3350] gives max 3350 at index 2 and min 3300 at
                                    // index 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packs.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The spread is kept in raw units. With the example above it
                                    // is 3350 - 3300 = 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature rows are rebuilt only when the device reports at
                                // least one sensor, and this also happens on the UI thread.
                                if (packs.packs[0].TemperatureNum > 0)
                                {

                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                        // As with the cells, alarm flags from the existing rows
                                        // are saved before clearing. Here, though, a flag is
                                        // reused for each index as long as the old list had more
                                        // than i rows.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var Alaram = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                Alaram.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                            {

                                                // All sensors except the last two get the numbered
                                                // TemperatureHeader label. The second-to-last gets
                                                // MOSTemperatureHeader and the last gets
                                                // ENVTemperatureHeader. For example, with 6 sensors,
                                                // indices 0 to 3 are labelled 1 to 4, index 4 is MOS
                                                // and index 5 is ENV.
                                                if (i < packs.packs[0].TemperatureNum - 2)
                                                {
                                                    // The raw value has 2730 subtracted, is scaled by
                                                    // 0.1 and is rounded to one decimal, so 2981 becomes
                                                    // 25.1.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alaram.Count() > i ? Alaram[i] : 0));
                                                }

                                                else if (i == packs.packs[0].TemperatureNum - 2)
                                                {
                                                    // The second-to-last sensor is given the MOS label
                                                    // and the same conversion.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alaram.Count() > i ? Alaram[i] : 0));
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 1)
                                                {
                                                    // The last sensor is given the ENV label and the
                                                    // same conversion.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                       new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1), Alaram.Count() > i ? Alaram[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill no alarms are carried over, so
                                            // each row takes only its label and converted value.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packs.packs[0].TemperatureNum - 2)
                                                {
                                                    // The same labelling rule applies as above. With
                                                    // TemperatureNum 1 the loop only ever reaches the
                                                    // ENV label, and with 2 it gives one MOS row and one
                                                    // ENV row.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packs.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                       new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }

                                        }
                                    });

                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // only after the scalar fields are written. The queued list
                                // rebuilds may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Status is restored only for a frame that passed the voltage
                                // check.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This path is reached when the parser produced no first pack. The
                                // frame is counted as an error and no data is changed.
                                if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                Service.BootStrapper.Resolve<TaskManager>().errIndex++;

                            }
                        }
                        break;
                    }
                // Alarm and status reply. The whole decode is inside a try, so any exception while
                // parsing or applying it is logged and counted in errIndex, and the frame is
                // dropped.
                case 0x44: //报警解析
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The constructor receives the same arguments as PACKAnalog in the
                                // 0x42 branch, and again only packs[0] is used.
                                PACKAlarms packs = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (packs != null && packs.packs[0] != null)
                                {

                                    BmsInstance.VAlarm = packs.packs[0].PACKAllVoltage;

                                    // The two equalisation bytes are passed together to
                                    // BalancedStatus2Array, and its result is read per cell in the
                                    // loop below.
                                    var EAlaram = BalancedStatus2Array(new byte[] { packs.packs[0].EqualisationStates1, packs.packs[0].EqualisationStates2 });
                                    // Cell alarms are applied only when the number of alarm
                                    // entries equals the number of rows the 0x42 branch built. A
                                    // 0x44 reply that arrives before any live data, or after the
                                    // cell count has changed, leaves the cell flags alone.
                                    if (packs.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packs.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packs.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packs.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = EAlaram[i];
                                        }
                                    }
                                    // Temperature alarms follow the same rule: they are written
                                    // only when the counts match the rows from the last live data
                                    // rebuild.
                                    if (packs.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packs.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packs.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packs.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    //初始化各命令状态
                                    BmsInstance.PackStates.FullyCharge = (packs.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    // Flags are set from individual bits. FullyCharge comes from
                                    // bit 0x80 of ProtectStates2. From InstructionsStates, 0x2 is
                                    // the charge switch, 0x4 the discharge switch, 0x80 the
                                    // heater, 0x20 ACin and 0x1 Limit. For example,
                                    // InstructionsStates 0x86 turns charge, discharge and heater
                                    // on and leaves ACin and Limit off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((packs.packs[0].InstructionsStates & 0x2) == 0x2);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packs.packs[0].InstructionsStates & 0x4) == 0x4);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packs.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packs.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packs.packs[0].InstructionsStates & 0x1) == 0x1;
                                    // These two flags come from the sign of the current stored by
                                    // the last 0x42 reply, not from this frame. A current of
                                    // exactly 0 leaves both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // Two of the ControlStates bits are inverted. The LED alarm is
                                    // enabled when 0x20 is clear, the limit when 0x10 is clear,
                                    // and the beeper when 0x1 is set. For example, ControlStates
                                    // 0x01 enables all three.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((packs.packs[0].ControlStates & 0x20) != 0x20);
                                    BmsInstance.PackStates.UpdateLimitEnable((packs.packs[0].ControlStates & 0x10) != 0x10);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packs.packs[0].ControlStates & 0x1) == 0x1);


                                    //更新报警保护窗口提示
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packs.packs[0].ErrStates);
                                    // Fault, protection and warning texts are built from the
                                    // status bytes and stored per pack, with index SelectPack - 1.
                                    // In this branch GetProtectStr takes InstructionsStates as its
                                    // third argument, while the 0xA1 branch passes an optional
                                    // trailing byte in that place.
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packs.packs[0].ProtectStates1, packs.packs[0].ProtectStates2,packs.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packs.packs[0].AlarmStates1, packs.packs[0].AlarmStates2);
                                    // The Current* properties mirror the selected pack's three
                                    // texts, in the same way CurrentMonitoringData mirrors its
                                    // data.
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // Only the first successful alarm reply after DefaultStatus is
                                    // set copies the device's value into the system setting.
                                    // Clearing the flag means later replies leave that setting
                                    // alone until DefaultStatus is set again.
                                    if (DefaultStatus)
                                    {
                                        // The setting is true when ControlStates bit 0x8 is clear,
                                        // so ControlStates 0x08 stores false.
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packs.packs[0].ControlStates & 0x8) == 0x8);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // packs[0] was null, so nothing is applied. The frame is
                                    // logged when logging is on and counted as an error.
                                    if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    Service.BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                }
                            }
                            catch (Exception ex)
                            {
                                // The logged message includes the exception text. The frame is
                                // counted like the null-pack case, and none of the updates after
                                // the failing step happen.
                                if (Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                Service.BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }

                        }
                        break;
                    }
                // Software version reply. Exactly the first 20 bytes are decoded as ASCII with
                // NULs and spaces removed, and any bytes after them are ignored.
                case 0xC1: //解析BMS厂家，软件版本信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            string vinConvert1 = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = vinConvert1;
                        }
                        break;
                    }
                case 0xC2: //BMS厂商信息，品牌型号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is taken as the number of characters to read. The
                            // first 20 characters make up the BMS text and the characters after
                            // them make up the PACK text. For example, InfoLen 80 gives length 40,
                            // so characters 0 to 19 go to BMSInfo and 20 to 39 to PACKInfo.
                            int length = _rpack.InfoLen / 2;
                            bool flag = false;
                            int PACKlength = length - 20;
                            string Bms = string.Empty;
                            string Pack = string.Empty;
                            for (int x = 0; x < length; x++)
                            {
                                if (x <= 19)
                                {
                                    // On each pass the whole payload is decoded as ASCII and the
                                    // single character at position x is taken.
                                    var vinConvert2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(x, 1);
                                    Bms += vinConvert2;
                                }
                                else
                                {
                                    flag = true;
                                    // PACKlength is length - 20 and x never reaches length, so
                                    // every character from position 20 up to length - 1 is added
                                    // to Pack.
                                    if (x - 20 < PACKlength)

                                    {
                                        var vinConvert3 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(x, 1);
                                        Pack += vinConvert3;
                                    }
                                }
                            }
                            Bms = Bms.Replace("\0", "").Replace(" ", "");
                            // flag is set only when length is over 20. A shorter reply leaves
                            // PACKInfo at its previous value and updates only BMSInfo.
                            if (flag)
                            {
                                Pack = Pack.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = Pack;
                            }


                            BmsInstance.BMSInfo = Bms;
                        }
                        break;
                    }
                // History record reply, one record per frame. An empty payload, a null payload or
                // any decode exception clears IsReadBoardRecords, and that is what ends a history
                // read.
                case 0xA1: //历史记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Status is restored before the empty check, so the reply that ends a
                            // read also restores it.
                            GlobalMaster.RestoreStatus();

                            if (_rpack.Bytes.Length == 0)
                            {

                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }

                            try
                            {
                                var bytes = _rpack.Bytes;
                                var data = new SinglePackData();
                                // PackNo is fixed at 1 for every history row.
                                data.PackNo = 1;
                                var byteindex = 0;
                                var times = string.Empty;
                                //年月日时分秒
                                times += (bytes[byteindex++] + 2000);
                                times += "-";
                                times += bytes[byteindex++];
                                times += "-";
                                times += bytes[byteindex++];
                                times += " ";
                                times += bytes[byteindex++];
                                times += ":";
                                times += bytes[byteindex++];
                                times += ":";
                                times += bytes[byteindex++];
                                data.DataTime = times;
                                // The row number is one more than the number of rows already in
                                // BoardData when this frame is parsed.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte comes first, followed by that many big-endian
                                // 16-bit cell voltages. For example, 0x0C, 0xE4 gives 3300. C#
                                // evaluates the operands from left to right, so the high byte is
                                // read before the low byte.
                                var singlebat = bytes[byteindex++];
                                for (int i = 0; i < singlebat; i++)
                                {
                                    data.SingleBMSVoltages.Add((ushort)(bytes[byteindex++] << 8) + bytes[byteindex++]);
                                }
                                // Next come a temperature count byte and that many 16-bit values.
                                // Each has 2730 subtracted and is divided by 10, so 2980 becomes
                                // 25.0, matching the live data conversion.
                                var temp = bytes[byteindex++];
                                for (int i = 0; i < temp; i++)
                                {
                                    double t = ((ushort)((bytes[byteindex++] << 8) + bytes[byteindex++]) - 2730) / 10.0;

                                    data.Temperatures.Add(t);
                                }
                                // The current is read as a signed 16-bit value and divided by 100.
                                // For example, 0xFF, 0x38 is -200, which becomes -2.0.
                                data.Current = ((short)((bytes[byteindex++] << 8) + bytes[byteindex++])) / 100.0;
                                // The total voltage is divided by 1000, and the next two capacity
                                // fields are multiplied by 10.
                                data.TotalVoltage = ((ushort)((bytes[byteindex++] << 8) + bytes[byteindex++])) / 1000.0;
                                data.RemainingCapacity = ((ushort)((bytes[byteindex++] << 8) + bytes[byteindex++])) * 10;
                                data.FullCapacity = ((ushort)((bytes[byteindex++] << 8) + bytes[byteindex++])) * 10;
                                // SOC is the ratio of remaining to full capacity times 100,
                                // rounded to a whole number and clamped to the range 0 to 100, so
                                // a remaining value above full still shows 100.
                                var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100) soc = 100;
                                if (soc < 0) soc = 0;
                                data.SOC = soc;
                                // These five status bytes come after the capacities and feed the
                                // three message texts below.
                                var ProtectStates1 = bytes[byteindex++];
                                var ProtectStates2 = bytes[byteindex++];
                                var ErrStates = bytes[byteindex++];
                                var AlarmStates1 = bytes[byteindex++];
                                var AlarmStates2 = bytes[byteindex++];
                                byte bms = 0;
                                // The extra byte is read only if one is left after the status
                                // bytes. Otherwise 0 is passed to GetProtectStr.
                                if (bytes.Count() >= byteindex + 1)
                                    bms = bytes[byteindex++];

                                // Enumerable.Max throws on an empty list, so a record with zero
                                // cells ends in the catch below, which stops the history read.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                data.ErrMsg = GetFaultStr(ErrStates);
                                data.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, bms);
                                data.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);
                                //更新数据表列数
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count()
                                        , data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is changed on the UI thread, and "ScrollLast1" is sent
                                // after each row so the view follows the newest record.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    //添加后自动下拉到最后一行
                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while decoding drops the record and ends the
                                // history read.
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }

                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        break;
                    }
                // Device clock reply. Six bytes are read: the year offset from 2000, then month,
                // day, hour, minute and second, each padded to two digits with D2.
                case 0xB1: //读取时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            string time = string.Empty;
                            //年月日时分秒
                            time += (bytes[0] + 2000);
                            time += "-";
                            time += bytes[1].ToString("D2");
                            time += "-";
                            time += bytes[2].ToString("D2");
                            time += " ";
                            time += bytes[3].ToString("D2");
                            time += ":";
                            time += bytes[4].ToString("D2");
                            time += ":";
                            time += bytes[5].ToString("D2");
                            BmsInstance.BMSTime = time;
                            // The success flag is raised for one second. The sleep runs on a pool
                            // thread, so the caller is not blocked.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #region 写参数返回分支
                // Reply to the first parameter write. In this region, a non-zero num marks a
                // failed step: a background task clears ShowExecuting and shows the error for two
                // seconds. The branch still goes on to set the "(k/15)" progress text.
                case 0xD0:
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
                            // Writes and reads use the same step numbers. D0/D1 are step 1, D2/D3
                            // step 2, D6/D7 step 3, D4/D5 step 4, D8/D9 step 5, DA/DB step 6,
                            // E2/E3 step 7, AE/AF step 8, DC/DD step 9, DE/DF step 10, E4/E5 step
                            // 11, B5/B6 step 12, A8/A0 step 13 and E0/E1 step 14. E6/E7 then clear
                            // the text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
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
                            // The read reply is decoded even when num is non-zero. The layout is
                            // one enable byte, three big-endian 16-bit thresholds, then one delay
                            // byte.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // Each threshold is divided by 1000 and shown with three decimals. For
                            // example, 0x0E, 0x10 is 3600, which becomes "3.600".
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warnning / 1000, 3).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)reback / 1000, 3).ToString("F3"));
                            byte dealy = bytes[index++];
                            // The delay byte is multiplied by 100, so 10 becomes "1000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((dealy * 100).ToString());
                        }
                        break;
                    }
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
                            // The write reply for step 2 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";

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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The step 2 read reply uses the same layout and scaling as D1, and
                            // fills FormCfg1[1].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warnning / 1000, 3).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)reback / 1000, 3).ToString("F3"));
                            byte dealy = bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((dealy * 100).ToString());
                        }
                        break;
                    }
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
                            // The write reply for step 4 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The step 4 read reply uses the D1 layout and fills FormCfg1[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warnning / 1000, 3).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)reback / 1000, 3).ToString("F3"));
                            byte dealy = bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((dealy * 100).ToString());
                        }
                        break;
                    }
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
                            // The write reply for step 3 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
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
                            // The step 3 read reply uses the D1 layout and fills FormCfg1[3]. So
                            // steps 3 and 4 fill the FormCfg1 entries in the opposite order to
                            // their step numbers.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warnning / 1000, 3).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)reback / 1000, 3).ToString("F3"));
                            byte dealy = bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((dealy * 100).ToString());
                        }
                        break;
                    }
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
                            // The write reply for step 5 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                        break;
                    }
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
                            // The step 5 reply fills BmsCfgs[0]. After the enable byte come two
                            // unscaled 16-bit values, then a time byte multiplied by 100, so 5
                            // becomes 500.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnning);
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                            var cutime = bytes[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(cutime * 100);
                        }
                        break;
                    }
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
                            // The write reply for step 6 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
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
                            // The step 6 reply fills BmsCfgs[2]. Its two 16-bit values are read as
                            // signed and stored as absolute values, so 0xFF, 0x38 (-200) is stored
                            // as 200. The time byte is multiplied by 100.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                            var protect = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(protect));
                            var protecting = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protecting));
                            var cutime = bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(cutime * 100);
                        }
                        break;
                    }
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
                            // The write reply for step 9 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }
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
                            // The step 9 reply fills two entries that share one enable byte: the
                            // first three values go to FormCfg2[0] and the next three to
                            // FormCfg2[2].
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // Temperature thresholds are divided by 10, rounded to two decimals,
                            // have 273 subtracted and are shown with F2. For example, 3231 becomes
                            // 323.1 and then "50.10".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warnning / 10, 2) - 273).ToString("F2"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)reback / 10, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var warnning1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)warnning1 / 10, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)protect1 / 10, 2) - 273).ToString("F2"));
                            var reback1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)reback1 / 10, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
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
                            // The write reply for step 10 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";

                        }
                        break;
                    }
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
                            // The step 10 reply has the same layout as DD, filling FormCfg2[1] and
                            // then FormCfg2[3], which takes the same enable flag.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warnning / 10, 2) - 273).ToString("F2"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)reback / 10, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var warnning1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)warnning1 / 10, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)protect1 / 10, 2) - 273).ToString("F2"));
                            var reback1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)reback1 / 10, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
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
                            // The write reply for step 7 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }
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
                            // The step 7 reply fills the fourth and fifth configs of BmsCfgs[2].
                            // The signed 16-bit value is stored as an absolute value, and the byte
                            // is multiplied by 25, so 4 becomes 100.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var temp1 = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp1));
                            var damping = bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(damping * 25);
                        }
                        break;
                    }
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
                            // The write reply for step 11 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";

                        }
                        break;
                    }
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
                            // The step 11 reply holds a single byte, multiplied by 25 into the
                            // sixth config of BmsCfgs[2], so index never needs to advance.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var damping = bytes[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(damping * 25);
                        }
                        break;
                    }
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
                            // The write reply for step 13 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";


                        }
                        break;
                    }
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
                            // The step 13 read reply fills the third and fourth configs of
                            // BmsCfgs[3]. The first 16-bit value is divided by 1000.0 and the
                            // second is stored raw.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var temp = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                            var soh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(soh);
                        }
                        break;
                    }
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
                            // The write reply for step 12 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";

                        }
                        break;
                    }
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
                            // The step 12 reply has the same layout as A0 but fills the first two
                            // configs of BmsCfgs[3]. Together, A0 and B6 cover all four configs in
                            // that group.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var temp = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp / 1000.0);
                            var soh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(soh);
                        }
                        break;
                    }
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
                            // The write reply for step 8 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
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
                            // The step 8 reply fills BmsCfgs[1]. The first 16-bit value is divided
                            // by 1000.0, the second is stored raw, and a final byte is stored raw.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var max = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(max / 1000.0);
                            var min = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(min);
                            var clic = bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(clic);
                        }
                        break;
                    }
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
                            // The write reply for step 14 only advances the progress text.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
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
                            // The step 14 reply fills FormCfg2[4] with one enable byte and three
                            // temperature thresholds, scaled as in DD.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warnning / 10, 2) - 273).ToString("F2"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)reback / 10, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Final write reply. ShowExecuting is cleared whatever num is, and the progress
                // text is emptied to show that the sequence has finished.
                case 0xE6:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                        break;
                    }
                // Final read reply. It finishes the sequence like E6 and then decodes two
                // threshold sets that share one enable byte.
                case 0xE7:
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // The order here is the reverse of DD and DF: the first three values
                            // go to FormCfg2[6] and the next three to FormCfg2[5].
                            BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warnning / 10, 2) - 273).ToString("F2"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));
                            var reback = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)reback / 10, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var warnning1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)warnning1 / 10, 2) - 273).ToString("F2"));
                            var protect1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)protect1 / 10, 2) - 273).ToString("F2"));
                            var reback1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)reback1 / 10, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // System timing reply. It holds three big-endian 16-bit values, each multiplied by
                // 10 into SystemCfgs[5], so 30 becomes 300. num is not checked, and success is
                // always shown.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var accoff = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // Here SetValue is assigned as a property, whereas the parameter
                            // branches above call SetValue as a method on their config objects.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = accoff * 10;
                            var autooff = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = autooff * 10;
                            var manualoff = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = manualoff * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // A single 16-bit value is stored raw in SystemCfgs[3], followed by a one-second
                // success flag.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var offdelay = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = offdelay;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Port reply. Like the 0x90 branch, it resets the selected pack's communication
                // and timeout counters and sets Analysed, but it does not call RestoreStatus.
                case 0xEC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            Service.BootStrapper.Resolve<TaskManager>().communication[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            Service.BootStrapper.Resolve<TaskManager>().TimeOutTimes[Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // Only a payload of exactly two bytes is accepted, read as a
                            // big-endian port. For example, 0x1F, 0x90 is 8080. Any other length
                            // shows the error flag for two seconds.
                            if (bytes.Length == 2)
                            {
                                var port = (ushort)((bytes[index++] << 8) + bytes[index++]);
                                BmsInstance.SystemCfgs[8].Configs[0].SetValue = port;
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
                        break;
                    }
                // Reply to a text command. Success or error is shown only when num is 0, the
                // payload has more than 25 bytes and it starts with 0xE5. Any other reply shows
                // nothing.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)//成功的情况下
                            {
                                var bytes = _rpack.Bytes;
                                if (bytes.Length > 25 && bytes[0] == 0xE5)
                                {
                                    byte[] ss = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // The first 25 bytes are compared with the fixed table above.
                                    // A match shows success for one second, and a mismatch shows
                                    // the error flag for two seconds.
                                    if (bytes.Take(25).SequenceEqual(ss))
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
                        }
                        break;
                    }
                #endregion
                // For any command without its own case, a non-zero num shows the error flag for
                // two seconds and zero shows success for one second. Status is restored in both
                // cases.
                default:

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
                    break;
            }
        }


    }
}
