/*
 * Decodes reply packets from the BMS, already split into command byte, status (num) and payload
 * (Bytes), and writes the decoded values into the shared BmsInstance state that the monitoring and
 * settings views read. AnalyseData is the only entry point: it switches on the command byte, walks
 * the payload with a running index, reads big-endian fields in a fixed order, scales them and
 * stores them in fixed slots of BmsInstance collections such as MonitoringData, FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs. Most branches call GlobalMaster.RestoreStatus, treat a nonzero
 * num as a failure reported by the device, and raise ShowSuccess, ShowErr or ShowUnSup for a
 * moment from a background task. Changes to collections the UI shows are queued through
 * DispatcherHelper. Some replies rely on earlier ones: 0x44 alarms apply only after 0x42 has built
 * cell and temperature lists of the same length, and 0x61 names attach only to protocol items that
 * 0x60 added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// OT038_HZ_UART_HS001_V10协议
    /// </summary>
    public partial class OT038_HZ_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Commands of the replies: the codes the case comments give (0xD1, 0xD3 ... 0xA6), the others those
        /// OT019_YL_UART_HS001_V10 switches on for the same handlers, which come in the same order.
        /// </summary>
        private enum HSUPCMD : byte
        {
            /// <summary>
            /// Each value here is cast to byte and used as a case label in AnalyseData, so every
            /// value must stay distinct, and none may equal the literal labels 0xED, 0xEB, 0x60,
            /// 0x61 or 0x62 used there; two equal case labels do not compile.
            /// </summary>
            Exit = 0x63,
            读取软件版本信息 = 0x00,
            读取电池包数量 = 0x90,
            读取模拟量 = 0x42,
            读取电池告警信息 = 0x44,
            读取固件版本信息 = 0xC1,
            读取硬件版本信息 = 0xC6,
            读取产品信息 = 0xC2,
            读取板端记录 = 0xA1,
            写BMS时间 = 0xB1,
            系统配置写入 = 0xD0,
            系统配置读取 = 0xD1,
            过压配置写入2 = 0xD2,
            过压配置读取2 = 0xD3,
            放电欠压写入1 = 0xD4,
            放电欠压读取1 = 0xD5,
            充电欠压写入1 = 0xD6,
            电池基本状态及电压保护读取3 = 0xD7,
            电池基本状态及电压保护写入4 = 0xD8,
            电池基本状态及电压保护读取4 = 0xD9,
            充放电模式写入4 = 0xDA,
            充放电模式读取4 = 0xDB,
            开机保温灌温配置写入2 = 0xDC,
            开机保温灌温配置读取2 = 0xDD,
            充电高温附加写入2 = 0xDE,
            充电高温附加读取2 = 0xDF,
            均衡与ACIN配置写入2 = 0xE2,
            均衡与Acin配置读取 = 0xE3,
            复月模式写入2 = 0xE4,
            复月模式读取2 = 0xE5,
            MCU配置写入2 = 0xA8,
            MCU配置读取2 = 0xA0,
            MCU配置写入1 = 0xB5,
            MCU配置读取1 = 0xB6,
            温度配置写入1 = 0xAE,
            温度配置读取1 = 0xAF,
            Dcdc配置写入 = 0xE0,
            Dcdc配置读取 = 0xE1,
            采样值读取 = 0xE6,
            环温读取 = 0xE7,
            Pack电量补写 = 0xA6,
            读取wifi全配置 = 0x64,
            读取wifi型号 = 0x66,
            读取蓝牙信号强度 = 0x67,
            读取MCU时钟频率及运行时间 = 0x80,
            读产品包全部升级使能状态 = 0xFF,
        }

        /// <summary>
        /// Module sub-commands wrapped by GenB35CMD; the codes the sibling protocols send for the same settings.
        /// </summary>
        private enum B35BleCmd
        {
            /// <summary>
            /// The 0x67 branch compares these same three values, written as literals, against the
            /// two bytes at payload offsets 3 and 4. Changing a value here without changing that
            /// branch leaves the reply unmatched, and it then falls to that switch's error default.
            /// </summary>
            ConnectWiFi = 0x0F03,
            SetBleName = 0x0F04,
            ConnectSSID = 0x0F05,
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="_rpack">处理过的数据数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            
            // Every branch except 0x63 does nothing when Bytes is null. A command with no case of
            // its own goes to default, which only shows a success or error flag based on num. The
            // payload offsets below assume the device sends the full field layout; a short payload
            // throws IndexOutOfRangeException, and only 0x44 and 0xA1 catch it here.
            switch (_rpack.cmd)
            {
                
                // This branch ignores Bytes and decides only on num, so it also runs on a reply
                // that has no payload.
                case (byte)HSUPCMD.Exit:  //退出  根据响应的数据长度判断是工程or普通
                    #region 命令分支0x63
                    // Both paths call RestoreStatus. Only num equal to 9 shows the warning toast,
                    // and the toast is posted to the UI thread because Notice.Show is a UI call.
                    // Any other num shows the one-second ShowSuccess flag.
                    if (_rpack.num == 0x9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3, MessageBoxIcon.Warning);

                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised on a background task so that the one-second Sleep
                        // does not hold up packet handling. It goes true and then false, so a
                        // bound indicator shows for about one second. The same pattern runs all
                        // through this method, with 2000 ms for ShowErr and ShowUnSup.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取软件版本信息: //      
                    #region 命令分支0x00

                    // A payload shorter than 20 bytes is ignored, and RestoreStatus is not called
                    // then. Otherwise the whole payload is decoded as ASCII and every NUL and
                    // space is removed, so "V1.0 \0\0" becomes "V1.0".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "")
                            .Replace(" ", "");
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取电池包数量://        
                    #region 命令分支0x90
                    // Only the first payload byte is used as the pack count. An empty array throws
                    // on the index before RestoreStatus runs.
                    if (_rpack.Bytes != null)
                    {
                        //==================== eg: 7E 05 90 00 00 01 02 2E FA ==============
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取模拟量: // 
                    #region 命令分支0x42

                    if (_rpack.Bytes != null)
                    {

                        //读取模拟量
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                        // A null first pack entry sends the reply to the else branch, which logs
                        // and counts a failure instead of updating the display.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double sum = 0;
                            // The values below go to the pack chosen by SelectPack, not to the
                            // pack named by adr. adr is only recorded as CurrentAdr.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double item in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }

                            // SelectPack is 1-based: pack 1 uses MonitoringData[0]. SelectPack
                            // must be at least 1 and no more than the count of MonitoringData, or
                            // this index throws.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = analog.packs[0].TotalCHGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = analog.packs[0].TotalDSGCapacity;

                            // Voltage arrives in thousandths and current in hundredths, so a raw
                            // voltage of 52000 is stored as 52.0 and a raw current of -1250 as
                            // -12.5. The sign of the current is kept, and the 0x44 branch reads it
                            // later to set its charge and discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;

                            // Capacities and the overall totals are stored as received, with no
                            // scaling, unlike the voltage and current fields.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;




                            #region 单体数量
                            //单体数 
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt inside a lambda queued to the UI
                                // thread, so it runs after the statements that follow it. The max
                                // and min lines below read analog directly and do not wait for the
                                // rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells are already listed, each cell's old alarm and
                                    // balance state is saved first, so that a new voltage reading
                                    // does not wipe out state that the 0x44 branch set.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balacnstates = new ObservableCollection<bool>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(v.Alarm);
                                            balacnstates.Add(v.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        // Saved states are reused only when the new cell count is
                                        // no larger than the old one. With 16 cells before and 15
                                        // now, cells 1 to 15 keep their states. With 17 now, every
                                        // cell starts again at alarm 0 and not balanced, because
                                        // index 16 has no saved state.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                            analog.packs[0].SingleBatteryVoltages[i],
                                            analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0,
                                            analog.packs[0].BatteryNum <= balacnstates.Count ? balacnstates[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill no earlier state exists, so each cell
                                        // is created from its index and voltage only. Cell numbers
                                        // start at 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                               analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });


                                // Max and Min run over the whole voltage array, not only the first
                                // BatteryNum entries, and keep the raw unit. Array.IndexOf returns
                                // the first match, so for voltages [3300, 3310, 3310] the max
                                // index is 2, not 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // With a max of 3310 and a min of 3300, the difference stored is
                                // 10, in the same raw unit as the cell voltages.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion

                            #region 温度
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // As with cells, the temperature list is rebuilt on the UI thread,
                                // and earlier alarm states are kept so that 0x44 alarm marks
                                // survive.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(v.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are always labelled as the MOS
                                            // and environment sensors, and all the others as
                                            // numbered cell sensors. With 6 readings, indexes 0 to
                                            // 3 become headers 1 to 4, index 4 becomes MOS and
                                            // index 5 becomes ENV. With a single reading, only the
                                            // ENV label is used.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw 2981 becomes (2981 - 2730) * 0.1 = 25.1,
                                                // rounded to one decimal. Unlike the cell rule, an
                                                // alarm is kept for each index that existed before,
                                                // so a list that grows keeps the alarms of its first
                                                // entries.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                     i < alarms.Count() ? alarms[i] : 0
                                                 ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                     i < alarms.Count() ? alarms[i] : 0
                                                 ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                     i < alarms.Count() ? alarms[i] : 0
                                                 ));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: entries are created with the same labels and
                                        // conversion but no alarm state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                   ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)
                                                    ));
                                            }
                                        }
                                    }

                                });

                            }
                            #endregion
                            // This is assigned before the queued UI rebuilds have run, so the cell
                            // and temperature lists reached through it may change a moment later.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Logging is written only when SysConfig.Log is on. errIndex counts
                            // every decode failure, and RestoreStatus is not called on this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取电池告警信息: //    
                    #region 命令分支0x44
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Any exception from the constructor or from the steps below, such as
                            // an index past the end of a list, reaches the catch, which logs and
                            // counts it the same way as a null pack.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                            if (alarm != null && alarm.packs[0] != null)
                            {
                                
                                //数据包整体电压
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;

                                // The two equalisation bytes give one bool per cell, indexed by
                                // cell position below. The array must hold at least as many
                                // entries as there are cell alarms.
                                bool[] balancedstatus = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                //单体状态
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Per-cell alarms are applied only when the displayed cell
                                    // count equals the alarm count. This needs a prior 0x42 reply
                                    // whose queued UI rebuild has already run; if it has not, the
                                    // alarms of this reply are skipped.
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedstatus[i];
                                    }
                                }
                                //温度告警状态
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same rule: the list built by
                                    // 0x42, including the MOS and ENV entries, must be exactly as
                                    // long as the alarm array.
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // FullyCharge is bit 7 of the second protect byte. BT and WIFI
                                // status are bits 0 and 1 of the third protect byte.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarm.packs[0].ProtectStates3 & 0x02) == 0x02;

                                //指示状态
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                // Instruction bits: bit 1 is the charge MOS, bit 2 the discharge
                                // MOS, bit 7 the heater, bit 5 ACin and bit 0 Limit. For example,
                                // 0x26 sets the charge MOS, the discharge MOS and ACin, and clears
                                // the heater and Limit.
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;

                                //控制
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ControlStates & 0x40) == 0x40);
                                // These two flags come from the current that the latest 0x42 reply
                                // stored, not from this packet. A current of exactly zero leaves
                                // both false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // The LED alarm and limit bits are inverted: a set bit means
                                // disabled. With ControlStates 0x21 the LED alarm is off (bit 5
                                // set), the limit is on (bit 4 clear) and the beep is on (bit 0
                                // set).
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((alarm.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((alarm.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                                //故障/保护/预警说明
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                                // The protect text takes the instruction byte and the third
                                // protect byte as well as the two protect bytes, so it can reflect
                                // MOS and module bits too. The 0xA1 record branch passes only
                                // three arguments.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, Convert.ToByte(alarm.packs[0].InstructionsStates), Convert.ToByte(alarm.packs[0].ProtectStates3));
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);

                                // The Current* properties copy the selected pack's entries so the
                                // bound view shows the pack chosen by SelectPack.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes this a one-shot: only the first 0x44 after
                                // the flag is set copies the control bit into the system config.
                                // Clearing the flag stops later replies from overwriting what the
                                // user then changes.
                                if (DefaultStatus)  //设置默认值
                                {

                                    // The config entry under this key becomes true when bit 3 of
                                    // ControlStates is clear, and false when it is set.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the parsed alarm data has no first pack. It is
                                // handled the same way as a failed 0x42.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unlike the null-pack path, the exception text is added to the log
                            // message.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
 
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取固件版本信息://     
                    #region 命令分支0xC1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded, and padding NULs and spaces are
                        // removed. A payload shorter than 20 bytes throws, and this branch does
                        // not catch it.
                        string str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)??"").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取硬件版本信息://    
                    #region 命令分支0xC6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //pack版本
                        int PackCodeLen = (_rpack.Bytes.Length - 0X0A);
                        // The last 10 bytes are the hardware text and everything before them is
                        // the pack text. For a 30-byte payload, bytes 0 to 19 are pack text and
                        // bytes 20 to 29 are hardware text. A payload under 10 bytes gives a
                        // negative length and throws.
                        string packCode = (Encoding.ASCII.GetString(_rpack.Bytes, 0, PackCodeLen)??"").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = packCode;
                        //硬件
                        string hard = (Encoding.ASCII.GetString(_rpack.Bytes, PackCodeLen, 0x0A)??"").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.HardwareVersion = hard;
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.读取产品信息://      
                    #region 命令分支0xC2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. With InfoLen 80, len is 40 and
                        // packLen is 20: characters 0 to 19 go to the BMS text and characters 20
                        // to 39 go to the pack text.
                        int len = _rpack.InfoLen / 2;
                        byte[] nameByte = new byte[20];
                        bool isEmpty = false;
                        int packLen = len - 20;
                        byte[] packByte = new byte[Math.Max(packLen, 0)];

                        //string
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // The payload is decoded as ASCII again on every pass, and one character
                        // is taken at index i. The payload must therefore decode to at least len
                        // characters, or Substring throws.
                        for (int i = 0; i < len; i++)
                        {
                           // The first 20 characters always form the BMS text, even when len is
                           // smaller. For len 12, only those 12 are read.
                           if (i <= 19)
                           {
                                var bmsStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i,1);
                                bmsInfo += bmsStr;
                            }
                           else
                           {
                                isEmpty = true;
                                // Characters past the BMS text are taken only while they fit
                                // within packLen. With len 40, every character from 20 to 39 is
                                // taken.
                                if (i - 20<packLen)
                                {
                                    var packStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += packStr;
                                }
                                
                           }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "")
                            .Replace(" ", "");
                        // isEmpty becomes true as soon as any index past 19 is visited. So
                        // PACKInfo is replaced only when the reply is longer than 20 characters;
                        // otherwise it keeps its old value.
                        if (isEmpty)                      
                        {
                            packInfo = packInfo.Replace("\0", "")
                           .Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }                           
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.读取板端记录://     
                    #region 命令分支0xA1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the record read: IsReadBoardRecords goes false,
                        // and no record is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                byte[] info = _rpack.Bytes;

                                SinglePackData data = new SinglePackData();
                                data.PackNo = 1;
                                //解包
                                int Step = 0;

                                string time = string.Empty;

                                // The first six bytes are year minus 2000, month, day, hour,
                                // minute and second. They are joined without zero padding, so
                                // minute byte 5 shows as "5", not "05" as in 0xB1.
                                time += info[Step++] + 2000;
                                time += '-';
                                time += info[Step++];
                                time += '-';
                                time += info[Step++];
                                time += ' ';
                                time += info[Step++];
                                time += ':';
                                time += info[Step++];
                                time += ':';
                                time += info[Step++];

                                data.DataTime = time;
                                // The record number is the current count plus one. The count is
                                // read here, before the queued UI add below has run.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                int cells;
                                {
                                    // One byte gives the cell count, and each cell then takes two
                                    // bytes. C# evaluates the two info[Step++] reads from left to
                                    // right, so the first byte is the high byte: 0C E4 gives 3300.
                                    cells = info[Step++];

                                    for (int i = 0; i < cells; i++)
                                    {
                                        data.SingleBMSVoltages.Add(Convert.ToUInt16((info[Step++] << 8) + info[Step++]));
                                    }
                                }
                                {
                                    int TemperatureNum = info[Step++];
                                    double temperature = 0;
                                    for (int i = 0; i < TemperatureNum; i++)
                                    {
                                        // One byte gives the sensor count, followed by two bytes
                                        // per sensor. A raw 2981 becomes (2981 - 2730) / 10.0 =
                                        // 25.1.
                                        temperature = (Convert.ToUInt16((info[Step++] << 8) + info[Step++]) - 2730) / 10.0;
                                        data.Temperatures.Add(temperature);
                                    }
                                }
                                // Current is cast to Int16 before scaling, so it keeps its sign:
                                // FF 38 is 65336 as an int, -200 as Int16, and -2.0 after
                                // division.
                                data.Current = (Int16)((info[Step++] << 8) + info[Step++]) / 100.0;
                                data.TotalVoltage = Convert.ToUInt16((info[Step++] << 8) + info[Step++]) / 1000.0;
                                // Both capacities are stored at ten times the raw value, so a raw
                                // 500 becomes 5000. SOC below is worked out from these scaled
                                // values.
                                data.RemainingCapacity = Convert.ToUInt16((info[Step++] << 8) + info[Step++]) * 10;
                                data.FullCapacity = Convert.ToUInt16((info[Step++] << 8) + info[Step++]) * 10;

                                // SOC is the remaining capacity over the full capacity, as a
                                // percentage rounded to a whole number and clamped to the range 0
                                // to 100. Remaining 4000 and full 5000 give 80.
                                double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }

                                data.SOC = soc;

                                byte Protection1, Protection2, error, warnning1, warnning2;

                                // Five status bytes follow, in a fixed order: protect 1, protect
                                // 2, fault, warning 1 and warning 2.
                                Protection1 = info[Step++];
                                Protection2 = info[Step++];
                                error = info[Step++];
                                warnning1 = info[Step++];
                                warnning2 = info[Step++];

                                byte ChgMos = 0;
                                // The charge MOS byte is optional. It is read only when at least
                                // one more byte is left, and stays 0 otherwise, so both shorter
                                // and longer record layouts decode.
                                if (info.Count() >= Step + 1)
                                {
                                    ChgMos = info[Step++];
                                }

                                // A record with zero cells has an empty voltage list, so Max
                                // throws, and the catch then ends the record read.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // Only one fault byte is sent in a record, so the second fault
                                // argument is passed as 0.
                                data.ErrMsg = GetFaultStr(error, 0);
                                data.ProtectMsg = GetProtectStr(Protection1, Protection2, ChgMos);
                                data.WarnningMsg = GetAlarmStr(warnning1, warnning2);

                                // The message asks the view to build columns from this record's
                                // cell and sensor counts. It is sent for every record while
                                // isGenedSaveRecordsCloumn stays false, and this method never
                                // changes that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(
                                        new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count())
                                        , "GenBoardColumn");
                                }
                                // The add and the scroll request are queued together on the UI
                                // thread, so the list scrolls after the new row exists.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any decode failure, such as a record shorter than its counts
                                // claim, ends the read the same way an empty payload does.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read, unlike most branches, which
                        // just ignore it.
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    #endregion
                    break;
                case (byte)HSUPCMD.写BMS时间: // 
                    #region 命令分支0xB1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        string time = string.Empty;

                        // The time echoed by the device uses the same six-byte layout as the 0xA1
                        // record, but each field after the year is zero-padded to two digits, so
                        // hour 9 and minute 5 become "09:05". RestoreStatus is called first, so a
                        // payload under six bytes throws after that call.
                        time += data[0] + 2000;
                        time += '-';
                        time += data[1].ToString("D2");
                        time += '-';
                        time += data[2].ToString("D2");
                        time += ' ';
                        time += data[3].ToString("D2");
                        time += ':';
                        time += data[4].ToString("D2");
                        time += ':';
                        time += data[5].ToString("D2");

                        BmsInstance.BMSTime = time;
                        //写BMS时间成功提示

                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.系统配置写入: // 
                    #region 命令分支0xD0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgements share one pattern: a nonzero num clears
                        // ShowExecuting and flashes ShowErr for two seconds, and the progress text
                        // is updated whether the write failed or not. The write step numbers are
                        // 0xD0=1, 0xD2=2, 0xD6=3, 0xD4=4, 0xD8=5, 0xDA=6, 0xE2=7, 0xAE=8, 0xDC=9,
                        // 0xDE=10, 0xE4=11, 0xB5=12, 0xA8=13 and 0xE0=14.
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    #endregion

                    break;

                case (byte)HSUPCMD.系统配置读取: // 0xd1
                    #region 命令分支0xD1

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
                        // Read replies count steps the same way, with the read codes one above
                        // their write codes except the MCU pairs. The payload is parsed even when
                        // num is nonzero. This layout is one enable byte, three big-endian values
                        // in thousandths and one delay byte, eight bytes in all, and it fills
                        // FormCfg1[0].
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //1.放电过压告警
                        BmsInstance.FormCfg1[0].IsEnable = origin[index++] != 0x00;
                        // Any nonzero first byte means enabled. The value 0E 74 is 3700, which is
                        // stored as the text "3.700".
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //2.放电过压保护
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //3.放电过压恢复
                        UInt16 val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));

                        //4.放电过压延时
                        Byte val3 = origin[index++];
                        // The delay byte is multiplied by 100, so a byte of 20 gives "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((val3) * 100).ToString());
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.过压配置写入2: // 
                    #region 命令分支0xD2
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
                        // Step 2 of the write sequence; no payload fields are read.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.过压配置读取2: // 0xD3

                    #region 命令分支0xD3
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
                        // Same eight-byte layout as 0xD1, stored in FormCfg1[1].
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //1.充电过压告警
                        BmsInstance.FormCfg1[1].IsEnable = origin[index++] != 0x00;
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //2.充电过压保护
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //3.充电过压恢复
                        UInt16 val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));

                        //4.充电过压延时
                        Byte val3 = origin[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((val3) * 100).ToString());
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.放电欠压写入1: // 
                    #region 命令分支0xD4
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
                        // This acknowledgement is step 4, while 0xD6 is step 3, so step numbers do
                        // not follow command codes.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";

                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.放电欠压读取1: // :0xD5

                    #region 命令分支0xD5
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
                        // Same eight-byte layout as 0xD1, stored in FormCfg1[2] as read step 4.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //1.放电欠压告警
                        BmsInstance.FormCfg1[2].IsEnable = origin[index++] != 0x00;
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //2.放电欠压保护
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //3.放电欠压恢复
                        UInt16 val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));

                        //4.放电欠压延时
                        Byte val3 = origin[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((val3) * 100).ToString());
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.充电欠压写入1://     
                    #region 命令分支0xD6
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
                        // Step 3 of the write sequence. Its read reply is 0xD7, which fills
                        // FormCfg1[3].
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";

                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.电池基本状态及电压保护读取3: //     
                    #region 命令分支0xD7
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
                        // Although this is read step 3, it has the same eight-byte layout as 0xD1
                        // and fills FormCfg1[3], the slot after 0xD5's FormCfg1[2].
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        //1.充电欠压告警
                        BmsInstance.FormCfg1[3].IsEnable = origin[index++] != 0x00;
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(val / 1000.0, 3).ToString("F3"));
                        //2.充电欠压保护
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //3.充电欠压恢复
                        UInt16 val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));

                        //4.充电欠压延时
                        Byte val3 = origin[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((val3) * 100).ToString());
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.电池基本状态及电压保护写入4: // 
                    #region 命令分支0xD8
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.电池基本状态及电压保护读取4: // :0xD9

                    #region 命令分支0xD9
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        // Layout: an enable byte, two unsigned values stored as received, and one
                        // byte times 100, six bytes in all, filling BmsCfgs[0] slots 0 to 2.
                        int index = 0;

                        //1.DO1输出
                        BmsInstance.BmsCfgs[0].IsEnable = origin[index++] != 0x00;
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);

                        //2.DO2输出
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val1);

                        //3.DO3输出
                        Byte val2 = origin[index++];
                        // A byte of 5 is stored as 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((val2) * 100);
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.充放电模式写入4: // 
                    #region 命令分支0xDA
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
                        // Step 6 of the write sequence. The matching read is 0xDB.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.充放电模式读取4: // :0xDB

                    #region 命令分支0xDB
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

                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //充电模式使能
                        BmsInstance.BmsCfgs[2].IsEnable = origin[index++] != 0x00;
                        //1.充电模式电流限制
                        var val = (Int16)((origin[index++] << 8) + origin[index++]);
                        // The two limits are read as signed 16-bit values and stored as
                        // magnitudes: FC 18 is -1000 as Int16 and is stored as 1000. A raw 80 00
                        // is -32768, and Math.Abs throws OverflowException for that value.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));
                        //2.放电模式电流限制
                        var val1 = (Int16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val1));
                        //3.放电模式电流限制
                        Byte val2 = origin[index++];
                        // The third slot of BmsCfgs[2] takes a byte times 100. Slots 3 to 5 of the
                        // same group are filled by 0xE3 and 0xE5.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue((val2) * 100);

                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.开机保温灌温配置写入2: // 
                    #region 命令分支0xDC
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
                        // Step 9 of the write sequence. The matching read is 0xDD.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.开机保温灌温配置读取2: 

                    #region 命令分支0xDD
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        // Layout: an enable byte, then six big-endian values, 13 bytes in all. The
                        // first three fill FormCfg2[0], the next three fill FormCfg2[2], and both
                        // share the single enable byte.
                        int index = 0;
                        //1.单节高温告警
                        BmsInstance.FormCfg2[0].IsEnable = origin[index++] != 0x00;
                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // Each value is divided by 10, rounded to two decimals and reduced by 273,
                        // so a raw 2981 gives 298.1 - 273 = "25.10". A raw 0 gives "-273.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val * 1.0 / 10, 2) - 273).ToString("F2"));
                        //2.单节高温保护
                        var val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //3.单节高温恢复
                        var val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val2 * 1.0 / 10, 2) - 273).ToString("F2"));


                        // The second group has no enable byte of its own, so it copies the first
                        // group's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //4.单节低温告警
                        var val3 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //5.单节低温保护
                        var val4 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //6.单节低温恢复
                        var val5 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val5 * 1.0 / 10, 2) - 273).ToString("F2"));

                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.充电高温附加写入2: //    
                    #region 命令分支0xDE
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
                        // Step 10 of the write sequence. The matching read is 0xDF.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.充电高温附加读取2: // 0xDF

                    #region 命令分支0xDF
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        // Same 13-byte layout and conversion as 0xDD, filling FormCfg2[1] and then
                        // FormCfg2[3].
                        int index = 0;
                        //1.充电附加高温告警
                        BmsInstance.FormCfg2[1].IsEnable = origin[index++] != 0x00;
                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val * 1.0 / 10, 2) - 273).ToString("F2"));
                        //2.充电附加高温告保护
                        var val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //3.充电附加高温告恢复
                        var val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val2 * 1.0 / 10, 2) - 273).ToString("F2"));

                        // FormCfg2[3] shares the enable flag of FormCfg2[1], as FormCfg2[2] does
                        // with FormCfg2[0].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //4.充电附加低温告警
                        var val3 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //5.充电附加低温保护
                        var val4 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //6.充电附加低温恢复
                        var val5 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val5 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    #endregion

                    break;

                case (byte)HSUPCMD.均衡与ACIN配置写入2: // 
                    #region 命令分支0xE2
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
                        // Step 7 of the write sequence. The matching read is 0xE3.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.均衡与Acin配置读取: // 0xE3

                    #region 命令分支0xE3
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //1.均衡开启压差
                        var val = (Int16)((origin[index++] << 8) + origin[index++]);
                        // A signed value stored as its magnitude, as in 0xDB, in slot 3 of
                        // BmsCfgs[2].
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));
                        //2.均衡温度限制
                        Byte val1 = origin[index++];
                        // The byte is multiplied by 25, so 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((val1) * 25);

                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.复月模式写入2: // 
                    #region 命令分支0xE4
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
                        // Step 11 of the write sequence. The matching read is 0xE5.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.复月模式读取2: // :0xE5

                    #region 命令分支0xE5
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        //1.复月模式
                        Byte val = origin[index];
                        // A single byte times 25 is read without advancing the index. Any further
                        // payload bytes are ignored.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((val) * 25);
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.MCU配置写入2: // 
                    #region 命令分支0xA8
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
                        // Step 13 of the write sequence. Its read reply is 0xA0, not 0xA9.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.MCU配置读取2: // :0xA0

                    #region 命令分支0xA0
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        //1.内部Mcu频率
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // The first value is divided by 1000.0, so 8000 gives 8.0. The second is
                        // stored as received. These fill slots 2 and 3 of BmsCfgs[3].
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((val) / 1000.0);
                        //2.内部運行時間
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val1);
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.MCU配置写入1: // 
                    #region 命令分支0xB5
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
                        // Step 12 of the write sequence. Its read reply is 0xB6.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.MCU配置读取1: // :0xB6

                    #region 命令分支0xB6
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        //1.MOS充电温度保护值
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // These fill slots 0 and 1 of the same BmsCfgs[3] group that 0xA0 fills
                        // from slot 2, so the two replies together complete that group.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(((double)val) / 1000);
                        //2.MOS充电温度恢复值
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val1);
                    }
                    #endregion
                    break;


                case (byte)HSUPCMD.温度配置写入1: // 
                    #region 命令分支0xAE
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
                        // Step 8 of the write sequence. The matching read is 0xAF.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.温度配置读取1: // :0xAF

                    #region 命令分支0xAF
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        //1.DO1输出
                        UInt16 val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // There is no enable byte here: the payload starts with a value that is
                        // divided by 1000, so 2500 gives 2.5.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(((double)val) / 1000);

                        //2.DO2输出
                        UInt16 val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val1);


                        //3.DO3输出
                        Byte val2 = origin[index++];
                        // The final byte is stored as received, with no multiplier, unlike the
                        // delay bytes of the other groups.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val2);
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.Dcdc配置写入: // 
                    #region 命令分支0xE0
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
                        // Step 14 of the write sequence. The matching read is 0xE1.
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    #endregion

                    break;
                case (byte)HSUPCMD.Dcdc配置读取: // :0xE1

                    #region 命令分支0xE1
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
                        BmsInstance.ReadStatu = $"{ ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        //===================参数==================
                        //==================解析数据==============
                        byte[] origin = _rpack.Bytes;
                        // Layout: an enable byte and three values with the same conversion as
                        // 0xDD, seven bytes in all, filling FormCfg2[4].
                        int index = 0;
                        //1.放电欠压告警
                        BmsInstance.FormCfg2[4].IsEnable = origin[index++] != 0x00;
                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val * 1.0 / 10, 2) - 273).ToString("F2"));
                        //2.放电欠压保护
                        var val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //3.放电欠压恢复
                        var val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val2 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.采样值读取: // 0xe6

                    #region 命令分支0xE6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last reply of the read sequence has no fields. It clears
                        // ShowExecuting at once and empties the progress text instead of showing a
                        // step count.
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
                        BmsInstance.ReadStatu = "";

                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.环温读取: // : 0xE7

                    #region 命令分支0xE7
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This also ends the sequence, so ShowExecuting is cleared here at once
                        // and the error flash does not need to clear it.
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
                        BmsInstance.ReadStatu = "";
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        //1.放电欠压告警
                        BmsInstance.FormCfg2[6].IsEnable = origin[index++] != 0x00;
                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val * 1.0 / 10, 2) - 273).ToString("F2"));
                        //2.放电欠压保护
                        var val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //3.放电欠压恢复
                        var val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val2 * 1.0 / 10, 2) - 273).ToString("F2"));


                        // FormCfg2[5] shares the enable byte read for FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //4.放电欠压告警
                        var val3 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //5.放电欠压保护
                        var val4 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        //6.放电欠压恢复
                        var val5 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val5 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    #endregion
                    break;

                case (byte)HSUPCMD.Pack电量补写: // :0xA6

                    #region 命令分支0xA6
                    if (_rpack.Bytes != null)
                    {
                        // Three big-endian values, each multiplied by 10, go into SystemCfgs[5].
                        // Success is shown without checking num.
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // SetValue is assigned as a property in the SystemCfgs groups, while the
                        // BmsCfgs groups call a SetValue method.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val * 10;

                        var val1 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val1 * 10;

                        var val2 = (UInt16)((origin[index++] << 8) + origin[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val2 * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;

                case 0xED:

                    #region 命令分支0xED
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        var val = (UInt16)((origin[index++] << 8) + origin[index++]);
                        // A single value goes into SystemCfgs[3] unscaled, and success is shown
                        // without checking num.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;
                case 0xEB: // 协议配置状态

                    #region 命令分支0xEB
                    //1.	CAN-ID SN(1BYTE)
                    //2.	485串口通信协议 SN(1BYTE)
                    //3.	当前设置的协议模式
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        // Only a payload of exactly three bytes is accepted, holding the CAN
                        // protocol, the RS485 protocol and the mode, in that order.
                        if (origin.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = origin[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = origin[index++];
                            BmsInstance.ProtocolSetting.Mode = origin[index++];
                        }
                        else
                        {                            
                            // -1 in all three fields marks a reply of the wrong length.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }                     
                    }
                    #endregion
                    break;
                case 0x60: // 协议配置参数
                    #region 命令分支0x60
                    //i.	Can端协议数量
                    //ii.	CAN端所有协议序列号
                    //iii.	RS485端协议数量
                    //iv.	RS485端所有协议序列号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        // Layout: a CAN count, that many serial bytes, an RS485 count, then that
                        // many serial bytes. 02 05 07 01 09 gives CAN serials 5 and 7 and RS485
                        // serial 9. Items are added to the existing lists, which this branch does
                        // not clear.
                        var canCount = origin[index++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(origin[index++]));
                        }
                        var rs485Count = origin[index++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(origin[index++]));
                        }
                    }
                    #endregion
                    break;
                case 0x61: // 协议名称
                    #region 命令分支0x61
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;
                        string tips = string.Empty;

                        // The first payload byte is the entry count. Names are read only when it
                        // equals PACKCOMMAND[2], otherwise the reply is dropped.
                        var mode = origin[index++];
                        //判断数据格式
                        bool IsUtf8 = _rpack.PACKCOMMAND[0] == 0x00;
                        if (mode == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < mode; i++)
                            {
                                // Each entry is a serial byte followed by a name that ends with a
                                // NUL. Both loops consume the NUL, so the next entry starts right
                                // after it; a name that reaches the end of the payload simply
                                // stops there.
                                var protocolNumber = origin[index++];
                                string protocolName = "";
                                if (IsUtf8)
                                {
                                    // In this mode each byte is decoded as a single ASCII
                                    // character until the NUL.
                                    while (index < origin.Length)
                                    {
                                        string s = Encoding.ASCII.GetString(origin, index++, 1);
                                        if (s == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolName += s;
                                        }
                                    }                                    
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (index < origin.Length)
                                    {
                                        byte s = origin[index++];
                                        if (s == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(s);                                   
                                    }
                                    // The bytes are turned into a hex string only to test their
                                    // first nibble. A first byte from 0xE0 to 0xEF starts with "E"
                                    // and selects UTF-8; any other first byte selects GB2312.
                                    var bytestr = BitConverter.ToString(bytes.ToArray()).Replace("-","");
                                    if (bytestr.StartsWith("E"))//data includes '中文', need UTF-8 decode                                  
                                    {                                
                                        protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }
                                // A name is attached only to an item whose serial is already in
                                // the list from 0x60. Names for unknown serials are dropped, and
                                // if a serial appears twice the first item gets the name.
                                var protocolItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    #endregion
                    break;
                case 0x62: // 协议配置状态
                    #region 命令分支0x62 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] origin = _rpack.Bytes;
                        int index = 0;

                        // Exactly two bytes are expected: a CAN serial and an RS485 serial. Each
                        // is turned into its position in its list, so with CAN serials 5 and 7 a
                        // reply byte of 07 sets CanProtocol to 1.
                        if (origin.Length == 2)
                        {
                            var canProtocol = origin[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            // If a serial is not found in its list, the loop ends without
                            // assigning, and the earlier setting stays.
                            var Rs485Protocol =origin[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if(BmsInstance.RS485ProtocolList[i].ProtocolSerial == Rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            // This branch always leaves Mode at -2, while 0xEB writes the mode
                            // byte or -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }                        
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.读取wifi全配置:
                    #region 命令分支0x64
                    //1.	当前WIFI状态
                    //2.  Mac地址
                    //3.	wifi名称
                    //4.	ip地址
                    //5.	子网掩码
                    //6.	网关
                    //7.	DNS

                    if (_rpack.Bytes != null)
                    {
                        // The module branches 0x64, 0x66, 0x67 and 0x80 reset the selected pack's
                        // communication counter and set Analysed, where the other branches call
                        // RestoreStatus. The index used is the connection view model's SelectPack.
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
                            byte[] origin = _rpack.Bytes;
                            int index = 0;
                            // Status 0x01 means data follows, 0x00 shows the unsupported flag and
                            // any other value shows the error flag.
                            var status = origin[index++];
                            if (status == 0x01)
                            {
                                // The state byte 0 to 4 picks a resource string, and any other
                                // value is shown as the literal "Unknown".
                                var wifiStatus = origin[index++];
                                //0 Offline Show text (the text to be displayed need to check resource file
                                //1 DistributionNetwork  --- "配网中"
                                //2 Connecting --- "连接中"
                                //3 Online  --- 在线
                                //4 Unbound --- 未绑定
                                switch (wifiStatus)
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
                                //Mac address
                                Byte[] mac = new Byte[6];
                                // Six bytes are shown as 12 uppercase hex digits with the
                                // separators from BitConverter removed.
                                Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                                var temp = BitConverter.ToString(mac).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = temp;
                                index += 6;

                                // The SSID, IP, gateway and DNS fields each start with a length
                                // byte, and the index is advanced by that length. A length that
                                // runs past the payload makes GetString throw.
                                var wifiNameLength = origin[index++];
                                var wifiName = (Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLength) ?? "").Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiName;
                                index += wifiNameLength;

                                var ipLen = origin[index++];
                                var ip = (Encoding.ASCII.GetString(_rpack.Bytes, index, ipLen) ?? "").Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ip;
                                index += ipLen;
                                // The netmask is a single byte shown as a number, not a
                                // length-prefixed string like its neighbours.
                                var netMast = origin[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = netMast.ToString();
                                var gateLen = origin[index++];
                                var gateWay = (Encoding.ASCII.GetString(_rpack.Bytes, index, gateLen) ?? "").Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = gateWay;
                                index += gateLen;
                                var dns = origin[index++];
                                var dnsIp = (Encoding.ASCII.GetString(_rpack.Bytes, index, dns) ?? "").Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = dnsIp;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (status == 0x00)
                            {
                                // Status 0x00 shows the unsupported flag for two seconds, and no
                                // fields are read.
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
                    #endregion
                    break;

                case (byte)HSUPCMD.读取wifi型号:
                    #region 命令分支0x66
                    //wifi型号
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
                            byte[] origin = _rpack.Bytes;
                            int index = 0;
                            var status = origin[index++];
                            if (status == 0x01)
                            {
                                // A length-prefixed ASCII string, with NULs and spaces removed,
                                // goes into SystemCfgs[9].
                                var chipLen = origin[index++];
                                var chip = (Encoding.ASCII.GetString(_rpack.Bytes, index, chipLen) ?? "").Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = chip;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (status == 0x00)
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
                    #endregion
                    break;
                case (byte)HSUPCMD.读取蓝牙信号强度:
                    #region 命令分支0x67
                    //测试项编号（0x0F03/0x0F04蓝牙/0x0F05 wifi）-应答码（0成功，1不支持）-信号强度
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
                            byte[] origin = _rpack.Bytes;
                            // This reply is read at fixed offsets: bytes 3 and 4 hold the test
                            // item, byte 5 the result and byte 8 the strength. The 0x0F04 and
                            // 0x0F05 paths need at least nine bytes.
                            if (origin[5] == 0)
                            {
                                switch ((origin[3] << 8) + origin[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    //蓝牙信号强度，强度为0测试失败
                                    case 0x0F04:
                                        // A strength byte of 65 is shown as "65 dbm*(-1)". The
                                        // number is displayed positive, with the negative sign
                                        // written in the suffix.
                                        if (origin[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = origin[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            // A strength of 0 counts as a failed test: the text
                                            // joins the device name resource with the error
                                            // resource, and the error flag is shown.
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    //wifi信号强度，强度为0测试失败
                                    case 0x0F05:
                                        if (origin[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = origin[8].ToString() + " dbm*(-1)";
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
                            else if (origin[5] == 1)
                            {
                                //不支持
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
                    #endregion
                    break;
                case (byte)HSUPCMD.读取MCU时钟频率及运行时间:
                    #region 命令分支0x80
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
                            byte[] origin = _rpack.Bytes;
                            int index = 0;

                            // The clock-type byte 0 maps to the "external" text and any other
                            // value to "internal". Likewise, status byte 0 maps to "normal" and
                            // any other value to "abnormal".
                            BmsInstance.MCUFreqClockType = origin[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = origin[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");

                            // The run time is one big-endian value shown in decimal, so 01 2C is
                            // shown as "300".
                            var temp = Convert.ToUInt16((origin[index++] << 8) + origin[index++]);
                            BmsInstance.InternalMCUOperatingTime = temp.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;
                case (byte)HSUPCMD.读产品包全部升级使能状态:
                    #region 命令分支0xFF
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num is ignored here: no flag is shown.
                        if (_rpack.num == 0)
                        {
                            byte[] origin = _rpack.Bytes;
                            // Only payloads longer than 25 bytes that start with 0xE5 get a flag.
                            // Shorter payloads, or payloads with another first byte, show nothing
                            // at all.
                            if (origin.Length > 25 && origin[0] == 0xE5)
                            {
                                byte[] tagText = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD,
                            0x98,0xE5,0x99,0xA8,0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A};
                                // Success is shown only when the first 25 bytes equal the fixed
                                // table byte for byte. Any difference shows the error flag.
                                if (origin.Take(25).SequenceEqual(tagText))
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
                    #endregion
                    break;
                default:
                    // Any command without its own case is reported only through num: nonzero shows
                    // the two-second error flag and zero the one-second success flag, and nothing
                    // in the payload is read. A null payload shows nothing, and RestoreStatus is
                    // not called then.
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
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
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
