/*
 * Decodes replies from a battery management board and writes the results into BmsInstance, the
 * system config pages and short-lived UI flags. AnalyseData switches on the reply's command byte.
 * Each case checks that a payload is present and long enough, unpacks big-endian fields with fixed
 * scale factors, stores them, and usually flashes ShowSuccess, ShowErr or ShowUnSup from a
 * background task. The 0x42 live-data reply must be handled before 0x44, because alarms are
 * applied only to cell and temperature lists whose counts match the ones 0x42 built.
 * GenSystemSettingPack lays out the pages that later replies fill by index, and HasBytes and
 * SkipLengthField bound the variable-length replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using System.Threading;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Setting;
using LorlaTec.Abstract;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Overrides the base protocol's settings-page builder and reply decoder for this device
    /// protocol. Decoded values are not returned; they go into BmsInstance, the shared system
    /// config pages and the status flags.
    /// </summary>
    public class OT022_LS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），H2 模块配置 0x92 与 0x94 应答的值（[13]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base pages are built first and then extended, so the page appended on the next
            // line lands after the base and B35 pages. The 0x92 and 0x94 cases write to that
            // position as SystemCfgs[13].
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // Row order sets the config index. The 0x92_1 row is Configs[0], filled by the 0x92
            // reply, and the 0x94_1 row is Configs[1], filled by the 0x94 reply. Swapping the rows
            // would swap where those two replies land.
            packs.Add(SystemPage("0x92/0x94", SystemRow("0x92_1", "0x92 1"), SystemRow("0x94_1", "0x94 1")));
            return packs;
        }

        /// <summary>
        /// Dispatches on _rpack.cmd, and every case writes straight into shared state and the UI
        /// flags. A null or short payload usually leaves the previous values in place. In most
        /// cases num acts as a result code: 0 counts as success and anything else triggers the
        /// error flash, while 0x63 treats only 9 as its failure value.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63:
                    #region 写入业务
                    {
                        // A num of 9 is the only value treated as a failed write here. Every other
                        // num, including other non-zero codes, falls through to the success flash
                        // below.
                        if (_rpack.num == 9) //故障
                        {
                            // RestoreStatus is called before the notice is queued, just as it is
                            // on the success path below, so both outcomes leave the status in the
                            // same state before the UI reacts.
                            GlobalMaster.RestoreStatus();
                            // The notice goes through the dispatcher so that the call works from a
                            // non-UI thread. CheckBeginInvokeOnUI runs the action at once when
                            // already on the UI thread and queues it otherwise.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised for one second on a pool thread so that the
                        // sleep does not block the decoder. The same one-second pattern recurs
                        // throughout the switch, along with a two-second one for ShowErr and
                        // ShowUnSup.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;
                case 0x00:
                    #region 获取协议类型
                    {
                        // Only replies of at least 20 bytes are accepted; shorter ones leave
                        // OldProtocol and the status untouched. The whole buffer is decoded, not
                        // just 20 bytes, and then NUL padding and spaces are removed, so a name
                        // padded with NULs to 20 bytes comes out as its bare text.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }

                    }
                    #endregion
                    break;
                case 0x90:
                    #region 初始化箱从
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                        {
                            // InitPACKS receives only the first payload byte. RestoreStatus
                            // follows it, so an empty payload skips both calls.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }

                    }
                    #endregion
                    break;
                case 0x42:
                    #region 模拟量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the payload using the reply address and InfoLen.
                            // Only packs[0] is used, so each reply fills exactly one slot: the
                            // currently selected pack.
                            PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                            if (packAnalog != null&&packAnalog.packs[0]!=null)
                            {
                                double sum = 0;
                                // CurrentAdr is taken from the reply, but the slot written below
                                // is chosen by SelectPack, not by this address.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (double value in packAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    sum += value;
                                }
                                // SelectPack is 1-based, hence the - 1 on every MonitoringData
                                // index. Voltages are divided by 1000 and currents by 100 with no
                                // rounding, so a raw PackAllVoltage of 53200 becomes 53.2 and a
                                // raw PackCurrent of 1250 becomes 12.5. The 0x44 case later reads
                                // the sign of SelectCurrent as the current direction.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
                                // Cell data is touched only when the reply reports cells. With
                                // BatteryNum 0, the previous cell list and the max and min figures
                                // stay as they were.
                                if (packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // The cell collection is rebuilt through the dispatcher so
                                    // that its change notifications happen on the UI thread. The
                                    // rebuild can therefore run after the statistics below, and
                                    // after this method has returned.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells already exist, their alarm and balance flags
                                        // are saved and carried into the new entries, so a fresh
                                        // voltage reading does not wipe the flags last set by the
                                        // 0x44 reply. The flags are reused only when the new
                                        // BatteryNum is not larger than the saved count. With 16
                                        // saved cells and 16 or 12 new ones, flags are kept by
                                        // position; with 15 saved and 16 new, every cell resets to
                                        // alarm 0 and not balanced.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> existAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> existBs = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                existAlarms.Add(item.Alarm);
                                                existBs.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(packAnalog.packs[0].BatteryNum <= existAlarms.Count ? existAlarms[i] : 0), packAnalog.packs[0].BatteryNum <= existBs.Count ? existBs[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill: each entry gets only a number and a
                                            // voltage, numbered from 1 in reply order.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }

                                        }

                                    }
                                    );
                                             // The statistics are computed over the whole
                                             // SingleBatteryVoltages array straight from the
                                             // parsed reply, not from the collection being rebuilt
                                             // on the UI thread. Array.IndexOf returns the first
                                             // match, so ties go to the lowest cell. For voltages
                                             // 3300, 3350, 3350 the maximum 3350 sits at index 1
                                             // and is reported as cell 2, and the difference is
                                             // 50.
                                             BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures follow the same save-and-rebuild pattern, with two
                                // differences. Only alarms are carried over, and each saved alarm
                                // is reused whenever its index exists in the saved list, rather
                                // than only when the counts fit.
                                if (packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> existAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                existAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two probes get their own labels. All but
                                                // the final two get the TemperatureHeader text plus
                                                // a 1-based number, the second-to-last uses the MOS
                                                // header and the last uses the ENV header. With
                                                // TemperatureNum 6, probes 1 to 4 are numbered and
                                                // indexes 4 and 5 become MOS and ENV. With
                                                // TemperatureNum 1, the single probe is labelled
                                                // ENV.
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw readings are tenths above an offset of 2730,
                                                    // rounded to one decimal. Raw 2980 gives (2980 -
                                                    // 2730) * 0.1 = 25.0, and raw 2700 gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < existAlarms.Count ? existAlarms[i] : 0)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < existAlarms.Count ? existAlarms[i] : 0)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < existAlarms.Count ? existAlarms[i] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill without saved alarms; the labelling and
                                            // the conversion are the same as in the branch above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    }
                                    );
                                }

                                // CurrentMonitoringData points at the selected slot's object, so
                                // the cell and temperature updates still queued on the dispatcher
                                // appear through it once they run.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                                // Returning here skips the rejection handling below, which only a
                                // reply whose packs[0] came back null reaches.
                                return;
                            }
                            // A rejected analog reply is logged only when logging is switched on
                            // in the system config, but errIndex on the TaskManager is incremented
                            // either way. RestoreStatus is not called on this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    #endregion
                    break;
                case 0x44:
                    #region 报警量
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The whole alarm decode sits inside try. An exception thrown by
                                // the parser or by any of the assignments below is logged and
                                // counted instead of escaping from the decoder.
                                PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr,_rpack.InfoLen);
                                if (pACKAlarms == null || pACKAlarms.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // break leaves the switch without calling RestoreStatus, the
                                    // same as the rejected 0x42 path.
                                    break;
                                }
                                // VAlarm is set before and outside the count checks below, so it
                                // updates even when the cell lists do not match.
                                BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into flags that the cell loop below applies by position.
                                bool[] balanceStatus = BalancedStatus2Array(new byte[] {
                                        pACKAlarms.packs[0].EqualisationStates1, pACKAlarms.packs[0].EqualisationStates2});
                                // Alarms are applied only when the cell list built by the last
                                // 0x42 reply has exactly as many entries as the alarm array, so
                                // 0x42 must be processed first. A count mismatch, or a 0x44
                                // arriving before any 0x42, leaves the cell flags unchanged. These
                                // writes go straight to the collection items, without the
                                // dispatcher.
                                if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
                                {

                                        for (int i = 0; i < pACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStatus[i];
                                        }
                                    
                                }
                                // Temperature alarms follow the same rule: the count must equal
                                // that of the Temperatures list built from 0x42, including its MOS
                                // and ENV entries.
                                if (pACKAlarms.packs[0].TemperatureAlarms!=null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                        for (int i = 0; i < pACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pACKAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    

                                }
                                // Status bits are tested one at a time. ProtectStates2 bit 7 sets
                                // FullyCharge, and ProtectStates3 bits 0 and 1 set BTStatus and
                                // WIFIStatus. InstructionsStates bits 1, 2, 7, 5 and 0 feed the
                                // charge MOS, discharge MOS, heater, ACin and Limit states. For
                                // InstructionsStates 0x06, bits 1 and 2 are set, so both MOS
                                // states are on and the rest are off.
                                BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (pACKAlarms.packs[0].ProtectStates3 & 0b00000001) == 0b00000001;
                                BmsInstance.PackStates.WIFIStatus = (pACKAlarms.packs[0].ProtectStates3 & 0b00000010) == 0b00000010;
                                BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0b00000010) == 0b00000010);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0b00000100) == 0b00000100);
                                BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                                BmsInstance.PackStates.ACin = (pACKAlarms.packs[0].InstructionsStates & 0b00100000) == 0b00100000;
                                BmsInstance.PackStates.Limit = (pACKAlarms.packs[0].InstructionsStates & 0b00000001) == 0b00000001;
                                // ControlStates bit 6 sets the system lock and bit 0 the beep
                                // alarm directly. Bits 5 and 4 are inverted: a set bit 5 turns the
                                // LED alarm enable off, and a set bit 4 turns the limit enable
                                // off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ControlStates & 0b01000000) == 0b01000000);
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent stored by the last 0x42 reply, not from this alarm
                                // reply. A current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pACKAlarms.packs[0].ControlStates & 0b100000) == 0b100000));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pACKAlarms.packs[0].ControlStates & 0b10000) == 0b10000));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 0b00000001) == 0b00000001);
                                // The fault, protection and warning texts are stored per pack slot
                                // and then copied into the Current properties, which follow the
                                // selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates, pACKAlarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus is a one-shot flag. The first alarm reply after it
                                // is set copies ControlStates bit 3, inverted, into the 0x99_0809
                                // system config and clears the flag, so later alarm replies leave
                                // that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pACKAlarms.packs[0].ControlStates & 0b00001000) == 0b00001000);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();

                                return;
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the decode lands here. It is logged with its
                                // full text when logging is on, and errIndex is incremented either
                                // way, but RestoreStatus is not called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex.ToString());
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                    }
                    #endregion
                    break;
                case 0xC1:
                    #region 硬件信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // At most the first 20 bytes are decoded as ASCII, so a longer payload
                            // is cut; NUL and space characters are then removed.
                            BmsInstance.SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    #endregion
                    break;
                case 0xC6:
                    #region 硬件返回
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A payload under 10 bytes is dropped after RestoreStatus, because the
                            // last 10 bytes are always read as the hardware version.
                            if (_rpack.Bytes.Length < 10)
                            {
                                break;
                            }
                            // The payload is split at its last 10 bytes. With 30 bytes, bytes 0 to
                            // 19 give PACESoftWareVersion and bytes 20 to 29 give HardwareVersion;
                            // with exactly 10 bytes, the software string is empty.
                            int len = _rpack.Bytes.Length - 10;
                            BmsInstance.PACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    #endregion
                    break;
                case 0xC2:
                    #region 信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // InfoLen is halved to get the byte count, and the loop is also
                            // bounded by the buffer length. The first 20 bytes form the BMS text
                            // and any bytes after them, up to infolen, form the pack text. For
                            // example, InfoLen 80 gives 40 bytes, split 20 and 20.
                            int infolen = _rpack.InfoLen / 2;
                            byte[] bmsinfo = new byte[(20)];
                            bool hasPackNo = false;
                            // packInfoLen is clamped at 0 so that an infolen under 20 cannot
                            // produce a negative array size.
                            int packInfoLen = Math.Max(infolen - 20, 0);
                            byte[] packinfo = new byte[packInfoLen];
                            string senddata = string.Empty;
                            string packSenddata = string.Empty;
                            for (int i = 0; i < infolen && i < _rpack.Bytes.Length; i++)
                            {
                                if (i <=19)
                                {
                                    string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    senddata += value;
                                }
                                else
                                {
                                    hasPackNo = true;
                                    if (i - 20 < packInfoLen)
                                    {
                                        string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packSenddata += value;
                                    }
                                }
                            }
                            senddata = (senddata.Replace("\0", "").Replace(" ", ""));
                            // PACKInfo is overwritten only when the loop reached past the first 20
                            // bytes. A short reply therefore leaves the previous pack text in
                            // place, while BMSInfo is always replaced.
                            if (hasPackNo)
                            {
                                packSenddata = packSenddata.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packSenddata;
                            }
                            BmsInstance.BMSInfo = senddata;

                        }
                    }
                    #endregion
                    break;
                case 0xA1:
                    #region 板块数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the board records:
                            // IsReadBoardRecords is cleared and nothing is added. A null payload
                            // does the same in the else branch below, and so does any exception
                            // during parsing.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }

                            #region 板块数据异常则中断（加异常判断，防抛异常）
                            // The parser advances with unchecked index++ reads, so a record
                            // shorter than its own counts throws. The catch turns that into the
                            // end of the record read.
                            try
                            {
                                #region 正式解析
                                byte[] data = _rpack.Bytes;
                                SinglePackData singleBoardInfo = new SinglePackData();
                                // Every record goes into pack 1, and Index numbers the records 1,
                                // 2, 3 in arrival order based on the BoardData count at parse
                                // time.
                                singleBoardInfo.PackNo = 1;

                                int index = 0;
                                string dtTime = string.Empty;
                                // Six date-time bytes come first, with the year stored as an
                                // offset from 2000. Unlike in the 0xB1 reply, the fields are not
                                // zero-padded, so a month byte of 3 prints as 3 rather than 03.
                                dtTime += (data[index++] + 2000).ToString();
                                dtTime += "-";
                                dtTime += data[index++];
                                dtTime += "-";
                                dtTime += data[index++];
                                dtTime += " ";
                                dtTime += data[index++];
                                dtTime += ":";
                                dtTime += data[index++];
                                dtTime += ":";
                                dtTime += data[index++];
                                singleBoardInfo.DataTime = dtTime;
                                singleBoardInfo.Index = BmsInstance.BoardData.Count() + 1;
                                // The count byte is read once to start the loop, and then each
                                // cell takes two bytes, high byte first. C# evaluates the two
                                // index++ reads left to right, so bytes 0x0C, 0xE4 give 0x0CE4 =
                                // 3300.
                                for (int i = data[index++]; i > 0; i--)
                                {
                                    singleBoardInfo.SingleBMSVoltages.Add((ushort)((data[index++] << 8) | data[index++]));
                                }

                                // Temperatures use a count byte and two-byte values with the same
                                // offset as the live data, so raw 2980 gives 25.0.
                                for (int i = data[index++]; i > 0; i--)
                                {
                                    double temp = ((ushort)((data[index++] << 8) | data[index++]) - 2730) / 10.0;
                                    singleBoardInfo.Temperatures.Add(temp);
                                }

                                // The current is cast to short before scaling so that it keeps its
                                // sign: bytes 0xFF, 0x38 give -200, then -2.0. Total voltage is
                                // divided by 1000, and both capacities are multiplied by 10.
                                singleBoardInfo.Current = (short)((data[index++] << 8) | data[index++]) / 100.0;
                                singleBoardInfo.TotalVoltage = ((ushort)((data[index++] << 8) | data[index++]) / 1000.0);
                                singleBoardInfo.RemainingCapacity = ((ushort)((data[index++] << 8) | data[index++])) * 10;
                                singleBoardInfo.FullCapacity = ((ushort)((data[index++] << 8) | data[index++])) * 10;

                                // SOC is recomputed from the two capacities instead of being read
                                // from the record, then rounded to a whole number and held within
                                // 0 to 100. A remaining raw value of 500 and a full raw value of
                                // 1000 become 5000 and 10000, which gives 50.
                                double soc = Math.Round(((double)singleBoardInfo.RemainingCapacity / singleBoardInfo.FullCapacity) * 100.0, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                singleBoardInfo.SOC = soc;
                                // Five status bytes follow. A sixth is read only when the record
                                // still has an unread byte; without it, cmd stays 0. The bytes are
                                // consumed as follows: adr, chk and cmd go to GetProtectStr, bms
                                // goes to GetFaultStr, and can with alarm2 goes to GetAlarmStr.
                                byte adr = data[index++];
                                byte chk = data[index++];
                                byte bms = data[index++];
                                byte can = data[index++];
                                byte alarm2 = data[index++];
                                byte cmd = 0;
                                if (data.Count() >= index + 1)
                                {
                                    cmd = data[index++];
                                }

                                // Max and Min throw on an empty list, so a record that reports
                                // zero cells also ends the read through the catch.
                                singleBoardInfo.SingleMaxVoltage = singleBoardInfo.SingleBMSVoltages.Max();
                                singleBoardInfo.SingleMinVoltage = singleBoardInfo.SingleBMSVoltages.Min();
                                singleBoardInfo.SingleVoltageDiff = singleBoardInfo.SingleMaxVoltage - singleBoardInfo.SingleMinVoltage;
                                // The fault text gets 0 as its second argument because the record
                                // carries only one fault byte.
                                singleBoardInfo.ErrMsg = GetFaultStr(bms, 0);
                                singleBoardInfo.ProtectMsg = GetProtectStr(adr, chk, cmd);
                                singleBoardInfo.WarnningMsg = GetAlarmStr(can, alarm2);
                                #endregion
                                // The grid columns are requested through the messenger, sized from
                                // this record's cell and temperature counts. The flag is read here
                                // but never set in this method.
                                if(!BmsInstance.isGenedSaveRecordsCloumn)
                                {

                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singleBoardInfo.SingleBMSVoltages.Count(), singleBoardInfo.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread, and the ScrollLast1
                                // message is sent in the same action, so the scroll always follows
                                // the add.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(singleBoardInfo);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception e1)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            #endregion
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                    }
                    #endregion
                    break;
                case 0xB1:
                    #region 记录时间返回
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] data = _rpack.Bytes;
                            // Fewer than 6 bytes are dropped after RestoreStatus. Otherwise each
                            // field after the year is formatted with two digits, so 5 becomes 05,
                            // and the year is 2000 plus the first byte.
                            if (data.Length < 6)
                            {
                                break;
                            }

                            int index2 = 0;
                            string dtTime = string.Empty;
                            dtTime += (data[index2++] + 2000).ToString();
                            dtTime += "-";
                            dtTime += data[index2++].ToString("D2");
                            dtTime += "-";
                            dtTime += data[index2++].ToString("D2");
                            dtTime += " ";
                            dtTime += data[index2++].ToString("D2");
                            dtTime += ":";
                            dtTime += data[index2++].ToString("D2");
                            dtTime += ":";
                            dtTime += data[index2++].ToString("D2");
                            BmsInstance.BMSTime = dtTime;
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
                case 0xd0:
                    #region 电流限制设置(bit0-禁用，bit1-启用）设置
                    {
                        // The write acknowledgements in this group share one pattern:
                        // RestoreStatus, an error flash when num is non-zero, and a ReadStatu text
                        // with a step out of 15. The step follows the order of the settings
                        // sequence, not the command code, so 0xD0 is step 1, 0xD6 is step 3 and
                        // 0xD4 is step 4. ReadStatu is updated even after an error.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                // ShowExecuting is cleared inside the task before the error flag
                                // is raised, so the busy indicator and the error are not shown
                                // together.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";

                        }


                    }
                    #endregion
                    break;
                case 0xd1:
                    #region 电流限制设置(bit0-禁用，bit1-启用）反馈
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
                            // Each read acknowledgement reuses the step number of its matching
                            // write, with the Reading text instead of Writing.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] bt = _rpack.Bytes;
                            // Exactly 8 bytes are consumed: an enable byte, three big-endian
                            // values and a delay byte. The length check therefore matches the
                            // reads.
                            if (bt.Length < 8)
                            {
                                break;
                            }
                            int index = 0;
                            // Any non-zero first byte enables the entry.
                            BmsInstance.FormCfg1[0].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            // The three thresholds are divided by 1000 and shown with three
                            // decimals, and the delay byte counts in steps of 100. Bytes 0x0E,
                            // 0x10 give 3600 and the text 3.600, and a delay byte of 5 gives 500.
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(const1 / 1000.0, 3).ToString("F3")));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(const2 / 1000.0, 3).ToString("F3")));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(const3 / 1000.0, 3).ToString("F3")));
                            byte const4 = bt[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((const4 * 100).ToString());
                        }


                    }
                    #endregion
                    break;
                case 0xD2:
                    #region 电压限制设置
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


                    }
                    #endregion
                    break;
                case 0xD3:
                    #region 电压限制设置(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 8)
                            {
                                break;
                            }
                            int index = 0;
                            // Same layout and scaling as the 0xD1 reply, stored in FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(const1 / 1000.0, 3).ToString("F3")));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(const2 / 1000.0, 3).ToString("F3")));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(const3 / 1000.0, 3).ToString("F3")));
                            byte const4 = bt[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((const4 * 100).ToString());
                        }


                    }
                    #endregion
                    break;
                case 0xD4:
                    #region 内阻限制设置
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
                            // Step 4 of 15, although 0xD4 follows 0xD2 by code; the 0xD6 write is
                            // step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

                        }


                    }
                    #endregion
                    break;
                case 0xD5:
                    #region 内阻限制设置(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 8)
                            {
                                break;
                            }
                            int index = 0;
                            // This reply fills FormCfg1[2] and 0xD7 fills FormCfg1[3], while their
                            // step order is the reverse: 0xD5 is step 4 and 0xD7 is step 3.
                            BmsInstance.FormCfg1[2].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(const1 / 1000.0, 3).ToString("F3")));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(const2 / 1000.0, 3).ToString("F3")));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(const3 / 1000.0, 3).ToString("F3")));
                            byte const4 = bt[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((const4 * 100).ToString());
                        }


                    }
                    #endregion
                    break;
                case 0xD6:
                    #region ECON限制设置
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


                    }
                    #endregion
                    break;
                case 0xD7:
                    #region ECON限制设置(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 8)
                            {
                                break;
                            }
                            int index = 0;
                            // Same layout as 0xD1, stored in FormCfg1[3].
                            BmsInstance.FormCfg1[3].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(const1 / 1000.0, 3).ToString("F3")));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(const2 / 1000.0, 3).ToString("F3")));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(const3 / 1000.0, 3).ToString("F3")));
                            byte const4 = bt[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((const4 * 100).ToString());
                        }


                    }
                    #endregion
                    break;
                case 0xd8:
                    #region 电流保护(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xd9:
                    #region 电流保护(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            // Six bytes: an enable byte, two raw big-endian values stored without
                            // scaling, and a delay byte multiplied by 100 into Configs[2], so a
                            // delay byte of 3 stores 300.
                            if (bt.Length < 6)
                            {
                                break;
                            }
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(const1);
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(const2);
                            byte const3 = bt[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue((const3 * 100));

                        }
                    }
                    #endregion
                    break;
                case 0xDA:
                    #region 电压(电池)保护(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xdb:
                    #region 电压(电池)保护(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 6)
                            {
                                break;
                            }
                            int index = 0;
                            // The reply is stored in BmsCfgs[2], whose Configs[3] to [5] are
                            // filled later by 0xE3 and 0xE5. The two values are read as signed
                            // 16-bit and stored as magnitudes, so bytes 0xFF, 0x38 give -200 and
                            // store 200.
                            BmsInstance.BmsCfgs[2].IsEnable = bt[index++] != 0;
                            short const1 = (short)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(const1));
                            short const2 = (short)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(const2));
                            byte const3 = bt[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue((const3 * 100));

                        }


                    }
                    #endregion
                    break;
                case 0xdc:
                    #region CHGT温度限制(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xdd:
                    #region CHGT温度限制(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            // 13 bytes carry two threshold triples behind one enable byte. The
                            // second triple goes to FormCfg2[2], which takes the same enable flag
                            // as FormCfg2[0].
                            if (bt.Length < 13)
                            {
                                break;
                            }
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            // Temperatures come in tenths and are shifted by 273 after rounding.
                            // Raw 2981 becomes 298.1 - 273 = 25.10, shown with two decimals.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(const1 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(const2 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(const3 / 10.0, 2) - 273.0).ToString("F2"));
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort const4 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(const4 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const5 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(const5 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const6 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(const6 / 10.0, 2) - 273.0).ToString("F2"));
                        }


                    }
                    #endregion
                    break;
                case 0xde:
                    #region DSGT温度限制(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xdf:
                    #region DSGT温度限制(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 13)
                            {
                                break;
                            }
                            int index = 0;
                            // Same layout as 0xDD, filling FormCfg2[1] and its paired FormCfg2[3],
                            // which shares the enable flag.
                            BmsInstance.FormCfg2[1].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(const1 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(const2 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(const3 / 10.0, 2) - 273.0).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort const4 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(const4 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const5 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(const5 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const6 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(const6 / 10.0, 2) - 273.0).ToString("F2"));
                        }


                    }
                    #endregion
                    break;
                case 0xe2:
                    #region 温度(BMS环境)保护(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xe3:
                    #region 温度(BMS环境)保护(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            // Three bytes and no enable byte. A signed value is stored as its
                            // magnitude into BmsCfgs[2].Configs[3], then one byte in steps of 25
                            // goes into Configs[4], so a byte of 4 stores 100.
                            if (bt.Length < 3)
                            {
                                break;
                            }
                            int index = 0;
                            short const1 = (short)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(const1));
                            byte const3 = bt[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue((const3 * 25));

                        }
                    }
                    #endregion
                    break;
                case 0xe4:
                    #region 温度(电池)保护(bit0-禁用，bit1-启用）设置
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


                    }
                    #endregion
                    break;
                case 0xe5:
                    #region 温度(电池)保护(bit0-禁用，bit1-启用）反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 1)
                            {
                                break;
                            }
                            int index = 0;
                            // A single byte in steps of 25 is stored into BmsCfgs[2].Configs[5];
                            // an empty payload is dropped.
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue((bt[index++] * 25));

                        }


                    }
                    #endregion
                    break;
                case 0xa8:
                    #region 记录相关(发送修改次数写0和使能位0，时间格式10byte转换，发送开始记录后写一次使能)设置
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


                    }
                    #endregion
                    break;
                case 0xa0:
                    #region 记录相关反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 4)
                            {
                                break;
                            }
                            int index = 0;

                                // Four bytes go into BmsCfgs[3]: the first value divided by 1000
                                // into Configs[2] and the second raw into Configs[3]. The 0xB6
                                // reply fills Configs[0] and [1] of the same entry with the same
                                // layout.
                                ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                                BmsInstance.BmsCfgs[3].Configs[2].SetValue(const1 / 1000.0);
                                ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                                BmsInstance.BmsCfgs[3].Configs[3].SetValue(const2);
                        }
                    }
                    #endregion
                    break;
                case 0xb5:
                    #region 板记录信息设置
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


                    }
                    #endregion
                    break;
                case 0xb6:
                    #region 板记录信息反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 4)
                            {
                                break;
                            }
                            int index = 0;
                            // Bytes 0x01, 0xF4 give 500, stored as 0.5 in Configs[0]; the second
                            // value is stored raw in Configs[1].
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(const1 / 1000.0);
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(const2);

                        }
                    }
                    #endregion
                    break;
                case 0xae:
                    #region 环境温度系数设置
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


                    }
                    #endregion
                    break;
                case 0xaf:
                    #region 环境温度系数反馈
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 5)
                            {
                                break;
                            }
                            int index = 0;

                            // Five bytes go into BmsCfgs[1]: a value divided by 1000, a raw 16-bit
                            // value, then a single raw byte.
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(const1 / 1000.0);
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(const2);
                            byte const3 = bt[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(const3);

                        }
                    }
                    #endregion
                    break;
                case 0xE0:
                    #region Cell最高最低温设置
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


                    }
                    #endregion
                    break;
                case 0xE1:
                    #region Cell最高最低温反馈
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
                            byte[] bt = _rpack.Bytes;
                            // Seven bytes: one enable byte and a single threshold triple for
                            // FormCfg2[4], with the same tenths-minus-273 conversion.
                            if (bt.Length < 7)
                            {
                                break;
                            }
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(const1 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(const2 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(const3 / 10.0, 2) - 273.0).ToString("F2"));
                        }

                    }

                    #endregion
                    break;
                case 0xE6:
                    #region Cell最低最高温设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // This write ends the sequence, so ShowExecuting is cleared whatever
                            // num says, and ReadStatu is emptied instead of showing a step.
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
                            BmsInstance.ReadStatu = string.Empty;

                        }


                    }
                    #endregion
                    break;
                case 0xE7:
                    #region Cell最低最高温反馈
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // This read ends the sequence and is closed the same way as 0xE6. Its
                            // error task does not clear ShowExecuting, which is already off by
                            // then.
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
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 13)
                            {
                                break;
                            }
                            int index = 0;
                            // The first triple goes to FormCfg2[6] and the second to FormCfg2[5],
                            // which copies the enable flag of [6]; this is the reverse of the 0xDD
                            // order.
                            BmsInstance.FormCfg2[6].IsEnable = bt[index++] != 0;
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(const1 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(const2 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(const3 / 10.0, 2) - 273.0).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort const4 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(const4 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const5 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(const5 / 10.0, 2) - 273.0).ToString("F2"));
                            ushort const6 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(const6 / 10.0, 2) - 273.0).ToString("F2"));

                        }

                    }

                    #endregion
                    break;
                case 0xA6:                   
                    #region 主从机配置信息(版本号)查询
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 6)
                            {
                                break;
                            }
                            int index = 0;
                            // Six bytes hold three big-endian values, each multiplied by 10 into
                            // SystemCfgs[5], so 0x00, 0x64 gives 100 and stores 1000. SetValue is
                            // a settable property on these system rows, unlike the SetValue method
                            // used on BmsCfgs.
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = (const1*10);
                            ushort const2 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = (const2 * 10);
                            ushort const3 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = (const3 * 10);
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
                case 0xED:
                    #region 读取SOC值
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            if (bt.Length < 2)
                            {
                                break;
                            }
                            int index = 0;
                            // Two bytes are stored unscaled into SystemCfgs[3].Configs[0],
                            // followed by the success flash.
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = const1;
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

                case 0xeb:
                    #region 协议设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            // Only a 3-byte reply is taken as the CAN, RS485 and mode values. Any
                            // other length sets all three to -1.
                            if (bt.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bt[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bt[index++];
                                BmsInstance.ProtocolSetting.Mode = bt[index++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }

                        }

                    }
                    #endregion
                    break;
                case 0x60:
                    #region 协议列表
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            // The layout is a CAN count byte, that many protocol serials, then an
                            // RS485 count byte and its serials. Both loops also stop at the end of
                            // the buffer, so a short reply fills what it can. A reply that ends
                            // after the CAN serials leaves the RS485 list unchanged.
                            if (bt.Length == 0)
                            {
                                break;
                            }
                            //CAN协议数
                            byte protocolSetting = bt[index++];
                            // The counts are stored as sent, even when the buffer holds fewer
                            // serials than they announce.
                            BmsInstance.CANProtocolNumber = protocolSetting;
                            for (int i = 0; i < protocolSetting && index < bt.Length; i++)
                            {
                                // Each serial byte becomes one ProtocolItem appended to the list;
                                // this case never clears the lists. The 0x61 reply later finds
                                // these items by ProtocolSerial to give them names.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bt[index++]));
                            }
                            if (index >= bt.Length)
                            {
                                break;
                            }
                            //RS485协议数
                            byte RS485ProtocolSetting = bt[index++];
                            BmsInstance.RS485ProtocolNumber = RS485ProtocolSetting;
                            for (int i = 0; i < RS485ProtocolSetting && index < bt.Length; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bt[index++]));
                            }
                        }

                    }
                    #endregion
                    break;
                case 0x61:
                    #region CAN协议名称
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            if (bt.Length == 0)
                            {
                                break;
                            }
                            // The first byte must equal PACKCOMMAND[2], taken from the request, or
                            // the whole reply is ignored. A PACKCOMMAND[1] of 1 selects the RS485
                            // list and any other value the CAN list, while the text encoding is
                            // chosen separately by PACKCOMMAND[0].
                            byte protocolCount = bt[index++];
                            bool isCANData = _rpack.PACKCOMMAND[0] == 0;
                            if (protocolCount == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> source = _rpack.PACKCOMMAND[1]==1 ? 
                                    BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The loop stops early when the buffer ends, and a name that runs
                                // to the end without a NUL keeps whatever was read.
                                for (int i = 0; i < protocolCount; i++)
                                {
                                    if (index >= bt.Length)
                                    {
                                        break;
                                    }
                                    byte protocolNumber = bt[index++];

                                    string versionName = "";

                                    if (isCANData)
                                    {
                                        // When PACKCOMMAND[0] is 0, the name is read one byte at a
                                        // time as ASCII.
                                        while (index < bt.Length)
                                        {
                                            var ch = Encoding.ASCII.GetString(bt, index++, 1);
                                            if (ch == "\0")  // 遇到空字符结束
                                                break;
                                            versionName += ch;
                                        }
                                    } else
                                    {
                                        // On the other path, the name bytes are gathered first,
                                        // because UTF-8 and GB2312 characters can span several
                                        // bytes and must be decoded together.
                                        List<byte> byteList = new List<byte>();
                                        while (index < bt.Length)
                                        {
                                            byte value = bt[index++];
                                            if (value == 0x00)  // 遇到空字符结束
                                                break;
                                            byteList.Add(value);
                                        }
                                        // The bytes are decoded as UTF-8 when the first byte's
                                        // high nibble is E, since its hex text then starts with E,
                                        // and as GB2312 otherwise. A first byte of 0xE5 selects
                                        // UTF-8 and 0xC4 selects GB2312; an empty name gives an
                                        // empty hex string and decodes to an empty name.
                                        if (BitConverter.ToString(byteList.ToArray()).Replace("-","").StartsWith("E"))
                                        {
                                            versionName = Encoding.UTF8.GetString(byteList.ToArray());
                                        }
                                        else
                                        {
                                            versionName = Encoding.GetEncoding("GB2312").GetString(byteList.ToArray());
                                        }
                                    }
                                    // Names are matched to list items by serial, so a serial
                                    // missing from the list built by 0x60 is skipped.
                                    ProtocolItem item = source.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (item != null)
                                    {
                                        item.ProtocolName = versionName;
                                    }
                                    
                                }
                            }
                        }

                    }
                    #endregion
                    break;
                case 0x62:
                    #region 当前协议
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            // The reply must be exactly two bytes: the current CAN and RS485
                            // serials. Each serial is translated into its position in the list
                            // from 0x60, so with CAN serials 3, 7 and 9, a byte of 7 sets
                            // CanProtocol to 1. A serial not in the list leaves the previous
                            // position. Mode is set to -2 on both paths, a value the 0xEB reply
                            // cannot produce from a byte.
                            if (bt.Length == 2)
                            {
                                byte packNumber = bt[index++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == packNumber)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte packNumber1 = bt[index++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == packNumber1)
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
                    }
                    #endregion
                    break;
                case 0x64:
                    #region 网络状态
                    {
                        if (_rpack.Bytes != null)
                        {
                            // These replies skip RestoreStatus. Instead they zero the TaskManager
                            // counter for the selected pack and set Analysed, using the SelectPack
                            // of SerialConnectViewModel rather than the one on BmsInstance.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // A non-zero num flashes the error and returns before the payload is
                            // read; 0x66, 0x67, 0x80, 0x92 and 0x94 behave the same way.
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
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            // When the first byte is 0x01, index now points at the status byte.
                            if (HasBytes(bt, index, 1) && bt[index++] == 0x01)
                            {
                                // The whole layout is checked before any field is read. After the
                                // leading 0x01 come a status byte and six MAC bytes (end starts 7
                                // past index), two length-prefixed strings, a single byte and two
                                // more length-prefixed strings. For example, 01, status, six MAC
                                // bytes, 03 with three characters, 00, a value byte, 00, 00 is 16
                                // bytes. end moves through 8, 12, 13, 14, 15 and finally 16, which
                                // equals the length, so the check passes.
                                int end = index + 7;
                                if (!(HasBytes(bt, index, 7)
                                    && SkipLengthField(bt, ref end)
                                    && SkipLengthField(bt, ref end)
                                    && HasBytes(bt, end++, 1)
                                    && SkipLengthField(bt, ref end)
                                    && SkipLengthField(bt, ref end)))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    return;
                                }
                                // Status codes 0 to 4 map to resource texts, and any other value
                                // shows the literal text Unknown.
                                byte status = bt[index++];
                                switch (status)
                                {
                                    case 0x00:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    case 0x01:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                        break;
                                    case 0x02:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    case 0x03:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    case 0x04:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                // The six MAC bytes print as twelve hex digits without separators.
                                // The fields after it are read in the order the check above
                                // validated.
                                byte[] mac = new byte[6];
                                Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = BitConverter.ToString(mac).Replace("-", "");
                                index += 6;
                                // Each string is a length byte followed by that many ASCII bytes,
                                // with NULs and spaces stripped. A length of 8 holding six
                                // characters and two NULs therefore shows six characters.
                                byte len1 = bt[index++];
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, index, len1).Replace("\0", "").Replace(" ", "");
                                index += len1;
                                byte len2 = bt[index++];
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, index, len2).Replace("\0", "").Replace(" ", "");
                                index += len2;
                                // The single byte between the two string pairs is shown as a
                                // decimal number.
                                byte value = bt[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value.ToString();
                                byte len3 = bt[index++];
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, index, len3).Replace("\0", "").Replace(" ", "");
                                index += len3;
                                byte len4 = bt[index++];
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, index, len4).Replace("\0", "").Replace(" ", "");
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                return;
                            }
                            // When the first byte was not 0x01, this tests that same byte.
                            if (HasBytes(bt, 0, 1) && bt[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            // Reached when the payload is empty or its first byte is neither 0x00
                            // nor 0x01.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                    }
                    #endregion
                    break;
                case 0x66:
                    #region 字符串信息
                    {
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
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            if (HasBytes(bt, index, 1) && bt[index++] == 0x01)
                            {
                                // The layout is a leading 0x01 and one length-prefixed ASCII
                                // string. The string's bounds are checked with SkipLengthField
                                // before it is read into SystemCfgs[9].Configs[0].
                                int end = index;
                                if (!SkipLengthField(bt, ref end))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    return;
                                }
                                byte len = bt[index++];
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, index, len).Replace("\0", "").Replace(" ", "");
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                return;
                            }
                            // As in the 0x64 reply, this tests the same first byte.
                            if (HasBytes(bt, 0, 1) && bt[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            // An empty payload, or any first byte other than 0x00 and 0x01, ends
                            // here with the error flash.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                    }
                    #endregion
                    break;
                case 0x67:
                    #region 信号强度
                    {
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
                            byte[] bt = _rpack.Bytes;
                            // bt[5] is the result byte, and bytes 3 and 4 form a big-endian
                            // sub-code. A result of 0 evaluates the sub-code and 1 flashes
                            // ShowUnSup. Anything else, or a payload of 5 bytes or fewer, flashes
                            // the error. Sub-code 0x0F03 only flashes success.
                            if (bt.Length > 5 && bt[5] == 0x00)
                            {
                                switch ((bt[3] << 8) | bt[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        return;
                                    case 0x0F04:
                                        // bt[8] is shown as a positive number with dbm*(-1)
                                        // appended, so 65 becomes 65 dbm*(-1). A zero or missing
                                        // byte replaces the text with the BlueToothName and HasErr
                                        // resources and flashes the error.
                                        if (bt.Length > 8 && bt[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bt[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            return;
                                        }
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                    case 0x0F05:
                                        // Same handling for sub-code 0x0F05, written to
                                        // SystemCfgs[11] with the SSID resource in the error text.
                                        if (bt.Length > 8 && bt[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bt[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            return;
                                        }
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                }
                            }
                            if (bt.Length > 5 && bt[5] == 0x01)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                return;
                            }
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                    }
                    #endregion
                    break;
                case 0x80:
                    #region MCU状态反馈
                    {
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
                            byte[] bt = _rpack.Bytes;
                            int index = 0;
                            // Four bytes are required. The clock-type byte reads 0 as external and
                            // any other value as internal, the status byte reads 0 as normal, and
                            // a big-endian counter is shown as a decimal string, so 0x01, 0x2C
                            // shows 300.
                            if (!HasBytes(bt, index, 4))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            BmsInstance.MCUFreqClockType = bt[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bt[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort const1 = (ushort)((bt[index++] << 8) | bt[index++]);
                            BmsInstance.InternalMCUOperatingTime = const1.ToString();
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
                case 0xFF:
                    #region OTA反馈
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a num of 0 is examined. A non-zero num, or a payload of 25
                            // bytes or fewer or one not starting with 0xe5, produces no flash at
                            // all.
                            if (_rpack.num == 0x00)
                            {
                                byte[] bt = _rpack.Bytes;
                                if (bt.Length > 25 && bt[0] == 0xe5)
                                {
                                    byte[] packDirect = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    // The first 25 bytes must equal the fixed packDirect table
                                    // exactly to count as success; any other content flashes the
                                    // error.
                                    if (bt.Take(25).SequenceEqual(packDirect))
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

                    }
                    #endregion
                    break;
                case 0x92://H2模块配置信息读取
                    #region 
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Like 0x64, these replies zero the TaskManager counter and set
                            // Analysed instead of calling RestoreStatus.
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
                            byte[] data = _rpack.Bytes;
                            // Only the first byte is used. It is stored into the first row of the
                            // page appended by GenSystemSettingPack, and an empty payload leaves
                            // that row unchanged.
                            if (data.Length > 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[0].SetValue = data[0];
                            }
                        }
                    }
                    #endregion
                    break;
                case 0x94://H2模块配置信息写入请求
                    #region 
                    {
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
                            byte[] data = _rpack.Bytes;
                            // The 0x94 acknowledgement stores its first byte into the second row
                            // of the same page.
                            if (data.Length > 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[1].SetValue = data[0];
                            }
                        }
                    }
                    #endregion
                    break;
                default:
                    #region 兼容动作写入
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any command without its own case is treated as a plain write
                            // acknowledgement: num 0 flashes success and anything else flashes the
                            // error. A null payload does nothing, not even RestoreStatus.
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

                    }
                    #endregion
                    break;
            }


        }

        /// <summary>
        /// Returns true when count bytes starting at index lie inside bt; a negative index or count
        /// fails. With a 10-byte array, index 8 and count 2 passes while count 3 fails. An index
        /// past the end fails because the remaining length turns negative.
        /// </summary>
        private static bool HasBytes(byte[] bt, int index, int count)
        {
            return index >= 0 && count >= 0 && bt.Length - index >= count;
        }

        /// <summary>
        /// Treats bt[index] as a length byte and moves index past it and its payload. It fails with
        /// index unchanged when the length byte itself is missing. It also fails when the payload
        /// runs past the end, though index has already moved; callers stop on false. With 6 bytes
        /// and index 2, a length of 3 moves index to 6 and passes, and a length of 4 moves it to 7
        /// and fails.
        /// </summary>
        private static bool SkipLengthField(byte[] bt, ref int index)
        {
            if (index < 0 || index >= bt.Length)
            {
                return false;
            }
            index += 1 + bt[index];
            // A payload ending exactly at the last byte leaves index equal to the length, which
            // passes. This is why the final field of a reply can fill the buffer completely.
            return index <= bt.Length;
        }
    }
}
