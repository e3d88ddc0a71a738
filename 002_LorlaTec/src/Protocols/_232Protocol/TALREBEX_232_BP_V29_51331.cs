/*
 * Decodes one received RS-232 reply pack and applies it to the shared BMS view state, choosing
 * what to do by the pack's command byte. Each branch reads its payload from _rpack.Bytes with a
 * running byte index, takes 16-bit values high byte first, and writes scaled results into
 * BmsInstance collections such as MonitoringData, FormCfg1, FormCfg2, BmsCfgs and SystemCfgs. Most
 * branches call GlobalMaster.RestoreStatus, and many also raise a short-lived ShowSuccess, ShowErr
 * or ShowUnSup flag from a background task. The 0x44 branch reuses the cell and temperature lists
 * that 0x42 rebuilds, so its per-item alarms only apply after a matching 0x42 reply.
 */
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
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_51331 : RS232Protocal
    {

        /// <summary>
        /// Entry point for one decoded pack. A branch returns early only to skip the trailing
        /// break; failures in the 0x42 and 0x44 branches are counted through TaskManager.errIndex
        /// rather than thrown. Every write targets the pack selected by BmsInstance.SelectPack,
        /// which is treated as 1-based, so index SelectPack - 1 is used throughout.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatch is on cmd alone; num is used as a reply status byte where 0 means success
            // in most branches, and as a result code 0x09 in the 0x63 branch.
            switch (_rpack.cmd)
            {
                case 0x63://控制
                    // A num of 0x09 is treated as a failed control command and shows an error
                    // notice; any other num counts as success.
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it is marshalled to the dispatcher;
                        // CheckBeginInvokeOnUI runs the lambda at once when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(
                                GlobalMaster.GetStringResourceByKey("Toggle","Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised for one second on a thread-pool thread; the
                        // sleep blocks that pool thread, not the caller, so AnalyseData returns
                        // immediately.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;//toast WriteSuccess
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                        });
                    }
                    break;
                case 0x00://协议软件版本
                    // The protocol version is accepted only when at least 20 bytes arrived;
                    // shorter or missing payloads leave OldProtocol unchanged and skip
                    // RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded, not just 20 bytes, and every NUL and space
                        // is removed, so padding and inner spaces both vanish from the stored
                        // text.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://多组接收
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is passed on, which sizes the per-pack
                        // state; an empty array here throws IndexOutOfRangeException.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42: //模拟接收
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the analog payload for the pack address using InfoLen;
                        // a null first entry in packs means the length check inside it failed.
                        PACKAnalog pack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // On a parse failure the reply is dropped: an optional log line is
                        // written, the error counter is raised, and the break leaves the switch
                        // before RestoreStatus runs.
                        if (pack == null || pack.packs[0] == null)
                        {
                            //解析42命令失败
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)//写入错误日志文件
                                LogHelper.WriteLog(@"解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        double sum = 0;
                        // CurrentAdr is updated from the reply before any values are stored, so it
                        // reflects the address of the last 0x42 reply that parsed.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var item in pack.packs[0].SingleBatteryVoltages)
                        {
                            sum += item;
                        }
                        // The scalar values are written straight into the selected pack's slot,
                        // off the UI thread, while the list rebuilds below are queued on the
                        // dispatcher.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pack.packs[0].AllFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pack.packs[0].AllRemainingCapacity;

                        // The cell list is touched only when the pack reports at least one cell;
                        // with zero cells the previous list and extremes stay as they were.
                        if (pack.packs[0].BatteryNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When the list already has entries, each cell's previous Alarm
                                // and IsBalanced are captured by position so a refresh of voltages
                                // does not clear the flags that the 0x44 branch set.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> IsBalanceds = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarms.Add(item.Alarm);
                                        IsBalanceds.Add(item.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    // Old flags are reused only when the new cell count is not
                                    // larger than the old one; if it grows, for example from 15 to
                                    // 16, every cell gets a default alarm of 0 and IsBalanced
                                    // false until the next 0x44 reply.
                                    for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                    {
                                        // Cells are numbered from 1, so index 0 becomes cell 1,
                                        // matching the 1-based MaxSingleIndex and MinSingleIndex
                                        // below.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage
                                            (i + 1, pack.packs[0].SingleBatteryVoltages[i],
                                            (PACKData.AlarmEnum)(pack.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0),
                                            pack.packs[0].BatteryNum <= IsBalanceds.Count ? IsBalanceds[i] : false));
                                    }
                                }
                                else
                                {
                                    // First fill of an empty list uses the two-argument
                                    // constructor, leaving alarm and balance flags at whatever
                                    // defaults SingleBatteryVoltage gives them.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }
                            });
                            // Extremes are taken from the parsed array, not from the UI list, so
                            // they are ready even if the queued rebuild has not run yet.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Min();
                            // IndexOf returns the first match, so ties resolve to the lowest cell;
                            // with voltages 3300, 3350, 3350 the maximum 3350 is cell 2, the
                            // minimum 3300 is cell 1, and VoltageDifference is 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }

                        // Temperatures follow the same rebuild pattern; the last two readings are
                        // labelled as MOS and environment and the rest as numbered sensors.
                        if (pack.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Existing alarms are kept by position; unlike the cell branch,
                                // each index checks its own bound, so a longer list keeps the
                                // flags it has and defaults only the new entries.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        alarms.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                    {
                                        // With TemperatureNum 6, indices 0 to 3 become the header
                                        // plus 1 to 4, index 4 is the MOS entry and index 5 the
                                        // environment entry; with only one reading, that reading
                                        // is labelled as environment.
                                        if (i < (pack.packs[0].TemperatureNum - 2))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                        else if (i == (pack.packs[0].TemperatureNum - 2))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                        else if (i == (pack.packs[0].TemperatureNum - 1))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));

                                    }
                                }
                                else
                                {
                                    // First fill without prior alarms uses the two-argument
                                    // TemperatureInfo constructor with the same labelling and
                                    // scaling as above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < (pack.packs[0].TemperatureNum - 2))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        else if (i == (pack.packs[0].TemperatureNum - 2))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        else if (i == (pack.packs[0].TemperatureNum - 1))
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData is pointed at the selected slot after the scalar
                        // writes; the queued list rebuilds may still complete afterwards, updating
                        // the same object.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x44://告警命令
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing and applying the alarm reply sit in one try so that any
                            // index or parse exception drops this reply, logs it with the
                            // exception text and raises the error counter.
                            PACKAlarms packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A null first pack means PACKAlarms could not parse the payload; the
                            // reply is dropped before any state changes and before RestoreStatus.
                            if (packAlarm == null || packAlarm.packs[0] == null)
                            {
                                //解析44命令失败
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)//写入错误日志文件
                                    LogHelper.WriteLog(@"解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = packAlarm.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into one flag per cell,
                            // which the loop below indexes by cell position.
                            bool[] isbalance = BalancedStatus2Array(new byte[] { packAlarm.packs[0].EqualisationStates1, packAlarm.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when the count matches the list
                            // built by 0x42; if the counts differ, for example before the first
                            // 0x42 reply, cell alarms and balance flags are left as they are.
                            if (packAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarm.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isbalance[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are copied only when
                            // their count equals the number of temperature entries already shown.
                            if (packAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarm.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Single status bits are tested with masks: bit 0x80 of ProtectStates2
                            // marks full charge, and bits 0x01 and 0x02 of ProtectStates3 give the
                            // Bluetooth and Wi-Fi states.
                            BmsInstance.PackStates.FullyCharge = (packAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (packAlarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (packAlarm.packs[0].ProtectStates3 & 0x02) == 0x02;

                            // InstructionsStates carries the charge MOS at 0x02, discharge MOS at
                            // 0x04, heater at 0x80, AC input at 0x20 and limit at 0x01.
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarm.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (packAlarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarm.packs[0].InstructionsStates & 0x01) == 0x01;


                            // System lock is read from bit 0x40 of ControlStates, the same byte
                            // that holds the LED, limit and beep bits below.
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarm.packs[0].ControlStates & 0x40) == 0x40);

                            // Charge and discharge direction come from the sign of the current
                            // stored by the last 0x42 reply, not from this payload; a current of
                            // exactly zero sets both false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // The LED alarm and limit enables are inverted: a cleared bit 0x20 or
                            // 0x10 means enabled, so ControlStates 0x30 turns both off, while beep
                            // uses bit 0x01 directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarm.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((packAlarm.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarm.packs[0].ControlStates & 0x01) == 0x01);

                            // Fault, protection and warning texts are stored per pack, then the
                            // selected pack's texts are copied into the Current properties the
                            // view reads.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                GetFaultStr(packAlarm.packs[0].ErrStates, packAlarm.packs[0].ErrStates2);

                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(packAlarm.packs[0].ProtectStates1, packAlarm.packs[0].ProtectStates2,
                                       packAlarm.packs[0].InstructionsStates, packAlarm.packs[0].ProtectStates3);

                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(packAlarm.packs[0].AlarmStates1, packAlarm.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus acts as a one-shot: only the first 0x44 reply after it
                            // is set copies bit 0x08 of ControlStates, inverted, into the
                            // 0x99_0809 setting, then clears the flag.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((packAlarm.packs[0].ControlStates & 0x08) != 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//写入错误日志文件
                                LogHelper.WriteLog(@"解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                case 0xc1://软件版本
                    // The software version is always read from the first 20 bytes; a payload
                    // shorter than 20 bytes makes GetString throw.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0xc6://硬件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // is stored as PACESoftWareVersion; a 30-byte payload splits into 20 and
                        // 10, and fewer than 10 bytes gives a negative length and an exception.
                        int pacelen = _rpack.Bytes.Length - 10;
                        string pacestr = Encoding.ASCII.GetString(_rpack.Bytes, 0, pacelen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pacestr;
                        string hsstr = Encoding.ASCII.GetString(_rpack.Bytes, pacelen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hsstr;
                    }
                    break;
                case 0xc2://软件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen; with InfoLen 80 that gives 40
                        // characters, the first 20 going to BMSInfo and the other 20 to PACKInfo.
                        int infoLen = _rpack.InfoLen / 2;
                        byte[] Mes1 = new byte[20];
                        bool fg = false;
                        int Mes2Len = infoLen - 20;
                        // Math.Max keeps the second buffer length non-negative when fewer than 20
                        // characters arrive.
                        byte[] Mes2 = new byte[Math.Max(Mes2Len, 0)];
                        string Mes1s = string.Empty;
                        string Mes2s = string.Empty;
                        for (int i = 0; i < infoLen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken from a fresh ASCII decode of the full
                                // payload; the index i must stay below the decoded length or
                                // Substring throws.
                                string mes1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                Mes1s += mes1;
                            }
                            else
                            {
                                // fg records that at least one character beyond the first 20 was
                                // seen, so PACKInfo is only overwritten when the reply actually
                                // carries that part.
                                fg = true;
                                if ((i - 20) < Mes2Len)
                                {
                                    string mes2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    Mes2s += mes2;
                                }
                            }
                        }
                        Mes1s = (Mes1s??"").Replace("\0", "").Replace(" ", "");
                        if (fg)
                        {
                            Mes2s = (Mes2s??"").Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo =Mes2s;
                        }

                        BmsInstance.BMSInfo = Mes1s;
                    }
                    break;
                case 0xa1://LOG
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty record payload marks the end of the board log, so reading stops
                        // and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Each reply carries one log record, laid out as six date-time bytes,
                            // a cell count and cells, a temperature count and temperatures, four
                            // 16-bit values, five status bytes and an optional trailing byte.
                            byte[] records = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string dt = string.Empty;
                            // The first byte has 2000 added and the other parts are appended
                            // without zero padding, so a month byte of 3 gives "3" here whereas
                            // the 0xb1 branch writes "03".
                            dt += (records[index++] + 2000);
                            dt += "-";
                            dt += records[index++];
                            dt += "-";
                            dt += records[index++];
                            dt += " ";
                            dt += records[index++];
                            dt += ":";
                            dt += records[index++];
                            dt += ":";
                            dt += records[index++];
                            data.DataTime = dt;
                            // Index continues the numbering of rows already in BoardData, so the
                            // first record becomes row 1 and the next one row 2.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            var voltagesCount = records[index++];
                            for (int i = 0; i < voltagesCount; i++)
                            {
                                // Cell voltages are two bytes each, high byte first; the left
                                // operand is evaluated first in C#, so the first index++ reads the
                                // high byte.
                                data.SingleBMSVoltages.Add((records[index++] << 8) + records[index++]);
                            }

                            var temperaturesCount = records[index++];
                            for (int i = 0; i < temperaturesCount; i++)
                            {
                                // Each temperature has 2730 subtracted and is divided by 10.0, so
                                // a raw 3000 becomes 27.0.
                                var temperatures = ((((records[index++] << 8) + records[index++]) - 2730) / 10.0);
                                data.Temperatures.Add(temperatures);
                            }

                            // Current is cast to short before scaling so high values read as
                            // negative: 0xFF 0x9C is -100 and becomes -1.00, while 0x01 0xF4
                            // becomes 5.00.
                            data.Current = (short)((records[index++] << 8) + records[index++]) / 100.0;
                            data.TotalVoltage = ((records[index++] << 8) + records[index++]) / 1000.0;
                            // Both capacities are stored as the raw value times 10, so a raw 500
                            // becomes 5000.
                            data.RemainingCapacity = ((records[index++] << 8) + records[index++]) * 10;
                            data.FullCapacity = ((records[index++] << 8) + records[index++]) * 10;
                            // SOC is remaining over full times 100, rounded to a whole number and
                            // clamped to 0 to 100; remaining 4800 over full 5000 gives 96.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;



                            // The five bytes after the capacities are status bytes fed to the
                            // message helpers below; the locals are named by position rather than
                            // by meaning.
                            var adr = records[index++];
                            var and = records[index++];
                            var bms = records[index++];
                            var can = records[index++];
                            var chk = records[index++];
                            byte cmd = 0;
                            // The sixth status byte is optional; when the record ends here, 0 is
                            // passed in its place to GetProtectStr.
                            if (records.Count() >= (index + 1))
                            {
                                cmd = records[index++];
                            }

                            // Max and Min throw on an empty cell list; that exception lands in the
                            // catch below and stops the board log read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(bms, 0);
                            data.ProtectMsg = GetProtectStr(adr, and, cmd);
                            data.WarnningMsg = GetAlarmStr(can, chk);

                            // Until the record columns have been generated, a message tells the
                            // view how many cell and temperature columns to build for this record
                            // layout.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added on the UI thread because BoardData is bound to the
                            // view, and the scroll message follows so the new row is brought into
                            // view.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(data);

                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            }));
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }


                    break;
                case 0xb1://日期
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        string str = string.Empty;
                        // The device clock is formatted with two-digit padding for every part
                        // after the year, which has 2000 added to its byte.
                        str += (hexs[0] + 2000).ToString();
                        str += "-";
                        str += hexs[1].ToString("D2");
                        str += "-";
                        str += hexs[2].ToString("D2");
                        str += " ";
                        str += hexs[3].ToString("D2");
                        str += ":";
                        str += hexs[4].ToString("D2");
                        str += ":";
                        str += hexs[5].ToString("D2");
                        BmsInstance.BMSTime = str;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;//toast WriteSuccess
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                        });
                    }
                    break;
                case 0xd0://读取配置1 故障
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // For the configuration replies a non-zero num raises a two-second error
                        // toast and clears ShowExecuting, but the progress text is still advanced
                        // afterwards.
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Even opcodes of this group acknowledge writes and odd ones carry read
                        // data; the step label (n/15) follows the order of the configuration
                        // sequence, not the opcode order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(1/15)";
                    }
                    break;
                case 0xd1://读取配置1 故障
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(1/15)";
                        // The read data is one enable byte, three 16-bit thresholds high byte
                        // first, and one delay byte; parsing continues even when num signalled an
                        // error.
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg1[0].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        // Thresholds are divided by 1000 and shown with three decimals, so a raw
                        // 3400 becomes "3.400".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(vWarning1 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(vProtection1 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery1 / 1000.0, 3)).ToString("F3"));

                        byte vProtectionDelay1 = hexs[len++];
                        // The delay byte is multiplied by 100 for display, so a byte of 5 becomes
                        // "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((vProtectionDelay1 * 100).ToString());//保护延时/01s，
                    }
                    break;
                case 0xd2://读取配置1 故障
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(2/15)";
                    }
                    break;
                case 0xd3://读取配置1 故障
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(2/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The same layout as step 1 fills FormCfg1 entry 1.
                        BmsInstance.FormCfg1[1].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(vWarning2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtection2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(vProtection2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtectionRecovery2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery2 / 1000.0, 3)).ToString("F3"));

                        byte vProtectionDelay2 = hexs[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((vProtectionDelay2 * 100).ToString());//保护延时/01s，
                    }
                    break;
                case 0xd4://读取配置2 容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(4/15)";
                    }
                    break;
                case 0xd5://读取配置1 容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(4/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The same layout fills FormCfg1 entry 2, shown as step 4 in the sequence.
                        BmsInstance.FormCfg1[2].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(vWarning2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtection2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(vProtection2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtectionRecovery2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery2 / 1000.0, 3)).ToString("F3"));

                        byte vProtectionDelay2 = hexs[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((vProtectionDelay2 * 100).ToString());//保护延时/01s，
                    }
                    break;
                case 0xd6://读取配置1 AC输入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(3/15)";
                    }
                    break;
                case 0xd7://读取配置1 AC输入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(3/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The same layout fills FormCfg1 entry 3, shown as step 3 in the sequence.
                        BmsInstance.FormCfg1[3].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(vWarning2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtection2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(vProtection2 / 1000.0, 3)).ToString("F3"));

                        UInt16 vProtectionRecovery2 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery2 / 1000.0, 3)).ToString("F3"));

                        byte vProtectionDelay2 = hexs[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((vProtectionDelay2 * 100).ToString());//保护延时/01s，
                    }
                    break;
                case 0xd8://读取配置1 容量恢复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(5/15)";
                    }
                    break;
                case 0xd9://读取配置2 容量恢复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(5/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // This reply has no warning value: enable, then two raw 16-bit values and
                        // a delay byte go unscaled into BmsCfgs[0] configs 0 to 2, with the delay
                        // times 100.
                        BmsInstance.BmsCfgs[0].IsEnable = hexs[len++] != 0;
                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(vProtection);

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(vProtectionRecovery1);

                        byte vProtectionDelay = hexs[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(vProtectionDelay * 100); //保护延时/01s
                    }
                    break;
                case 0xda://读取配置1 容量恢复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(6/15)";
                    }
                    break;
                case 0xdb://读取配置2 容量恢复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(6/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = hexs[len++] != 0;
                        // The two values are read as signed 16-bit and stored as absolute values,
                        // so 0xFF 0x38, which is -200, is stored as 200.
                        Int16 vProtection = (Int16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(vProtection));

                        Int16 vProtectionRecovery1 = (Int16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(vProtectionRecovery1));

                        byte vProtectionDelay = hexs[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(vProtectionDelay * 100); //保护延时/01s
                    }
                    break;
                case 0xdc://读取配置1 温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(9/15)";
                    }
                    break;
                case 0xdd://读取配置1 温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(9/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // This reply fills two temperature rows, FormCfg2 entries 0 and 2, from
                        // one enable byte followed by six 16-bit values; entry 2 copies the enable
                        // flag of entry 0.
                        BmsInstance.FormCfg2[0].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        // Temperatures are divided by 10, rounded to two decimals and then have
                        // 273 subtracted, so a raw 3231 shows as "50.10"; this is the same offset
                        // as the 2730 and 0.1 form used for live readings.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(vWarning / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(vProtection / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 vWarning1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(vWarning1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(vProtection1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde://读取配置2 温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(10/15)";
                    }
                    break;
                case 0xdf://读取配置2 温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(10/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The same two-row layout fills FormCfg2 entries 1 and 3, with entry 3
                        // sharing the enable flag of entry 1.
                        BmsInstance.FormCfg2[1].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(vWarning / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(vProtection / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 vWarning1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(vWarning1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(vProtection1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2://读取配置1 电流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(7/15)";
                    }
                    break;
                case 0xe3://读取配置1 电流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(7/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // Only a signed 16-bit value and a delay byte arrive here; they fill
                        // BmsCfgs[2] configs 3 and 4, continuing the entry begun by the 0xdb
                        // reply.
                        Int16 vProtectionRecovery = (Int16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(vProtectionRecovery));

                        byte vProtectionDelayRecovery = hexs[len++];
                        // This delay is scaled by 25 rather than 100, so a byte of 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(vProtectionDelayRecovery * 25); //保护延时/01s
                    }
                    break;
                case 0xe4://读取配置2 环温
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(11/15)";
                    }
                    break;
                case 0xe5://读取配置2 环温
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(11/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // A single delay byte fills BmsCfgs[2] config 5, again scaled by 25; the
                        // index is not advanced because nothing follows.
                        byte vProtectionRecoveryDelay = hexs[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(vProtectionRecoveryDelay * 25); //保护延时/01s
                    }
                    break;
                case 0xa8://读取配置1 薄膜电阻
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(13/15)";
                    }
                    break;
                case 0xa0://读取配置1 薄膜电阻
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(13/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The first value is divided by 1000.0 and the second stored raw, filling
                        // BmsCfgs[3] configs 2 and 3; the 0xb6 reply fills configs 0 and 1 of the
                        // same entry.
                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(vProtection1 / 1000.0);

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(vProtectionRecovery1);
                    }
                    break;
                case 0xb5://读取配置1 SOC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(12/15)";
                    }
                    break;
                case 0xb6://读取配置2 SOC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(12/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // Same two-value layout as the 0xa0 reply: a raw 4200 becomes 4.2 in
                        // config 0, and the second value is stored unchanged in config 1.
                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(vProtection1 / 1000.0);

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(vProtectionRecovery1);
                    }
                    break;
                case 0xae://读取配置1 均衡
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(8/15)";
                    }
                    break;
                case 0xaf://读取配置2 均衡
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(8/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The balance start value is divided by 1000.0, the second value stays
                        // raw, and the final single byte is stored as is.
                        UInt16 vBalanceStart = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(vBalanceStart / 1000.0);

                        UInt16 vBalance = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(vBalance);

                        byte vBalanceSocStart = hexs[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(vBalanceSocStart);
                    }
                    break;
                case 0xe0://读取配置1 环温温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(14/15)";
                    }
                    break;
                case 0xe1://读取配置2 环温温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(14/15)";
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // One temperature row, FormCfg2 entry 4, using the same enable byte and
                        // divide-by-10-minus-273 scaling as the two-row replies.
                        BmsInstance.FormCfg2[4].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(vWarning / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(vProtection / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6://读取配置1 风扇温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // This is the last step of the sequence, so the executing indicator is
                        // cleared here whatever num says, and ReadStatu is emptied below.
                        BmsInstance.ShowExecuting = false;

                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;//预留
                    }
                    break;
                case 0xe7://读取配置2 风扇温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;//预留
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // FormCfg2 entry 6 is filled first and entry 5 second, the reverse of the
                        // other two-row replies, and entry 5 copies entry 6's enable flag.
                        BmsInstance.FormCfg2[6].IsEnable = hexs[len++] != 0;
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(vWarning / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(vProtection / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 vWarning1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(vWarning1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtection1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(vProtection1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 vProtectionRecovery1 = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(vProtectionRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6://读取配置1 环温容量衰减过温
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // Three 16-bit values, each multiplied by 10, are assigned to the SetValue
                        // property of SystemCfgs[5] configs 0 to 2; a raw 25 becomes 250.
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (vWarning * 10);

                        UInt16 vProtection = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (vProtection * 10);

                        UInt16 vProtectionRecovery = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (vProtectionRecovery * 10);

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // A single 16-bit value is stored unscaled in SystemCfgs[3] config 0,
                        // followed by a success toast.
                        UInt16 vWarning = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (vWarning);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                        });
                    }
                    break;
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // Exactly three bytes are expected, holding the CAN protocol, the RS485
                        // protocol and the mode; any other length sets all three to -1.
                        if (hexs.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = hexs[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = hexs[len++];
                            BmsInstance.ProtocolSetting.Mode = hexs[len++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // The payload is a count and that many serial bytes for CAN, then a count
                        // and serials for RS485; entries are appended to whatever the lists
                        // already hold.
                        byte canProtocolNum = hexs[len++];
                        BmsInstance.CANProtocolNumber = canProtocolNum;
                        for (int i = 0; i < canProtocolNum; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(hexs[len++]));

                        }

                        byte rs485ProtocolNumber = hexs[len++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                        for (int i = 0; i < rs485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(hexs[len++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        string res = string.Empty;
                        byte Num = hexs[len++];
                        // PACKCOMMAND holds values from the request this reply answers: element 0
                        // selects ASCII when it is 0 and UTF-8 otherwise, element 1 picks the
                        // list, and element 2 is the name count expected.
                        bool str = _rpack.PACKCOMMAND[0] == 0;//判断型号数量ascii或utf-8,ascii为true
                        // Names are applied only when the count in the reply matches the count
                        // that was requested; otherwise the whole reply is ignored.
                        if (Num == _rpack.PACKCOMMAND[2])
                        {
                            // A value of 1 in PACKCOMMAND[1] selects the RS485 list; any other
                            // value selects the CAN list.
                            var protocolItems = (_rpack.PACKCOMMAND[1] == 1) ?
                                BmsInstance.RS485ProtocolList :
                                BmsInstance.CANProtocolList;

                            for (int i = 0; i < Num; i++)
                            {
                                // Each entry is one serial byte followed by a name that ends at a
                                // zero byte or at the end of the payload.
                                byte protocolNumber = hexs[len++];
                                var protocolName = "";
                                if (str)
                                {
                                    while (len < hexs.Length)
                                    {
                                        var item = Encoding.ASCII.GetString(hexs, len++, 1);
                                        if (item == "\0") { break; };
                                        protocolName += item;
                                    }
                                }
                                else
                                {
                                    // In UTF-8 mode the name bytes are collected first and decoded
                                    // together, since one character can span several bytes.
                                    List<byte> cs = new List<byte>();
                                    while (len < hexs.Length)
                                    {
                                        var item = hexs[len++];
                                        if (item == 0) { break; };
                                        cs.Add(item);
                                    }
                                    string str1 = BitConverter.ToString(cs.ToArray()).Replace("-", "");
                                    protocolName = Encoding.UTF8.GetString(cs.ToArray());
                                }
                                // The name is attached to the first item with the same serial;
                                // serials not present in the list are skipped.
                                var protocolItem = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                    protocolItem.ProtocolName = protocolName;
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hexs = _rpack.Bytes;
                        int len = 0;
                        // Two bytes carry the active CAN and RS485 serials, which are translated
                        // into list positions; a serial not found in a list leaves that property
                        // unchanged.
                        if (hexs.Length == 2)
                        {
                            byte canProtocol = hexs[len++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i; break;
                                }
                            }
                            byte rs485Protocoll = hexs[len++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocoll)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i; break;
                                }
                            }

                            // Mode is set to -2 in both outcomes, which sets this reply apart from
                            // the 0xeb reply that uses -1 for an unreadable mode.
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
                case 0x64://读取数采当前状态
                    if (_rpack.Bytes != null)
                    {
                        // These status replies mark the link for the selected pack as established
                        // and the reply as handled instead of calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0x00;//接收成功，将建立连接标志
                        BootStrapper.Resolve<TaskManager>().Analysed = true;//接收成功，已解析完成
                        // A non-zero num shows an error toast and returns at once, so no payload
                        // byte is read.
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        else
                        {
                            byte[] hexs = _rpack.Bytes;
                            int len = 0;
                            //都是小数高字节在前
                            if (hexs[len++] == 0X01)
                            {
                                byte dataState = hexs[len++];//数据采集状态

                                // The state byte picks a localised label; values above 4 are shown
                                // as "Unknown".
                                switch (dataState)
                                {
                                    case 0x00:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline"); break;//离网 Offline
                                    case 0x01:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break;//配网
                                    case 0x02:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting"); break;//连接中
                                    case 0x03:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online"); break;//在线
                                    case 0x04:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound"); break;//未绑定
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown"; break;
                                }

                                // Six bytes are copied and shown as twelve hex digits without
                                // separators; len is advanced by hand because Array.Copy does not
                                // move it.
                                byte[] MAC = new byte[6];
                                Array.Copy(_rpack.Bytes, len, MAC, 0, 6);
                                String macstr = BitConverter.ToString(MAC).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = (macstr);
                                len += 6;

                                // The text fields that follow are each a length byte and that many
                                // ASCII bytes, with NUL and spaces removed.
                                var strlen = hexs[len++];
                                string str = Encoding.ASCII.GetString(_rpack.Bytes, len, strlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = (str);
                                len += strlen;

                                strlen = hexs[len++];
                                string str1 = Encoding.ASCII.GetString(_rpack.Bytes, len, strlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = (str1);
                                len += strlen;

                                // The signal byte is shown as its plain decimal value without
                                // scaling.
                                var dSig = hexs[len++];//数采信号强度

                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = (dSig).ToString();

                                strlen = hexs[len++];
                                string str2 = Encoding.ASCII.GetString(_rpack.Bytes, len, strlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = (str2);
                                len += strlen;

                                // The last field's length is not added to len because nothing is
                                // read after it.
                                strlen = hexs[len++];
                                string str3 = Encoding.ASCII.GetString(_rpack.Bytes, len, strlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = (str3);

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;//toast WriteSuccess
                                });
                            }
                            else if (hexs[0] == 0X00)//不支持该功能
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x66://读取数采当前状态
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0x00;//接收成功，将建立连接标志
                        BootStrapper.Resolve<TaskManager>().Analysed = true;//接收成功，已解析完成
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        else
                        {
                            byte[] hexs = _rpack.Bytes;
                            int len = 0;

                            if (hexs[len++] == 0X01)
                            {
                                // A single length-prefixed ASCII string fills SystemCfgs[9] config
                                // 0.
                                var dataTransLen = hexs[len++];

                                string str = Encoding.ASCII.GetString(_rpack.Bytes, len, (int)dataTransLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = str;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;//toast WriteSuccess
                                });
                            }
                            else if (hexs[0] == 0X00)//不支持该功能
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0x00;//接收成功，将建立连接标志
                        BootStrapper.Resolve<TaskManager>().Analysed = true;//接收成功，已解析完成
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        else
                        {
                            byte[] hexs = _rpack.Bytes;

                            // This reply keeps its status at byte 5, with 0 for success and 1 for
                            // unsupported, and a 16-bit sub-command in bytes 3 and 4, high byte
                            // first.
                            if (hexs[5] == 0x00)//正确
                            {
                                // 0x0F03 only confirms success; 0x0F04 and 0x0F05 carry a signal
                                // value at byte 8 for Bluetooth and SSID, and any other
                                // sub-command is shown as an error.
                                switch ((hexs[3] << 8) + hexs[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                                        });
                                        break;
                                    case 0x0F04://蓝牙信号强度
                                        // A signal byte of 0 is treated as an error; otherwise its
                                        // value is shown with the unit text, so 65 becomes "65
                                        // dbm*(-1)".
                                        if (hexs[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = (hexs[8] + " dbm*(-1)");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;//toast WriteSuccess
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;//toast
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0x0F05://SSID信号强度
                                        if (hexs[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = (hexs[8] + " dbm*(-1)");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;//toast WriteSuccess
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;//toast
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;//toast
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (hexs[5] == 0X01)//不支持该功能
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;//toast
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0x00;//接收成功，将建立连接标志
                        BootStrapper.Resolve<TaskManager>().Analysed = true;//接收成功，已解析完成
                        if (_rpack.num != 0)//若有错误
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        else
                        {
                            byte[] hexs = _rpack.Bytes;
                            int len = 0;
                            // Two flag bytes, where 0 selects the first label, are followed by a
                            // 16-bit hour count shown as a plain number.
                            BmsInstance.MCUFreqClockType = hexs[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = (hexs[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal"));
                            UInt16 hour = (UInt16)((hexs[len++] << 8) + hexs[len++]);
                            BmsInstance.InternalMCUOperatingTime = (hour.ToString());

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;//toast WriteSuccess
                            });
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a successful reply longer than 25 bytes that starts with 0xe5 is
                        // checked; any other payload updates nothing and shows no toast.
                        if (_rpack.num == 0)
                        {
                            byte[] hexs = _rpack.Bytes;
                            if (hexs.Length>25&&hexs[0]== 0xe5)
                            {
                                // The first 25 bytes are compared with a fixed byte sequence; a
                                // match shows success and any difference shows an error.
                                if (hexs.Take(25).SequenceEqual(new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a }))//复位寄存器值是：
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;//toast WriteSuccess
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;//toast WriteSuccess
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

                    // Commands without their own case are treated as plain acknowledgements: a
                    // non-zero num shows the error toast and any other value the success toast.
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
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;//toast WriteSuccess
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;//toast WriteSuccess
                        });
                    }
                    break;
            }
        }
    }
}
