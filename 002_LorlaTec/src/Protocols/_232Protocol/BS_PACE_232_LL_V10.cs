/*
 * Decodes one reply frame from a battery management unit and copies its contents into the shared
 * BmsInstance state that the UI binds to. AnalyseData switches on the frame's command byte. Live
 * analog and alarm frames update the selected pack's MonitoringData entry, and 0x44 can only
 * attach alarms once 0x42 has built row collections with matching counts. Read and write replies
 * for configuration pages decode big-endian fields into FormCfg1, FormCfg2, BmsCfgs or SystemCfgs
 * and advance a "(n/15)" progress text. Rejected frames bump TaskManager.errIndex, and short
 * success or error flags are raised on background tasks and cleared after a sleep.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LL_V10 : RS232Protocal
    {
        /// <summary>
        /// Entry point for every parsed frame. _rpack.cmd picks the branch, _rpack.Bytes is the
        /// payload, and _rpack.num is read as a status code where a non-zero value means the device
        /// reported an error. Each case does nothing when Bytes is null, except 0xA1, which also
        /// stops record reading. The method returns nothing: all results are written into
        /// BmsInstance, GlobalMaster and the config objects, so callers observe them through those
        /// shared objects.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Every branch keys off this single byte. A command with no case of its own falls to
            // the default branch, which only flashes success or error based on _rpack.num.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // A reply under command 0 is treated as an ASCII text block. Payloads shorter than
                // 20 bytes are ignored, and in that case RestoreStatus is not called either.
                case 0:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not just its first 20 bytes, and then
                            // every NUL and space character is removed. For example, the bytes of
                            // "AB 12" followed by two NULs become "AB12".
                            string oldp = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = oldp;
                        }
                        break;
                    }
                // Only the first payload byte is used, and it is passed to InitPACKS before the
                // status is restored.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    }
                // Analog snapshot. PACKAnalog parses the payload. Its second argument is true when
                // the first PACKCOMMAND byte is 0xff. Only the first parsed pack is used, and its
                // values land in the MonitoringData entry picked by the 1-based SelectPack.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            PACKAnalog pack = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);

                            // Fixed at 0, so only the first pack of the frame is ever read, here
                            // and in the UI lambdas below.
                            int packindex = 0;
                            // Guards against a parse that produced no pack array or an empty first
                            // slot. Those frames go to the else branch, which logs and counts
                            // them.
                            if (pack != null && pack.packs != null && pack.packs.Length > packindex && pack.packs[packindex] != null)
                            {
                                // The address is recorded before the voltage sanity check, so a
                                // frame that is later discarded still updates CurrentAdr.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Cell voltages are summed in their raw units so they can be
                                // checked against the raw pack total.
                                double total = 0;
                                foreach (var item in pack.packs[packindex].SingleBatteryVoltages)
                                {
                                    total += item;
                                }
                                // Plausibility window of 80% to 120% of the reported pack total.
                                // With PackAllVoltage 52000 the accepted sum is 41600 to 62400, so
                                // a cell sum of 51980 passes, while a frame whose cells decoded as
                                // zeros (sum 0) is dropped.
                                if (total < pack.packs[packindex].PackAllVoltage * 0.8 || total > pack.packs[packindex].PackAllVoltage * 1.2)
                                {
                                    // Logging depends on the SysConfig.Log switch. The counter
                                    // increment below happens whether or not logging is on.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded frames for the task manager. The
                                    // break leaves the switch without calling RestoreStatus and
                                    // without touching MonitoringData.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    break;
                                }
                                // Raw fields are scaled here: the total divides by 1000 (52000
                                // becomes 52.0) and the current divides by 100 (-1250 becomes
                                // -12.5, keeping its sign). SelectPack is 1-based, so pack 1
                                // writes MonitoringData[0].
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[packindex].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[packindex].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[packindex].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[packindex].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[packindex].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[packindex].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[packindex].PackFullyCapacity;
                                // Independent current and voltage use the same scales as the pack
                                // fields, written as multiplications: 0.01 for current and 0.001
                                // for voltage.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[packindex].IndependentCurrent * 0.01;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[packindex].IndependentVoltage * 0.001;


                                // Cell rows and cell statistics are refreshed only when the frame
                                // reports at least one cell. Otherwise the previous rows and
                                // extremes stay as they were.
                                if (pack.packs[packindex].BatteryNum > 0)
                                {
                                    // SingleBatteries is an observable collection bound to the UI,
                                    // so it is rebuilt through the dispatcher. This work may run
                                    // after the statistics lines below. Those lines read the raw
                                    // pack array rather than the collection, so they do not depend
                                    // on it.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // When rows already exist, their Alarm and IsBalanced
                                        // flags (set by 0x44 frames) are saved first, so
                                        // rebuilding the voltages does not wipe them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var equalstate = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                equalstate.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < pack.packs[packindex].BatteryNum; i++)
                                            {
                                                // Saved flags are carried over only when the new
                                                // cell count is no larger than the saved count.
                                                // Example: 16 old rows and 16 new cells keep their
                                                // flags by position, but 16 old rows and 20 new
                                                // cells give every row the 正常 alarm and false for
                                                // balancing.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i], pack.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.正常, pack.packs[0].BatteryNum <= equalstate.Count ? equalstate[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill with no earlier rows uses the
                                            // voltage-only constructor, so alarm and balancing
                                            // take that constructor's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < pack.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, pack.packs[packindex].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));
                                    // Max and min come from the raw cell array, not from the UI
                                    // rows.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[packindex].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match and +1 makes it
                                    // 1-based. For cells [3300, 3312, 3298, 3312] the max is 3312
                                    // at index 2, the min is 3298 at index 3, and
                                    // VoltageDifference is 14.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperature rows are rebuilt the same way. The last two readings
                                // get the MOS and environment labels from resources, and the
                                // earlier ones get the TemperatureHeader text plus a 1-based
                                // number.
                                if (pack.packs[packindex].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {

                                        // Old temperature alarms are carried over per position, as
                                        // long as that position existed before. This differs from
                                        // the cell rule, which is all-or-nothing.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var alarms = new ObservableCollection<PACKData.AlarmEnum>();

                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pack.packs[packindex].TemperatureNum; i++)
                                            {
                                                // Raw readings are offset by 2730 and scaled by 0.1,
                                                // then rounded to one decimal: 2981 becomes 25.1.
                                                // With six readings, indices 0 to 3 are numbered
                                                // sensors 1 to 4, index 4 is MOS and index 5 is
                                                // environment.
                                                if (i < pack.packs[packindex].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.正常));
                                                else if (i == pack.packs[packindex].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.正常));
                                                else if (i == pack.packs[packindex].TemperatureNum - 1)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.正常));
                                            }
                                        }
                                        else
                                        {
                                            // First fill with no earlier rows: the same labelling
                                            // and conversion, without alarm values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pack.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < pack.packs[packindex].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == pack.packs[packindex].TemperatureNum - 2)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == pack.packs[packindex].TemperatureNum - 1)
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }));
                                }
                                // CurrentMonitoringData is set to the very entry that was just
                                // updated, not to a copy of it.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Status is restored only after the whole analog frame has been
                                // accepted and written.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the parse gave no usable first pack. The frame is
                                // logged if enabled, counted in errIndex and dropped, and
                                // RestoreStatus is not called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                        }
                        break;
                    }
                // Alarm and status frame. All parsing runs inside a try block, so any exception,
                // including an index past the end of a short array, is logged, counted in errIndex
                // and ends the case.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Unlike 0x42, the address is passed in but PACKCOMMAND is not.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Frames whose first pack did not parse are discarded in the same way
                            // as bad 0x42 frames.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            // 均衡状态
                            bool[] equal = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when their count matches the rows
                            // built by the latest 0x42 frame. A mismatch, or no 0x42 yet, skips
                            // this step silently and leaves the old flags in place.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equal[i];
                                }

                            }
                            // Temperature alarms follow the same count-match rule against the rows
                            // that 0x42 built.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Status flags are tested one mask at a time. For example,
                            // ProtectStates3 = 0x03 sets both BTStatus and WIFIStatus, while 0x02
                            // sets only WIFIStatus.
                            BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);
                            BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3 & 0x01) == 0x01);
                            BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3 & 0x02) == 0x02);

                            // InstructionsStates bit 0x02 gives the charge MOS state, 0x04 the
                            // discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                            BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);

                            // In ControlStates, bit 0x40 means locked and bit 0x01 means beep
                            // enabled. Bits 0x20 and 0x10 are inverted: a set bit disables the LED
                            // alarm or the limit. Example: 0x41 gives locked, beep on, LED alarm
                            // enabled and limit enabled.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of the current
                            // stored by the last accepted 0x42 frame. A current of exactly zero
                            // sets both to false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates & 0x01) == 0x01));

                            /*
                             * 注意系统配置里面有个默认开启继电器的地方 使用了只默认置位一次的逻辑，
                             */

                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            // Fault, protection and warning texts are stored per pack at
                            // SelectPack - 1, and the Current* copies just below mirror the
                            // selected pack.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3, alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2, alarms.packs[0].ActiveEqualisationStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // One-shot: only the first successful alarm frame after DefaultStatus
                            // was set seeds config "0x99_0809", and it uses the inverse of
                            // ControlStates bit 0x08. A value of 0x08 gives false and 0x00 gives
                            // true. Later frames leave the setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // Status is restored only after every field has been applied without
                            // an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // The log entry includes the exception text. The counter increment
                            // happens whether or not logging is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;//丢弃
                        }
                    }
                    break;
                // Device text reply. It is accepted only when it is exactly 20 bytes long, and any
                // other length is ignored without restoring status.
                case 193://设备SN发回
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The 20 bytes are decoded as ASCII and stripped of NULs and spaces before
                        // being stored as SoftWareVersion.
                        string sn = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sn;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                // Two ASCII text fields come back in one payload. The first 20 characters are the
                // BMS text, and anything after them up to the computed length is pack text.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // v is half of InfoLen and is used as the number of characters to
                            // read. Example: InfoLen 80 gives v = 40, so there are 20 BMS
                            // characters and 20 pack characters. Bytes must hold at least v bytes,
                            // or the character index throws.
                            int v = _rpack.InfoLen / 2;
                            byte[] bmstype = new byte[20];
                            bool pinfo = false;
                            int packlen = v - 20;
                            // Math.Max keeps the array size at zero or above when v is under 20.
                            byte[] packtype = new byte[Math.Max(packlen, 0)];
                            string tbms = string.Empty;
                            string tpack = string.Empty;
                            for (int i = 0; i < v; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded again for each character and
                                    // then indexed at i, so each character maps to one byte of
                                    // ASCII.
                                    var item = Encoding.ASCII.GetString(_rpack.Bytes)[i].ToString();
                                    tbms += item;

                                }
                                else
                                {
                                    // pinfo turns on as soon as any character past the 20th is
                                    // read. If v is 20 or less, PACKInfo keeps its previous value.
                                    pinfo = true;
                                    if ((i - 20) < packlen)
                                    {
                                        var item = Encoding.ASCII.GetString(_rpack.Bytes)[i].ToString();
                                        tpack += item;
                                    }
                                }
                            }
                            // NULs and spaces are removed from both strings before they are
                            // stored.
                            tbms = tbms.Replace("\0", "").Replace(" ", "");
                            if (pinfo)
                            {
                                tpack = tpack.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = tpack;
                            }
                            BmsInstance.BMSInfo = tbms;
                        }
                        break;
                    }
                // Stored history record. Each reply carries one record, and an empty payload marks
                // the end of the record stream.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                // The break sits inside the if, so this exits the whole switch
                                // with record reading switched off.
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                // Record layout, in order: six time bytes; a cell count and two
                                // bytes per cell; a temperature count and two bytes per reading;
                                // current, total voltage, remaining capacity and full capacity
                                // (two bytes each); five status bytes; and one optional extra
                                // status byte.
                                var bytes = _rpack.Bytes;
                                var data = new SinglePackData();
                                data.PackNo = 1;
                                var index = 0;
                                string Time = string.Empty;
                                // The year byte is offset by 2000. The other time fields are
                                // written unpadded, so month byte 3 and day byte 5 appear as "3"
                                // and "5", not "03" and "05".
                                Time += ((UInt16)(bytes[index++] + 2000)).ToString();
                                Time += "-";
                                Time += (bytes[index++]).ToString();
                                Time += "-";
                                Time += (bytes[index++]).ToString();
                                Time += " ";
                                Time += (bytes[index++]).ToString();
                                Time += ":";
                                Time += (bytes[index++]).ToString();
                                Time += ":";
                                Time += (bytes[index++]).ToString();
                                data.DataTime = Time;
                                // Index numbers records from 1 using the count already in
                                // BoardData.
                                data.Index = BmsInstance.BoardData.Count() + 1;

                                var cells = bytes[index++];
                                if (cells > 0)
                                {
                                    for (int i = 0; i < cells; i++)
                                    {
                                        // Big-endian 16-bit value. The arguments are evaluated
                                        // left to right, so the first index++ is the high byte.
                                        // Example: 0x0C, 0xE4 gives 3300.
                                        var Val = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                                        data.SingleBMSVoltages.Add(Val);
                                    }
                                }
                                var tems = bytes[index++];
                                if (tems > 0)
                                {
                                    for (int i = 0; i < tems; i++)
                                    {
                                        // The same offset and scale as the live temperatures:
                                        // 0x0B, 0xA5 is 2981, which gives 25.1.
                                        double temp = ((UInt16)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
                                        data.Temperatures.Add(temp);
                                    }
                                }
                                // The Int16 cast makes current signed, so 0xFF, 0x38 becomes -200
                                // and then -2.0. Total voltage stays unsigned and is divided by
                                // 1000.
                                data.Current = (Int16)((bytes[index++] << 8) + bytes[index++]) / 100.0;
                                data.TotalVoltage = (UInt16)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                                // Capacities are multiplied by 10 from their raw value. For
                                // example, raw 500 becomes 5000.
                                data.RemainingCapacity = (UInt16)((bytes[index++] << 8) + bytes[index++]) * 10;
                                data.FullCapacity = (UInt16)((bytes[index++] << 8) + bytes[index++]) * 10;
                                // SOC is rounded to a whole percent and then clamped into the
                                // range 0 to 100.
                                double SOC = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                                if (SOC > 100) { SOC = 100; };
                                if (SOC < 0) { SOC = 0; };
                                data.SOC = SOC;
                                // Five status bytes are read in a fixed order. Their local names
                                // do not match the helpers they are passed to below, so the wire
                                // position is what decides which helper each byte reaches.
                                var protectStatus = bytes[index++];
                                var alarmStatus = bytes[index++];
                                var statusCtrl = bytes[index++];
                                var addr = bytes[index++];
                                var errcode = bytes[index++];
                                byte bmsprotectStatus = 0;
                                // The extra status byte is read only when the payload still has a
                                // byte left at index. Otherwise it stays 0.
                                if (bytes.Count() >= index + 1)
                                {
                                    bmsprotectStatus = bytes[index++];
                                }
                                // Cell extremes and spread are computed from the cells decoded for
                                // this record only.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                data.ErrMsg = GetFaultStr(statusCtrl, 0);//fault-string
                                data.ProtectMsg = GetProtectStr(protectStatus, alarmStatus, bmsprotectStatus, null, null, null);//ProtectState-string
                                data.WarnningMsg = GetAlarmStr(addr, errcode, null);//AlarmState-Str
                                // The record grid's columns are sized by sending the cell and
                                // temperature counts of this record, for as long as
                                // isGenedSaveRecordsCloumn is false.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");//单体电压数量，电池温度数量
                                }
                                // BoardData is bound to the UI, so the record is added on the
                                // dispatcher. The scroll message is sent after the add, so the
                                // view scrolls to the row that was just appended.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");//滑动到记录的最后一行
                                }));
                            }
                            catch (Exception)
                            {
                                // Any decoding failure, such as a payload shorter than its counts
                                // imply, stops record reading without adding a row.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also stops record reading.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        break;
                    }
                // Device clock reply. The six bytes are formatted with two-digit padding, so month
                // 3 and minute 7 become "03" and "07", and the year byte is offset by 2000.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var time = _rpack.Bytes;
                            string bmstime = string.Empty;
                            bmstime += ((UInt16)(time[0] + 2000)).ToString();
                            bmstime += "-";
                            bmstime += time[1].ToString("D2");
                            bmstime += "-";
                            bmstime += time[2].ToString("D2");
                            bmstime += " ";
                            bmstime += time[3].ToString("D2");
                            bmstime += ":";
                            bmstime += time[4].ToString("D2");
                            bmstime += ":";
                            bmstime += time[5].ToString("D2");
                            BmsInstance.BMSTime = bmstime;
                            // The success flag is raised and then cleared one second later on a
                            // thread-pool task. The sleep blocks that pool thread, not the caller.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                        break;
                    }
                // Write acknowledgement for step 1 of the 15-step configuration write. The
                // progress text advances even when num reports an error.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {

                                // On error, the executing indicator is cleared and ShowErr is
                                // shown for two seconds on a background task. The same pattern is
                                // repeated in each acknowledgement case below.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The "Writing" resource text plus the step fraction forms the
                            // progress label, here "(1/15)".
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
                // Read reply for step 1, which fills FormCfg1[0]. The payload is 8 bytes: an
                // enable byte, three big-endian 16-bit values (warning, protect, recovery) and a
                // delay byte. Decoding runs even when num is non-zero.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            // Any non-zero byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            // Raw values are divided by 1000 and rounded to three decimals. The
                            // warning and protect values use default formatting, so 3650 becomes
                            // "3.65", while the recovery value uses F3, so 3650 becomes "3.650".
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warn_value / 1000.0, 3)).ToString());

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect_value / 1000.0, 3).ToString()));

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery_value / 1000.0, 3)).ToString("F3"));

                            var delay = SingleSwitch[index++];
                            // The delay byte is multiplied by 100, so 10 becomes "1000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());

                        }
                        break;
                    }
                // Write acknowledgement for step 2.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                        break;
                    }
                // Read reply for step 2, with the same 8-byte layout and scaling as 0xD1 but
                // written to FormCfg1[1].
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warn_value / 1000.0, 3)).ToString());

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect_value / 1000.0, 3).ToString()));

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery_value / 1000.0, 3)).ToString("F3"));

                            var delay = SingleSwitch[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement labelled step 4. The 0xD6 case below carries step 3, so
                // the step order does not follow the command codes.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                        break;
                    }
                // Read reply labelled step 4, decoded like 0xD1 into FormCfg1[2].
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warn_value / 1000.0, 3)).ToString());

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect_value / 1000.0, 3).ToString()));

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery_value / 1000.0, 3)).ToString("F3"));

                            var delay = SingleSwitch[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement labelled step 3.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
                // Read reply labelled step 3, decoded like 0xD1 into FormCfg1[3].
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warn_value / 1000.0, 3)).ToString());

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect_value / 1000.0, 3).ToString()));

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery_value / 1000.0, 3)).ToString("F3"));

                            var delay = SingleSwitch[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                // Write acknowledgement for step 5.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                        break;
                    }
                // Read reply for step 5, which fills BmsCfgs[0]. The payload is 6 bytes: an enable
                // byte, two unsigned 16-bit values passed through unscaled, and a delay byte
                // multiplied by 100.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = AllSwitch[index++] == 0 ? false : true;

                            var warnVol = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnVol);

                            var protectVol = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectVol);

                            var protectDelay = AllSwitch[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectDelay * 100);
                        }
                        break;
                    }
                // Write acknowledgement for step 6.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
                // Read reply for step 6, which fills BmsCfgs[2]. The two 16-bit values are read as
                // signed and stored as absolute values: 0xFF, 0x9C is -100, which is stored as
                // 100.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = AllSwitch[index++] == 0 ? false : true;

                            var warnVol = (Int16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnVol));

                            var protectVol = (Int16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectVol));

                            var protectDelay = AllSwitch[index++];
                            // The delay is scaled the same way as in 0xD9: raw 5 becomes 500.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectDelay * 100);
                        }
                        break;
                    }
                // Write acknowledgement for step 9.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }
                // Read reply for step 9. One enable byte is followed by two groups of three
                // temperatures. The first group goes to FormCfg2[0] and the second to FormCfg2[2],
                // so the payload is 13 bytes.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            // Temperatures are stored as raw/10 minus 273, the same offset as 2730
                            // in tenths. For example, 3231 becomes 50.1. The warning and recovery
                            // values print with F2 ("50.10"), and the protect value uses default
                            // formatting ("50.1").
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warn_value / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protect_value / 10.0, 2) - 273)).ToString());

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recovery_value / 10.0, 2) - 273)).ToString("F2"));

                            // The second group has no enable byte of its own, so it copies the
                            // first group's flag.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                            var warn_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(warn_value_h / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(protect_value_h / 10.0, 2) - 273)).ToString());

                            var recovery_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recovery_value_h / 10.0, 2) - 273)).ToString("F2"));
                        }
                        break;
                    }
                // Write acknowledgement for step 10.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                        break;
                    }
                // Read reply for step 10, with the same 13-byte two-group layout as 0xDD, written
                // to FormCfg2[1] and FormCfg2[3].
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warn_value / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protect_value / 10.0, 2) - 273)).ToString());

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recovery_value / 10.0, 2) - 273)).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                            var warn_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(warn_value_h / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(protect_value_h / 10.0, 2) - 273)).ToString());

                            var recovery_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(recovery_value_h / 10.0, 2) - 273)).ToString("F2"));
                        }
                        break;
                    }
                // Write acknowledgement for step 7.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }
                // Read reply for step 7. It adds two entries to BmsCfgs[2]: a signed 16-bit value
                // stored as its absolute value, and a one-byte time.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            //电流取绝对值

                            var current1 = (Int16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(current1));
                            var current1Time = AllSwitch[index++];
                            // The time byte is multiplied by 25, so 8 becomes 200.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(current1Time * 25);
                        }
                        break;
                    }
                // Write acknowledgement for step 11.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                        break;
                    }
                // Read reply for step 11. Only the first byte is read, scaled by 25 into
                // BmsCfgs[2].Configs[5], so 4 becomes 100.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            byte current1Recover = AllSwitch[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(current1Recover * 25);
                        }
                        break;
                    }
                // Write acknowledgement for step 13.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                        break;
                    }
                // Read reply for step 13, which fills BmsCfgs[3].Configs[2] and [3]. The first
                // 16-bit value is divided by 1000 (1500 becomes 1.5), and the second is stored
                // unscaled.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            var soc1 = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(soc1 / 1000.0);

                            var soc1Time = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(soc1Time);
                        }
                        break;
                    }
                // Write acknowledgement for step 12.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                        break;
                    }
                // Read reply for step 12, with the same 4-byte layout as 0xA0, written to
                // BmsCfgs[3].Configs[0] and [1].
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            var soc1 = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(soc1 / 1000.0);

                            var soc1Time = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(soc1Time);
                        }
                        break;
                    }
                // Write acknowledgement for step 8.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
                // Read reply for step 8, which fills BmsCfgs[1]. The payload is 5 bytes: a 16-bit
                // value divided by 1000, a 16-bit value stored unscaled, and a byte stored
                // unscaled.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var AllSwitch = _rpack.Bytes;
                            var index = 0;
                            var current1 = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(current1 / 1000.0);
                            var current1Time = (UInt16)((AllSwitch[index++] << 8) + AllSwitch[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(current1Time);
                            var current1Recover = AllSwitch[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(current1Recover);
                        }
                        break;
                    }
                // Write acknowledgement for step 14.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
                // Read reply for step 14, which fills FormCfg2[4]. It has one enable byte and a
                // single group of three temperatures, decoded like 0xDD, making 7 bytes.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warn_value / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protect_value / 10.0, 2) - 273)).ToString());

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recovery_value / 10.0, 2) - 273)).ToString("F2"));
                        }
                        break;
                    }
                // Final write acknowledgement. Unlike the earlier steps, it always clears
                // ShowExecuting and empties the progress text, which closes the write sequence
                // whatever num reports.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // An empty ReadStatu is the finished state of the progress label.
                            BmsInstance.ReadStatu = "";
                        }
                        break;
                    }
                // Final read reply. It closes the read sequence the same way as 0xE6 and then
                // decodes a 13-byte two-group temperature block.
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = "";
                            var SingleSwitch = _rpack.Bytes;
                            var index = 0;
                            // The order here is reversed from 0xDD and 0xDF: the first group fills
                            // FormCfg2[6], and the second group fills FormCfg2[5] and takes its
                            // enable flag from FormCfg2[6].
                            BmsInstance.FormCfg2[6].IsEnable = SingleSwitch[index++] == 0 ? false : true;

                            var warn_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warn_value / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protect_value / 10.0, 2) - 273)).ToString());

                            var recovery_value = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recovery_value / 10.0, 2) - 273)).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                            var warn_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(warn_value_h / 10.0, 2) - 273)).ToString("F2"));

                            var protect_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(protect_value_h / 10.0, 2) - 273)).ToString());

                            var recovery_value_h = (UInt16)((SingleSwitch[index++] << 8) + SingleSwitch[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(recovery_value_h / 10.0, 2) - 273)).ToString("F2"));
                        }
                        break;
                    }
                // System setting reply, with three big-endian 16-bit values each multiplied by 10.
                // Example: 0x00, 0x32 is 50, which is stored as 500. There is no num check here,
                // so success is always flashed once a payload is present.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Cvalues = (_rpack.Bytes as byte[]);
                            var index = 0;

                            var ACTmax = ((Cvalues[index++] << 8) + Cvalues[index++]);
                            // SetValue is assigned here as a property on SystemCfgs entries,
                            // whereas the BmsCfgs entries above take it as a method call.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = ACTmax * 10;

                            var ACTmin = ((Cvalues[index++] << 8) + Cvalues[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = ACTmin * 10;


                            var ACT_R = ((Cvalues[index++] << 8) + Cvalues[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = ACT_R * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Single 16-bit system setting, stored unscaled in SystemCfgs[3].Configs[0],
                // followed by a success flash.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Cvalues = (_rpack.Bytes as byte[]);
                            var index = 0;
                            var ACTmax = ((Cvalues[index++] << 8) + Cvalues[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = ACTmax;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Protocol selection reply. A one-byte payload is looked up in RS485ProtocolCodes
                // by Code, and any other payload length sets RS485Protocol to -1.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Cvalues = (_rpack.Bytes as byte[]);
                            var index = 0;
                            if (Cvalues.Length == 1)
                            {
                                byte BCS = Cvalues[index++];
                                // The whole list is scanned without stopping early, so if several
                                // entries share the code the last one's index wins. If none match,
                                // RS485Protocol keeps its previous value.
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == BCS)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }

                                }
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            }

                        }
                        break;
                    }
                // Generic reply. With num zero, a payload longer than 25 bytes whose first byte is
                // 0xE5 is checked against a fixed 25-byte prefix. A match flashes success and a
                // mismatch flashes error.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            // When num is non-zero, only RestoreStatus runs for this command, and
                            // no flag is shown.
                            if (_rpack.num == 0)
                            {
                                if (buffer.Length > 25 && buffer[0] == 0xE5)
                                {
                                    // Fixed prefix that the first 25 payload bytes are compared
                                    // against, byte for byte.
                                    byte[] crean = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 58 };
                                    // Take(25) with SequenceEqual requires all 25 bytes to match
                                    // in order.
                                    if (buffer.Take(25).SequenceEqual(crean))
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
                                // Shorter payloads, or payloads that do not start with 0xE5, end
                                // here with status restored and no flag shown.
                                break;
                            }
                        }
                        break;
                    }
                // Every command without its own case lands here. A payload with num non-zero
                // flashes the error flag for two seconds, and num zero flashes success for one
                // second. A null payload is ignored entirely.
                default:
                    {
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
                    }
            }

        }
    }
}
