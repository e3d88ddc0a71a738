using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// VALLETRO_485_HS002_V15协议
    /// </summary>
    public partial class VALLETRO_485_HS002_V15 : RS485Protocal
    {
        /// <summary>
        /// 解析接收到的数据包
        /// </summary>
        /// <param name="_rpack">数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            var cmd = _rpack.cmd;
            if (cmd == 0x63)
            {
                // num is the status code of the reply. Code 9 is reported as a toggle fault; every
                // other code counts as success.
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
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0x00)
            {
                // Replies shorter than 20 bytes are ignored and leave OldProtocol unchanged.
                if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                }
            }
            else if (cmd == 0x90)
            {
                if (_rpack.Bytes != null)
                {
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // InitPACKS sizes the per-pack collections from the first byte. The
                    // communication counter is then reset so the pack is not treated as timed out.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                }
            }
            else if (cmd == 0x42)
            {
                if (_rpack.Bytes != null)
                {
                    PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    if (analog != null && analog.packs[0] != null)
                    {
                        double sIndex = 0;
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var t in analog.packs[0].SingleBatteryVoltages)
                        {
                            sIndex += t;
                        }
                        // Cell voltages are summed as a cross-check against the pack total. The
                        // frame is dropped if the sum falls outside 80% to 120% of the reported
                        // total. For example, a total of 52000 accepts sums from 41600 to 62400.
                        if (sIndex < analog.packs[0].PackAllVoltage * 0.8 || sIndex > analog.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage + "单体电压:" + sIndex + ",丢弃");
                            };
                            // A dropped 0x42 frame only raises the error counter. It returns
                            // before the status restore and before CurrentMonitoringData is
                            // updated, so the screen keeps showing the previous values.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC / 1;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;

                        if (analog.packs[0].BatteryNum > 0)
                        {
                            // The cell list is rebuilt on the UI thread because it is a bound
                            // ObservableCollection. The alarm and balance flags come from 0x44, so
                            // they are copied out first and reapplied by position.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> Als = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> balanceds = new ObservableCollection<bool>();
                                    foreach (var dt in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        Als.Add(dt.Alarm);
                                        balanceds.Add(dt.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        // Old flags are reused only when there are at least as
                                        // many old entries as new cells. Otherwise every cell
                                        // starts with no alarm and not balancing.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= Als.Count ? Als[i] : PACKData.AlarmEnum.无, analog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                    }
                                }
                                else
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                };

                            });
                            // Max, min and their 1-based positions are computed here, off the UI
                            // thread, from the raw array rather than the rebuilt collection. When
                            // two cells share the extreme value, IndexOf reports the first of
                            // them.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        if (analog.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> TempAs = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var dt in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        TempAs.Add(dt.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        // The temperature layout is fixed. All sensors except the
                                        // last two are numbered cell sensors, the second to last
                                        // is MOS and the last is ambient. With TemperatureNum 1,
                                        // the single entry is labelled as ambient.
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            // Raw temperatures are in 0.1 K with a 273.0 offset.
                                            // For example, 2981 gives (2981 - 2730) * 0.1 = 25.1
                                            // °C.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < TempAs.Count() ? TempAs[i] : PACKData.AlarmEnum.无));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < TempAs.Count() ? TempAs[i] : PACKData.AlarmEnum.无));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < TempAs.Count() ? TempAs[i] : PACKData.AlarmEnum.无));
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
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }

                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        };
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
            }
            else if (cmd == 0x44)
            {
                if (_rpack.Bytes != null)
                {
                    try
                    {
                        PACKAlarms analog = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            BmsInstance.VAlarm = analog.packs[0].PACKAllVoltage;
                            // Each balancing bit is indexed by cell number. The two status bytes
                            // are turned into one flag per cell.
                            var balanced = BalancedStatus2Array(new byte[] { analog.packs[0].EqualisationStates1, analog.packs[0].EqualisationStates2 });
                            // Alarms and balance flags are applied only when the cell count
                            // matches the list built by 0x42. A 0x44 reply that arrives before any
                            // 0x42 changes nothing here.
                            if (analog.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == analog.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < analog.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = analog.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            if (analog.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == analog.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < analog.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = analog.packs[0].TemperatureAlarms[i];
                                }
                            }
                            BmsInstance.PackStates.FullyCharge = (analog.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7);
                            BmsInstance.PackStates.UpdateChargeMOSState((analog.packs[0].InstructionsStates & (1 << 1)) == (1 << 1));
                            BmsInstance.PackStates.UpdateDisChargeMOSState((analog.packs[0].InstructionsStates & (1 << 2)) == (1 << 2));
                            BmsInstance.PackStates.Heater = (analog.packs[0].InstructionsStates & (1 << 7)) == (1 << 7);
                            BmsInstance.PackStates.ACin = (analog.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);
                            BmsInstance.PackStates.Limit = (analog.packs[0].InstructionsStates & (1 << 0)) == (1 << 0);
                            BmsInstance.PackStates.UpdateSystemLockEnable((analog.packs[0].ErrStates2 & (1 << 6)) == (1 << 6));
                            // Charge and discharge are taken from the sign of the current decoded
                            // by the last 0x42, not from any 0x44 bit.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // These two ControlStates bits are inverted: a set bit means the
                            // feature is disabled. The beep bit on the next lines is not inverted.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((analog.packs[0].ControlStates & (1 << 5)) != (1 << 5));
                            BmsInstance.PackStates.UpdateLimitEnable((analog.packs[0].ControlStates & (1 << 4)) != (1 << 4));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((analog.packs[0].ControlStates & (1 << 0)) == (1 << 0));
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(analog.packs[0].ErrStates, analog.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(analog.packs[0].ProtectStates1, analog.packs[0].ProtectStates2, analog.packs[0].ProtectStates3, analog.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(analog.packs[0].AlarmStates1, analog.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // The 0x99_0809 setting is seeded from the pack only on the first 0x44
                            // after DefaultStatus is set. Later replies leave the user's value
                            // alone.
                            if (DefaultStatus)
                            {
                                // The setting is true when bit 3 of ControlStates is clear.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((analog.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                DefaultStatus = false;
                            }
                            // Clearing the communication and timeout counters for the selected
                            // pack marks the link as alive.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            };
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
#pragma warning disable CS8630 // 在已将“可为 null”特性应用于目标类型变量的可空性的情况下，可能为 null 引用参数。
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
#pragma warning restore CS8630 // 在已将“可为 null”特性应用于目标类型变量的可空性的情况下，可能为 null 引用参数。
                        };
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                }
            }
            else if (cmd == 0xC1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Only the first 20 bytes carry the version. NUL padding and spaces are
                    // stripped.
                    string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = str;
                }
            }
            else if (cmd == 0xC6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The hardware version is the last 10 bytes and the software version is
                    // everything before them. For example, a 30-byte payload gives 20 bytes of
                    // software version and 10 of hardware version.
                    int len = _rpack.Bytes.Length - 10;
                    string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = str;
                    string hardStr = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hardStr;
                }
            }
            else if (cmd == 0xC2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The character count is half of InfoLen, which suggests InfoLen counts two
                    // hex characters per byte. The first 20 characters are BMS info and anything
                    // after them is pack info.
                    var value = _rpack.InfoLen / 2;
                    bool hasPackVer = false;
                    var _len = value - 20;
                    string s1 = string.Empty;
                    string s2 = string.Empty;
                    for (int i = 0; i < value; i++)
                    {
                        if (i <= 19)
                        {
                            string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            s1 += t;
                        }
                        else
                        {
                            hasPackVer = true;
                            if ((i - 20) < _len)
                            {
                                string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                s2 += t;
                            }
                        }
                    }
                    s1 = s1.Replace("\0", "").Replace(" ", "");
                    // PACKInfo is overwritten only when the reply is longer than 20 characters, so
                    // a short reply leaves the old pack info in place.
                    if (hasPackVer)
                    {
                        s2 = s2.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = s2;
                    }
                    BmsInstance.BMSInfo = s1;
                }
            }
            else if (cmd == 0xA1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // An empty 0xA1 payload ends the board-record read. So does a parse exception
                    // or a null payload.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    else
                    {
                        try
                        {
                            var bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            var offset = 0;
                            string str = string.Empty;
                            // The record timestamp is year minus 2000, then month, day, hour,
                            // minute and second. Unlike 0xB1, the parts are not zero-padded, so a
                            // time of 9:05 shows as "9:5".
                            str += (bytes[offset++] + 2000).ToString();
                            str += "-";
                            str += bytes[offset++].ToString();
                            str += "-";
                            str += bytes[offset++].ToString();
                            str += " ";
                            str += bytes[offset++].ToString();
                            str += ":";
                            str += bytes[offset++].ToString();
                            str += ":";
                            str += bytes[offset++].ToString();
                            data.DataTime = str;
                            // The record index is 1-based and follows the number of records
                            // already in BoardData.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            var voltageNum = bytes[offset++];
                            for (int i = 0; i < voltageNum; i++)
                            {
                                // Multi-byte fields are big-endian. For example, bytes 0x0C 0xE4
                                // give 3300.
                                data.SingleBMSVoltages.Add((ushort)((bytes[offset++] << 8) + bytes[offset++]) * 1);
                            }
                            var temperatureNum = bytes[offset++];
                            for (int i = 0; i < temperatureNum; i++)
                            {
                                var temp = ((ushort)((bytes[offset++] << 8) + bytes[offset++]) - 2730) / 10d;
                                data.Temperatures.Add(temp);
                            }
                            // Current is signed and in units of 10 mA. For example, 0xFB 0x1E is
                            // -1250, which gives -12.50.
                            data.Current = ((short)((bytes[offset++] << 8) + bytes[offset++]) * 1) / 100d;
                            data.TotalVoltage = ((ushort)((bytes[offset++] << 8) + bytes[offset++]) * 1) / 1000d;
                            // Capacities are multiplied by 10, so a raw value of 10000 gives
                            // 100000.
                            data.RemainingCapacity = (ushort)((bytes[offset++] << 8) + bytes[offset++]) * 10;
                            data.FullCapacity = (ushort)((bytes[offset++] << 8) + bytes[offset++]) * 10;
                            var temp1 = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // SOC is clamped to the range 0 to 100 whatever the capacities are.
                            if (temp1 > 100)
                            {
                                temp1 = 100;
                            }
                            if (temp1 < 0)
                            {
                                temp1 = 0;
                            }
                            data.SOC = temp1;
                            var protect1 = bytes[offset++];

                            var protect2 = bytes[offset++];

                            var err1 = bytes[offset++];

                            var alarm1 = bytes[offset++];

                            var alarm2 = bytes[offset++];
                            byte instructions = 0;
                            // Records from older firmware may end early. Every field from the
                            // instruction byte onward defaults to 0 when the payload is too short.
                            if (bytes.Count() >= offset + 1)
                            {

                                instructions = bytes[offset++];
                            }
                            // Two bytes after the instruction byte are skipped without being read.
                            offset++;
                            offset++;
                            byte err2 = 0;
                            if (bytes.Count() >= offset + 1)
                            {
                                err2 = bytes[offset++];
                            }
                            byte protect3 = 0;
                            if (bytes.Count() >= offset + 1)
                            {
                                protect3 = bytes[offset++];
                            }
                            byte status1 = 0;
                            if (bytes.Count() >= offset + 1)
                            {
                                status1 = bytes[offset++];
                            }
                            byte status2 = 0;
                            if (bytes.Count() >= offset + 1)
                            {
                                status2 = bytes[offset++];
                            }
                            // Max and Min throw on an empty voltage list. The exception is caught
                            // below and ends the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(err1, err2);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, protect3, instructions);
                            data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            data.RecordReason = GetStatusStr(status1, status2);
                            // The message asks the view to build one grid column per cell and per
                            // sensor, sized from this first record.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the UI, so the record is added on the
                            // dispatcher and the grid is then scrolled to the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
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
            }
            else if (cmd == 0xB1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var str = string.Empty;
                    // The device clock is year offset 2000, then zero-padded month, day and time.
                    // For example, bytes 24 3 7 9 5 0 give "2024-03-07 09:05:00".
                    str += (bytes[0] + 2000).ToString();
                    str += "-";
                    str += bytes[1].ToString("D2");
                    str += "-";
                    str += bytes[2].ToString("D2");
                    str += " ";
                    str += bytes[3].ToString("D2");
                    str += ":";
                    str += bytes[4].ToString("D2");
                    str += ":";
                    str += bytes[5].ToString("D2");
                    BmsInstance.BMSTime = str;
                    // ShowSuccess is pulsed for one second on a worker thread so the receive path
                    // does not block.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xD0)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Any non-zero status marks this step of the write sequence as failed. The
                    // progress text still moves on.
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
                    // Each write or read step reports its position out of 15 steps. The step
                    // numbers follow the sequence order, not the command codes.
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
            }
            else if (cmd == 0xD1)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    // Threshold blocks start with an enable byte, where any non-zero value means
                    // enabled.
                    BmsInstance.FormCfg1[0].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // Voltage thresholds are in mV and shown with three decimals. For example,
                    // 3650 gives "3.650".
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value1 * 0.001, 3).ToString("F3"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value2 * 0.001, 3).ToString("F3"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value3 * 0.001, 3).ToString("F3"));
                    var value4 = (byte)(bytes[offset++]);
                    // The delay byte counts units of 100, so a raw 20 gives 2000.
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((value4 * 100).ToString());
                }
            }
            else if (cmd == 0xD2)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
            }
            else if (cmd == 0xD3)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg1[1].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value1 * 0.001, 3).ToString("F3"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value2 * 0.001, 3).ToString("F3"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value3 * 0.001, 3).ToString("F3"));
                    var value4 = (byte)(bytes[offset++]);
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((value4 * 100).ToString());
                }
            }
            else if (cmd == 0xD4)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
            }
            else if (cmd == 0xD5)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg1[2].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value1 * 0.001, 3).ToString("F3"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value2 * 0.001, 3).ToString("F3"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value3 * 0.001, 3).ToString("F3"));
                    var value4 = (byte)(bytes[offset++]);
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((value4 * 100).ToString());
                }
            }
            else if (cmd == 0xD6)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                }
            }
            else if (cmd == 0xD7)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg1[3].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value1 * 0.001, 3).ToString("F3"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value2 * 0.001, 3).ToString("F3"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value3 * 0.001, 3).ToString("F3"));
                    var value4 = (byte)(bytes[offset++]);
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((value4 * 100).ToString());
                }
            }
            else if (cmd == 0xD8)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
            }
            else if (cmd == 0xD9)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(value1);
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                    var value3 = (byte)(bytes[offset++]);
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(value3 * 100);
                }
            }
            else if (cmd == 0xDA)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                }
            }
            else if (cmd == 0xDB)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = bytes[offset++] == 0 ? false : true;
                    // Current thresholds are signed 16-bit values and only their magnitude is
                    // kept. For example, 0xFF 0x38 is -200, which gives 200.
                    var value1 = (short)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value1));
                    var value2 = (short)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
                    var value3 = (byte)(bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(value3 * 100);
                }
            }
            else if (cmd == 0xDC)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
            }
            else if (cmd == 0xDD)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg2[0].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // Temperature thresholds are in 0.1 K with a 273 offset. For example, 3231
                    // gives 323.1 - 273 = 50.10.
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value1 * 0.1, 2) - 273).ToString("F2"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value2 * 0.1, 2) - 273).ToString("F2"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value3 * 0.1, 2) - 273).ToString("F2"));
                    // Entry 2 has no enable byte of its own and follows entry 0. This reply fills
                    // both entries from one payload.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    var value4 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value4 * 0.1, 2) - 273).ToString("F2"));
                    var value5 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value5 * 0.1, 2) - 273).ToString("F2"));
                    var value6 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value6 * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (cmd == 0xDE)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
            }
            else if (cmd == 0xDF)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg2[1].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value1 * 0.1, 2) - 273).ToString("F2"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value2 * 0.1, 2) - 273).ToString("F2"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value3 * 0.1, 2) - 273).ToString("F2"));
                    // Entry 3 has no enable byte of its own and follows entry 1.
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    var value4 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value4 * 0.1, 2) - 273).ToString("F2"));
                    var value5 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value5 * 0.1, 2) - 273).ToString("F2"));
                    var value6 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value6 * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (cmd == 0xE2)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
            }
            else if (cmd == 0xE3)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (short)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value1));
                    var value2 = (byte)(bytes[offset++]);
                    // This byte counts units of 25, so a raw 4 gives 100.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(value2 * 25);
                }
            }
            else if (cmd == 0xE4)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
            }
            else if (cmd == 0xE5)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (byte)(bytes[offset++]);
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(value1 * 25);
                }
            }
            else if (cmd == 0xA8)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
            }
            else if (cmd == 0xA0)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // The first field is in thousandths and becomes a fraction. For example, 3450
                    // gives 3.45.
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(value1 / 1000d);
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(value2);
                }
            }
            else if (cmd == 0xB5)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
            }
            else if (cmd == 0xB6)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(value1 / 1000d);
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(value2);
                }
            }
            else if (cmd == 0xAE)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
            }
            else if (cmd == 0xAF)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(value1 / 1000d);
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(value2);
                    var value3 = (byte)(bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(value3);
                    var value4 = (byte)(bytes[offset++]);
                    BmsInstance.BmsCfgs[1].Configs[3].SetValue(value4);
                }
            }
            else if (cmd == 0xE0)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
            }
            else if (cmd == 0xE1)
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
                    BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    BmsInstance.FormCfg2[4].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value1 * 0.1, 2) - 273).ToString("F2"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value2 * 0.1, 2) - 273).ToString("F2"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value3 * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (cmd == 0xE6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // 0xE6 and 0xE7 close the sequence. The busy flag is cleared and the progress
                    // text is emptied.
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
                    BmsInstance.ReadStatu = string.Empty;
                }
            }
            else if (cmd == 0xE7)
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
                    var offset = 0;
                    BmsInstance.FormCfg2[6].IsEnable = bytes[offset++] == 0 ? false : true;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value1 * 0.1, 2) - 273).ToString("F2"));
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value2 * 0.1, 2) - 273).ToString("F2"));
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value3 * 0.1, 2) - 273).ToString("F2"));
                    // Entry 5 has no enable byte of its own and follows entry 6, in reverse order
                    // to the earlier pairs.
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    var value4 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value4 * 0.1, 2) - 273).ToString("F2"));
                    var value5 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value5 * 0.1, 2) - 273).ToString("F2"));
                    var value6 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value6 * 0.1, 2) - 273).ToString("F2"));
                }
            }
            else if (cmd == 0xA6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // These system values are raw counts multiplied by 10.
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue = value1 * 10;
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xED)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue = value1;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xF2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var value1 = (byte)(bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[1].SetValue = value1;
                    var value2 = (byte)(bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[2].SetValue = value2;
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[3].SetValue = value3 * 10;
                    var value4 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[4].SetValue = value4 * 10;
                    var value5 = (byte)(bytes[offset++]);
                    // Only a value of exactly 1 counts as true. Any other byte value reads as
                    // false.
                    BmsInstance.SystemCfgs[8].Configs[0].BValue = value5 == 1 ? true : false;
                    var value6 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[5].SetValue = value6;
                    var value7 = (byte)(bytes[offset++]);
                    BmsInstance.SystemCfgs[8].Configs[6].BValue = value7 == 1 ? true : false;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xF3)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    // This is a big-endian 32-bit value. The top bit makes it negative when read
                    // as int.
                    int value = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SystemCfgs[9].Configs[0].SetValue = value;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xF5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    byte value1 = (byte)(bytes[offset++]);
                    BmsInstance.SystemCfgs[10].Configs[0].BValue = value1 == 1 ? true : false;
                    var value2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[10].Configs[1].SetValue = Math.Round(value2 * 0.1, 2) - 273;
                    var value3 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SystemCfgs[10].Configs[2].SetValue = Math.Round(value3 * 0.1, 2) - 273;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xEB)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    // Exactly 3 bytes are needed. Any other length sets all three fields to -1,
                    // which the settings view treats as unknown.
                    if (bytes.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = bytes[offset++];
                        BmsInstance.ProtocolSetting.RS485Protocol = bytes[offset++];
                        BmsInstance.ProtocolSetting.Mode = bytes[offset++];
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                }
            }
            else if (cmd == 0x60)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var canProtocolNumber = bytes[offset++];
                    BmsInstance.CANProtocolNumber = canProtocolNumber;
                    // The lists are appended to, not cleared, so the caller must empty them before
                    // asking again to avoid duplicate entries.
                    for (int i = 0; i < canProtocolNumber; i++)
                    {
                        BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[offset++]));
                    }
                    var rs485ProtocolNumber = bytes[offset++];
                    BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                    for (int i = 0; i < rs485ProtocolNumber; i++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[offset++]));
                    }
                }
            }
            else if (cmd == 0x61)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var protocolNumber = bytes[offset++];

                    // The request's own command bytes steer parsing: [0] selects the language, [1]
                    // selects the list (1 for RS485, otherwise CAN) and [2] gives the expected
                    // count.
                    var isCHN = _rpack.PACKCOMMAND[0] == 0;
                    // A reply whose count differs from the one requested is ignored as a whole.
                    if (protocolNumber == _rpack.PACKCOMMAND[2])
                    {
                        var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int i = 0; i < protocolNumber; i++)
                        {
                            var protocolSerial = bytes[offset++];
                            var temp = "";
                            if (isCHN)
                            {
                                // Names are NUL-terminated and follow their serial byte directly.
                                // A name without a terminator runs to the end of the payload.
                                while (offset < bytes.Length)
                                {
                                    var temp1 = Encoding.ASCII.GetString(bytes, offset++, 1);
                                    if (temp1 == "\0")
                                    {
                                        break;
                                    }
                                    temp += temp1;
                                }
                            }
                            else
                            {
                                List<byte> tb = new List<byte>();
                                while (offset < bytes.Length)
                                {
                                    var temp1 = bytes[offset++];
                                    if (temp1 == 0)
                                    {
                                        break;
                                    }
                                    tb.Add(temp1);
                                }
                                var file = BitConverter.ToString(tb.ToArray()).Replace("-", "");
                                // A hex string that starts with "E" means the first byte is 0xE0
                                // or above, which is treated as a UTF-8 lead byte. Anything else
                                // is decoded as GB2312.
                                if (file.StartsWith("E"))
                                {
                                    temp = Encoding.UTF8.GetString(tb.ToArray());
                                }
                                else
                                {
                                    temp = Encoding.GetEncoding("GB2312").GetString(tb.ToArray());
                                }
                            }

                            // Serials with no matching entry in the list are skipped.
                            var currentProtocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolSerial);
                            if (currentProtocol != null)
                            {
                                currentProtocol.ProtocolName = temp;
                            }
                        }
                    }
                }
            }
            else if (cmd == 0x62)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    // The reply holds one CAN serial and one RS485 serial. They are stored as list
                    // indexes, not as serials, and an unmatched serial leaves the old index in
                    // place.
                    if (bytes.Length == 2)
                    {
                        var canPSerial = bytes[offset++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPSerial)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        var rsPSerial = bytes[offset++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsPSerial)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }
                        // Mode -2 marks a selection that came from 0x62, as opposed to -1 set by
                        // 0xEB.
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
            else if (cmd == 0x43)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    var offset = 0;
                    var moduleNum = bytes[offset++];
                    BmsInstance.SummaryData.ModuleNum = moduleNum;
                    // The pack count is pushed to the connection view on the first summary, and
                    // again whenever the module count changes.
                    if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != moduleNum)
                    {
                        BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                        BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(moduleNum);
                    }

                    var residualVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.SystemVoltage = residualVoltage;

                    // 32-bit fields are big-endian and signed. Current is in units of 10 mA.
                    int residualCurrent = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.SystemCurrent = residualCurrent / 100d;

                    int residualCapacity = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.SystemRemainCapacity = residualCapacity * 10;

                    int fullyCharge = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.SystemFullyCapacity = fullyCharge * 10;

                    int designedCapacity = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.SystemDesignCapacity = designedCapacity * 10;

                    short requestCHGCurrent = (short)((bytes[offset++] << 8) + bytes[offset++]);
                    // The requested currents are signed and in units of 0.1.
                    BmsInstance.SummaryData.RequestCHGCurrent = requestCHGCurrent / 10d;

                    var requestCHGVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // The requested voltages are raw counts multiplied by 100.
                    BmsInstance.SummaryData.RequestCHGVoltage = requestCHGVoltage * 100;

                    short requestDSGCurrent = (short)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.RequestDSGCurrent = requestDSGCurrent / 10d;

                    var requestDSGVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.RequestDSGVoltage = requestDSGVoltage * 100;

                    BmsInstance.SummaryData.InscByte = GetChargeCMDStr(bytes[offset++], bytes[offset++]);

                    var maxSOC = bytes[offset++];
                    BmsInstance.SummaryData.MAXSOC = maxSOC;

                    var maxSOCAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXSOCAdr = maxSOCAdr;

                    var minSOC = bytes[offset++];
                    BmsInstance.SummaryData.MINSOC = minSOC;

                    var minSOCAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINSOCAdr = minSOCAdr;

                    var maxSOH = bytes[offset++];
                    BmsInstance.SummaryData.MAXSOH = maxSOH;

                    var maxSOHAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXSOHAdr = maxSOHAdr;

                    var minSOH = bytes[offset++];
                    BmsInstance.SummaryData.MINSOH = minSOH;

                    var minSOHAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINSOHAdr = minSOHAdr;

                    var maxCycles = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXCycles = maxCycles;

                    var maxCyclesAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXCyclesAdr = maxCyclesAdr;

                    var minCycles = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINCycles = minCycles;

                    var minCyclesAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINCyclesAdr = minCyclesAdr;

                    var maxMOSTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    // The summary temperatures use the same 0.1 K and 273 offset as the threshold
                    // replies. For example, 2981 gives 25.1.
                    BmsInstance.SummaryData.MAXMOSTemp = Math.Round(maxMOSTemp * 0.1, 1) - 273;

                    var maxMOSTempAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXMOSTempAdr = maxMOSTempAdr;

                    var minMOSTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINMOSTemp = Math.Round(minMOSTemp * 0.1, 1) - 273;

                    var minMOSTempAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINMOSTempAdr = minMOSTempAdr;

                    var maxENVTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXENVTemp = Math.Round(maxENVTemp * 0.1, 1) - 273;

                    var maxENVTempAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXENVTempAdr = maxENVTempAdr;

                    var minENVTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINENVTemp = Math.Round(minENVTemp * 0.1, 1) - 273;

                    var minENVTempAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINENVTempAdr = minENVTempAdr;

                    var maxVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXVoltage = maxVoltage;

                    // Cell voltage and temperature addresses are 16 bits wide, unlike the one-byte
                    // module addresses elsewhere.
                    var maxVoltageAdr = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXVoltageAdr = maxVoltageAdr;

                    var minVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINVoltage = minVoltage;

                    var minVoltageAdr = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINVoltageAdr = minVoltageAdr;

                    var maxCellTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXCellTemp = Math.Round(maxCellTemp * 0.1, 1) - 273;

                    var maxCellTempAdr = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MAXCellTempAdr = maxCellTempAdr;

                    var minCellTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINCellTemp = Math.Round(minCellTemp * 0.1, 1) - 273;

                    var minCellTempAdr = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.MINCellTempAdr = minCellTempAdr;

                    var averageSOC = bytes[offset++];
                    BmsInstance.SummaryData.AverageSOC = averageSOC;

                    var averageSOH = bytes[offset++];
                    BmsInstance.SummaryData.AverageSOH = averageSOH;

                    var averageCellTemp = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
                    BmsInstance.SummaryData.AverageCellTemp = Math.Round(averageCellTemp * 0.1, 1) - 273;

                    BmsInstance.SummaryData.Protect1 = GetProtect1Str(bytes[offset++]);
                    BmsInstance.SummaryData.Protect2 = GetProtect2Str(bytes[offset++]);
                    BmsInstance.SummaryData.Warning1 = GetWarning1Str(bytes[offset++]);
                    BmsInstance.SummaryData.Warning2 = GetWarning2Str(bytes[offset++]);

                    int maxCurrent = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.MAXCurrent = maxCurrent * 10;

                    var maxCurrentAdr = bytes[offset++];
                    BmsInstance.SummaryData.MAXCurrentAdr = maxCurrentAdr;

                    int minCurrent = bytes[offset++] << 24 | bytes[offset++] << 16 | bytes[offset++] << 8 | bytes[offset++];
                    BmsInstance.SummaryData.MINCurrent = minCurrent * 10;

                    var minCurrentAdr = bytes[offset++];
                    BmsInstance.SummaryData.MINCurrentAdr = minCurrentAdr;

                    var faultModuleNum = bytes[offset++];
                    BmsInstance.SummaryData.FaultModuleNum = faultModuleNum;
                    string sfaultModuleStr = string.Empty;
                    // Each module list is a count byte followed by that many addresses, joined
                    // with commas. For example, a count of 2 with addresses 3 and 5 gives "3,5".
                    for (int i = 0; i < faultModuleNum; i++)
                    {
                        sfaultModuleStr += bytes[offset++].ToString() + (i == faultModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.FaultModuleAdr = sfaultModuleStr;

                    var CHGPModuleNum = bytes[offset++];
                    BmsInstance.SummaryData.CHGPModuleNum = CHGPModuleNum;
                    string CHGPModuleAdr = string.Empty;
                    for (int i = 0; i < CHGPModuleNum; i++)
                    {
                        CHGPModuleAdr += bytes[offset++].ToString() + (i == CHGPModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.CHGPModuleAdr = CHGPModuleAdr;

                    var DSGPModuleNum = bytes[offset++];
                    BmsInstance.SummaryData.DSGPModuleNum = DSGPModuleNum;
                    string DSGPModuleAdr = string.Empty;
                    for (int i = 0; i < DSGPModuleNum; i++)
                    {
                        DSGPModuleAdr += bytes[offset++].ToString() + (i == DSGPModuleNum - 1 ? "" : ",");
                    }
                    BmsInstance.SummaryData.DSGPModuleAdr = DSGPModuleAdr;
                }
            }
            else if (cmd == 0xF7)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    var bytes = _rpack.Bytes;
                    BmsInstance.SystemCfgs[11].Configs[0].BValue = bytes[0] == 0x01;
                    // These two temperatures are signed, in 0.1 K with a 273.0 offset. For
                    // example, 2981 gives 25.1.
                    BmsInstance.SystemCfgs[11].Configs[1].SetValue = (((short)(bytes[1] << 8 | bytes[2])) - 2730) * 0.1;
                    BmsInstance.SystemCfgs[11].Configs[2].SetValue = (((short)(bytes[3] << 8 | bytes[4])) - 2730) * 0.1;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xff)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        var bytes = _rpack.Bytes;
                        // Success requires status 0, more than 25 bytes and a first byte of 0xE5.
                        // The first 25 bytes must also equal the fixed prefix below; any other
                        // prefix shows the error pulse. Replies that fail the length or first-byte
                        // check show nothing at all.
                        if (bytes.Length > 25 && bytes[0] == 0xE5)
                        {
                            byte[] source = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            if (bytes.Take(25).SequenceEqual(source))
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
            }
            else
            {
                // Any other command gets a generic result: a non-zero status pulses the error flag
                // for two seconds and zero pulses success for one second.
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
            }
        }
    }
}
