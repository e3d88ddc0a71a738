/*
 * Turns each reply packet from a serial-connected battery management board into updates of the
 * shared BmsInstance model, switching on the packet's command byte. Most branches call
 * GlobalMaster.RestoreStatus, then do one of two things: decode big-endian payload fields into
 * monitoring data, alarm states, version text or configuration entries, or raise a ShowSuccess,
 * ShowErr or ShowUnSup flag for one or two seconds on a pool thread. Screen-bound collections are
 * rebuilt through the UI dispatcher, while scalar fields are written on the calling thread. The
 * 0x44 alarm reply applies its per-cell alarms only to lists that the 0x42 analog reply built, so
 * analog data must arrive first.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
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
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT026_MSL_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Dispatches one received packet. cmd selects the branch and num acts as a status code: 0
        /// means success in most replies, 0x63 treats 9 as failure, and the 0x53–0x5b group treats
        /// 5 specially. Bytes is the payload, and adr and InfoLen feed the pack parsers. Nearly
        /// every branch does nothing when Bytes is null. Per-pack arrays are indexed with
        /// SelectPack - 1, so SelectPack is 1-based: SelectPack 1 selects element 0, and 0 would
        /// throw. Only the 0x44 and 0xA1 branches catch exceptions; elsewhere a payload shorter
        /// than the branch reads throws out of this method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Many cases break twice, once inside the Bytes null check and once after it. The
            // second break is reached only when Bytes is null, so both paths leave the switch the
            // same way.
            switch (_rpack.cmd)
            {
                // Control command acknowledgement. The payload is neither read nor null-checked,
                // so this branch runs even for a reply without data. A num of 9 takes the notice
                // path; every other num, including 0, takes the one-second success flash. Both
                // paths call RestoreStatus first.
                case 0x63: //控制命令
                    //控制成功
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show builds a popup, so it is queued onto the WPF dispatcher.
                        // CheckBeginInvokeOnUI runs the lambda at once when already on the UI
                        // thread and posts it otherwise. The title comes from ResourceManager,
                        // while the message comes from GlobalMaster's two-key lookup.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault")
                                        , ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised, held for 1000 ms and cleared inside a pool
                        // task, so the sleep does not block the thread that delivered the packet.
                        // The same raise-sleep-clear pattern recurs throughout this method, with
                        // 1000 ms for success and 2000 ms for errors and unsupported replies.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Legacy status reply. Only payloads of 20 bytes or more are accepted. The whole
                // payload is decoded as ASCII, and every NUL and space character is removed before
                // the text lands in OldProtocol. A shorter payload changes nothing, and
                // RestoreStatus is not called.
                case 0x00://系统状态量 旧协议
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes)?.Replace("\0", "")?.Replace(" ", "");
                    }
                    break;
                // Pack initialisation: only the first payload byte is handed to InitPACKS. The
                // check is for null only, so an empty array throws IndexOutOfRangeException out of
                // this method before RestoreStatus runs.
                case 0x90://初始化pack
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Analog reply. PACKAnalog parses the payload using the responding address and
                // InfoLen, and only packs[0] is used. Pack and independent voltages are divided by
                // 1000 and currents by 100, so a PackAllVoltage of 52800 becomes 52.8 and a
                // PackCurrent of -1250 becomes -12.5. SOC, SOH, cycles and capacities are copied
                // unscaled, and temperatures use (raw - 2730) * 0.1, rounded to one decimal.
                case 0x42://系统模拟量
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            //物理参数
                            double temp1 = 0.0;

                            // CurrentAdr records which device address produced this reply, taken
                            // from the packet rather than from the pack selection.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double i in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                temp1 += i;
                            }
                            // Every field here is written into the MonitoringData entry for the
                            // selected pack (index SelectPack - 1) on the calling thread. Only the
                            // cell and temperature collections below are rebuilt through the
                            // dispatcher.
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

                            // Cell voltages are rebuilt only when the reply reports at least one
                            // cell. With BatteryNum 0, the previous cell list and the max/min
                            // statistics stay as they were.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // are saved before the list is cleared. Those values come from
                                    // the 0x44 reply, and the new SingleBatteryVoltage objects
                                    // would otherwise start without them until the next alarm
                                    // reply.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balance = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the new cell count
                                            // is no larger than the saved count; entry i then
                                            // takes saved value i. If the count grows, for example
                                            // from 16 to 20, every entry starts with alarm 0 and
                                            // balance false, not just the four new ones. Cells are
                                            // numbered from 1 (i + 1).
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], (packAnalog.packs[0].BatteryNum <= alarms.Count()) ? alarms[i] : (byte)0,
                                                packAnalog.packs[0].BatteryNum <= balance.Count() ? balance[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill: no previous flags exist, so each cell uses
                                        // the two-argument SingleBatteryVoltage constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These statistics come from the parsed array on the calling
                                // thread, so they do not wait for the dispatcher rebuild above.
                                // Array.IndexOf returns the first match, and adding 1 matches the
                                // 1-based cell numbering. For voltages {3301, 3310, 3298}: max
                                // 3310 at cell 2, min 3298 at cell 3, difference 12.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature entries are rebuilt through the dispatcher when the
                            // reply reports sensors. The last two readings are labelled as the MOS
                            // and environment sensors, and each earlier reading becomes
                            // TemperatureHeader plus a 1-based number. With TemperatureNum 6,
                            // readings 0–3 are labelled 1–4, reading 4 is MOS and reading 5 is
                            // environment.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing Alarm values are kept across the rebuild, as with
                                    // the cells, because they are written by the 0x44 reply.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> temAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            temAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // The three branches cover every index. With
                                            // TemperatureNum 1, the only reading matches
                                            // TemperatureNum - 1 and is labelled as environment.
                                            // With 2, the readings are MOS then environment, and
                                            // no numbered entries appear.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw 2980 gives (2980 - 2730) * 0.1 = 25.0.
                                                // Unlike the cells, the saved alarm is reused per
                                                // index whenever i is within the saved count.
                                                // Entries beyond that count get 0, while earlier
                                                // ones keep theirs.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temAlarms.Count() ? temAlarms[i] : (byte)0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Second-to-last reading: same conversion and
                                                // per-index alarm carry-over as the numbered
                                                // entries.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temAlarms.Count() ? temAlarms[i] : (byte)0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temAlarms.Count() ? temAlarms[i] : (byte)0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: with no saved alarms, the two-argument
                                        // TemperatureInfo constructor is used, with the same
                                        // labels and conversion.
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
                                });
                            }
                            // The selected pack's MonitoringData entry is assigned to
                            // CurrentMonitoringData. Status is restored only on this success path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Failed parse because packs[0] was null. A log line is written only
                            // when the Log setting is on, and TaskManager.errIndex is incremented
                            // either way; RestoreStatus is not called.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and state reply. The whole decode sits inside try, so any exception is
                // logged (when enabled) together with the exception text and counted in errIndex
                // instead of escaping. Examples are an index past the end of the payload or a
                // SelectPack outside the arrays.
                case 0x44://系统告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A null result or a null first pack counts as a parse failure and is
                            // logged and counted the same way as an exception.
                            if (packAlarm == null || packAlarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Although it sits inside try, this break exits the switch itself,
                                // so RestoreStatus is skipped for a rejected packet.
                                break;
                            }
                            // VAlarm takes the pack total-voltage alarm byte directly.
                            BmsInstance.VAlarm = packAlarm.packs[0].PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation bytes into per-cell
                            // values, indexed alongside SingleBatteryAlarms.
                            var balarstatu = BalancedStatus2Array(new byte[] { packAlarm.packs[0].EqualisationStates1, packAlarm.packs[0].EqualisationStates2 });
                            // Alarms are applied only when the cell collection built by the 0x42
                            // reply has exactly as many entries as the alarm array. On a mismatch,
                            // such as before the first analog rebuild has run, this reply leaves
                            // cell alarms and balance flags untouched.
                            if (packAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarm.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balarstatu[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are applied index by
                            // index only when the counts match.
                            if (packAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarm.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //充满MOS
                            BmsInstance.PackStates.FullyCharge = (packAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            //蓝牙开关
                            BmsInstance.PackStates.BTStatus = (packAlarm.packs[0].ProtectStates3 & 0x1) == 0x1;
                            //WIFI开关
                            BmsInstance.PackStates.WIFIStatus = (packAlarm.packs[0].ProtectStates3 & 0x2) == 0x2;
                            //充电MOS
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            //放电MOS
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            //加热MOS
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarm.packs[0].InstructionsStates & 0x80) == 0x80);
                            //电源线插入状态
                            BmsInstance.PackStates.ACin = (packAlarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            //限流开关状态
                            BmsInstance.PackStates.Limit = (packAlarm.packs[0].InstructionsStates & 0x01) == 0x01;
                            //系统锁定状态
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarm.packs[0].ControlStates & 0x40) == 0x40);
                            //正常充电电流
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            //正常放电电流
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            //led告警
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarm.packs[0].ControlStates & 0x20) == 0x20));
                            //限流模式
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarm.packs[0].ControlStates & 0x10) == 0x10));
                            //蜂鸣提示
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarm.packs[0].ControlStates & 0x01) == 0x01);

                            // Each PackStates flag set just before this tests one bit.
                            // InstructionsStates 0x26 turns on the charge MOS (0x02), discharge
                            // MOS (0x04) and AC-in (0x20) flags, and clears limit (0x01) and
                            // heater (0x80). LED alarm and limit enable are inverted: a set bit
                            // means disabled. The charge and discharge current flags read
                            // SelectCurrent from the last 0x42 reply, not from this packet. Next,
                            // the GetFaultStr, GetProtectStr and GetAlarmStr texts are stored per
                            // pack and mirrored into the Current fields.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarm.packs[0].ErrStates, packAlarm.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarm.packs[0].ProtectStates1, packAlarm.packs[0].ProtectStates2, packAlarm.packs[0].InstructionsStates, packAlarm.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarm.packs[0].AlarmStates1, packAlarm.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            //开机读取加热默认状态
                            if (DefaultStatus)
                            {
                                // One-shot read of the heater default. While DefaultStatus is
                                // true, the first accepted alarm reply stores the inverted 0x08
                                // bit of ControlStates into the system config entry with key
                                // "0x99_0809", where a set bit gives false. It then clears
                                // DefaultStatus, so later replies leave that entry alone.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only after the full decode succeeded; the failure
                            // paths skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // After logging and counting, the exception is swallowed, so
                            // AnalyseData returns normally and later packets are still processed.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The first 20 payload bytes, decoded as ASCII with NUL and space removed, become
                // SoftWareVersion. A payload under 20 bytes makes GetString throw
                // ArgumentOutOfRangeException, after RestoreStatus has already run.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        string factoryDate = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20))?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = factoryDate;
                    }
                    break;
                // The payload is split so the last 10 bytes are the hardware version and
                // everything before them is the firmware text. A 30-byte payload gives 20 firmware
                // bytes and 10 hardware bytes. A payload under 10 bytes makes pacsublen negative,
                // and GetString throws.
                case 0xC6://固件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int pacsublen = _rpack.Bytes.Length - 10;
                        string paceSoftWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, pacsublen))?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
                        //硬件版本
                        string hardWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, pacsublen, 10))?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardWareVersion;
                    }
                    break;
                // Two ASCII fields come from the first InfoLen / 2 payload bytes: bytes 0–19
                // become BMSInfo, and any bytes from 20 upward become PACKInfo. With InfoLen 80,
                // sublen is 40 and each field gets 20 characters. With InfoLen 40 or less,
                // havetype stays false, so PACKInfo keeps its old value while BMSInfo is still
                // replaced. Bytes must hold at least sublen bytes, or Substring throws.
                case 0xC2://固件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int sublen = _rpack.InfoLen / 2;
                        byte[] elarr = new byte[20];
                        bool havetype = false;
                        int pacsubLen = sublen - 20;
                        byte[] pacheardware = new byte[Math.Max(pacsubLen, 0)];
                        string result = string.Empty;
                        string pacresult = string.Empty;
                        // Each character is taken at position i from an ASCII decode of the whole
                        // payload. ASCII gives one character per byte, so character i corresponds
                        // to byte i.
                        for (int i = 0; i < sublen; i++)
                        {
                            if (i <= 19)//共20
                            {
                                string val = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);

                                result += val;
                            }
                            else
                            {
                                havetype = true;
                                if (i - 20 < pacsubLen)
                                {
                                    string val = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);

                                    pacresult += val;
                                }
                            }
                        }

                        // NUL padding and spaces are stripped from both fields only after all
                        // characters are collected.
                        result = result?.Replace("\0", "")?.Replace(" ", "");
                        if (havetype)
                        {
                            pacresult = pacresult?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pacresult;
                        }
                        BmsInstance.BMSInfo = result;
                    }
                    break;
                // Board history: each reply carries one record. A null or empty payload, or any
                // exception while decoding, sets IsReadBoardRecords to false; otherwise the
                // decoded record is appended to BoardData.
                case 0xA1://获取采集板的历史记录电池堆模组  灰色表格            
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                byte[] hex = _rpack.Bytes;
                                SinglePackData singlePackData = new SinglePackData();
                                singlePackData.PackNo = 1;

                                // The six leading bytes form a timestamp: the first byte plus 2000
                                // is the year, then month, day, hour, minute and second. Fields
                                // are printed without zero padding, so a minute byte of 5 appears
                                // as 5, unlike the padded 0xB1 clock reply.
                                int start = 0;
                                string result = string.Empty;
                                {
                                    result += (hex[start++] + 2000).ToString();

                                    result += "-";

                                    result += hex[start++];

                                    result += "-";

                                    result += hex[start++];

                                    result += " ";
                                }
                                {
                                    result += hex[start++];
                                    result += ":";
                                    result += hex[start++];
                                    result += ":";
                                    result += hex[start++];
                                }

                                singlePackData.DataTime = result;

                                // Index numbers records from 1 using the BoardData count at the
                                // moment this record is parsed.
                                singlePackData.Index = BmsInstance.BoardData.Count + 1;
                                //单体电压
                                byte temCount = hex[start++];
                                for (int i = 0; i < temCount; i++)
                                {
                                    singlePackData.SingleBMSVoltages.Add((ushort)((hex[start++] << 8) + hex[start++]));
                                }
                                //温度
                                temCount = hex[start++];
                                for (int i = 0; i < temCount; i++)
                                {
                                    // Temperatures use (raw - 2730) / 10: bytes 0x0B, 0xBA give
                                    // 3002, which becomes 27.2.
                                    double value = ((ushort)((hex[start++] << 8) + hex[start++]) - 2730) / 10.0;
                                    singlePackData.Temperatures.Add(value);
                                }

                                // Current is read as a signed 16-bit value and divided by 100, so
                                // 0xFF, 0x38 is -200 and becomes -2.0. Total voltage is divided by
                                // 1000, and both capacities are multiplied by 10.
                                singlePackData.Current = (short)((hex[start++] << 8) + hex[start++]) / 100.0;
                                singlePackData.TotalVoltage = (ushort)((hex[start++] << 8) + hex[start++]) / 1000.0;
                                singlePackData.RemainingCapacity = (ushort)((hex[start++] << 8) + hex[start++]) * 10;//要  * 10
                                singlePackData.FullCapacity = (ushort)((hex[start++] << 8) + hex[start++]) * 10;//要  * 10

                                // SOC is recomputed from the two capacities rather than read from
                                // the record, then rounded to a whole number and clamped to the
                                // range 0–100.
                                double soc = Math.Round((singlePackData.RemainingCapacity / singlePackData.FullCapacity) * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                singlePackData.SOC = soc;
                                // Five status bytes are required; a shorter payload throws and
                                // ends the read. Bytes 0, 1 and 5 feed GetProtectStr, byte 2 feeds
                                // GetFaultStr with a zero second argument, and bytes 3 and 4 feed
                                // GetAlarmStr.
                                var bytes = new byte[]
                                {
                                    hex[start++],
                                    hex[start++],
                                    hex[start++],
                                    hex[start++],
                                    hex[start++],
                                    0x0
                                };
                                // After the five required bytes, start is the offset of an
                                // optional sixth byte. The test is true when at least one more
                                // byte exists; otherwise bytes[5] stays 0.
                                if (hex.Count() >= start + 1)
                                {
                                    bytes[5] = hex[start++];
                                }

                                // Max and Min throw on an empty list, so a record with zero cells
                                // lands in the catch and ends the read.
                                singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                                singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                                singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                                singlePackData.ErrMsg = GetFaultStr(bytes[2], 0);
                                singlePackData.ProtectMsg = GetProtectStr(bytes[0], bytes[1], bytes[5]);
                                singlePackData.WarnningMsg = GetAlarmStr(bytes[3], bytes[4]);
                                // The record's cell and temperature counts are sent in a
                                // DynamicBMSTEM message under the token GenBoardColumn. This code
                                // only reads isGenedSaveRecordsCloumn and never sets it, so the
                                // message goes out with every record while the flag is false.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                                }

                                // The add runs on the UI thread, and the ScrollLast1 message
                                // follows it inside the same callback, so a receiver already sees
                                // the new row in BoardData.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(singlePackData);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Device clock reply: six bytes give year (plus 2000), month, day, hour, minute
                // and second, and every field after the year is padded to two digits by D2. A
                // payload under six bytes throws out of this method after RestoreStatus has run. A
                // successful parse flashes the success flag.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //舍去年后两位
                        byte[] hex = _rpack.Bytes;
                        string result = string.Empty;
                        result += (hex[0] + 2000).ToString();
                        result += "-";
                        result += hex[1].ToString("D2");
                        result += "-";
                        result += hex[2].ToString("D2");
                        result += " ";
                        result += hex[3].ToString("D2");
                        result += ":";
                        result += hex[4].ToString("D2");
                        result += ":";
                        result += hex[5].ToString("D2");
                        BmsInstance.BMSTime = result;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #region 参数读取返回 : 状态 成功：0， 因为数据相关性，个别pack设置pack为1，pack等待设置为3，其他原因 2 失败：1
                // Parameter replies come in pairs: a write acknowledgement only sets ReadStatu to
                // Writing with a step, and the read reply decodes the payload and sets Reading
                // with the same step. Steps: 1 D0/D1, 2 D2/D3, 3 D6/D7, 4 D4/D5, 5 D8/D9, 6 DA/DB,
                // 7 E2/E3, 8 AE/AF, 9 DC/DD, 10 DE/DF, 11 E4/E5, 12 B5/B6, 13 A8/A0, 14 E0/E1. E6
                // and E7 clear ReadStatu. A non-zero num flashes the error, yet read replies still
                // decode their payload.
                case 0xD0://模拟量校准				
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The error task clears ShowExecuting before raising ShowErr, so a
                        // rejected step ends the busy state. On num 0, ShowExecuting is not
                        // touched here.
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        break;
                    }
                    break;
                // Read layout shared by D3, D5 and D7: an enable byte (any non-zero value is
                // enabled), three big-endian 16-bit thresholds for warning, protection and
                // recovery, and a delay byte. Thresholds are divided by 1000 and shown with three
                // decimals, so 0x0E, 0x10 (3600) becomes "3.600". The delay byte is multiplied by
                // 100, so 20 becomes "2000". At least 8 bytes are read.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;

                        //总压
                        BmsInstance.FormCfg1[0].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 res1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(res1 / 1000.0, 3).ToString("F3"));
                        UInt16 res2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(res2 / 1000.0, 3).ToString("F3"));
                        UInt16 res3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(res3 / 1000.0, 3).ToString("F3"));
                        byte protecttime = hex[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protecttime * 100).ToString());
                        break;
                    }
                    break;
                // Write acknowledgement for step 2; no payload fields are decoded.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        break;
                    }
                    break;
                // Same layout and scaling as D1, stored in FormCfg1[1] instead of FormCfg1[0].
                case 0xD3://总压欠压保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //欠压
                        BmsInstance.FormCfg1[1].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 puc1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(puc1 / 1000.0, 3).ToString("F3"));
                        UInt16 puc2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(puc2 / 1000.0, 3).ToString("F3"));
                        UInt16 puc3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(puc3 / 1000.0, 3).ToString("F3"));
                        byte protecttime = hex[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protecttime * 100).ToString());
                        break;
                    }
                    break;
                // Write acknowledgement for step 4.
                case 0xD4://充电过流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        break;
                    }
                    break;
                // Same layout and /1000 scaling as D1, stored in FormCfg1[2].
                case 0xD5://放电过流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (hex[len++] != 0);
                        UInt16 puc1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(puc1 / 1000.0, 3).ToString("F3"));
                        UInt16 puc2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(puc2 / 1000.0, 3).ToString("F3"));
                        UInt16 puc3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(puc3 / 1000.0, 3).ToString("F3"));
                        byte protecttime = hex[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protecttime * 100).ToString());
                        break;
                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6://充电过温(电芯)
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        break;
                    }
                    break;
                // Same layout and /1000 scaling as D1, stored in FormCfg1[3].
                case 0xD7://放电过温(电芯)
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //放电过温
                        BmsInstance.FormCfg1[3].IsEnable = (hex[len++] != 0);
                        UInt16 puc1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(puc1 / 1000.0, 3).ToString("F3"));
                        UInt16 puc2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(puc2 / 1000.0, 3).ToString("F3"));
                        UInt16 puc3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(puc3 / 1000.0, 3).ToString("F3"));
                        byte protecttime = hex[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protecttime * 100).ToString());
                        break;
                    }
                    break;

                // Write acknowledgement for step 5.
                case 0xD8://AFE最大差压
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        break;
                    }
                    break;
                // BmsCfgs[0] receives an enable byte, two raw 16-bit values passed to SetValue
                // unscaled, and a delay byte multiplied by 100, so 5 becomes 500. Six bytes are
                // read.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //AFE
                        BmsInstance.BmsCfgs[0].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 bms1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(bms1);
                        UInt16 bms2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(bms2);
                        byte bms3 = hex[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(bms3 * 100);
                        break;
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA://压差均衡
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        break;
                    }
                    break;
                // BmsCfgs[2] receives an enable byte and two 16-bit values read as signed and made
                // positive with Math.Abs, so 0xFF, 0xCE (-50) is stored as 50. The pair 0x80, 0x00
                // is -32768, for which Math.Abs throws OverflowException out of this method. The
                // last byte is multiplied by 100.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //压差均衡
                        BmsInstance.BmsCfgs[2].IsEnable = (hex[len++] != 0) ? true : false;
                        Int16 balanceDif = (Int16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(balanceDif));
                        Int16 balanceDi2 = (Int16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(balanceDi2));
                        byte balanceVal = hex[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(balanceVal * 100);
                        break;
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC://PACK放电电芯最高温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        break;
                    }
                    break;
                // Thresholds are converted as raw / 10, rounded to two decimals, minus 273, and
                // formatted "F2", so 2980 gives 298.0 - 273 = "25.00". Six values follow the
                // single enable byte. The first three fill FormCfg2[0] and the next three fill
                // FormCfg2[2], which copies the same enable flag. At least 13 bytes are read.
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //充电温度
                        BmsInstance.FormCfg2[0].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 tem1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tem1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tem2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tem3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 tem4 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tem4 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem5 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tem5 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem6 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tem6 / 10.0, 2) - 273).ToString("F2"));

                        break;
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        break;
                    }
                    break;
                // Same layout and conversion as DD, but stored in FormCfg2[1] and FormCfg2[3]; the
                // second entry again copies the first one's enable flag.
                case 0xDF://放电温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //放电温度
                        BmsInstance.FormCfg2[1].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 tem1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tem1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tem2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tem3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 tem4 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tem4 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem5 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tem5 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem6 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tem6 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2://额定容量与循环寿命
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        break;
                    }
                    break;
                // No enable byte here. A signed 16-bit value made positive with Math.Abs goes to
                // BmsCfgs[2].Configs[3], and one byte multiplied by 25 goes to Configs[4], so 4
                // becomes 100. These slots sit in the same BmsCfgs[2] group that DB fills at
                // indexes 0–2.
                case 0xE3://放电容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        Int16 dis2 = (Int16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dis2));
                        byte bmsdis = hex[len++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(bmsdis * 25);
                        break;
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4://循环寿命百分比
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        break;
                    }
                    break;
                // A single byte multiplied by 25 fills BmsCfgs[2].Configs[5]. len is not advanced,
                // because nothing else is read.
                case 0xE5://循环寿命转随温度系数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        byte bmsdis = hex[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(bmsdis * 25);
                        break;
                    }
                    break;
                #endregion
                #region SOC校准参数
                // Write acknowledgement for step 13.
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        break;
                    }
                    break;
                // The first 16-bit value divided by 1000 goes to BmsCfgs[3].Configs[2], so 3350
                // becomes 3.35; the second goes unscaled to Configs[3]. B6 fills Configs[0] and
                // Configs[1] of the same group the same way.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        UInt16 dis2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(dis2 / 1000.0);
                        UInt16 dis3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(dis3);
                        break;
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        break;
                    }
                    break;
                // Same two-value layout as A0, stored in BmsCfgs[3].Configs[0] and Configs[1].
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        UInt16 dis2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(dis2 / 1000.0));
                        UInt16 dis3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(dis3);
                        break;
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        break;
                    }
                    break;
                // Three values for BmsCfgs[1]: a 16-bit value divided by 1000, a 16-bit value
                // unscaled, and one byte also unscaled. Unlike the delay bytes of D1 or D9, that
                // byte is not multiplied by 100. Five bytes are read.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        UInt16 dis2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(dis2 / 1000.0));
                        UInt16 dis3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(dis3);
                        byte dis4 = hex[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(dis4);
                        break;
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        break;
                    }
                    break;
                // FormCfg2[4] receives an enable byte and three thresholds with the same /10 - 273
                // conversion as DD, so a raw 2730 becomes "0.00".
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        //SOC偏差
                        BmsInstance.FormCfg2[4].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 puc1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(puc1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 puc2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(puc2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 puc3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(puc3 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                #endregion SOC校准参数
                #region 一级参数(出厂参数)读取
                // ShowExecuting is cleared at once whatever the status, and ReadStatu becomes
                // empty, so no step text remains. The payload is not decoded.
                case 0xE6://出厂传感器校准参数读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        //读取点击完成显示
                        break;
                    }
                    break;
                #endregion
                #region 出厂保护保护参数读取
                // As in E6, ShowExecuting and ReadStatu are cleared at once; the payload is then
                // decoded with the DD layout. The first three thresholds fill FormCfg2[6] and the
                // next three fill FormCfg2[5], which copies FormCfg2[6]'s enable flag. This is the
                // reverse of DD and DF, where the lower index is filled first.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (hex[len++] != 0) ? true : false;
                        UInt16 tem7 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tem7 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem8 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tem8 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem9 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tem9 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 tem10 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tem10 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem11 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tem11 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 tem12 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tem12 / 10.0, 2) - 273).ToString("F2"));

                        break;
                    }
                    break;
                #endregion
                #region 二级出厂
                // Three big-endian 16-bit values, each multiplied by 10, are assigned to the
                // SetValue property of SystemCfgs[5].Configs[0..2], so 0x01, 0xF4 (500) becomes
                // 5000. num is not checked, so any reply that parses ends in the success flash.
                case 0xA6://硬件采样参数				
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        UInt16 dis2 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = dis2 * 10;
                        UInt16 dis3 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dis3 * 10;
                        UInt16 dis4 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = dis4 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single 16-bit value goes unscaled into SystemCfgs[3].Configs[0]. As with A6,
                // num is not checked.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        UInt16 dis1 = (UInt16)((hex[len++] << 8) + (hex[len++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = dis1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Exactly three bytes give the CAN protocol, RS485 protocol and mode as raw byte
                // values; any other length sets all three to -1. The 0x62 reply writes the same
                // fields differently, as list positions with mode -2.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        if (hex.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = hex[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = hex[len++];
                            BmsInstance.ProtocolSetting.Mode = hex[len++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // A count byte is followed by that many CAN protocol serials, then a second count
                // byte by the RS485 serials. For bytes 2, 5, 7, 1, 3, the CAN list gains serials 5
                // and 7 and the RS485 list gains 3. Entries are appended and the lists are not
                // cleared here, so a repeated reply adds them again.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        byte can = hex[len++];
                        BmsInstance.CANProtocolNumber = can;
                        for (int i = 0; i < can; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(hex[len++]));
                        }
                        byte rs485 = hex[len++];
                        BmsInstance.RS485ProtocolNumber = rs485;
                        for (int i = 0; i < rs485; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(hex[len++]));
                        }
                    }
                    break;
                // Supplies names for serials already in a list. PACKCOMMAND[1] of 1 picks the
                // RS485 list and any other value the CAN list, and PACKCOMMAND[0] of 0 means ASCII
                // names. The count byte must equal PACKCOMMAND[2], otherwise the whole reply is
                // ignored. Each entry is a serial byte followed by a NUL-terminated name; an
                // unknown serial is skipped after its name is consumed.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        int len = 0;
                        byte can = hex[len++];

                        // isAsiic is read once per reply, so all names in one reply share the same
                        // decoding rule.
                        bool isAsiic = _rpack.PACKCOMMAND[0] == 0;
                        if (can == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocollist = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < can; i++)
                            {
                                byte protocolNumber = hex[len++];
                                string name = "";
                                if (isAsiic)
                                {
                                    // ASCII names are read one byte at a time until a NUL or the
                                    // end of the payload. The NUL is consumed, so len lands on the
                                    // next serial.
                                    while (len < hex.Length)
                                    {
                                        string subs = Encoding.ASCII.GetString(hex, len++, 1);
                                        if (subs == "\0")
                                        {
                                            break;
                                        }
                                        name += subs;
                                    }
                                }
                                else
                                {
                                    // For non-ASCII names, the raw bytes up to the NUL are
                                    // collected and the encoding is chosen from the first byte.
                                    // Hex text starting with E means a first byte from 0xE0 to
                                    // 0xEF and selects UTF-8; any other first byte, or an empty
                                    // name, selects GB2312.
                                    List<byte> temByts = new List<byte>();
                                    while (len < hex.Length)
                                    {
                                        byte val = hex[len++];
                                        if (val == 0)
                                        {
                                            break;
                                        }
                                        temByts.Add(val);
                                    }
                                    if (BitConverter.ToString(temByts.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(temByts.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(temByts.ToArray());
                                    }
                                }
                                // FirstOrDefault matches on ProtocolSerial, so the name goes to
                                // the first entry with that serial.
                                ProtocolItem protocolItem = protocollist.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                // Exactly two bytes give a CAN serial and then an RS485 serial. Each is turned
                // into its position in the matching list, so with CAN serials {5, 7}, a byte of 7
                // sets CanProtocol to 1. A serial not in the list leaves its field unchanged. Mode
                // becomes -2 in both branches, and any other length sets both protocols to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] his = _rpack.Bytes;
                        int hislen = 0;
                        if (his.Length == 2)
                        {
                            byte res = his[hislen++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == res)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte res1 = his[hislen++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == res1)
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
                #endregion
                #region 网络参数查询反馈
                #region 2Bytes握手
                // Network replies skip RestoreStatus; instead they reset TaskManager.communication
                // at index SerialConnectViewModel.SelectPack to 0 and set Analysed. A non-zero num
                // flashes the error. Otherwise byte 0 decides the outcome: 1 means data follows, 0
                // flashes ShowUnSup, and any other value flashes ShowErr.
                case 0x64://plc握手
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] hex = _rpack.Bytes;
                            int len = 0;
                            // hex[len++] moves len past the support byte even when it is not 1,
                            // which is why the other branches test hex[0] directly.
                            if (hex[len++] == 1)
                            {
                                // The connection state byte maps values 0–4 to resource texts; any
                                // other value shows the literal text Unknown.
                                byte connectText = hex[len++];
                                switch (connectText)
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
                                // Six bytes are copied and printed by BitConverter.ToString with
                                // the dashes removed, giving twelve uppercase hex digits.
                                byte[] macbyte = new byte[6];
                                Array.Copy(_rpack.Bytes, len, macbyte, 0, 6);
                                string macstr = BitConverter.ToString(macbyte).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macstr;
                                len += 6;
                                // Each remaining text field is a length byte followed by that many
                                // ASCII characters, with NUL and space removed. A length running
                                // past the payload makes GetString throw out of this method, after
                                // the communication counter was already reset.
                                byte num = hex[len++];
                                string des = Encoding.ASCII.GetString(_rpack.Bytes, len, num)?.Replace("\0", "")?.Replace(" ", "");

                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = des;
                                len += num;
                                byte num2 = hex[len++];
                                string des2 = Encoding.ASCII.GetString(_rpack.Bytes, len, num2)?.Replace("\0", "")?.Replace(" ", "");

                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = des2;
                                len += num2;
                                byte num3 = hex[len++];
                                // This byte is shown as a decimal number, not used as a length.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = num3.ToString();
                                byte num4 = hex[len++];
                                string des3 = Encoding.ASCII.GetString(_rpack.Bytes, len, num4)?.Replace("\0", "")?.Replace(" ", "");

                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = des3;
                                len += num4;
                                byte num5 = hex[len++];
                                string des4 = Encoding.ASCII.GetString(_rpack.Bytes, len, num5)?.Replace("\0", "")?.Replace(" ", "");

                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = des4;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (hex[0] == 0)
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
                    break;
                // Same support-byte rules as 0x64. A supported reply carries one length-prefixed
                // ASCII string for SystemCfgs[9].Configs[0].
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] hex = _rpack.Bytes;
                            int len = 0;
                            if (hex[len++] == 1)
                            {
                                byte num3 = hex[len++];
                                string der3 = Encoding.ASCII.GetString(_rpack.Bytes, len, num3)?.Replace("\0", "")?.Replace(" ", "");

                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = der3;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (hex[0] == 0)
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
                    break;
                // Status is byte 5 (0 accepted, 1 unsupported, anything else an error), and bytes
                // 3–4 hold a 16-bit sub-command. 0x0F03 only flashes success. 0x0F04 and 0x0F05
                // read byte 8 into SystemCfgs[10] and SystemCfgs[11]. An unknown sub-command
                // flashes the error.
                case 0x67://BT/WIFI名字返回
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {


                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] hex = _rpack.Bytes;
                            // All offsets are fixed, so this reply needs at least 6 bytes, and 9
                            // for the two sub-commands that read byte 8.
                            if (hex[5] == 0)
                            {
                                switch (hex[3] * 256 + hex[4])
                                {
                                    case 0x0f03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0f04:
                                        // A byte 8 of 65 is shown as "65 dbm*(-1)". Zero counts as
                                        // a failure, and the entry shows the BlueToothName and
                                        // HasErr texts instead.
                                        if (hex[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = hex[8] + " dbm*(-1)";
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
                                    case 0x0f05:
                                        // Same rule as 0x0F04, stored in SystemCfgs[11], with the
                                        // SSID text on failure.
                                        if (hex[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = hex[8] + " dbm*(-1)";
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
                            else if (hex[5] == 1)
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
                    break;
                // Byte 0 of 0 means external clock and any other value internal; byte 1 of 0 means
                // normal and any other value abnormal. Bytes 2–3 are a big-endian 16-bit operating
                // time shown as a decimal string, so 0x01, 0x2C shows 300.
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] hex = _rpack.Bytes;
                            int len = 0;
                            BmsInstance.MCUFreqClockType = hex[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = hex[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 operatingTime = (UInt16)(((hex[len++]) << 8) + ((hex[len++])));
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
                    break;
                #endregion
                #region dfu升级
                // The payload is checked only when num is 0, it is longer than 25 bytes and it
                // starts with 0xE5; then its first 25 bytes are compared with the fixed signBytes
                // sequence. A match flashes success and a mismatch flashes the error. Any other
                // reply shows nothing beyond RestoreStatus.
                case 0xFF://dfu升级
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] hex = _rpack.Bytes;
                            if (hex.Length > 25 && hex[0] == 0xE5)
                            {
                                byte[] signBytes = new byte[]
                                {
                                                0xE5,
                                                0xA4,
                                                0x8D,
                                                0xE4,
                                                0xBD,
                                                0x8D,
                                                0xE5,
                                                0xAF,
                                                0x84,
                                                0xE5,
                                                0xAD,
                                                0x98,
                                                0xE5,
                                                0x99,
                                                0xA8,
                                                0xE7,
                                                0x9A,
                                                0x84,
                                                0xE5,
                                                0x80,
                                                0xBC,
                                                0xE6,
                                                0x98,
                                                0xAF,
                                                0x3a
                                };
                                // SequenceEqual compares length and every byte in order, so the
                                // 25-byte prefix must match exactly.
                                var updateResult = hex.Take(25).SequenceEqual(signBytes);
                                if (updateResult)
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
                #endregion
                #region BLE独立参数
                // On num 0, the whole payload is decoded as ASCII into SystemCfgs[13].Configs[0];
                // unlike the other text replies, NUL and space characters are kept. This case has
                // no num 5 branch.
                case 0x52:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].SetStrValue = Encoding.ASCII.GetString(hex);
                        }
                        break;
                    }
                    break;
                // The write acknowledgements in the BLE region (0x53, 0x55, 0x57, 0x59, 0x5b)
                // share three outcomes. num 5 shows the ErrNotice5 notice on the UI thread, 0
                // flashes success, and any other value clears ShowExecuting and flashes the error.
                case 0x53:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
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
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                // The read replies 0x54, 0x56, 0x58 and 0x5a follow the same num rules. On success
                // they store a big-endian 16-bit value times 0.1 in SystemCfgs[13].Configs[1..4],
                // so 0x00, 0xFA (250) becomes 25.0. The bytes are combined with | rather than +,
                // which gives the same value because the two bytes do not overlap.
                case 0x54:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[1].SetValue = ((hex[0] << 8) | (hex[1])) * 0.1;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                case 0x55:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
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
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                // Same as 0x54, stored in Configs[2].
                case 0x56:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[2].SetValue = ((hex[0] << 8) | (hex[1])) * 0.1;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                case 0x57:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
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
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                // Same as 0x54, stored in Configs[3].
                case 0x58:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[3].SetValue = ((hex[0] << 8) | (hex[1])) * 0.1;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                case 0x59:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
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
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                // Same as 0x54, stored in Configs[4].
                case 0x5a:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
                            {
                                BmsInstance.SystemCfgs[13].Configs[4].SetValue = ((hex[0] << 8) | (hex[1])) * 0.1;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                case 0x5b:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 5)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                          {
                              Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5")
                        , ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3);
                          });
                        }
                        else
                        {
                            if (_rpack.num == 0)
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
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        break;
                    }
                    break;
                // Bits 0–3 of the first byte map to SystemCfgs[13].Configs[5..8]; a byte of 0x05
                // sets Configs[5] and Configs[7] true and the other two false. Higher bits are
                // ignored. A non-zero num skips the decode and flashes the error.
                case 0x5c:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        if (_rpack.num != 0)
                        {
                            //写失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[13].Configs[5].BValue = (hex[0] & 0x01) == 0x01;
                            BmsInstance.SystemCfgs[13].Configs[6].BValue = (hex[0] & 0x02) == 0x02;
                            BmsInstance.SystemCfgs[13].Configs[7].BValue = (hex[0] & 0x04) == 0x04;
                            BmsInstance.SystemCfgs[13].Configs[8].BValue = (hex[0] & 0x08) == 0x08;
                        }
                    }
                    break;
                #endregion
                // For any command not listed above, a payload with num 0 flashes success and any
                // other num flashes the error, each after RestoreStatus. A null payload does
                // nothing, and RestoreStatus is not called.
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
                    #endregion

            }
        }


    }

}
