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
using System.Threading;
using System.Threading.Tasks;
using UnitsNet;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT023_BS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：密钥的挑战（SystemCfgs[8]，读发 0xF0 的 01）与响应（[9]，写发 02，复位密钥发 03），帧由 SecretKeyCommand 组。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = base.GenSystemSettingPack();
            var challenge = KeyPage("KeyChallenge", true, "KeyChallenge");
            challenge.HasRead = true;
            challenge.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x01)));
            var response = KeyPage("KeyResponse", true, "KeyResponse");
            response.HasWrite = response.HasConnect = true;
            response.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x02)));
            response.ConnectTitle = Text("SysConfig_Reset");
            response.Connect = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x03)));
            packs.Add(challenge);
            packs.Add(response);
            return packs;
        }

        /// <summary>
        /// Dispatches one received reply by its command byte. Every recognised command with a
        /// payload calls GlobalMaster.RestoreStatus. Most commands then update BmsInstance, and
        /// many report the outcome by setting ShowSuccess for one second or ShowErr for two
        /// seconds. A command not listed here only reports success or failure, based on _rpack.num.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            double num4;
            if (cmd == 99)
            {
                // A num of 9 is reported as a fault notice; any other num counts as success.
                if (_rpack.num == 9)
                {
                    GlobalMaster.RestoreStatus();
                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                    {
                        LorlaTec.Model.ResourceManager current = LorlaTec.Model.ResourceManager.Current;
                        string[] keys = new string[] { "Toggle", "Fault" };
                        Notice.Show(GlobalMaster.GetStringResourceByKey(keys), current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0)
            {
                if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                {
                    GlobalMaster.RestoreStatus();
                    // The whole payload is read as ASCII with NULs and spaces removed. Replies
                    // shorter than 20 bytes are ignored.
                    string oldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.OldProtocol = oldProtocol;
                }
            }
            else if (cmd == 0x90)
            {
                if (_rpack.Bytes != null)
                {
                    // The first payload byte sizes the pack collections. The communication counter
                    // for the selected pack is then reset and the task manager is marked as
                    // analysed.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().Analysed = true;
                }
            }
            else if (cmd == 0x42)
            {
                if (_rpack.Bytes != null)
                {
                    PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    if ((packAnalog != null) && (packAnalog.packs[0] != null))
                    {
                        double num2 = 0.0;
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (double voltage in packAnalog.packs[0].SingleBatteryVoltages)
                        {
                            num2 += voltage;
                        }
                        // Sanity check: the cell voltages must add up to within 80 to 120 percent
                        // of the reported pack voltage, or the frame is dropped and errIndex is
                        // incremented. For a pack value of 52000 the cell sum must lie between
                        // 41600 and 62400. The check runs before anything is written, so a
                        // rejected frame leaves the previous readings in place.
                        if ((num2 < (packAnalog.packs[0].PackAllVoltage * 0.8)) || (num2 > (packAnalog.packs[0].PackAllVoltage * 1.2)))
                        {
                            //检查 `log` 这个对象是否为真
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                        }
                        else
                        {
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> observables = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> collections = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage voltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            observables.Add(voltage.Alarm);
                                            collections.Add(voltage.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
                                        {
                                            // The alarm and balance flags set by the last 0x44
                                            // reply are carried over to the rebuilt cells. This
                                            // only happens when the old list has at least as many
                                            // entries as the new cell count; otherwise every cell
                                            // starts with the default alarm and no balancing.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j], (packAnalog.packs[0].BatteryNum <= observables.Count) ? observables[j] : default(LorlaTec.Interface.PACKData.AlarmEnum), (packAnalog.packs[0].BatteryNum <= collections.Count) ? collections[j] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Min, max, their one-based positions and the spread are computed
                                // on the calling thread from the parsed array. The SingleBatteries
                                // collection itself is rebuilt later on the UI thread, so the two
                                // may briefly disagree.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when several cells
                                // share the extreme value the lowest-numbered cell is reported.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> observables2 = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo info in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            observables2.Add(info.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
                                        {
                                            // The last two temperature channels are always
                                            // labelled as the MOS sensor and then the ambient
                                            // sensor, and the ones before them are numbered from
                                            // 1. Raw values are in tenths above 2730, so 2980
                                            // gives (2980 - 2730) * 0.1 = 25.0.
                                            if (j < (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                // The previous alarm for the same position is kept
                                                // when one exists, so the display keeps its colour
                                                // until the next 0x44 reply.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < observables2.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? observables2[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                            else if (j == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < observables2.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? observables2[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                            else if (j == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < observables2.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? observables2[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    else
                    {
                        //检查 `log` 这个对象是否为真
                        if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                    }
                }
            }
            else if (cmd == 0x44)
            {
                if (_rpack.Bytes != null)
                {
                    try
                    {
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if ((alarms != null) && (alarms.packs[0] != null))
                        {
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            // The two equalisation bytes become one flag per cell, indexed in the
                            // same order as SingleBatteryAlarms.
                            bool[] isBalanleStatusByBytes = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Cell alarms and balance flags are only applied when their count
                            // matches the cell list built from the last 0x42 reply. If they do not
                            // match, the old flags stay as they are.
                            if ((alarms.packs[0].SingleBatteryAlarms != null) && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length))
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanleStatusByBytes[i];
                                }
                            }
                            // Temperature alarms are applied only when their count matches the
                            // list built by 0x42, which includes the MOS and ambient entries.
                            if ((alarms.packs[0].TemperatureAlarms != null) && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length))
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit 0x80 of the second protection byte marks a fully charged pack.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Instruction byte bits: 0x02 is the charge MOS, 0x04 the discharge
                            // MOS, 0x80 the heater, 0x20 AC input and 0x01 current limiting.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
                            // The charge and discharge direction comes from the sign of the
                            // current stored by the last 0x42 reply, not from this frame.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                            // For the LED alarm and the limit switch, a set control bit means
                            // disabled, so the tests are inverted. The beep alarm bit uses the
                            // opposite sense: set means enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
                            // The fault, protection and warning texts are stored per pack, using
                            // the one-based SelectPack, and then copied to the Current* properties
                            // the view binds to.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // The last entry of AlarmStates equal to 1 means the pack is locked.
                            BmsInstance.PackStates.LockStateLock = alarms.packs[0].AlarmStates[alarms.packs[0].AlarmStates.Count() - 1] == 1;
                            // The 0x99_0809 system setting is seeded from control bit 0x08 only on
                            // the first alarm reply after DefaultStatus is set. A set bit gives
                            // false. Later replies do not overwrite what the user has chosen.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            //检查 `log` 这个对象是否为真
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                        }
                    }
                    catch (Exception exception)
                    {
                        //检查 `log` 这个对象是否为真
                        if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + exception);
                        }
                        BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                    }
                }
            }
            else if (cmd == 0xc1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The software version is the first 20 bytes of the payload, with padding NULs
                    // and spaces removed.
                    string str2 = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = str2;
                }
            }
            else if (cmd == 0xc6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The final 10 bytes hold the hardware version and everything before them is
                    // the software version, so the payload must be at least 10 bytes long.
                    int count = _rpack.Bytes.Length - 10;
                    string str3 = (Encoding.ASCII.GetString(_rpack.Bytes, 0, count) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = str3;
                    string str4 = (Encoding.ASCII.GetString(_rpack.Bytes, count, 10) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = str4;
                }
            }
            else if (cmd == 0xc2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int num5 = _rpack.InfoLen / 2;
                    bool flag3 = false;
                    int num6 = num5 - 20;
                    byte[] destinationArray = new byte[Math.Max(num6, 0)];
                    string str5 = string.Empty;
                    string str6 = string.Empty;
                    // The first 20 characters form the BMS info. Anything beyond that, up to num5
                    // characters, is the pack info, which is only updated when at least one such
                    // character exists.
                    for (int k = 0; k < num5; k++)
                    {
                        if (k <= 0x13)
                        {
                            string str7 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                            str5 = str5 + str7;
                        }
                        else
                        {
                            flag3 = true;
                            if ((k - 20) < num6)
                            {
                                string str8 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                str6 = str6 + str8;
                            }
                        }
                    }
                    str5 = str5.Replace("\0", "").Replace(" ", "");
                    if (flag3)
                    {
                        str6 = str6.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = str6;
                    }
                    BmsInstance.BMSInfo = str5;
                }
            }
            else if (cmd == 0xa1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // An empty history reply ends the record read.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    else
                    {
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData item = new SinglePackData {
                                PackNo = 1
                            };
                            int num8 = 0;
                            string str9 = string.Empty;
                            string str10 = str9;
                            // The year is stored as an offset from 2000, so byte 24 gives 2024.
                            // The other fields are printed without zero padding, for example
                            // "2024-3-5 7:4:9".
                            int num9 = bytes[num8++] + 0x7d0;
                            str9 = str10 + num9.ToString();
                            str9 = str9 + "-";
                            str9 = str9 + bytes[num8++].ToString();
                            str9 = str9 + "-";
                            str9 = str9 + bytes[num8++].ToString();
                            str9 = str9 + " ";
                            str9 = str9 + bytes[num8++].ToString();
                            str9 = str9 + ":";
                            str9 = str9 + bytes[num8++].ToString();
                            str9 = str9 + ":";
                            str9 = str9 + bytes[num8++].ToString();
                            item.DataTime = str9;
                            // Index numbers the records in arrival order; it is based on the count
                            // before the UI-thread Add below runs.
                            item.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
                            int num10 = bytes[num8++];
                            for (int j = 0; j < num10; j++)
                            {
                                // Cell voltages are unsigned big-endian 16-bit values, stored
                                // unscaled.
                                item.SingleBMSVoltages.Add((double) ((ushort) ((bytes[num8++] << 8) + bytes[num8++])));
                            }

                            int num12 = bytes[num8++];
                            for (int j = 0; j < num12; j++)
                            {
                                // Temperatures use the same tenths-above-2730 encoding as the live
                                // data: 2980 gives 25.0.
                                double num14 = (((ushort) ((bytes[num8++] << 8) + bytes[num8++])) - 2730) / 10.0;
                                item.Temperatures.Add(num14);
                            }

                            // Current is signed: 0xFF38 gives -200, which becomes -2.00. Negative
                            // values indicate discharge.
                            item.Current = ((double) ((short) ((bytes[num8++] << 8) + bytes[num8++]))) / 100.0;
                            // Pack voltage is divided by 1000, while the two capacities are
                            // multiplied by 10.
                            item.TotalVoltage = ((double) ((ushort) ((bytes[num8++] << 8) + bytes[num8++]))) / 1000.0;
                            item.RemainingCapacity = ((ushort) ((bytes[num8++] << 8) + bytes[num8++])) * 10;
                            item.FullCapacity = ((ushort) ((bytes[num8++] << 8) + bytes[num8++])) * 10;
                            // The SOC is derived from the remaining and full capacity, then
                            // clamped to the range 0 to 100.
                            double num17 = Math.Round((double) ((item.RemainingCapacity / item.FullCapacity) * 100.0), MidpointRounding.ToEven);
                            if (num17 > 100.0)
                            {
                                num17 = 100.0;
                            }
                            if (num17 < 0.0)
                            {
                                num17 = 0.0;
                            }
                            item.SOC = num17;
                            // The following five bytes, in order, are protection 1, protection 2,
                            // fault, warning 1 and warning 2.
                            byte num18 = bytes[num8++];
                            byte num19 = bytes[num8++];
                            byte num20 = bytes[num8++];
                            byte num21 = bytes[num8++];
                            byte num22 = bytes[num8++];

                            byte num11 = 0;
                            // The instruction byte is optional; older frames without it use 0,
                            // which adds no instruction-based protection text.
                            if (bytes.Count<byte>() >= (num8 + 1))
                            {
                                num11 = bytes[num8++];
                            }
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;
                            item.ErrMsg = GetFaultStr(num20, 0);
                            item.ProtectMsg = GetProtectStr(num18, num19, num11);
                            item.WarnningMsg = GetAlarmStr(num21, num22);
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // Columns for the history grid are requested while
                                // isGenedSaveRecordsCloumn is false, sized from this record's cell
                                // and temperature counts.
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                BmsInstance.BoardData.Add(item);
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
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                    BmsInstance.IsReadBoardRecords = false;
                }
            }
            else if (cmd == 0xb1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    byte[] buffer8 = _rpack.Bytes;
                    string str11 = string.Empty;
                    string str12 = str11;
                    int num23 = buffer8[0] + 0x7d0;
                    str11 = str12 + num23.ToString();
                    str11 = str11 + "-";
                    // Device time is zero-padded to two digits, for example "2024-03-05 07:04:09",
                    // unlike the history timestamps.
                    str11 = str11 + buffer8[1].ToString("D2");
                    str11 = str11 + "-";
                    str11 = str11 + buffer8[2].ToString("D2");
                    str11 = str11 + " ";
                    str11 = str11 + buffer8[3].ToString("D2");
                    str11 = str11 + ":";
                    str11 = str11 + buffer8[4].ToString("D2");
                    str11 = str11 + ":";
                    str11 = str11 + buffer8[5].ToString("D2");
                    BmsInstance.BMSTime = str11;
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xd0)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    // The replies to write commands advance the "Writing (n/15)" label. A non-zero
                    // num shows the error flag for two seconds but still advances the label.
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
            }
            else if (cmd == 0xd1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    byte[] buffer9 = _rpack.Bytes;
                    int index = 0;
                    // Threshold block layout: an enable byte, then big-endian warning, protection
                    // and recovery values in thousandths, then a delay byte in units of 100. A raw
                    // 3650 becomes "3.650" and a delay byte of 20 becomes "2000".
                    BmsInstance.FormCfg1[0].IsEnable = buffer9[index++] != 0;
                    ushort num25 = (ushort)((buffer9[index++] << 8) + buffer9[index++]);
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double) (num25 / 1000.0), 3).ToString("F3"));
                    ushort num26 = (ushort) ((buffer9[index++] << 8) + buffer9[index++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double) (num26 / 1000.0), 3).ToString("F3"));
                    ushort num27 = (ushort) ((buffer9[index++] << 8) + buffer9[index++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double) (num27 / 1000.0), 3).ToString("F3"));
                    byte num28 = buffer9[index++];
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((num28 * 100).ToString());
                }
            }
            else if (cmd == 210)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
            }
            else if (cmd == 0xd3)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                    byte[] buffer10 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg1[1].IsEnable = buffer10[index++] != 0;
                    ushort num30 = (ushort) ((buffer10[index++] << 8) + buffer10[index++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double) (num30 / 1000.0), 3).ToString("F3"));
                    ushort num31 = (ushort) ((buffer10[index++] << 8) + buffer10[index++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double) (num31 / 1000.0), 3).ToString("F3"));
                    ushort num32 = (ushort) ((buffer10[index++] << 8) + buffer10[index++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double) (num32 / 1000.0), 3).ToString("F3"));
                    byte num33 = buffer10[index++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((num33 * 100).ToString());
                }
            }
            else if (cmd == 0xd4)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
            }
            else if (cmd == 0xd5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                    byte[] buffer11 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg1[2].IsEnable = buffer11[index++] != 0;
                    ushort num35 = (ushort)((buffer11[index++] << 8) + buffer11[index++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double) (num35 / 1000.0), 3).ToString("F3"));
                    ushort num36 = (ushort) ((buffer11[index++] << 8) + buffer11[index++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double) (num36 / 1000.0), 3).ToString("F3"));
                    ushort num37 = (ushort) ((buffer11[index++] << 8) + buffer11[index++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double) (num37 / 1000.0), 3).ToString("F3"));
                    byte num38 = buffer11[index++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((num38 * 100).ToString());
                }
            }
            else if (cmd == 0xd6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                }
            }
            else if (cmd == 0xd7)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                    byte[] buffer12 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg1[3].IsEnable = buffer12[index++] != 0;
                    ushort num40 = (ushort) ((buffer12[index++] << 8) + buffer12[index++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double) (num40 / 1000.0), 3).ToString("F3"));
                    ushort num41 = (ushort) ((buffer12[index++] << 8) + buffer12[index++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double) (num41 / 1000.0), 3).ToString("F3"));
                    ushort num42 = (ushort) ((buffer12[index++] << 8) + buffer12[index++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double) (num42 / 1000.0), 3).ToString("F3"));
                    byte num43 = buffer12[index++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((num43 * 100).ToString());
                }
            }
            else if (cmd == 0xd8)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
            }
            else if (cmd == 0xd9)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                    byte[] buffer13 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = buffer13[index++] != 0;
                    ushort num45 = (ushort) ((buffer13[index++] << 8) + buffer13[index++]);
                    // These values are passed on unscaled, except for the delay byte, which is
                    // multiplied by 100.
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue((double) num45);
                    ushort num46 = (ushort) ((buffer13[index++] << 8) + buffer13[index++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue((double) num46);
                    byte num47 = buffer13[index++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue((double) (num47 * 100));
                }
            }
            else if (cmd == 0xda)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                }
            }
            else if (cmd == 0xdb)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                    byte[] buffer14 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = buffer14[index++] != 0;
                    // The values are signed on the wire, but their absolute values are stored, so
                    // a negative raw value shows as positive.
                    short num49 = (short) ((buffer14[index++] << 8) + buffer14[index++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue((double) Math.Abs(num49));
                    short num50 = (short) ((buffer14[index++] << 8) + buffer14[index++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue((double) Math.Abs(num50));
                    byte num51 = buffer14[index++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue((double) (num51 * 100));
                }
            }
            else if (cmd == 220)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
            }
            else if (cmd == 0xdd)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                    byte[] buffer15 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg2[0].IsEnable = buffer15[index++] != 0;
                    ushort num53 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    // Temperature thresholds are in tenths of a kelvin, with 273 subtracted after
                    // scaling: 2981 gives 298.1 - 273 = 25.10.
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double) (num53 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num54 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double) (num54 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num55 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double) (num55 / 10.0), 2) - 273.0).ToString("F2"));
                    // The second threshold group in this reply has no enable byte of its own and
                    // shares the first group's flag.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    ushort num56 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double) (num56 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num57 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double) (num57 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num58 = (ushort) ((buffer15[index++] << 8) + buffer15[index++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double) (num58 / 10.0), 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xde)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
            }
            else if (cmd == 0xdf)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                    byte[] buffer16 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg2[1].IsEnable = buffer16[index++] != 0;
                    ushort num60 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double) (num60 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num61 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double) (num61 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num62 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double) (num62 / 10.0), 2) - 273.0).ToString("F2"));
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort num63 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double) (num63 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num64 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double) (num64 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num65 = (ushort) ((buffer16[index++] << 8) + buffer16[index++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double) (num65 / 10.0), 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xe2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
            }
            else if (cmd == 0xe3)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                    byte[] buffer17 = _rpack.Bytes;
                    int index = 0;
                    short num67 = (short) ((buffer17[index++] << 8) + buffer17[index++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue((double) Math.Abs(num67));
                    byte num68 = buffer17[index++];
                    // The delay byte is in units of 25, so 4 becomes 100.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue((double) (num68 * 0x19));
                }
            }
            else if (cmd == 0xe4)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
            }
            else if (cmd == 0xe5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                    byte[] buffer18 = _rpack.Bytes;
                    int index = 0;
                    num4 = buffer18[index];
                    // Same unit of 25 as the delay in 0xE3.
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(num4 * 25);
                }
            }
            else if (cmd == 0xa8)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
            }
            else if (cmd == 160)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                    byte[] buffer19 = _rpack.Bytes;
                    int index = 0;
                    ushort num69 = (ushort) ((buffer19[index++] << 8) + buffer19[index++]);
                    // The first value is divided by 1000 and the second is stored as received.
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue((double) (num69 / 1000.0));
                    ushort num70 = (ushort) ((buffer19[index++] << 8) + buffer19[index++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue((double) num70);
                }
            }
            else if (cmd == 0xb5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
            }
            else if (cmd == 0xb6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                    byte[] buffer20 = _rpack.Bytes;
                    int index = 0;
                    ushort num71 = (ushort) ((buffer20[index++] << 8) + buffer20[index++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue((double) (num71 / 1000.0));
                    ushort num72 = (ushort) ((buffer20[index++] << 8) + buffer20[index++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue((double) num72);
                }
            }
            else if (cmd == 0xae)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
            }
            else if (cmd == 0xaf)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                    byte[] buffer21 = _rpack.Bytes;
                    int index = 0;
                    ushort num73 = (ushort) ((buffer21[index++] << 8) + buffer21[index++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue((double) (num73 / 1000.0));
                    ushort num74 = (ushort) ((buffer21[index++] << 8) + buffer21[index++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue((double) num74);
                    byte num75 = buffer21[index++];
                    // The final byte is stored unscaled.
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue((double) num75);
                }
            }
            else if (cmd == 0xe0)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
            }
            else if (cmd == 0xe1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                    byte[] buffer22 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg2[4].IsEnable = buffer22[index++] != 0;
                    ushort num76 = (ushort) ((buffer22[index++] << 8) + buffer22[index++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double) (num76 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num77 = (ushort) ((buffer22[index++] << 8) + buffer22[index++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double) (num77 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num78 = (ushort) ((buffer22[index++] << 8) + buffer22[index++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double) (num78 / 10.0), 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 230)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // 230 and 0xE7 end the sequence: the executing indicator and the step label
                    // are cleared whatever the result.
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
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
            else if (cmd == 0xe7)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    BmsInstance.ShowExecuting = false;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    BmsInstance.ReadStatu = string.Empty;
                    byte[] buffer23 = _rpack.Bytes;
                    int index = 0;
                    BmsInstance.FormCfg2[6].IsEnable = buffer23[index++] != 0;
                    ushort num80 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double) (num80 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num81 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double) (num81 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num82 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double) (num82 / 10.0), 2) - 273.0).ToString("F2"));
                    // In this reply the group read second, FormCfg2[5], inherits the enable flag
                    // of the first, FormCfg2[6].
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort num83 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double) (num83 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num84 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double) (num84 / 10.0), 2) - 273.0).ToString("F2"));
                    ushort num85 = (ushort) ((buffer23[index++] << 8) + buffer23[index++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double) (num85 / 10.0), 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xa6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    byte[] buffer24 = _rpack.Bytes;
                    int index = 0;
                    ushort num86 = (ushort) ((buffer24[index++] << 8) + buffer24[index++]);
                    // All three values are multiplied by 10 before being stored.
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue =num86 * 10;
                    ushort num87 = (ushort) ((buffer24[index++] << 8) + buffer24[index++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue =num87 * 10;
                    ushort num88 = (ushort) ((buffer24[index++] << 8) + buffer24[index++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue =num88 * 10;
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xed)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    byte[] buffer25 = _rpack.Bytes;
                    int index = 0;
                    ushort num89 = (ushort) ((buffer25[index++] << 8) + buffer25[index++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue =num89;
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xeb)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    byte[] buffer26 = _rpack.Bytes;
                    int index = 0;
                    // Only an exact 3-byte reply sets the CAN, RS485 and mode selections. Any
                    // other length stores -1 in all three, so the view shows nothing selected.
                    if (buffer26.Length == 3)
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = buffer26[index++];
                        BmsInstance.ProtocolSetting.RS485Protocol = buffer26[index++];
                        BmsInstance.ProtocolSetting.Mode = buffer26[index++];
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
                    byte[] buffer27 = _rpack.Bytes;
                    int index = 0;
                    byte num90 = buffer27[index++];
                    BmsInstance.CANProtocolNumber = num90;
                    // The layout is a CAN count followed by that many serial bytes, then an RS485
                    // count followed by that many serials. Items are appended to the existing
                    // lists.
                    for (int k = 0; k < num90; k++)
                    {
                        BmsInstance.CANProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(buffer27[index++]));
                    }
                    byte num92 = buffer27[index++];
                    BmsInstance.RS485ProtocolNumber = num92;
                    for (int k = 0; k < num92; k++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(buffer27[index++]));
                    }
                }
            }
            else if (cmd == 0x61)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    byte[] buffer28 = _rpack.Bytes;
                    int Offset = 0;
                    byte num93 = buffer28[Offset++];
                    // PACKCOMMAND from the request decides the decoding: element 0 being zero
                    // means plain ASCII names, element 1 equal to 1 selects the RS485 list, and
                    // element 2 must equal the returned count or the reply is ignored.
                    bool flag6 = _rpack.PACKCOMMAND[0] == 0;
                    if (num93 == _rpack.PACKCOMMAND[2])
                    {
                        ObservableCollection<LorlaTec.Model.Setting.ProtocolItem> source = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int k = 0; k < num93; k++)
                        {
                            LorlaTec.Model.Setting.ProtocolItem protocol;
                            byte num95 = buffer28[Offset++];
                            string str14 = "";
                            if (flag6)
                            {
                                // Each name is NUL-terminated and is preceded by its serial byte.
                                while (Offset < buffer28.Length)
                                {
                                    string str15 = Encoding.ASCII.GetString(buffer28, Offset++, 1);
                                    if (str15 == "\0")
                                    {
                                        break;
                                    }
                                    str14 = str14 + str15;
                                }
                            }
                            else
                            {
                                List<byte> list = new List<byte>();
                                while (Offset < buffer28.Length)
                                {
                                    byte item = buffer28[Offset++];
                                    if (item == 0)
                                    {
                                        break;
                                    }
                                    list.Add(item);
                                }
                                // A first byte from 0xE0 to 0xEF is the lead of a three-byte UTF-8
                                // sequence, so the name is decoded as UTF-8; otherwise it is
                                // decoded as GB2312.
                                if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    str14 = Encoding.UTF8.GetString(list.ToArray());
                                }
                                else
                                {
                                    str14 = Encoding.GetEncoding("GB2312").GetString(list.ToArray());
                                }
                            }
                            // Names are matched to list items by serial. Serials not in the list,
                            // which is filled by 0x60, are ignored.
                            protocol = source.FirstOrDefault<LorlaTec.Model.Setting.ProtocolItem>(n => (n.ProtocolSerial == num95));
                            if (protocol != null)
                            {
                                protocol.ProtocolName = str14;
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
                    byte[] buffer30 = _rpack.Bytes;
                    int index = 0;
                    if (buffer30.Length == 2)
                    {
                        byte num98 = buffer30[index++];
                        // The selection stores the list position whose serial matches, not the
                        // serial itself. A serial with no match leaves the previous selection
                        // unchanged.
                        for (int k = 0; k < BmsInstance.CANProtocolList.Count<LorlaTec.Model.Setting.ProtocolItem>(); k++)
                        {
                            if (BmsInstance.CANProtocolList[k].ProtocolSerial == num98)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = k;
                                break;
                            }
                        }
                        byte num99 = buffer30[index++];
                        for (int k = 0; k < BmsInstance.RS485ProtocolList.Count<LorlaTec.Model.Setting.ProtocolItem>(); k++)
                        {
                            if (BmsInstance.RS485ProtocolList[k].ProtocolSerial == num99)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = k;
                                break;
                            }
                        }
                        // Mode -2 distinguishes this reply from the 3-byte 0xEB form, which also
                        // carries a mode.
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
            else if (cmd == 0xff)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        byte[] buffer31 = _rpack.Bytes;
                        // Success is reported only if the first 25 bytes equal the fixed prefix
                        // below. A reply starting with another byte, or one that is too short,
                        // shows neither flag.
                        if ((buffer31.Length > 0x19) && (buffer31[0] == 0xe5))
                        {
                            byte[] second = new byte[] { 
                                0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 
                                0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a
                             };
                            if (buffer31.Take<byte>(0x19).SequenceEqual<byte>(second))
                            {
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(delegate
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
            else if (cmd == 240)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        byte[] buffer32 = _rpack.Bytes;
                        byte num103 = buffer32[0];
                        // A reply longer than one byte is stored as an ASCII string. A single byte
                        // of 0 means success and any other single byte means failure.
                        if (buffer32.Length > 1)
                        {
                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Encoding.ASCII.GetString(buffer32);
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (buffer32[0] == 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                }
            }
            else if (_rpack.Bytes != null)
            {
                // Commands without their own handler only signal their status through num, where
                // zero means success.
                if (_rpack.num != 0)
                {
                    GlobalMaster.RestoreStatus();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowErr = true;
                        Thread.Sleep(2000);
                        BmsInstance.ShowErr = false;
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
        }
    }
}
