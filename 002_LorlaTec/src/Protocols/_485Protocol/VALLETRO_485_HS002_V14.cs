using Autofac;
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
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V14:RS485Protocal
    {
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case (byte)0X63:
                    // A num of 9 is treated as a failure and shows a notice. Any other value shows
                    // the success flag for one second.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(()=> {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"),ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    // The flag is set and cleared on a pool thread so the receive path is not held
                    // up for the one-second display.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case (byte)0X00://上位机版本信息
                    // Fewer than 20 bytes, or no bytes, leaves OldProtocol unchanged. NUL
                    // characters and spaces are removed from the whole buffer.
                    if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        break;
                    GlobalMaster.RestoreStatus();
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ","");
                    break;
                case (byte)0X90://Initialise
                    if (_rpack.Bytes != null)
                    {
                        // The first byte gives the pack count used to initialise. The counter for
                        // the selected pack is then cleared so the link counts as alive.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                case (byte)0X42://Analog
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            double tempsum = 0;
                            // CurrentAdr is set before the plausibility check. A rejected reply
                            // still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double d in analog.packs[0].SingleBatteryVoltages)
                                tempsum += d;

                            //判断数据合法性，单体电压之和与总电压偏差过大时丢弃
                            if(tempsum < (analog.packs[0].PackAllVoltage * (0.8)) || tempsum > (analog.packs[0].PackAllVoltage * (1.2)))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage.ToString() + "单体电压:" + tempsum.ToString() + ",丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // SelectPack is 1-based, so the slot used is SelectPack - 1. Voltages
                            // are sent in thousandths and currents in hundredths: 52000 gives 52.0
                            // and -1500 gives -15.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is rebuilt on the UI thread. The max/min
                                // values below are worked out on the calling thread from the
                                // decoded array, not from this collection, so they do not wait for
                                // the rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    // Alarm and balance flags are filled in by 0x44, not by this
                                    // reply. They are captured before clearing and put back by
                                    // position. If the new cell count is larger than the old one,
                                    // every cell falls back to no alarm and not balanced.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> packstates = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanceStates = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {

                                            packstates.Add(item.Alarm);
                                            balanceStates.Add(item.IsBalanced);

                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                                Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum <= packstates.Count ? packstates[i] : 0, analog.packs[0].BatteryNum <= balanceStates.Count ? balanceStates[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                                Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i]));
                                        }

                                    }
                                });
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                // IndexOf returns the first matching cell, so with equal readings
                                // the lowest-numbered cell is reported. The +1 makes the index
                                // 1-based to match the cell numbers.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The voltage difference is taken from the same max and min, in
                                // the raw units of the cell array.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // As with the cells, temperature alarms come from 0x44 and
                                        // are put back by position. Positions beyond the old count
                                        // get the default alarm value.
                                        ObservableCollection<PACKData.AlarmEnum> temppackstates = new ObservableCollection<PACKData.AlarmEnum>();
                                      
                                        foreach (Model.Monitoring.TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {

                                            temppackstates.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two channels are always treated as MOS and
                                            // then environment. For example, TemperatureNum 6
                                            // gives sensors 1–4, then MOS, then ENV. Values are
                                            // tenths of a kelvin with an offset of 2730, so 2981
                                            // gives (2981 - 2730) * 0.1 = 25.1.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temppackstates.Count() ? temppackstates[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temppackstates.Count() ? temppackstates[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temppackstates.Count() ? temppackstates[i] : 0));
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
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }


                                });


                            }

                            // CurrentMonitoringData is pointed at the slot only after every scalar
                            // field has been written. The collection rebuilds queued to the UI
                            // thread may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // This is reached when the decoder returns no first pack, for example
                            // when the length does not fit.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case (byte)0X44://Alarms
                    if (_rpack.Bytes != null)
                    {

                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);


                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            bool[] IsBalance = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            if (alarms.packs[0].SingleBatteryAlarms != null)
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = IsBalance[i];
                                    }
                                }




                            if (alarms.packs[0].TemperatureAlarms != null)
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }


                            // Bit 7 of ProtectStates2 marks full charge. The instruction bits are:
                            // bit0 limit, bit1 charge MOS, bit2 discharge MOS, bit5 AC in, bit7
                            // heater.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0X80) == 0X80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0X02) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0X04) == 4);
                            BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & 0X80) == 0X80;
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0X20) == 0X20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0X01) == 1;

                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ErrStates2 & 0X40) == 0X40);
                            // Charge and discharge direction comes from the sign of the current
                            // stored by the last 0x42, not from this reply. A current of zero sets
                            // both to false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // Control bits 5 and 4 are inverted, so a set bit means LED alarm or
                            // limiting is disabled. Bit 0 is direct, so a set bit means the beep
                            // is enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 1 << 5) == 1 << 5));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 1 << 4) == 1 << 4));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);

                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].ProtectStates3, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);


                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            if (DefaultStatus)
                            {

                                // Control bit 3 is inverted into this setting. The DefaultStatus
                                // check means it is copied only on the first alarm reply after the
                                // flag is raised, so later user changes are not overwritten.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 1 << 3) == 1 << 3);//数据加载后设置预充false和summary同步
                                DefaultStatus = false;

                            }


                            // The communication and timeout counters are reset only at the end of
                            // a full decode. A thrown exception skips the reset and counts toward
                            // errIndex instead.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//在最后一步重置接收超时次数
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;

                        }

                    }
                    break;
                case (byte)0XC1://Software version
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A fixed 20-byte field is read, with NULs and spaces removed.
                        string SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ","");
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }
                    break;
                case (byte)0XC6://hardware version  and pace
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes are the hardware version and everything before them is
                        // the PACE version. For example, 30 bytes split into bytes 0–19 and bytes
                        // 20–29.
                        int len = _rpack.Bytes.Length - 10;
                        string PACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = PACESoftWareVersion;
                        string HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = HardwareVersion;
                    }
                    break;
                case (byte)0XC2://BMSInfo及PACKInfo
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. The first 20 characters are BMS
                        // info and the rest are PACK info. For example, InfoLen 80 gives 40
                        // characters, split 20 and 20. With 20 or fewer characters, PACKInfo is
                        // left unchanged.
                        int count = _rpack.InfoLen / 2;
                        var bmsInfo = new byte[20];
                        bool isPackInfo = false;
                        int packinfocount = count - 20;
                        var packInfo = new byte[Math.Max(packinfocount, 0)];
                        string bmsstrInfo = string.Empty;
                        string packstrinfo = string.Empty;
                        for (int i = 0; i < count; i++)
                        {
                            if (i <= 19)
                            {
                                var v = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsstrInfo = bmsstrInfo + v;

                            }
                            else
                            {
                                isPackInfo = true;
                                if (i - 20 < packinfocount)
                                {
                                    var v = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstrinfo = packstrinfo + v;
                                }

                            }
                        }
                        bmsstrInfo = bmsstrInfo.Replace("\0", "").Replace(" ", "");
                        if (isPackInfo)
                        {
                            packstrinfo = packstrinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstrinfo;
                        }
                        BmsInstance.BMSInfo = bmsstrInfo;
                    }
                    break;
                case (byte)0XA1://记录读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the records, so reading stops and
                        // nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }


                        try
                        {
                            var bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            var index = 0;
                            string date = string.Empty;
                            // The year byte is an offset from 2000. Unlike 0xB1, month, day and
                            // time are not zero-padded here.
                            date += bytes[index++] + 2000;
                            date += '-';
                            date += bytes[index++];
                            date += '-';
                            date += bytes[index++];
                            date += ' ';
                            date += bytes[index++];
                            date += ':';
                            date += bytes[index++];
                            date += ':';
                            date += bytes[index++];
                            data.DataTime = date;
                            // The row number is taken from the count before the add is queued.
                            // Rows stay sequential only while each add finishes before the next
                            // record is decoded.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电压
                            {
                                var count = bytes[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    // Cell voltages are a count byte followed by that many
                                    // big-endian 16-bit values. Temperatures below use the same
                                    // layout, in tenths of a kelvin with an offset of 2730.
                                    data.SingleBMSVoltages.Add((ushort)(bytes[index++] * 256 + bytes[index++]));
                                }
                            }
                            //温度
                            {
                                var count = bytes[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    var v = (double)((ushort)(bytes[index++] * 256 + bytes[index++]) - 2730) / 10;
                                    data.Temperatures.Add(v);
                                }
                            }
                            //电流
                            data.Current = (short)(bytes[index++] * 256 + bytes[index++]) / 100.0;
                            //总电压
                            data.TotalVoltage = (ushort)(bytes[index++] * 256 + bytes[index++]) / 1000.0;
                            //容量
                            data.RemainingCapacity = (ushort)(bytes[index++] * 256 + bytes[index++]) * 10;
                            data.FullCapacity = (ushort)(bytes[index++] * 256 + bytes[index++]) * 10;

                            // SOC is remaining divided by full, times 100, rounded and clamped to
                            // 0–100.
                            var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.0, 0);
                            if (soc > 100.0)
                                soc = 100.0;
                            if (soc < 0.0)
                                soc = 0.0;
                            data.SOC = soc;

                            // These five bytes are read in this order. They are then passed on as
                            // fault, protection and warning inputs below, so their position in the
                            // record matters more than their names.
                            var adr = bytes[index++];
                            var can = bytes[index++];
                            var bms = bytes[index++];
                            var alarm = bytes[index++];
                            var chk = bytes[index++];

                            // The trailing fields are optional. Each is read only if bytes remain
                            // and otherwise stays 0. Two reserved bytes are skipped between cmd
                            // and end.
                            var cmd = (byte)0;
                            if (bytes.Count() >= index + 1)
                                cmd = bytes[index++];

                            index += 2;//预留2字节

                            var end = (byte)0;
                            if (bytes.Count() >= index + 1)
                                end = bytes[index++];
                            var fan = (byte)0;
                            if (bytes.Count() >= index + 1)
                                fan = bytes[index++];
                            var rec = (byte)0;
                            if (bytes.Count() >= index + 1)
                                rec = bytes[index++];
                            var get = (byte)0;
                            if (bytes.Count() >= index + 1)
                                get = bytes[index++];

                            // An empty cell list makes Max throw. The catch below then stops
                            // record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            // The pairings are: bms with end for faults; adr, can, fan and cmd for
                            // protection; alarm with chk for warnings; rec with get for the record
                            // reason.
                            data.ErrMsg = GetFaultStr(bms, end);
                            data.ProtectMsg = GetProtectStr(adr, can, fan, cmd);
                            data.WarnningMsg = GetAlarmStr(alarm, chk);
                            //记录状态
                            data.RecordReason = GetStatusStr(rec, get);


                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // Grid columns are sized from this record's cell and temperature
                                // counts while the flag is still false.
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");

                            }
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decode failure, such as a short record, stops the record reading
                            // loop rather than skipping the record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case (byte)0XB1://BMSTime
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        string date = string.Empty;
                        date += bytes[0] + 2000;
                        date += '-';
                        // Month, day and time are padded to two digits here.
                        date += bytes[1].ToString("D2");
                        date += '-';
                        date += bytes[2].ToString("D2");
                        date += ' ';
                        date += bytes[3].ToString("D2");
                        date += ':';
                        date += bytes[4].ToString("D2");
                        date += ':';
                        date += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = date;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case (byte)0XD0://write tem and v static
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Parameter write and read acknowledgements show the error flag for 2
                        // seconds when num is non-zero. The progress text still moves on either
                        // way.
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        // The step number follows the write/read sequence, not the order of the
                        // opcodes. For example, 0xD4 is step 4 and 0xD6 is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case (byte)0XD1://read 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] == 0 ? false : true;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((v1 / 1000.0), 3).ToString("F3"));
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((v2 / 1000.0), 3).ToString("F3"));
                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((v3 / 1000.0), 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());





                    }
                    break;
                case (byte)0XD2://write tem and v avg
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case (byte)0XD3://read avg
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] == 0 ? false : true;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((v1 / 1000.0), 3).ToString("F3"));
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((v2 / 1000.0), 3).ToString("F3"));
                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((v3 / 1000.0), 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());





                    }
                    break;
                case (byte)0XD4://write tem and v avg0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

                    }
                    break;
                case (byte)0XD5://read avg0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] == 0 ? false : true;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((v1 / 1000.0), 3).ToString("F3"));



                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((v2 / 1000.0), 3).ToString("F3"));

                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((v3 / 1000.0), 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                case (byte)0XD6://write tem and v avg1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case (byte)0XD7://read avg1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] == 0 ? false : true;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((v1 / 1000.0), 3).ToString("F3"));
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((v2 / 1000.0), 3).ToString("F3"));
                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((v3 / 1000.0), 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                case (byte)0XD8://write tem and v diff
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case (byte)0XD9://read diff
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The differential values are passed through unscaled. Only the delay is
                        // multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] == 0 ? false : true;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(v1);


                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(v2);


                        var delay = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);


                    }
                    break;
                case (byte)0XDA://write discharge current
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case (byte)0XDB://read discharge current
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] == 0 ? false : true;
                        // The currents are read as signed and stored as magnitudes. For example,
                        // 0xFF9C is -100 and is stored as 100.
                        var v1 = (short)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(v1));
                        var v2 = (short)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(v2));
                        var delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case (byte)0XDC://write tem and ccl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case (byte)0XDD://read ccl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;

                        //温度
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] == 0 ? false : true;
                        var v11 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(v11 / 10.0, 2) - 273).ToString("F2"));
                        var v12 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(v12 / 10.0, 2) - 273).ToString("F2"));
                        var v13 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(v13 / 10.0, 2) - 273).ToString("F2"));

                        //充电温度与放电温度参数一致
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var v21 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(v21 / 10.0, 2) - 273).ToString("F2"));
                        var v22 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(v22 / 10.0, 2) - 273).ToString("F2"));
                        var v23 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(v23 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XDE://write tem and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case (byte)0XDF://read dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;

                        //温度
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] == 0 ? false : true;
                        var v11 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(v11 / 10.0, 2) - 273).ToString("F2"));
                        var v12 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(v12 / 10.0, 2) - 273).ToString("F2"));
                        var v13 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(v13 / 10.0, 2) - 273).ToString("F2"));

                        //充电温度与放电温度参数一致
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var v21 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(v21 / 10.0, 2) - 273).ToString("F2"));
                        var v22 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(v22 / 10.0, 2) - 273).ToString("F2"));
                        var v23 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(v23 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XE2://write tem and cpc
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case (byte)0XE3://read cpc
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = (short)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(v1));

                        // This single byte is scaled by 25. For example, 4 gives 100.
                        var v2 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(v2 * 25);

                    }
                    break;
                case (byte)0XE4://write dis recovery and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case (byte)0XE5://read dis recovery and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Only the first byte is used, scaled by 25.
                        var v1 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(v1 * 25);
                    }
                    break;
                case (byte)0XA8://write overtemperature
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case (byte)0XA0://read overtemperature
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        // The first value is in thousandths and the second is passed through
                        // unchanged. 0xB6 below uses the same layout for Configs 0 and 1.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(v1 / 1000.0);
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(v2);

                    }
                    break;
                case (byte)0XB5://write over dcv
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case (byte)0XB6://read overdcv
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(v1 / 1000.0);
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(v2);

                    }
                    break;
                case (byte)0XAE://write Cb
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case (byte)0XAF://read Cb
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(v1 / 1000.0);
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(v2);
                        // Bytes 5 and 6 are stored as they are, without scaling.
                        var v3 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(v3);
                        var v4 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(v4);

                    }
                    break;
                case (byte)0XE0://OVER TEMPERATURE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case (byte)0XE1://OVER TEMPERATURE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] == 0 ? false : true;
                        var v11 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(v11 / 10.0, 2) - 273).ToString("F2"));
                        var v12 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(v12 / 10.0, 2) - 273).ToString("F2"));
                        var v13 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(v13 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XE6://OVER TEMPERATURE         
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last step, so the executing indicator and progress text are
                        // cleared here whatever num is.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case (byte)0XE7://低温加热
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {


                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;

                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Index 6 is filled first, then index 5. The second triple shares the
                        // first triple's enable byte.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] == 0 ? false : true;
                        var v11 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(v11 / 10.0, 2) - 273).ToString("F2"));
                        var v12 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(v12 / 10.0, 2) - 273).ToString("F2"));
                        var v13 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(v13 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var v11_2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(v11_2 / 10.0, 2) - 273).ToString("F2"));
                        var v12_2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(v12_2 / 10.0, 2) - 273).ToString("F2"));
                        var v13_2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(v13_2 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XA6://read systemlimit
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Three big-endian 16-bit values, each multiplied by 10.
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (v1 * 10);
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (v2 * 10);
                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (v3 * 10);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XED://SOH
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (v1);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;

                case (byte)0XF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Layout: two single bytes, two 16-bit values multiplied by 10, then an
                        // enable byte where only 1 counts as true.
                        var v1 = bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = (v1);
                        var v2 = bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = (v2);
                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = (v3 * 10);
                        var v4 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = (v4 * 10);
                        var v5 = bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[0].BValue = (v5 == 1);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // A big-endian 32-bit value. A top byte of 0x80 or more gives a negative
                        // int.
                        int val = bytes[index++] << 24
                                  | bytes[index++] << 16
                                  | bytes[index++] << 8
                                  | bytes[index++];
                        BmsInstance.SystemCfgs[9].Configs[0].SetValue = ((int)val);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XF5://other
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var v1 = bytes[index++];
                        BmsInstance.SystemCfgs[10].Configs[0].BValue = (v1 == 1);

                        // Tenths of a kelvin minus 273, rounded to 2 places. For example, 2981
                        // gives 25.1.
                        var v2 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[10].Configs[1].SetValue = (Math.Round(v2 / 10.0, 2) - 273);

                        var v3 = (ushort)(bytes[index++] * 256 + bytes[index++]);
                        BmsInstance.SystemCfgs[10].Configs[2].SetValue = (Math.Round(v3 / 10.0, 2) - 273);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Exactly three bytes are expected: CAN, RS485 and mode, each as the raw
                        // byte value. Any other length sets all three to -1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                case (byte)0X60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //canCount
                        var protocolCount = bytes[index++];
                        BmsInstance.CANProtocolNumber = protocolCount;
                        // Entries are appended to the existing list and are never cleared here. A
                        // second 0x60 reply therefore adds the same serials again.
                        for (int i = 0; i < protocolCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        //rs485Count
                        var protocolCount1 = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = protocolCount1;
                        for (int i = 0; i < protocolCount1; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }

                    break;
                case (byte)0X61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var names = string.Empty;
                        var protoclSum = bytes[index++];
                        // PACKCOMMAND[0] chooses how names are read. When it is 0, each name is
                        // read one byte at a time as ASCII up to the first NUL. Otherwise the raw
                        // bytes are collected and an encoding is chosen for them below.
                        var isutf = _rpack.PACKCOMMAND[0] == 0;
                        // The whole reply is applied only when its leading count equals
                        // PACKCOMMAND[2]. On a mismatch nothing is updated, not even partially.
                        if (protoclSum == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] == 1 selects the RS485 list. Any other value updates
                            // the CAN list.
                            ObservableCollection<ProtocolItem> tempProtocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protoclSum; i++)
                            {
                                var protocolNumber = bytes[index++];
                                string protocolName = "";

                                if (isutf)
                                {
                                    // Both loops also stop at the end of the buffer. A last name
                                    // without a terminating NUL still takes the bytes that remain.
                                    while (index < bytes.Length)
                                    {
                                        var str = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (str == "\0")
                                            break;
                                        protocolName += str;
                                    }

                                }
                                else
                                {
                                    List<byte> data = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        var temp = bytes[index++];
                                        if (temp == 0)
                                            break;
                                        data.Add(temp);
                                    }
                                    //E开头为UTF8
                                    if (BitConverter.ToString(data.ToArray()).Replace("-","").StartsWith("E"))
                                        protocolName = Encoding.UTF8.GetString(data.ToArray());
                                    else
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(data.ToArray());

                                }

                                // A name is stored only on an item whose serial is already in the
                                // list, which the 0x60 reply fills. Names for unknown serials are
                                // read past so the index stays aligned, and then dropped.
                                var get = tempProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (get != null)
                                    get.ProtocolName = protocolName;
                            }


                        }

                    }
                    break;
                case (byte)0X62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Exactly two bytes are expected, a CAN serial then an RS485 serial. Any
                        // other length resets both selections to -1 but still marks the source as
                        // -2.
                        if (bytes.Length == 2)
                        {
                            var v1 = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == v1)
                                {
                                    // Unlike 0xEB, this stores the position in the list, not the
                                    // raw protocol serial. If no item has that serial, the
                                    // previous CanProtocol value stays unchanged.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var v2 = bytes[index++];
                            for (int k = 0; k < BmsInstance.RS485ProtocolList.Count(); k++)
                            {
                                // The same lookup by position applies to RS485. An unmatched
                                // serial leaves RS485Protocol as it was.
                                if (BmsInstance.RS485ProtocolList[k].ProtocolSerial == v2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = k;
                                    break;
                                }
                            }
                            // A Mode of -2 tells consumers the values came from this reply. 0xEB
                            // writes a device mode or -1 instead.
                            BmsInstance.ProtocolSetting.Mode = -2;//用来区分C2来源
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;//用来区分C2来源
                        }
                    }
                    break;
                case (byte)0X43:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var moduleNum = bytes[index++];

                        BmsInstance.SummaryData.ModuleNum = moduleNum;

                        // The pack list is rebuilt the first time a summary arrives and again
                        // whenever the reported module count differs from PACKNum. Otherwise it is
                        // left alone.
                        if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != moduleNum)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(moduleNum);

                        }

                        //系统总压
                        var sysVoltage = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.SystemVoltage = sysVoltage;
                        //系统总流
                        var sysCurrent = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SummaryData.SystemCurrent = sysCurrent/100.0;
                        //系统总剩余电量
                        var sysRemainCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SummaryData.SystemRemainCapacity = sysRemainCapacity*10 ;
                        var sysFullyCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SummaryData.SystemFullyCapacity = sysFullyCapacity * 10 ;
                        var sysDesignCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SummaryData.SystemDesignCapacity = sysDesignCapacity * 10;
                        //系统允许最大充电电流
                        var systemCharCurrent = (short)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.RequestCHGCurrent = systemCharCurrent / 10.0;
                        //系统允许最大充电电压
                        var systemCharVoltage = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.RequestCHGVoltage = systemCharVoltage*100;
                        //系统允许最大放电电流
                        var systemDisCharCurrent = (short)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.RequestDSGCurrent = systemDisCharCurrent / 10.0;
                        //系统允许最大放电电压
                        var systemDisCharVoltage = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.RequestDSGVoltage = systemDisCharVoltage*100;
                        // Two instruction bytes are read here. Both must be consumed so that the
                        // later fields stay at the right offsets.
                        BmsInstance.SummaryData.InscByte = GetChargeCMDStr(bytes[index++], bytes[index++]);
                        //系统soc最大值
                        var syszMaxSoc = bytes[index++];
                        BmsInstance.SummaryData.MAXSOC = syszMaxSoc;
                        //系统soc最大模块号
                        var sysMaxSocAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXSOCAdr = sysMaxSocAdr;
                        //系统soc最小值
                        var sysMinSoc = bytes[index++];
                        BmsInstance.SummaryData.MINSOC = sysMinSoc;
                        //系统soc最小模块号
                        var sysMinSocAdr = bytes[index++];
                        BmsInstance.SummaryData.MINSOCAdr = sysMinSocAdr;
                        //系统max soh
                        var sysMaxSOH = bytes[index++];
                        BmsInstance.SummaryData.MAXSOH = sysMaxSOH;
                        //系统max soh所在模块号
                        var systemMaxSOHAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXSOHAdr = systemMaxSOHAdr;
                        //系统min SOH
                        var systemMinSOH = bytes[index++];
                        BmsInstance.SummaryData.MINSOH = systemMinSOH;
                        //系统 min soh 所在模块号
                        var sysminSohAdr = bytes[index++];
                        BmsInstance.SummaryData.MINSOHAdr = sysminSohAdr;
                        //系统cycles最大值
                        var cyclesMax = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXCycles = cyclesMax;
                        //系统cycles最大值模块号
                        var cyclesMaxAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXCyclesAdr = cyclesMaxAdr;

                        //系统cycles最小值
                        var cyclesMin = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINCycles = cyclesMin;
                        //系统cycles最小值模块号
                        var cyclesMinAdr = bytes[index++];
                        BmsInstance.SummaryData.MINCyclesAdr = cyclesMinAdr;

                        var MAXMOSTemperature = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        // Temperatures are sent in tenths of a kelvin, and 273 is subtracted after
                        // rounding. For example, 2981 gives 298.1 - 273 = 25.1.
                        BmsInstance.SummaryData.MAXMOSTemp = (Math.Round(MAXMOSTemperature / 10.0, 1) - 273);
                        var MAXMOSTemperatureAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXMOSTempAdr = MAXMOSTemperatureAdr;

                        //系统MOS最小温度
                        var MINMOSTemperature = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINMOSTemp = (Math.Round(MINMOSTemperature / 10.0, 1) - 273);
                        var MINMOSTemperatureAdr = bytes[index++];
                        BmsInstance.SummaryData.MINMOSTempAdr = MINMOSTemperatureAdr;

                        //系统ENV最大温度
                        var MAXENVTemperature = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXENVTemp = (Math.Round(MAXENVTemperature / 10.0, 1) - 273);
                        var MAXENVTemperatureAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXENVTempAdr = MAXENVTemperatureAdr;
                        //系统ENV最小温度
                        var MINENVTemperature = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINENVTemp = (Math.Round(MINENVTemperature / 10.0, 1) - 273);
                        var MINENVTemperatureAdr = bytes[index++];
                        BmsInstance.SummaryData.MINENVTempAdr = MINENVTemperatureAdr;
                        //系统单体电压最大值
                        var Maxvoltages = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXVoltage = Maxvoltages;
                        // In this part the module numbers are two bytes wide. For the SOC, SOH,
                        // cycles and MOS/ENV fields above they are one byte. Every offset after
                        // this point depends on that difference.
                        var MaxvoltagesAdr = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXVoltageAdr = MaxvoltagesAdr;
                        //系统单体电压最小值
                        var Minvoltages = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINVoltage = Minvoltages;
                        var MinvoltagesAdr = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINVoltageAdr = MinvoltagesAdr;
                        //系统单体温度最大值
                        var Maxemppratures = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXCellTemp = (Math.Round(Maxemppratures / 10.0, 1) - 273);
                        var MaxemppraturesAdr = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MAXCellTempAdr = MaxemppraturesAdr;
                        //系统单体温度最小值
                        var Minemppratures = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINCellTemp = (Math.Round(Minemppratures / 10.0, 1) - 273);
                        var MinemppraturesAdr = (ushort)((bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.MINCellTempAdr = MinemppraturesAdr;


                        var AverageSOCs = bytes[index++];
                        BmsInstance.SummaryData.AverageSOC = AverageSOCs;
                        var AverageSOHs = bytes[index++];
                        BmsInstance.SummaryData.AverageSOH = AverageSOHs;


                        // Only the first product is cast, so the sum is an int. For example, 0x0B
                        // 0xA5 gives 2981, which is shown as 25.1.
                        var AverageCellTemps = ((ushort)(bytes[index++] * 256) + bytes[index++]);
                        BmsInstance.SummaryData.AverageCellTemp = (Math.Round(AverageCellTemps / 10.0, 1) - 273);



                        // There are four status bytes in this order: protect 1, protect 2, warning
                        // 1, warning 2. Each is turned into text on its own.
                        var protect1 = bytes[index++];
                        var protect2 = bytes[index++];
                        var warn1 = bytes[index++];
                        var warn2 = bytes[index++];
                        BmsInstance.SummaryData.Protect1 = GetProtect1Str(protect1);
                        BmsInstance.SummaryData.Protect2 = GetProtect2Str(protect2);
                        BmsInstance.SummaryData.Warning1 = GetWarning1Str(warn1);
                        BmsInstance.SummaryData.Warning2 = GetWarning2Str(warn2);

                        //系统最大电流值
                        var MAXSystemCurrents = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        // The maximum and minimum currents are 32-bit big-endian values multiplied
                        // by 10. This is a different scale from SystemCurrent above, which is
                        // divided by 100.
                        BmsInstance.SummaryData.MAXCurrent = MAXSystemCurrents* 10;
                        //系统最大电流所在模块号
                        var MAXSystemCurrentsAdr = bytes[index++];
                        BmsInstance.SummaryData.MAXCurrentAdr = MAXSystemCurrentsAdr;

                        //系统最小电流值
                        var MINSystemCurrents =( (bytes[index++] << 24)) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
                        BmsInstance.SummaryData.MINCurrent = MINSystemCurrents* 10;
                        //系统最小电流所在模块号
                        var MINSystemCurrentsAdr = bytes[index++];
                        BmsInstance.SummaryData.MINCurrentAdr = MINSystemCurrentsAdr;

                        var Faults = bytes[index++];
                        BmsInstance.SummaryData.FaultModuleNum = Faults;
                        var FaultModuleAdr = string.Empty;
                        // Module numbers are joined with commas and no trailing comma. For
                        // example, three entries 1, 4, 7 give "1,4,7", and a count of 0 gives an
                        // empty string.
                        for (int i = 0; i < Faults; i++)
                        {

                            FaultModuleAdr = FaultModuleAdr + bytes[index++].ToString() + (i == Faults - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.FaultModuleAdr = FaultModuleAdr;

                        // Each list is a count byte followed by that many module bytes. The charge
                        // and discharge protection lists are read in that order after the fault
                        // list.
                        var CHGPModules = bytes[index++];
                        BmsInstance.SummaryData.CHGPModuleNum = CHGPModules;
                        var CHGPModuleAdr = string.Empty;
                        for (int i = 0; i < CHGPModules; i++)
                        {

                            CHGPModuleAdr = CHGPModuleAdr + bytes[index++].ToString() + (i == CHGPModules - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.CHGPModuleAdr = CHGPModuleAdr;

                        var DSGPModules = bytes[index++];
                        BmsInstance.SummaryData.DSGPModuleNum = DSGPModules;
                        var DSGPModuleAdr = string.Empty;
                        for (int i = 0; i < DSGPModules; i++)
                        {

                            DSGPModuleAdr = DSGPModuleAdr + bytes[index++].ToString() + (i == DSGPModules - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.DSGPModuleAdr = DSGPModuleAdr;



                    }
                    break;
                case (byte)0XF7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        //启用 开关
                        BmsInstance.SystemCfgs[11].Configs[0].BValue = (bytes[0] == 1);
                        //加热温度
                        var v1 = (short)(bytes[1] << 8 | bytes[2]);
                        BmsInstance.SystemCfgs[11].Configs[1].SetValue = ((v1 - 2730) * 0.1);
                        //除能温度
                        var v2 = (short)(bytes[3] << 8 | bytes[4]);
                        BmsInstance.SystemCfgs[11].Configs[2].SetValue = ((v2 - 2730) * 0.1);


                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XFF://控制软件成功码//上报成功码，上位机版本不支持
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0XE5)
                            {
                                // Success is shown only when the first 25 bytes equal this fixed
                                // sequence exactly. Any other payload that starts with 0xE5 and is
                                // longer than 25 bytes shows the error flag. A non-zero num, a
                                // first byte other than 0xE5, or 25 bytes or fewer shows nothing
                                // at all.
                                if (Enumerable.SequenceEqual(bytes.Take(25), new byte[] { 0XE5, 0XA4, 0X8D, 0XE4, 0XBD, 0X8D, 0XE5, 0XAF, 0X84, 0XE5, 0XAD, 0X98, 0XE5, 0X99, 0XA8, 0XE7, 0X9A, 0X84, 0XE5, 0X80, 0XBC, 0XE6, 0X98, 0XAF, 0X3A }))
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
                    break;

                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other acknowledgement reports only success or failure from num. The
                        // payload is not read.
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
