using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_YW_V10 : RS232Protocal
    {        
        public override void AnalyseData(RecivePack _rpack)
        {
            var code = _rpack.cmd;
            switch (code)
            {
                // A 0x63 reply with num 9 is reported as a fault notice on the UI thread; any
                // other num flashes success.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            // The flash is a background task that sleeps 1 s and then clears the
                            // flag. Two flashes that overlap can end together, because the first
                            // task clears the flag that the second one set.
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #region 协议最开头内容 不共用
                case ProtocolStart + (int)READCMD.GetOldProtocol:
                    // A reply shorter than 20 bytes is ignored entirely, including RestoreStatus.
                    // Longer replies are decoded in full, with NULs and spaces removed.
                    if(_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }                        
                    break;
                #endregion
                #region 测试协议 不共用
                case ProtocolStart + (int)READCMD.IntialPackAmount:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the pack count. Receiving it resets the
                        // communication and timeout counters for the selected pack and marks the
                        // reply as analysed.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case ProtocolStart + (int)READCMD.ReadPackData: //42
                    if (_rpack.Bytes != null)
                    {
                        // Only the first decoded pack is used. If it is null, the frame is counted
                        // as an error below.
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            #region 校验总电压是否正确
                            double sum = 0;
                            // CurrentAdr is set before the voltage check, so it changes even when
                            // the frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double item in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // A frame is accepted only if the cell voltages add up to between 80 %
                            // and 120 % of the reported pack voltage. For example, with
                            // PackAllVoltage = 52000, any sum from 41600 to 62400 passes. Cell and
                            // pack values are in the same raw unit here, since both are divided by
                            // 1000 only when displayed. A rejected frame bumps errIndex and
                            // returns before RestoreStatus, so nothing from it reaches
                            // MonitoringData.
                            if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if(BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }                                    
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #endregion
                            #region 当前包数据
                            //当前包数据
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            // Current is in units of 0.01 and signed by direction, for example
                            // 1234 → 12.34.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            //汇流排数据
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = analog.packs[0].TotalCHGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = analog.packs[0].TotalDSGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeElectronic = analog.packs[0].TotalCHGEctronic;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeElectronic = analog.packs[0].TotalDSGEctronic;
                            #endregion
                            #region 单体
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The cell list is rebuilt from scratch on every 0x42 frame,
                                    // but alarm and balance flags arrive separately in the 0x44
                                    // frame. The old flags are therefore copied out first and
                                    // reapplied by position, so the display does not blink back to
                                    // "no alarm" between the two replies.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // not larger than the old one. Otherwise indexing
                                            // alarms[i] would run past the copy, so every cell
                                            // falls back to no alarm and not balanced until the
                                            // next 0x44 frame.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analog.packs[0].BatteryNum <= balances.Count ? balances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max, min, their positions and the spread are computed from the
                                // decoded array on this thread, not from the UI collection. So
                                // they do not depend on when the queued rebuild above actually
                                // runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when several cells
                                // share the extreme value the lowest-numbered cell is reported.
                                // The +1 makes the index 1-based to match the cell labels.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion
                            #region 温度
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // The last two temperature slots are always MOS and
                                        // environment, and all earlier slots are numbered cell
                                        // sensors. With TemperatureNum = 6, slots 0–3 become cell
                                        // 1–4, slot 4 is MOS and slot 5 is environment. Raw values
                                        // are in 0.1 K with a 2730 offset, for example 2980 →
                                        // (2980 − 2730) × 0.1 = 25.0.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // A sensor keeps its previous alarm only if that slot
                                            // existed in the old list; new slots start with no
                                            // alarm.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                //电池温度的个数
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), i >= alarms.Count() ? 0 : alarms[i]));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), i >= alarms.Count() ? 0 : alarms[i]));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), i >= alarms.Count() ? 0 : alarms[i]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                //电池温度的个数
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                        }
                                    }
                                });
                            }
                            #endregion
                            #region 当前包数据
                            // CurrentMonitoringData is pointed at the selected pack after the UI
                            // rebuilds have only been queued. Its SingleBatteries and Temperatures
                            // collections may therefore still change once the dispatcher runs
                            // them.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            #endregion
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }                                
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case ProtocolStart + (int)READCMD.ReadStateAlarmInfo: //44
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one flag per cell,
                                // and balance[i] is read with the same index as the cell alarms.
                                bool[] balance = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                #region 当前包数据
                                // Alarms are applied only when the alarm count equals the number
                                // of cells already shown. A 0x44 reply that arrives before the
                                // first 0x42, or while the cell count is changing, is silently
                                // skipped for cells and temperatures.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                    }
                                }
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                #endregion
                                #region 保护状态
                                // Each flag is one bit of a status byte from the alarm frame.
                                // Changing a mask changes which device state the UI shows.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;

                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);

                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                #endregion
                                #region 控制指示状态
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last accepted 0x42 frame, not from any bit in this
                                // alarm frame. A current of exactly zero sets neither flag.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // These two control bits are inverted: a set bit means the feature
                                // is disabled, so the value is negated before it is stored.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));

                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                                #endregion
                                #region 状态描述字符串
                                // Status strings are stored per pack (index SelectPack − 1) and
                                // then mirrored into the Current* properties that the view shows.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                #endregion
                                #region 默认提示音状态
                                // DefaultStatus makes this a one-shot step. Only the first alarm
                                // frame after it is set copies the inverted 0x08 control bit into
                                // the tone setting, and later frames leave the user's setting
                                // alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                #endregion
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }                                    
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }                                
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case ProtocolStart + (int)READCMD.MonitorProtocolVersion:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A fixed 20 bytes are decoded here, so the payload must hold at least
                        // that many.
                        var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;
                    }
                    break;
                case ProtocolStart + (int)READCMD.PackProtocolVersion:
                    if(_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes are the hardware version and everything before them is
                        // the software version. A payload shorter than 10 bytes makes datalen
                        // negative, and GetString then throws.
                        var datalen = _rpack.Bytes.Length - 10;
                        var scVersin = Encoding.ASCII.GetString(_rpack.Bytes, 0, datalen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = scVersin;

                        var hardVersion = Encoding.ASCII.GetString(_rpack.Bytes, datalen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVersion;
                    }
                    break;
                case ProtocolStart + (int)READCMD.PackProGrammerInfo:
                    if(_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to give the number of characters handled. The first 20
                        // characters form the BMS number and anything after them forms the pack
                        // number. For example, InfoLen = 80 gives 40 characters: 20 for the BMS
                        // number and 20 for the pack number.
                        int length = _rpack.InfoLen / 2;
                        var hasPackNo = false;
                        var packDataLength = length - 20;
                        string BmsNo = string.Empty;
                        string PackNo = string.Empty;

                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                string str1 = (Encoding.ASCII.GetString(_rpack.Bytes)).Substring(i, 1);
                                BmsNo = BmsNo + str1;
                            }
                            else
                            {
                                hasPackNo = true;
                                if (i - 20 < packDataLength)
                                {
                                    string str2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PackNo = PackNo + str2;
                                }
                            }
                        }
                        BmsNo = BmsNo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is overwritten only when the reply is longer than 20
                        // characters; a shorter reply leaves the previous pack number in place.
                        if (hasPackNo)
                        {
                            PackNo = PackNo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PackNo;
                        }
                        BmsInstance.BMSInfo = BmsNo;
                    }
                    break;
                #endregion
                #region 历史数据 不共用
                case (int)NewMonCmd.NewReadBoardHistoryData:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty record payload is how the end of the history is signalled: it
                        // stops board-record reading without adding a row.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] buffer = _rpack.Bytes;
                            SinglePackData hisdata = new SinglePackData();
                            hisdata.PackNo = 1;
                            int j = 0;
                            string timestring = string.Empty;
                            // The year byte is an offset from 2000. Unlike the clock reply below,
                            // month, day and time are not zero-padded, so single-digit fields
                            // appear as one digit.
                            timestring += buffer[j++] + 2000;
                            timestring += "-";
                            timestring += buffer[j++];
                            timestring += "-";
                            timestring += buffer[j++];

                            timestring += " ";

                            timestring += buffer[j++];
                            timestring += ":";
                            timestring += buffer[j++];
                            timestring += ":";
                            timestring += buffer[j++];

                            hisdata.DataTime = timestring;
                            // Index is 1-based and follows the number of rows already in
                            // BoardData.
                            hisdata.Index = BmsInstance.BoardData.Count() + 1;

                            byte vAmount = buffer[j++];
                            for (int i = 0; i < vAmount; i++)
                            {
                                // All multi-byte fields are big-endian 16-bit values, high byte
                                // first.
                                double value = (ushort)((buffer[j++] << 8) + buffer[j++]);
                                hisdata.SingleBMSVoltages.Add(value);
                            }
                            byte tAmount = buffer[j++];
                            for (int i = 0; i < tAmount; i++)
                            {
                                int value = (ushort)((buffer[j++] << 8) + buffer[j++]);
                                double temp = (value - 2730) / 10.0;
                                hisdata.Temperatures.Add(temp);
                            }
                            // Current is signed, in units of 0.01. For example, raw 0xFF9C = −100
                            // → −1.00.
                            hisdata.Current = ((short)((buffer[j++] << 8) + buffer[j++])) / 100.0;
                            hisdata.TotalVoltage = ((ushort)((buffer[j++] << 8) + buffer[j++])) / 1000.0;
                            // Both capacities are stored in units of 10, so raw 500 becomes 5000.
                            hisdata.RemainingCapacity = ((ushort)((buffer[j++] << 8) + buffer[j++])) * 10;
                            hisdata.FullCapacity = ((ushort)((buffer[j++] << 8) + buffer[j++])) * 10;

                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and clamped to 0–100. For example, 5000 / 10000 → 50.
                            double soc = Math.Round((hisdata.RemainingCapacity / hisdata.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            hisdata.SOC = soc;

                            // These five status bytes, plus the optional trailing one, feed the
                            // fault, protection and alarm strings below. If the payload stops
                            // before the last byte, it is treated as 0.
                            byte adr = buffer[j++];

                            byte and = buffer[j++];

                            byte bms = buffer[j++];
                            byte can = buffer[j++];

                            byte chk = buffer[j++];

                            byte cmd = 0;
                            if (buffer.Count() >= j + 1)
                            {
                                cmd = buffer[j++];
                            }

                            // Max and Min throw on an empty voltage list. The catch below then
                            // ends record reading instead of adding a row.
                            hisdata.SingleMaxVoltage = hisdata.SingleBMSVoltages.Max();
                            hisdata.SingleMinVoltage = hisdata.SingleBMSVoltages.Min();
                            hisdata.SingleVoltageDiff = hisdata.SingleMaxVoltage - hisdata.SingleMinVoltage;
                            hisdata.ErrMsg = GetFaultStr(bms, 0);
                            hisdata.ProtectMsg = GetProtectStr(adr, and, cmd, null);
                            hisdata.WarnningMsg = GetAlarmStr(can, chk);

                            // A message asks the view to size its record columns to this record's
                            // cell and temperature counts for as long as the flag stays false.
                            // This message must go out before the row is added.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            { // 尺寸动态化
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(hisdata.SingleBMSVoltages.Count(), hisdata.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added and the list scrolled on the UI thread, because
                            // BoardData is bound to the view.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(hisdata);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any malformed record, for example one too short for the counts it
                            // declares, ends board-record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case (int)NewMonCmd.NewReadBoardTime:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        string timestring = string.Empty;
                        // Here every field after the year is zero-padded to two digits. At least
                        // six bytes are required.
                        timestring += buffer[0] + 2000;
                        timestring += "-";
                        timestring += buffer[1].ToString("D2");
                        timestring += "-";
                        timestring += buffer[2].ToString("D2");

                        timestring += " ";

                        timestring += buffer[3].ToString("D2");
                        timestring += ":";
                        timestring += buffer[4].ToString("D2");
                        timestring += ":";
                        timestring += buffer[5].ToString("D2");

                        BmsInstance.BMSTime = timestring;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 设置参数 不共用
                #region 板级欠压保护 4_2
                case (int)NewSetCmd.SetValue4_2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num is a rejected write. The error flash is shown, but the
                        // progress text below still advances to this step.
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
                        // Progress text counts the 15 threshold steps. Steps are numbered by their
                        // place in the read/write sequence, not by command code: for example, 4_7
                        // is step 3 and 4_4 is step 5.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is parsed even when num is nonzero, so an error reply still
                        // overwrites the form with whatever bytes it carries.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Layout: an enable byte, then three big-endian thresholds in mV (warning,
                        // protect, recovery), then a delay byte in 100 ms units. For example,
                        // 0x0C80 = 3200 → "3.200" and delay 5 → "500".
                        BmsInstance.FormCfg1[0].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(value / 1000.0f, 3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(value / 1000.0f, 3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(value / 1000.0f, 3)).ToString("F3"));
                        var delay = buffer[i++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }                        
                    break;
                #endregion
                #region 板级过压保护 4_3
                case (int)NewSetCmd.SetValue4_3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }                       
                    break;
                case (int)NewReadCmd.ReadValue4_3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Same layout as the 4_2 reply, stored in form row 1.
                        BmsInstance.FormCfg1[1].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        byte delay = buffer[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }                        
                    break;
                #endregion
                #region 板级总压低保护 4_6
                case (int)NewSetCmd.SetValue4_6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Same layout as the 4_2 reply, stored in form row 2.
                        BmsInstance.FormCfg1[2].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        byte delay = buffer[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 交流充电保护值设置 4_5
                case (int)NewSetCmd.SetValue4_7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }                       
                    break;
                case (int)NewReadCmd.ReadValue4_7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Same layout as the 4_2 reply, stored in form row 3.
                        BmsInstance.FormCfg1[3].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(value / 1000.0f,3)).ToString("F3"));
                        byte delay = buffer[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                #endregion
                #region 板级充电限制配置 4_7
                case (int)NewSetCmd.SetValue4_4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Raw values are passed through unscaled; only the delay byte is
                        // multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);
                        var delay = buffer[i++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }                        
                    break;
                #endregion
                #region 放电过流保护 4_8
                case (int)NewSetCmd.SetValue4_8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = buffer[i++] != 0;
                        // Thresholds are signed on the wire, so Math.Abs stores the magnitude. For
                        // example, 0xFF38 = −200 → 200.
                        short value = (short)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        value = (short)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));
                        var delay = buffer[i++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }                        
                    break;
                #endregion
                #region 板级温度过高保护 4_A
                case (int)NewSetCmd.SetValue4_A:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_A:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Temperature thresholds are in 0.1 K: value / 10 − 273. For example, 3231
                        // → 323.1 − 273 = "50.10". Six thresholds follow a single enable byte.
                        BmsInstance.FormCfg2[0].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        //充电
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                    }                        
                    break;
                #endregion
                #region 板级温度过低保护 4_B
                case (int)NewSetCmd.SetValue4_B:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_B:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Same layout as the 4_A reply, filling rows 1 and 3.
                        BmsInstance.FormCfg2[1].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        //充电
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                    }
                    break;
                #endregion
                #region 板级漏电流保护 4_13
                case (int)NewSetCmd.SetValue4_13:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_13:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // This reply has no enable byte; it starts directly with a signed
                        // threshold. The delay is in units of 25, so 4 → 100.
                        short value = (short)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                        var delay = buffer[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }                        
                    break;
                #endregion
                #region 绝缘阻值保护 4_B3
                case (int)NewSetCmd.SetValue4_B3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_B3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // A single delay byte in units of 25, for example 8 → 200.
                        var delay = buffer[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                #endregion
                #region 主动均衡配置 4_A8
                case (int)NewSetCmd.SetValue4_A8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_A8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        // The first value is scaled by 1/1000, while the second is stored raw.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value / 1000.0);
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                    }                        
                    break;
                #endregion
                #region 总量设置 4_A5
                case (int)NewSetCmd.SetValue4_A5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_A5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        // The first value is scaled by 1/1000, while the second is stored raw.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)value / 1000.0f);
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                    }
                    break;
                #endregion
                #region 内阻配置 4_A4
                case (int)NewSetCmd.SetValue4_A4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_A4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        // Two 16-bit values, the first scaled by 1/1000, followed by one raw byte.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)value / 1000.0f);
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        byte t = buffer[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(t);
                    }
                    break;
                #endregion
                #region PACK温度过高(充放电和静置) 4_E0
                case (int)NewSetCmd.SetValue4_E0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_E0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Only three thresholds with one enable byte; the same 0.1 K scaling as
                        // 4_A.
                        BmsInstance.FormCfg2[4].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                    }                        
                    break;
                #endregion
                #region PACK温度过高(放电) 4_/E7
                case (int)NewSetCmd.SetValue4_E7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last step of the sequence, so it clears the executing
                        // indicator and the progress text instead of showing a step count.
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
                        // The progress text is cleared because this write is the final step.
                        BmsInstance.ReadStatu = string.Empty;
                    }                        
                    break;
                case (int)NewReadCmd.ReadValue4_E7:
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

                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // The first group fills row 6 and the second fills row 5, so the rows are
                        // in reverse order relative to the payload.
                        BmsInstance.FormCfg2[6].IsEnable = buffer[i++] != 0;
                        ushort value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        //充电
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                        value = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value / 10.0f,2) - 273.0f).ToString("F2"));
                    }
                    break;
                #endregion
                #region 读取SOC校正参数 6_13
                case (int)NewReadCmd.ReadSOCPramater:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        ushort x = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        // Each SOC correction value is stored in units of 10, for example raw 12 →
                        // 120.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = x * 10;
                        ushort y = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = y * 10;
                        ushort z = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = z * 10;

                        // Success is flashed only after all three values have been stored.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 读取SOH参数 6_14
                case (int)NewReadCmd.ReadSOHPramater:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        ushort x = (ushort)((buffer[i++] << 8) + buffer[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = x;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 读取励端协议配置参数和连接状态 B3
                case (int)NewReadCmd.ReadEnergyProtocol:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Exactly three bytes are required. Any other length sets all three
                        // settings to −1, which marks them as not read.
                        if (buffer.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = buffer[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = buffer[i++];
                            BmsInstance.ProtocolSetting.Mode = buffer[i++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                #region 读取BMS支持的所有协议 60
                case (int)NewReadCmd.ReadBMSAllProtocol:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        byte num = buffer[i++];
                        BmsInstance.CANProtocolNumber = num;
                        // Each count byte is followed by that many protocol serials. Items are
                        // appended to the existing lists, and nothing here clears them first.
                        for (int j = 0; j < num; j++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(buffer[i++]));
                        }
                        byte donum = buffer[i++];
                        BmsInstance.RS485ProtocolNumber = donum;
                        for (int j = 0; j < donum; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buffer[i++]));
                        }
                    }
                    break;
                #endregion
                #region 读取BMS支持的所有协议名称 61
                case (int)NewReadCmd.ReadBMSAllProtocolName:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        byte num = buffer[i++];
                        // PACKCOMMAND carries the request context: [0] selects the name encoding,
                        // [1] = 0x01 selects the RS485 list (anything else selects CAN), and [2]
                        // is the expected count. If the count does not match, the whole reply is
                        // ignored.
                        bool type = _rpack.PACKCOMMAND[0] == 0;//0表示ascii码 1表示utf8汉字
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int j = 0; j < num; j++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The final name may end at the buffer end instead of at a NUL.
                                byte pnum = buffer[i++];
                                string name = "";
                                if (type)
                                {
                                    while (i < buffer.Length)
                                    {
                                        string temp = Encoding.ASCII.GetString(buffer, i++, 1);
                                        if (@temp == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            name += temp;
                                        }
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (i < buffer.Length)
                                    {
                                        byte temp = buffer[i++];
                                        if (temp == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            bytes.Add(temp);
                                        }
                                    }
                                    var result = BitConverter.ToString(bytes.ToArray()).Replace("-", "");
                                    // A leading hex digit E means a UTF-8 three-byte lead byte, so
                                    // the name is decoded as UTF-8; otherwise it is decoded as
                                    // GB2312. An empty name gives an empty hex string and goes
                                    // through GB2312.
                                    if (result.StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }
                                // Names whose serial is not in the list read by the previous
                                // command are dropped.
                                var item = @list.FirstOrDefault(n => (n as ProtocolItem).ProtocolSerial == pnum);
                                if (item != null) item.ProtocolName = name;
                            }
                        }
                    }
                    break;
                #endregion
                #region 读取BMS选择的当前协议 62
                case (int)NewReadCmd.ReadBMSCurrentProtocolName:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] buffer = _rpack.Bytes;
                        int i = 0;
                        // Reported serials are turned into list positions, because the setting
                        // stores the selected index. A serial that is not found leaves the
                        // previous index unchanged. Mode −2 marks that this reply came from
                        // command 62 rather than B3.
                        if (buffer.Length == 2)
                        {
                            byte canp = buffer[i++];
                            for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                            {
                                if (BmsInstance.CANProtocolList[j].ProtocolSerial == canp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                    break;
                                }
                            }
                            byte rs485p = buffer[i++];
                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485p)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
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
                #region 读取远程连接状态
                case (int)NewReadCmd.RemoteConnectStateRead:
                    if (_rpack.Bytes != null)
                    {
                        // These replies reset the timeout counter and set Analysed directly, but
                        // never call RestoreStatus.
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
                            byte[] buffer = _rpack.Bytes;
                            int i = 0;
                            // The first byte is a support flag: 1 means data follows, 0 means
                            // remote is not supported, and anything else is an error.
                            var flag = buffer[i++];
                            if (flag == 1)
                            {
                                var status = buffer[i++];
                                switch (status)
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
                                // The six MAC bytes are shown as twelve hex digits with no
                                // separators.
                                byte[] data = new byte[6];
                                Array.Copy(_rpack.Bytes, i, data, 0, 6);
                                var mac = BitConverter.ToString(data).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                i += 6;
                                // IP, WiFi name, update address and key are each length-prefixed
                                // ASCII, so every length byte moves the cursor before the next
                                // field. The heartbeat is a single plain byte between them.
                                var ipLen = buffer[i++];
                                var ip = Encoding.ASCII.GetString(_rpack.Bytes, i, ipLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ip;
                                i += ipLen;
                                var wifiLen = buffer[i++];
                                var wifi = Encoding.ASCII.GetString(_rpack.Bytes, i, wifiLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifi;
                                i += wifiLen;
                                var heart = buffer[i++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = heart.ToString();
                                var updateLen = buffer[i++];
                                var update = Encoding.ASCII.GetString(_rpack.Bytes, i, updateLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = update;
                                i += updateLen;
                                var encryptLen = buffer[i++];
                                var encrypt = Encoding.ASCII.GetString(_rpack.Bytes, i, encryptLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = encrypt;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (flag == 0) //不支持远程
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
                    }
                    break;
                #endregion
                #region 读取远程工作模式参数
                case (int)NewReadCmd.RemoteConnectModeRead:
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
                            byte[] buffer = _rpack.Bytes;
                            int i = 0;
                            var flag = buffer[i++];
                            if (flag == 1)
                            {
                                // A single length-prefixed ASCII field; spaces and NULs are
                                // stripped.
                                var uartLen = buffer[i++];
                                var uart = Encoding.ASCII.GetString(_rpack.Bytes, i, uartLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = uart;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (flag == 0) //不支持远程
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
                    }
                    break;
                #endregion
                #region 读取MCU频率时钟类型及具体寄存器
                case (int)NewReadCmd.MCUFreqClockTypeRead:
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
                            byte[] buffer = _rpack.Bytes;
                            int i = 0;
                            // Byte 0 = 0 means external clock and byte 1 = 0 means normal. The
                            // running time that follows is a big-endian 16-bit value.
                            BmsInstance.MCUFreqClockType = buffer[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = buffer[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort bit = (ushort)((buffer[i++] << 8) + buffer[i++]);
                            BmsInstance.InternalMCUOperatingTime = bit.ToString();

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
                #endregion
                #region 绝缘自检

                case ProtocolStart + (int)NewReadCmd.InsulationSelfCheckState:
                    if (_rpack.Bytes != null)
                    {
                        // Only replies with a zero num are handled here. A nonzero num produces no
                        // feedback and does not call RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            if (buffer.Length == 0)
                            {
                                break;
                            }
                            var state = buffer[0];
                            switch (state)
                            {
                                #region 绝缘自检
                                case 4:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 5:
                                    // Each date and time field is a 16-bit big-endian value. They
                                    // are stored into configs 2–7 from second up to year, which is
                                    // the reverse of their payload order.
                                    ushort year = (ushort)((buffer[1] << 8) + buffer[2]);
                                    ushort month = (ushort)((buffer[3] << 8) + buffer[4]);
                                    ushort day = (ushort)((buffer[5] << 8) + buffer[6]);
                                    ushort hour = (ushort)((buffer[7] << 8) + buffer[8]);
                                    ushort minute = (ushort)((buffer[9] << 8) + buffer[10]);
                                    ushort second = (ushort)((buffer[11] << 8) + buffer[12]);
                                    ushort voltage = (ushort)((buffer[13] << 8) + buffer[14]);
                                    ushort insulationResistance = (ushort)((buffer[15] << 8) + buffer[16]);
                                    BmsInstance.SystemCfgs[10].Configs[0].SetValue = insulationResistance;//绝缘阻值
                                    BmsInstance.SystemCfgs[10].Configs[1].SetValue = voltage;//绝缘电压
                                    BmsInstance.SystemCfgs[10].Configs[2].SetValue = second;
                                    BmsInstance.SystemCfgs[10].Configs[3].SetValue = minute;
                                    BmsInstance.SystemCfgs[10].Configs[4].SetValue = hour;
                                    BmsInstance.SystemCfgs[10].Configs[5].SetValue = day;
                                    BmsInstance.SystemCfgs[10].Configs[6].SetValue = month;
                                    BmsInstance.SystemCfgs[10].Configs[7].SetValue = year;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0xe5:
                                    // The payload must be longer than 25 bytes, and its first 25
                                    // bytes are compared with the fixed sequence below. A match
                                    // shows success and a mismatch shows an error. A payload of 25
                                    // bytes or fewer shows nothing.
                                    if (buffer.Length > 25)
                                    {
                                        var detect = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                        if (buffer.Take(25).SequenceEqual(detect))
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
                                    break;
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                                #endregion
                            }
                        }
                    }
                    break;
                #endregion
                // Any command without its own case is treated as a plain acknowledgement: a
                // nonzero num flashes an error, and zero flashes success.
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

        /// <summary>
        /// Reply codes: the reply is handed over with the code of its request. Each is the code
        /// YW_PACE_232_BP_V10 handles the same reply under (same fields, same step of the 15-step
        /// read/write); 0x60/0x61/0x62 as the regions above say; 0x64, 0x66, 0x80 and 0xFF as this
        /// class's own requests and its siblings' handlers (HS001_PC_232_BP_UN_DATA_V32,
        /// BS_PACE_232_LS_V12) give them. NewReadCmd is used with and without ProtocolStart, so
        /// ProtocolStart is 0.
        /// </summary>
        private const int ProtocolStart = 0;

        private enum READCMD
        {
            GetOldProtocol = 0x00,
            ReadPackData = 0x42,
            ReadStateAlarmInfo = 0x44,
            IntialPackAmount = 0x90,
            MonitorProtocolVersion = 0xC1,
            PackProGrammerInfo = 0xC2,
            PackProtocolVersion = 0xC6,
        }

        private enum NewMonCmd
        {
            NewReadBoardHistoryData = 0xA1,
            NewReadBoardTime = 0xB1,
        }

        private enum NewSetCmd
        {
            SetValue4_2 = 0xD0,
            SetValue4_3 = 0xD2,
            SetValue4_6 = 0xD4,
            SetValue4_7 = 0xD6,
            SetValue4_4 = 0xD8,
            SetValue4_8 = 0xDA,
            SetValue4_A = 0xDC,
            SetValue4_B = 0xDE,
            SetValue4_E0 = 0xE0,
            SetValue4_13 = 0xE2,
            SetValue4_B3 = 0xE4,
            SetValue4_E7 = 0xE6,
            SetValue4_A8 = 0xA8,
            SetValue4_A4 = 0xAE,
            SetValue4_A5 = 0xB5,
        }

        private enum NewReadCmd
        {
            ReadValue4_2 = 0xD1,
            ReadValue4_3 = 0xD3,
            ReadValue4_6 = 0xD5,
            ReadValue4_7 = 0xD7,
            ReadValue4_4 = 0xD9,
            ReadValue4_8 = 0xDB,
            ReadValue4_A = 0xDD,
            ReadValue4_B = 0xDF,
            ReadValue4_E0 = 0xE1,
            ReadValue4_13 = 0xE3,
            ReadValue4_B3 = 0xE5,
            ReadValue4_E7 = 0xE7,
            ReadValue4_A8 = 0xA0,
            ReadValue4_A4 = 0xAF,
            ReadValue4_A5 = 0xB6,
            ReadSOCPramater = 0xA6,
            ReadSOHPramater = 0xED,
            ReadEnergyProtocol = 0xEB,
            ReadBMSAllProtocol = 0x60,
            ReadBMSAllProtocolName = 0x61,
            ReadBMSCurrentProtocolName = 0x62,
            RemoteConnectStateRead = 0x64,
            RemoteConnectModeRead = 0x66,
            MCUFreqClockTypeRead = 0x80,
            InsulationSelfCheckState = 0xFF,
        }
    }
}
