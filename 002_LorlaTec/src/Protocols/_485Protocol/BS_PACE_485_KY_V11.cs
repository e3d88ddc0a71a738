/*
 * Decodes each RS485 reply packet for the battery pack and writes the results into the shared
 * BmsInstance state that the monitoring and settings views bind to. AnalyseData switches on the
 * reply's command byte. Live-data replies refresh the selected pack's MonitoringData entry.
 * Setting-read replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, and write acknowledgements
 * mostly just advance an "n/15" progress text. Multi-byte fields are big-endian 16-bit words read
 * with a running index, and UI-bound collections are rebuilt through
 * DispatcherHelper.CheckBeginInvokeOnUI while scalar values are set on the receiving thread. Most
 * accepted replies call GlobalMaster.RestoreStatus; rejected live-data replies log a line when
 * SysConfig.Log is on and increment TaskManager.errIndex instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model.Monitoring;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Messaging;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_KY_V11 : RS485Protocal
    {
        /// <summary>
        /// Handles one decoded reply. The cmd byte picks the case and Bytes holds the payload. A
        /// nonzero num is treated as a failed command. PACKCOMMAND, adr and InfoLen are passed
        /// through to the pack parsers. Nearly every case ignores a null Bytes and does not even
        /// call RestoreStatus. Board_Records is the one case that instead ends record reading.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Details reply: it needs at least 20 bytes, but the whole payload, not just 20
                // bytes, is decoded as ASCII. NUL and space characters are stripped before the
                // text is stored as OldProtocol. Shorter replies are ignored without logging.
                case (byte)RS485Command.Details:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Pack-count reply: only a positive first byte is accepted. It sizes the per-pack
                // data through InitPACKS, then clears the communication and timeout counters for
                // the selected pack and marks TaskManager.Analysed. A count of zero leaves all
                // state untouched.
                case (byte)RS485Command.Querying_the_number_of_battery_packs:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes[0] > 0)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // These two counters are indexed with
                            // SerialConnectViewModel.SelectPack as it stands, whereas
                            // MonitoringData below is indexed with BmsInstance.SelectPack - 1.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                // Live pack data (66, which is 0x42). PACKAnalog parses the payload, with the flag
                // telling it whether PACKCOMMAND[0] was 0xFF. Only packs[0] is used, and every
                // result lands in the MonitoringData slot for BmsInstance.SelectPack. That value
                // is 1-based, hence the - 1 throughout this case.
                case ((byte)RS485Command.Battery_pack_data):
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // Plausibility check: the cell voltages must add up to between 80 %
                            // and 120 % of the reported pack voltage, in the same raw units.
                            // Example: PackAllVoltage 52000 accepts sums from 41600 to 62400.
                            // Sixteen cells of 3300 (52800) pass, while a frame summing to 40000
                            // is rejected.
                            double sum = 0;
                            foreach (var v in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sum += v;
                            }
                            if (sum < (packAnalog.packs[0].PackAllVoltage * 0.8) || sum > (packAnalog.packs[0].PackAllVoltage * 1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame counts toward TaskManager.errIndex and returns
                                // before anything, including RestoreStatus, is updated. The
                                // previous values therefore stay on screen.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // Raw words are scaled here: voltage is divided by 1000 and current by
                            // 100. For example, raw 52800 becomes 52.8 and raw -250 becomes -2.5.
                            // SOH, SOC, cycles and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;

                            // Cells are rebuilt only when the reply reports at least one. With
                            // BatteryNum 0 the old cell list and the min/max figures stay as they
                            // were.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection bound to the view, so
                                // it is cleared and refilled on the UI dispatcher. When called off
                                // the UI thread the work is queued, so this block can run after
                                // the min/max assignments below.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // flags, which are written by the alarm reply, are saved
                                    // first. Without this the rebuild would reset them until the
                                    // next alarm reply arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> alarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(v.Alarm);
                                            isBalanceds.Add(v.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        // Saved flags are reused only if there are at least as
                                        // many saved entries as new cells. With 16 saved and 15
                                        // new, the first 15 keep their flags. With 16 saved and 17
                                        // new, every cell resets to AlarmEnum.正常 and not balanced.
                                        // Cell numbers are 1-based (i + 1).
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                                                                                       packAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : LorlaTec.Interface.PACKData.AlarmEnum.正常,
                                                                                                                       packAnalog.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false,
                                                                                                                       false
                                                                                                                       ));
                                        }
                                    }
                                    else
                                    {
                                        // First fill into an empty list: the two-argument
                                        // constructor gives each cell its default alarm and
                                        // balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }));

                                // Max and Min run over the whole SingleBatteryVoltages array.
                                // IndexOf returns the first match, so equal extremes report the
                                // lowest position. Example: [3300, 3350, 3350] gives max 3350 at
                                // cell 2 (index 1 + 1), min 3300 at cell 1, and a difference of
                                // 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt on the UI dispatcher the same way. Earlier
                            // alarms are kept for each position that existed before; any new
                            // position gets the default.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> alarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(v.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // Labelling rule: the last two readings are the MOS and
                                        // environment sensors, and every earlier one is numbered
                                        // from 1. With TemperatureNum 6 the labels are
                                        // TemperatureHeader1 to 4, then MOSTemperatureHeader and
                                        // ENVTemperatureHeader. With 2 only the MOS and ENV labels
                                        // appear, and with 1 only ENV.
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw temperatures carry a 2730 offset in tenths and
                                                // are rounded to one decimal. Raw 2980 gives (2980 -
                                                // 2730) * 0.1 = 25.0, and raw 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count ? alarms[i] : LorlaTec.Interface.PACKData.AlarmEnum.正常));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count ? alarms[i] : LorlaTec.Interface.PACKData.AlarmEnum.正常));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count ? alarms[i] : LorlaTec.Interface.PACKData.AlarmEnum.正常));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No previous entries exist, so readings get the
                                        // constructor's default alarm state; the labelling and
                                        // scaling are the same as above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                }));
                            }
                            // CurrentMonitoringData refers to the same MonitoringData entry, so
                            // the UI-thread rebuilds queued above still show through it.
                            // RestoreStatus is reached only on this accepted path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // packs[0] came back null, meaning the payload could not be parsed
                            // into a pack. The frame is logged when enabled and counted in
                            // errIndex, and RestoreStatus is skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                // Alarm and status reply (68, which is 0x44). The try block sends any exception,
                // whether from parsing or from the indexing below, to the log and errIndex instead
                // of letting it escape AnalyseData.
                case ((byte)RS485Command.alarm_information):
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);

                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {

                                // VAlarm takes the pack-voltage alarm as is. BalancedStatus2Array
                                // turns the two equalisation bytes into per-cell flags, which are
                                // read below with the same index i as the cell alarms.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                bool[] balanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });

                                // Alarms are applied only when the cell list built by the
                                // pack-data reply has exactly as many entries as the alarm array.
                                // This reply therefore affects cells only after a matching
                                // pack-data reply. On a mismatch the existing entries keep their
                                // old flags.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are applied only
                                // when the Temperatures list length equals the alarm array length.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Bit tests: ProtectStates2 bit 7 is the fully-charged flag. In
                                // InstructionsStates, bit 0 is Limit, bit 1 charge MOS, bit 2
                                // discharge MOS, bit 5 ACin and bit 7 heater enable. Example:
                                // InstructionsStates 0x86 sets charge MOS, discharge MOS and
                                // heater, and clears Limit and ACin.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0b10000000) == 0b10000000;//满充MOS

                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0b10) == 0b10);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0b100) == 0b100);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0b00100000) == 0b00100000;
                                BmsInstance.PackStates.Limit =(packAlarms.packs[0].InstructionsStates & 0b1) == 0x01;
                                // Charge direction comes from the sign of SelectCurrent stored by
                                // the last pack-data reply, not from this frame. A current of
                                // exactly zero sets both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // ControlStates: the LED alarm and limit enables are inverted, so
                                // each is on when bit 5 or bit 4 is clear. Beep is on when bit 0
                                // is set. Example: 0x01 turns all three on, while 0x31 turns LED
                                // alarm and limit off but keeps beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0b10_0000) != 0b10_0000);
                                BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0b1_0000) != 0b1_0000);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0b1) == 0b1);

                                // Fault, protection and warning texts are stored per pack and then
                                // copied to the Current* properties for the selected pack.
                                // Protection text takes InstructionsStates as its third input; the
                                // board-record path passes its optional trailing byte in that
                                // position.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // On the first alarm reply after DefaultStatus is set, system
                                // config "0x99_0809" is seeded from ControlStates bit 3, true when
                                // the bit is clear. The flag is then cleared, so later replies
                                // leave that config untouched.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 0b1000) != 0b1000;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // packs[0] is null: the frame is logged when enabled, counted in
                                // errIndex, and RestoreStatus is skipped.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch(Exception ex )
                        {
                            // Any exception inside this case ends up here. It is logged with its
                            // details when enabled and counted in errIndex, and the states already
                            // assigned before the throw stay as written.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                // Software version: it requires 20 bytes and decodes exactly the first 20, unlike
                // Details, which decodes the whole payload. NUL and space characters are removed.
                case (byte)RS485Command.Software_Version:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string firmwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = firmwareVersion;
                    }
                    break;
                // Product info needs at least 40 bytes. resultLen = InfoLen / 2 characters are
                // taken from the ASCII-decoded payload: positions 0 to 19 form BMSInfo and
                // positions from 20 on form PACKInfo. Example: InfoLen 80 gives 40 characters,
                // split 20 and 20. If resultLen is 20 or less, isComplete stays false and PACKInfo
                // keeps its old value.
                case (byte)RS485Command.BMS_Product_Info:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        int resultLen = _rpack.InfoLen / 2;
                        bool isComplete = false;
                        string data = string.Empty;
                        string data2 = string.Empty;
                        for (int i = 0; i < resultLen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by decoding the whole payload again and
                                // picking position i.
                                var v = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i,1);
                                data += v;
                            }
                            else
                            {
                                isComplete = true;
                                // This test reduces to i < resultLen, which the loop already
                                // guarantees, so every position from 20 to resultLen - 1 is
                                // appended.
                                if (i - 20 < resultLen - 20)
                                {
                                    var v2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    data2 += v2;
                                }
                            }
                        }
                        // Padding removal drops NUL and space characters, including any inside the
                        // text, not only at its ends.
                        data = data.Replace("\0", "").Replace(" ", "");
                        if (isComplete)
                        {
                            data2 = data2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = data2;
                        }
                        BmsInstance.BMSInfo = data;
                    }

                    break;
                // Board (history) record reply, one record per reply. An empty payload marks the
                // end of reading by setting IsReadBoardRecords false. Any exception while parsing
                // does the same, for example a payload shorter than its own counts promise.
                case (byte)RS485Command.Board_Records:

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
                            // Layout, read with a running index: 6 time bytes, then a cell count
                            // and that many 16-bit voltages, then a temperature count and that
                            // many 16-bit temperatures. Current, total voltage, remaining and full
                            // capacity follow at 16 bits each, then five status bytes and an
                            // optional sixth. With 16 cells and 4 temperatures that is
                            // 6+1+32+1+8+8+5 = 61 bytes, or 62 with the optional byte.
                            var bytes = _rpack.Bytes;
                            SinglePackData singlePackData = new SinglePackData();
                            singlePackData.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string s = string.Empty;
                            // Timestamp: the year byte is added to 2000, and the other parts are
                            // printed without zero padding. Month 3 and hour 7 therefore show as
                            // "3" and "7", whereas Board_Clock pads them to two digits.
                            s += ((bytes[index++] + 2000).ToString());
                            s += "-";
                            s += bytes[index++].ToString();
                            s += "-";
                            s += bytes[index++].ToString();
                            s += " ";
                            s += bytes[index++].ToString();
                            s += ":";
                            s += bytes[index++].ToString();
                            s += ":";
                            s += bytes[index++].ToString();
                            singlePackData.DataTime = s;
                            // Index numbers the record from 1, based on the BoardData count at
                            // parse time. The record itself is appended later on the UI thread.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                            var bmsvcounts = bytes[index++];
                            for (int i = 0; i < bmsvcounts; i++)
                            {
                                // Cell voltages are unsigned big-endian words: 0x0C, 0xE4 gives
                                // 3300.
                                var t = (bytes[index++] << 8) + bytes[index++];
                                singlePackData.SingleBMSVoltages.Add(t);
                            }
                            var temCounts = bytes[index++];
                            for (int i = 0; i < temCounts; i++)
                            {
                                // Temperatures subtract the 2730 offset and divide by 10: 0x0B,
                                // 0xA4 is 2980, giving 25.0.
                                var t = (((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
                                singlePackData.Temperatures.Add(t);
                            }

                            // Current is the only signed field: the word is cast to short before
                            // dividing by 100. 0xFF, 0x38 gives -200, so -2.00, while 0x00, 0xC8
                            // gives 2.00. Total voltage is divided by 1000.
                            singlePackData.Current = ((short)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                            singlePackData.TotalVoltage = ((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                            // Capacities are stored as raw words multiplied by 10, so raw 500
                            // becomes 5000.
                            singlePackData.RemainingCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;

                            singlePackData.FullCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;

                            // SOC comes from the capacities: 5000 / 10000 * 100 = 50, rounded to a
                            // whole percent and clamped to 0 to 100. A zero full capacity yields a
                            // non-finite ratio. A positive remaining capacity gives infinity,
                            // which clamps to 100; zero remaining gives NaN, which passes both
                            // checks unchanged.
                            double sss = Math.Round((singlePackData.RemainingCapacity / (double)singlePackData.FullCapacity * 100), 0);
                            if (sss > 100)
                            {
                                sss = 100;
                            }
                            if (sss < 0)
                            {
                                sss = 0;
                            }
                            singlePackData.SOC = sss;

                            // Five status bytes follow in fixed order: two protection bytes, one
                            // fault byte and two alarm bytes, mirroring the inputs of the
                            // alarm-reply path.
                            var ProtectByte1 = bytes[index++];
                            var ProtectByte2 = bytes[index++];
                            var ErrByte = bytes[index++];
                            var AlarmByte1 = bytes[index++];
                            var AlarmByte2 = bytes[index++];
                            byte bmsByte = 0;

                            // The optional byte is read only if at least one byte remains;
                            // otherwise 0 is passed to GetProtectStr.
                            if (bytes.Count() >= index + 1)
                            {
                                bmsByte = bytes[index++];
                            }
                            // With zero cells, Max throws on the empty list, and the catch below
                            // then ends the reading.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            singlePackData.ErrMsg = GetFaultStr(ErrByte);
                            singlePackData.ProtectMsg = GetProtectStr(ProtectByte1, ProtectByte2, bmsByte);
                            singlePackData.WarnningMsg = GetAlarmStr(AlarmByte1, AlarmByte2);

                            // While isGenedSaveRecordsCloumn is false, each record sends
                            // "GenBoardColumn" with its cell and temperature counts so the table
                            // can build matching columns. This method never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");    //动态表格发送
                            }

                            // The record is added to the bound BoardData on the UI dispatcher,
                            // followed by a "ScrollLast1" message.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                BmsInstance.BoardData.Add(singlePackData);

                                Messenger.Default.Send<object>(new object(), "ScrollLast1");

                            }));
                        }
                        catch (Exception)
                        {
                            // A parse exception, such as running past the end of bytes, is treated
                            // as the end of the record stream.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, unlike the other cases, which
                        // simply ignore it.
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;
                // Board clock: six bytes give year (plus 2000), month, day, hour, minute and
                // second. Each part except the year is padded with D2, so month 3 shows as "03".
                case (byte)RS485Command.Board_Clock:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        string dataTime = string.Empty;
                        dataTime += ((bytes[0] + 2000).ToString());
                        dataTime += "-";
                        dataTime += bytes[1].ToString("D2");
                        dataTime += "-";
                        dataTime += bytes[2].ToString("D2");
                        dataTime += " ";
                        dataTime += bytes[3].ToString("D2");
                        dataTime += ":";
                        dataTime += bytes[4].ToString("D2");
                        dataTime += ":";
                        dataTime += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = dataTime;

                        // The success indicator is raised for one second on a background task, so
                        // the Sleep does not block the thread that is receiving replies.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // Settings transfer, write acknowledgement: it only updates the progress text
                // "Writing(n/15)". The step numbers follow the transfer sequence, not the enum
                // values; this reply is step 1.
                case (byte)RS485Command.Box_Information_Settings_Reading:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num stops the executing indicator and flashes ShowErr for two
                        // seconds on a background task. The progress text below is still updated.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case (byte)RS485Command.Box_Information_Settings_Read:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The error flash does not stop parsing: the payload below is still
                        // decoded and applied when num is nonzero.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        // Voltage-threshold layout: an enable byte, then warning, protect and
                        // recovery words, then a delay byte. Words are divided by 1000 and shown
                        // with three decimals, so 0x0E, 0x42 is 3650 and shows as "3.650". The
                        // delay byte is multiplied by 100, so 20 becomes "2000".
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        var WarningValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue($"{(Math.Round(WarningValue1 / 1000.0, 3)).ToString("F3")}");
                        var ProtectValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue($"{Math.Round(ProtectValue1 / 1000.0, 3).ToString("F3")}");

                        var ProtectionRecoveryValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue($"{Math.Round(ProtectionRecoveryValue1 / 1000.0, 3).ToString("F3")}");

                        var ProtectionDelayValue1 = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue($"{ProtectionDelayValue1 * 100}");
                    }
                    break;
                // Write acknowledgement for step 2 of the transfer; it carries no data to apply.
                case (byte)RS485Command.Box_Information_Settings_Write_265:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                // Step 2 read: same five-field layout as step 1, written into FormCfg1[1].
                case (byte)RS485Command.Box_Information_Settings_Read_265:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var WarningValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue($"{(Math.Round(WarningValue2 / 1000.0, 3)).ToString("F3")}");
                        var ProtectValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue($"{Math.Round(ProtectValue2 / 1000.0, 3).ToString("F3")}");

                        var ProtectionRecoveryValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue($"{Math.Round(ProtectionRecoveryValue2 / 1000.0, 3).ToString("F3")}");

                        var ProtectionDelayValue2 = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue($"{ProtectionDelayValue2 * 100}");
                    }
                    break;
                // Write acknowledgement for step 4; the over-voltage pair sits at step 4 although
                // its enum values come before those of step 3.
                case (byte)RS485Command.Box_Over_Voltage_Write_350:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                // Step 4 read fills FormCfg1[2], while step 3 below fills FormCfg1[3]; the
                // FormCfg1 index does not follow the step number.
                case (byte)RS485Command.Box_Over_Voltage_Read_350:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var WarningValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue($"{(Math.Round(WarningValue3 / 1000.0, 3)).ToString("F3")}");
                        var ProtectValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue($"{Math.Round(ProtectValue3 / 1000.0, 3).ToString("F3")}");

                        var ProtectionRecoveryValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue($"{Math.Round(ProtectionRecoveryValue3 / 1000.0, 3).ToString("F3")}");

                        var ProtectionDelayValue3 = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue($"{ProtectionDelayValue3 * 100}");
                    }
                    break;
                // Write acknowledgement for step 3 of the transfer.
                case (byte)RS485Command.Box_Signal_Difference_Protection_Write_450:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                // Step 3 read, with the same voltage-threshold layout, written into FormCfg1[3].
                case (byte)RS485Command.Box_Signal_Difference_Protection_Read_450:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var WarningValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue($"{(Math.Round(WarningValue4 / 1000.0, 3)).ToString("F3")}");
                        var ProtectValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue($"{Math.Round(ProtectValue4 / 1000.0, 3).ToString("F3")}");

                        var ProtectionRecoveryValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue($"{Math.Round(ProtectionRecoveryValue4 / 1000.0, 3).ToString("F3")}");

                        var ProtectionDelayValue4 = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue($"{ProtectionDelayValue4 * 100}");
                    }
                    break;
                // Write acknowledgement for step 5, the first of the current-threshold steps.
                case (byte)RS485Command.Box_OverCurrentPackAll_Write_275:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                // Current-threshold read into BmsCfgs[0]: an enable byte, then two words passed
                // unscaled, then a delay byte multiplied by 100.
                case (byte)RS485Command.Box_OverCurrentPackAll_Read_275:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var Value1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Value1);

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Value2);

                        var Value3 = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Value3 * 100);
                    }
                    break;
                // Write acknowledgement for step 6 of the transfer.
                case (byte)RS485Command.Box_OverCurrentPackAll_Write_276:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                // BmsCfgs[2] read: the words are read as signed shorts and stored as absolute
                // values, so 0xFF, 0x9C (-100) and 0x00, 0x64 both give 100. The delay byte is
                // multiplied by 100.
                case (byte)RS485Command.Box_OverCurrentPackAll_Read_276:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        short Value1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Value1));

                        short Value2 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Value2));

                        var Value3 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Value3 * 100);
                    }
                    break;
                // Write acknowledgement for step 9, the first temperature-threshold step.
                case (byte)RS485Command.Box_Temperature_Write_546:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                // Temperature thresholds: one enable byte and two sets of three words. The second
                // set fills FormCfg2[2] and copies the enable of FormCfg2[0]. Each word is divided
                // by 10, then 273.0 is subtracted, with two decimals: 0x0C, 0x9F is 3231, so 323.1
                // - 273.0 shows as "50.10".
                case (byte)RS485Command.Box_Temperature_Read_546:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;

                        var WarningValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue($"{(Math.Round(WarningValue1 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue($"{(Math.Round(ProtectValue1 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue1 / 10.0, 2) - 273.0).ToString("F2")}");



                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var WarningValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue($"{(Math.Round(WarningValue3 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue($"{(Math.Round(ProtectValue3 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue3 / 10.0, 2) - 273.0).ToString("F2")}");
                    }
                    break;
                // Write acknowledgement for step 10 of the transfer.
                case (byte)RS485Command.Box_Temperature_Write_547:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                // Step 10 read: the same two-set layout fills FormCfg2[1] and FormCfg2[3], with
                // the second sharing the first's enable byte.
                case (byte)RS485Command.Box_Temperature_Read_547:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;

                        var WarningValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue($"{(Math.Round(WarningValue2 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue($"{(Math.Round(ProtectValue2 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue2 / 10.0, 2) - 273.0).ToString("F2")}");


                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var WarningValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue($"{(Math.Round(WarningValue4 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue($"{(Math.Round(ProtectValue4 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue4 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue4 / 10.0, 2) - 273.0).ToString("F2")}");
                    }
                    break;
                // Write acknowledgement for step 7 of the transfer.
                case (byte)RS485Command.Box_OverCurrentPackAll_Write_277:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                // Step 7 read has no enable byte. A signed word is stored as its absolute value in
                // Configs[3], and a byte multiplied by 25 goes into Configs[4], so 8 becomes 200.
                case (byte)RS485Command.Box_OverCurrentPackAll_Read_277:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        short Value1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Value1));

                        var Value3 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Value3 * 25);
                    }
                    break;
                // Write acknowledgement for step 11 of the transfer.
                case (byte)RS485Command.Box_OverCurrentPackAll_Write_278:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                // Step 11 read: a single byte multiplied by 25 goes into Configs[5], so 4 becomes
                // 100. The index is not advanced because nothing follows.
                case (byte)RS485Command.Box_OverCurrentPackAll_Read_278:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var Value3 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Value3 * 25);
                    }
                    break;
                // Write acknowledgement for step 13 of the transfer.
                case (byte)RS485Command.Box_Charge_Write_180:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                // Step 13 read into BmsCfgs[3] has no enable byte. The first word is divided by
                // 1000 into Configs[2], so 0x0D, 0x48 (3400) becomes 3.4. The second word goes
                // unscaled into Configs[3].
                case (byte)RS485Command.Box_Charge_Read_180:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var Value1 = ((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Value1);

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(Value2);
                    }
                    break;
                // Write acknowledgement for step 12 of the transfer.
                case (byte)RS485Command.Box_Charge_Write_181:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                // Step 12 read: same two-word layout as step 13, written into Configs[0] and
                // Configs[1] of BmsCfgs[3].
                case (byte)RS485Command.Box_Charge_Read_181:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var Value1 = ((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Value1);

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(Value2);
                    }
                    break;
                // Write acknowledgement for step 8 of the transfer.
                case (byte)RS485Command.Box_Charge_Write_160:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                // Step 8 read into BmsCfgs[1]: the first word is divided by 1000, the second is
                // stored raw, and the third value is a raw byte with no multiplier, unlike the
                // delay bytes elsewhere.
                case (byte)RS485Command.Box_Charge_Read_160:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var Value1 = ((bytes[index++] << 8) + bytes[index++]) / 1000.0;
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(Value1);

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(Value2);

                        var Value3 = (bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Value3);
                    }
                    break;
                // Write acknowledgement for step 14 of the transfer.
                case (byte)RS485Command.Box_Temperature_Write_548:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                // Step 14 read: one enable byte and a single set of three temperature words for
                // FormCfg2[4], each scaled by dividing by 10 and subtracting 273.0.
                case (byte)RS485Command.Box_Temperature_Read_548:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;

                        var WarningValue5 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue($"{(Math.Round(WarningValue5 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue5 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue($"{(Math.Round(ProtectValue5 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue5 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue5 / 10.0, 2) - 273.0).ToString("F2")}");
                    }
                    break;
                // Last write in the transfer: ShowExecuting is cleared whatever num is, and
                // ReadStatu is emptied, ending the progress display. A nonzero num still flashes
                // ShowErr.
                case (byte)RS485Command.Box_Temperature_Write_550:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Last read: the first set goes into FormCfg2[6] and the second into FormCfg2[5],
                // which copies the enable of FormCfg2[6]. This is the reverse of the index order
                // used in the other two-set reads.
                case (byte)RS485Command.Box_Temperature_Read_550:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;

                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;

                        var WarningValue7 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue($"{(Math.Round(WarningValue7 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue7 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue($"{(Math.Round(ProtectValue7 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue7 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue7 / 10.0, 2) - 273.0).ToString("F2")}");


                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var WarningValue6 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue($"{(Math.Round(WarningValue6 / 10.0, 2) - 273.0).ToString("F2")}");
                        var ProtectValue6 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue($"{(Math.Round(ProtectValue6 / 10.0, 2) - 273.0).ToString("F2")}");

                        var ProtectionRecoveryValue6 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue($"{(Math.Round(ProtectionRecoveryValue6 / 10.0, 2) - 273.0).ToString("F2")}");
                    }
                    break;
                // Standalone read outside the 15-step sequence, with no num check. Three words
                // multiplied by 10 are assigned to SystemCfgs[5] through the SetValue property, so
                // raw 500 becomes 5000. A one-second success flash follows.
                case (byte)RS485Command.Box_Temperature_Read_549:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var Value1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = Value1 * 10;

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = Value2 * 10;

                        var Value3 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = Value3 * 10;


                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }

                    break;
                // Standalone read: one raw word goes into SystemCfgs[3].Configs[0], followed by a
                // success flash regardless of num.
                case (byte)RS485Command.Box_TemperatureDifference_Read_237:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var Value1 = ((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Value1;


                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }

                    break;
                // Protocol settings: exactly three bytes give the CAN protocol, RS485 protocol and
                // mode. A payload of any other length sets all three to -1.
                case (byte)RS485Command.Box_PCB_PACK_PwdConfig_Read_235:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        } else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Heating settings: byte 0 equal to 1 enables heating. The next two words are the
                // open and close temperatures, computed as (raw - 2730) / 10, so 2830 gives 10.0
                // and 2780 gives 5.0. The close temperature is also written to
                // SystemCfgs[8].Configs[2]. A success flash is shown regardless of num.
                case (byte)RS485Command.Box_Heater_Read_Write_251:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var Value1 = bytes[index++];
                        GlobalMaster.GetSystemConfig($"MO_HeatingFunction").BValue = Value1 == 0x01;

                        var Value2 = ((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetSystemConfig($"MO_HeatingOpenTemperature").SetValue = (Value2 - 2730) / 10.0;

                        var Value3 = ((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetSystemConfig($"MO_HeatingCloseTemperature").SetValue = (Value3 - 2730) / 10.0;
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue =  (Value3 - 2730) / 10.0;



                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }

                    break;

                // Write acknowledgement that carries a value: when the payload is non-empty, its
                // first byte goes into SystemCfgs[7].Configs[2].
                case (byte)RS485Command.HandOperation_ReadPack_SetPart_Write:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length != 0)
                        {
                            BmsInstance.SystemCfgs[7].Configs[2].SetValue = bytes[0];
                        }
                    }
                    break;
                // Replies to the 0xFF command are examined only when num is 0, the payload is
                // longer than 25 bytes and its first byte is 0xE5. Success needs the first 25
                // bytes to equal the fixed table; otherwise an error is flashed. Other replies get
                // only RestoreStatus.
                case (byte)RS485Command.HandOperation_ReadPack_SetPart_Read:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;

                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                // The fixed 25-byte prefix is compared with
                                // Take(25).SequenceEqual; its length must stay in step with the 25
                                // used in the checks around it.
                                byte[] temp = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(temp))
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
                // Any command without its own case: with a payload, RestoreStatus runs and num
                // picks a two-second error flash (nonzero) or a one-second success flash (zero).
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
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

        /// <summary>
        /// Reply command codes: the codes BS_PACE_485_KY_V10 handles the same replies under, in the same order;
        /// 0xFB is the heating reply (the code the Read of the heating page sends, C_0xFBH), 0xFF the
        /// 0xFF-command reply every RS485 protocol checks against the same 25-byte answer.
        /// </summary>
        private enum RS485Command : byte
        {
            /// <summary>
            /// Each value is the raw cmd byte, and the switch casts each member to byte, so
            /// changing a value changes which reply a case receives.
            /// </summary>
            Details = 0,
            /// <summary>
            /// In hex, 66 and 68 are 0x42 and 0x44.
            /// </summary>
            Battery_pack_data = 66,
            alarm_information = 68,
            HandOperation_ReadPack_SetPart_Write = 113,
            Querying_the_number_of_battery_packs = 144,
            /// <summary>
            /// The numeric suffix in a member name is not its value. For example,
            /// Box_Charge_Read_180 is 160 and Box_Charge_Write_180 is 168, and matching is by value
            /// only.
            /// </summary>
            Box_Charge_Read_180 = 160,
            Board_Records = 161,
            Box_Temperature_Read_549 = 166,
            Box_Charge_Write_180 = 168,
            Box_Charge_Write_160 = 174,
            Box_Charge_Read_160 = 175,
            Board_Clock = 177,
            Box_Charge_Write_181 = 181,
            Box_Charge_Read_181 = 182,
            Software_Version = 193,
            BMS_Product_Info = 194,
            /// <summary>
            /// From 208 to 231 the members come in pairs: the even value is a write acknowledgement
            /// and the odd value a read reply, for example 210 and 211.
            /// </summary>
            Box_Information_Settings_Reading = 208,
            Box_Information_Settings_Read = 209,
            Box_Information_Settings_Write_265 = 210,
            Box_Information_Settings_Read_265 = 211,
            Box_Over_Voltage_Write_350 = 212,
            Box_Over_Voltage_Read_350 = 213,
            Box_Signal_Difference_Protection_Write_450 = 214,
            Box_Signal_Difference_Protection_Read_450 = 215,
            Box_OverCurrentPackAll_Write_275 = 216,
            Box_OverCurrentPackAll_Read_275 = 217,
            Box_OverCurrentPackAll_Write_276 = 218,
            Box_OverCurrentPackAll_Read_276 = 219,
            Box_Temperature_Write_546 = 220,
            Box_Temperature_Read_546 = 221,
            Box_Temperature_Write_547 = 222,
            Box_Temperature_Read_547 = 223,
            Box_Temperature_Write_548 = 224,
            Box_Temperature_Read_548 = 225,
            Box_OverCurrentPackAll_Write_277 = 226,
            Box_OverCurrentPackAll_Read_277 = 227,
            Box_OverCurrentPackAll_Write_278 = 228,
            Box_OverCurrentPackAll_Read_278 = 229,
            Box_Temperature_Write_550 = 230,
            Box_Temperature_Read_550 = 231,
            Box_PCB_PACK_PwdConfig_Read_235 = 235,
            Box_TemperatureDifference_Read_237 = 237,
            /// <summary>
            /// 0xFB is 251.
            /// </summary>
            Box_Heater_Read_Write_251 = 0xFB,
            /// <summary>
            /// 0xFF is 255, the highest value a byte command can take.
            /// </summary>
            HandOperation_ReadPack_SetPart_Read = 0xFF,
        }
    }
}
