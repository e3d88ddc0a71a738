/*
 * Decodes reply frames from a battery management board and writes the results into the shared
 * BmsInstance state, its configuration tables and the UI feedback flags. AnalyseData switches on
 * the command byte of each RecivePack and runs one decoder, which typically reads big-endian
 * 16-bit fields at fixed offsets, scales them and stores them either in the monitoring slot
 * MonitoringData[SelectPack - 1] or in fixed configuration entries. Decoders depend on each other
 * through that shared state: the alarm reply applies per-cell flags only after a monitoring reply
 * has built a cell list of matching length, and the threshold replies move a progress label
 * through a 15-step sequence. Rebuilding the cell, temperature and history collections is posted
 * to the UI dispatcher, while the success, error and unsupported flags are pulsed by short-lived
 * thread-pool tasks. HasBytes checks the remaining length before the WiFi, Bluetooth and
 * protocol-list decoders read length-prefixed fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Threading;
using LorlaTec.Model.Setting;
using System.Windows.Media.Animation;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V33 : RS232Protocal
    {
        /// <summary>
        /// Decodes one reply frame. The switch on the command byte picks exactly one branch, and
        /// most branches do nothing when Bytes is null, so a frame without a payload leaves all
        /// shared state unchanged. Branches write straight into BmsInstance and the configuration
        /// tables, so changing SelectPack between frames changes where the next monitoring or alarm
        /// reply is stored.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte is copied once and used only to pick the branch below.
            byte command = _rpack.cmd;
            // Case labels mix decimal (99) and hexadecimal literals. A command code with no case
            // of its own falls to the default branch at the end, which only reports success or
            // failure from num.
            switch (command)
            {
                //9.2.99烧录程序
                case 99:
                    // Only a num of 9 takes the rejection path here; every other num value, zero
                    // or not, takes the success path below.
                    if (_rpack.num == 9)//协议不支持
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it is queued through the MvvmLight
                        // dispatcher helper, which runs the action directly when already on the UI
                        // thread and otherwise posts it.
                        DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        }));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Success feedback pattern used throughout this method: a thread-pool task
                        // raises ShowSuccess, sleeps one second and lowers it again, so
                        // AnalyseData returns without waiting. Error and unsupported pulses
                        // elsewhere follow the same pattern with a two-second sleep.
                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                    }
                    break;
                //9.2.00读取通信协议名
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        // Shorter payloads are ignored entirely, including the RestoreStatus call,
                        // so a truncated name reply leaves OldProtocol at its previous value.
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // stripped, including spaces inside the text: a payload holding "AB
                            // CD" followed by NUL padding becomes "ABCD".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }                        
                    }                       
                    break;
                //9.2.90 读取电池组个数
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Needs at least one payload byte. The first byte is taken as the pack
                        // count and passed to InitPACKS before RestoreStatus runs.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                //9.2.42 读取电池组模拟量
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the frame address and InfoLen; only
                        // packs[0] is consumed, so this branch handles one pack per frame.
                        PACKAnalog m_analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null packs[0] means the payload could not be parsed; that path falls
                        // to the else below, which logs when logging is enabled and counts an
                        // error instead of touching MonitoringData.
                        if (m_analog != null && m_analog.packs[0] != null)
                        {
                            double sum = 0;
                            // CurrentAdr is taken from the frame before the voltage check, so it
                            // changes even when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in m_analog.packs[0].SingleBatteryVoltages)
                                sum += item;
                            // Plausibility check: the sum of the raw cell voltages must lie within
                            // 80 % to 120 % of the raw pack voltage, both in the same raw unit,
                            // bounds included. Example: a pack value of 52000 accepts sums from
                            // 41600 to 62400; 16 cells at 3250 sum to 52000 and pass, while a sum
                            // of 40000 is rejected.
                            if (sum > m_analog.packs[0].PackAllVoltage * 1.2 || sum < m_analog.packs[0].PackAllVoltage * 0.8)
                            {
                                //丢弃
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // Rejected frames increment the task manager's errIndex and break
                                // out of the switch, so RestoreStatus is not called and the
                                // previous readings stay in place.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // Every value goes to MonitoringData[SelectPack - 1]: the slot is
                            // chosen by the 1-based SelectPack, not by the frame address, so
                            // SelectPack must lie between 1 and the slot count. Voltage is divided
                            // by 1000 and current by 100, e.g. raw 52000 gives 52.0 and raw -1250
                            // gives -12.5; SOH, SOC, cycles and capacities are stored unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = m_analog.packs[0].PackAllVoltage /1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = m_analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = m_analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = m_analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = m_analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = m_analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = m_analog.packs[0].PackFullyCapacity;
                            // The independent readings use the same scaling as the pack values:
                            // voltage divided by 1000, current by 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = m_analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = m_analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = m_analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = m_analog.packs[0].AllRemainingCapacity;
                            // The cell list is touched only when the frame reports cells; with
                            // BatteryNum 0 the previous cell list and its statistics are kept.
                            if (m_analog.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is rebuilt on the UI thread. The lambda
                                // captures m_analog but reads SelectPack when it runs, so it
                                // writes to whichever pack is selected at that moment.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 alarm reply sets, are copied out before Clear
                                    // so the rebuild does not wipe them. They are reused only when
                                    // the old list had at least BatteryNum entries; otherwise
                                    // every new cell starts with alarm 0 and not balanced.
                                    // Example: an old list of 16 and a new count of 16 keeps all
                                    // flags, while an old list of 8 and a new count of 16 resets
                                    // all 16.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> target = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balance = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            target.Add(item.Alarm);
                                            balance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < m_analog.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1, and the i-th raw voltage
                                            // comes from SingleBatteryVoltages, which must hold at
                                            // least BatteryNum values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, m_analog.packs[0].SingleBatteryVoltages[i], target.Count >= m_analog.packs[0].BatteryNum ? target[i] : (PACKData.AlarmEnum)0, balance.Count >= m_analog.packs[0].BatteryNum ? balance[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill for this pack: cells are created with the
                                        // two-argument constructor, so their alarm and balance
                                        // state come from its defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < m_analog.packs[0].BatteryNum; i++)
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, m_analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }));
                                // These statistics are computed on the calling thread from the raw
                                // voltage array, not from the rebuilt collection, so they are
                                // already set before the queued UI rebuild runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = m_analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = m_analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so ties report the lowest
                                // cell, and adding 1 gives a 1-based cell number. Example:
                                // voltages 3300, 3350, 3350 give the max 3350 at cell 2 and the
                                // min 3300 at cell 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(m_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(m_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell unit, e.g. 3350 - 3300 =
                                // 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature sensors are handled like cells: only when the frame
                            // reports at least one, and with the rebuild queued to the UI thread.
                            if (m_analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // Existing alarms are kept per index here: unlike the cell
                                    // list, any sensor whose index exists in the old list keeps
                                    // its alarm even when the sensor count grew, and only the new
                                    // indexes start at alarm 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> target = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            target.Add(item.Alarm);
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < m_analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled as the MOS and
                                            // environment sensors and all earlier ones get a
                                            // numbered header. Conversion: (raw - 2730) * 0.1
                                            // rounded to one decimal, so raw 2980 gives 25.0 and
                                            // raw 2700 gives -3.0. Example: TemperatureNum 6
                                            // yields headers 1 to 4, then MOS, then ENV; with
                                            // TemperatureNum 1 the single sensor gets the ENV
                                            // label.
                                            if (i < m_analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < target.Count() ? target[i] : (PACKData.AlarmEnum)0));
                                            else if (i == m_analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < target.Count() ? target[i] : (PACKData.AlarmEnum)0));
                                            else if (i == m_analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < target.Count() ? target[i] : (PACKData.AlarmEnum)0));
                                        }
                                    }
                                    else
                                    {
                                        // First fill uses the same labels and conversion but the
                                        // two-argument TemperatureInfo constructor, so alarms come
                                        // from its defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < m_analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < m_analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == m_analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == m_analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((m_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }));
                            }
                            // CurrentMonitoringData is pointed at the selected slot after all
                            // scalar fields are written; the cell and temperature rebuilds may
                            // still be pending on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            //丢弃
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            // Unparsed frames are counted in errIndex in the same way as a failed
                            // voltage check.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }                      
                    }                        
                    break;
                //9.2.44 读取电池组告警状态
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while decoding alarms is logged when logging is enabled
                        // and counted in errIndex; it does not reach the caller.
                        try
                        {
                            // PACKAlarms parses with the same address and InfoLen inputs as the
                            // analog reply, and again only packs[0] is used.
                            PACKAlarms al = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (al != null && al.packs[0] != null)
                            {
                                BmsInstance.VAlarm = al.packs[0].PACKAllVoltage;
                                // The two equalisation status bytes are expanded into one bool per
                                // cell by BalancedStatus2Array and indexed in step with the cell
                                // list below, so it must yield at least as many entries as there
                                // are cells.
                                bool[] teamBalances = BalancedStatus2Array(new byte[] { al.packs[0].EqualisationStates1, al.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the alarm count equals the
                                // current cell list length, so the cell list must already have
                                // been built by a 0x42 reply for the same pack; on a mismatch the
                                // cells keep their old flags. The count is read on the calling
                                // thread, so a 0x42 rebuild still queued on the UI thread is not
                                // yet reflected.
                                if (al.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == al.packs[0].SingleBatteryAlarms.Length)
                                    for (int i = 0; i < al.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = al.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = teamBalances[i];
                                    }
                                // Temperature alarms follow the same rule: they are applied only
                                // when the counts match exactly.
                                if (al.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == al.packs[0].TemperatureAlarms.Length)
                                    for (int i = 0; i < al.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = al.packs[0].TemperatureAlarms[i];
                                    }
                                // Each state flag tests one bit of a status byte. Example:
                                // InstructionsStates 0x86 sets the charge (0x02), discharge (0x04)
                                // and heater (0x80) flags, while Limit (0x01) and ACin (0x20) stay
                                // false.
                                BmsInstance.PackStates.FullyCharge = ((al.packs[0].ProtectStates2 & 0x80) == 0x80);//充满电
                                BmsInstance.PackStates.BTStatus = ((al.packs[0].ProtectStates3 & 0x01) == 0x01);//蓝牙状态  
                                BmsInstance.PackStates.WIFIStatus = ((al.packs[0].ProtectStates3 & 0x02) == 0x02);//Wifi状态
                                BmsInstance.PackStates.UpdateChargeMOSState((al.packs[0].InstructionsStates & 0x2) == 0x2);//指令充电
                                BmsInstance.PackStates.UpdateDisChargeMOSState((al.packs[0].InstructionsStates & 0x4) == 0x4);//指令放电
                                BmsInstance.PackStates.UpdateHeaterEnable((al.packs[0].InstructionsStates & 0x80) == 0x80);//加热启动
                                BmsInstance.PackStates.ACin = (al.packs[0].InstructionsStates & 0x20) == 0x20;//Limit接入
                                BmsInstance.PackStates.Limit = (al.packs[0].InstructionsStates & 0x1) == 0x1;
                                BmsInstance.PackStates.UpdateSystemLockEnable((al.packs[0].ControlStates & 0x40) == 0x40);
                                // These two flags come from the sign of the current stored by the
                                // last 0x42 reply, not from this frame; a current of exactly zero
                                // clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;//正常充电电流
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;//正常放电电流                            
                                // Inverted sense: LED alarms are enabled when bit 0x20 is clear
                                // and Limit detection when bit 0x10 is clear, whereas the beep
                                // alarm is enabled when bit 0x01 is set.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((al.packs[0].ControlStates & 0x20) != 0x20); //LED告警允许
                                BmsInstance.PackStates.UpdateLimitEnable(!((al.packs[0].ControlStates & 0x10) == 0x10));//取消Limit检测控制
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((al.packs[0].ControlStates & 0x01) == 0x01);//蜂鸣器告警
                                // Fault, protection and warning texts are stored per pack slot and
                                // then mirrored into the Current properties. Protection text here
                                // takes four status bytes, while the history decoder of 0xA1
                                // passes three.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(al.packs[0].ErrStates, al.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(al.packs[0].ProtectStates1, al.packs[0].ProtectStates2, al.packs[0].InstructionsStates, al.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(al.packs[0].AlarmStates1, al.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus lets only the first successful alarm reply after
                                // it is set write the heater configuration entry, taken from bit
                                // 0x08 inverted; the flag is then cleared, so later alarm replies
                                // leave that entry as it is.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((al.packs[0].ControlStates & 0x08) == 0x08);//Haet
                                    DefaultStatus = false;
                                }                                 
                            }
                            else
                            {
                                //丢弃
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Leaving the switch here skips RestoreStatus, matching the other
                                // discard paths.
                                break;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                   
                    break;
                //9.2.C1 读取BMS软件版本
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The software version is the first 20 payload bytes as ASCII with NULs
                        // and spaces removed, so the payload must hold at least 20 bytes.
                        string bmsVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = bmsVersion;
                    }
                    break;
                //9.2.C6 读取PACE软件版本
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload splits into the software version followed by a fixed 10-byte
                        // hardware version. Example: a 30-byte payload gives bytes 0 to 19 as the
                        // software version and bytes 20 to 29 as the hardware version; at least 10
                        // bytes are required.
                        var len = _rpack.Bytes.Length - 10;
                        string paceVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceVersion;
                        string bmsHardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = bmsHardwareVersion;
                    }
                    break;
                //9.2.C2 读取BMS信息
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The byte count is InfoLen halved and capped by the real payload length.
                        // The first 20 bytes are the BMS info and any bytes after them the pack
                        // info. Example: InfoLen 80 with a 40-byte payload gives packLen 40, BMS
                        // info from bytes 0 to 19 and pack info from bytes 20 to 39.
                        var packLen = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] adrData = new byte[20];
                        bool isPackInfo = false;
                        // adrLen is the number of pack-info bytes; it is zero when packLen is 20
                        // or less, and then PACKInfo keeps its old value.
                        int adrLen = Math.Max(packLen - 20, 0);
                        byte[] packInfoData = new byte[adrLen];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < packLen; i++)
                        {
                            if (i <= 19)
                            {
                                // The full payload is decoded as ASCII and one character taken at
                                // position i; ASCII maps each byte to one character, so position i
                                // matches byte i.
                                string bmsInfoStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += bmsInfoStr;
                            }
                            else
                            {
                                isPackInfo = true;
                                if ((i - 20) < adrLen)
                                {
                                    string bmsInfoStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += bmsInfoStr;
                                }
                            }
                        }
                        // NULs and spaces are stripped after the loop, so interior spaces
                        // disappear too.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");                        
                        // PACKInfo is overwritten only when at least one byte beyond the first 20
                        // was read, while BMSInfo is overwritten on every pass through this
                        // branch, possibly with an empty string.
                        if (isPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }                            
                        BmsInstance.BMSInfo = bmsInfo;                        
                    }                        
                    break;
                //9.2.A1 读取电池组历史数据
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored history: record reading
                        // stops by clearing IsReadBoardRecords.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }                       
                        try
                        {
                            var data = _rpack.Bytes;
                            // Each reply carries one history record, decoded sequentially through
                            // index. Layout: six time bytes, a cell count and that many 16-bit
                            // cell voltages, a sensor count and that many 16-bit temperatures,
                            // then signed current, total voltage, remaining and full capacity as
                            // 16-bit values, five status bytes and an optional sixth. PackNo is
                            // fixed to 1.
                            var model = new SinglePackData();
                            model.PackNo = 1;
                            int index = 0;
                            string Time = string.Empty;
                            // The first time byte is added to 2000 for the year; the remaining
                            // fields are joined without zero padding, unlike the clock reply of
                            // 0xB1, so a month byte of 3 prints as 3 rather than 03.
                            Time += (data[index++] + 2000).ToString();
                            Time += "-";
                            Time += data[index++].ToString();
                            Time += "-";
                            Time += data[index++].ToString();
                            Time += " ";
                            Time += data[index++].ToString();
                            Time += ":";
                            Time += data[index++].ToString();
                            Time += ":";
                            Time += data[index++].ToString();
                            model.DataTime = Time;
                            // Index is a 1-based running number taken from the list size on the
                            // calling thread; the record itself is added later on the UI thread.
                            model.Index = BmsInstance.BoardData.Count + 1;
                            //BMS电池电压个数
                            int bmsNum = data[index++];
                            for (int i = 0; i < bmsNum; ++i)
                            {
                                // C# evaluates operands left to right, so the first index++ reads
                                // the high byte and the second the low byte: bytes 0x0C 0xE4 give
                                // 3300. The same big-endian pattern is used for every 16-bit field
                                // in this method.
                                var bmsVoltage = (ushort)((data[index++] << 8) + data[index++]);
                                model.SingleBMSVoltages.Add(bmsVoltage);
                            }
                            int temNum = data[index++];
                            //温度
                            for (int i = 0; i < temNum; ++i)
                            {
                                var tem = (ushort)((data[index++] << 8) + data[index++]);
                                // Temperatures use the same 2730 offset as the monitoring reply
                                // but are not rounded here: raw 2985 gives 25.5.
                                var res = (tem - 2730) / 10.0;
                                model.Temperatures.Add(res);
                            }
                            //电流
                            var I = (short)((data[index++] << 8) + data[index++]);
                            // Current is read as a signed 16-bit value, so bytes 0xFF 0x38 give
                            // -200 and a stored current of -2.0; the voltage and capacity fields
                            // are read unsigned.
                            model.Current = I / 100.0;
                            //总电压
                            var acV = (ushort)((data[index++] << 8) + data[index++]);
                            // Total voltage is divided by 1000, e.g. bytes 0xCB 0x20 = 52000 give
                            // 52.0.
                            model.TotalVoltage = acV / 1000.0;
                            //剩余电容量
                            model.RemainingCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10;
                            //满电容量
                            model.FullCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10;
                            // Both capacities above are raw values multiplied by 10, e.g. raw 500
                            // gives 5000. SOC is remaining over full times 100, rounded to a whole
                            // number and clamped to the 0 to 100 range.
                            var soc = Math.Round(model.RemainingCapacity / model.FullCapacity * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            model.SOC = soc;
                            // The five bytes after the capacities are status bytes, used by the
                            // calls below: the first two feed GetProtectStr, the third
                            // GetFaultStr, and the fourth and fifth GetAlarmStr.
                            var adr = data[index++];
                            var and = data[index++];
                            var bms = data[index++];
                            var can = data[index++];
                            var chk = data[index++];
                            var cmd = (byte)0;
                            // The sixth status byte is optional: it is read only when at least one
                            // more byte remains, and otherwise 0 is passed to GetProtectStr in its
                            // place.
                            if (data.Count() >= index + 1)
                            {
                                cmd = data[index++];
                            }
                            // Max and Min throw on an empty voltage list, so a record with a cell
                            // count of 0 ends in the catch below and stops record reading.
                            model.SingleMaxVoltage = model.SingleBMSVoltages.Max();
                            model.SingleMinVoltage = model.SingleBMSVoltages.Min();
                            model.SingleVoltageDiff = model.SingleMaxVoltage - model.SingleMinVoltage;
                            // A record supplies a single fault byte, so the second fault argument
                            // is 0.
                            model.ErrMsg = GetFaultStr(bms, 0);
                            model.ProtectMsg = GetProtectStr(adr, and, cmd);
                            model.WarnningMsg = GetAlarmStr(can, chk);
                            //不存在
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // While isGenedSaveRecordsCloumn is false, each record sends the
                                // GenBoardColumn message carrying its cell and sensor counts; the
                                // flag is not changed in this method.
                                Messenger.Default.Send(new DynamicBMSTEM(model.SingleBMSVoltages.Count(), model.Temperatures.Count()), "GenBoardColumn");
                            }

                            //每穿一次生成一次电池包数据
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                // Adding the row and sending the scroll message run together on
                                // the UI thread, so the scroll request follows the new row.
                                BmsInstance.BoardData.Add(model);
                                //滚动到最后一行
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            }));
                        }
                        catch (Exception)
                        {
                            // Any decoding error, such as a record shorter than its counts
                            // promise, stops history reading instead of propagating.
                            BmsInstance.IsReadBoardRecords = false;
                        }                        
                    }
                    else
                    {
                        // A null payload also stops history reading.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                //9.2.B1 读取BMS时钟
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        string Time = string.Empty;
                        // The clock reply needs six bytes; the year is the first byte plus 2000,
                        // and the other five fields are zero-padded to two digits with D2.
                        Time += (data[0] + 2000).ToString();
                        Time += "-";
                        Time += data[1].ToString("D2");
                        Time += "-";
                        Time += data[2].ToString("D2");
                        Time += " ";
                        Time += data[3].ToString("D2");
                        Time += ":";
                        Time += data[4].ToString("D2");
                        Time += ":";
                        Time += data[5].ToString("D2");
                        BmsInstance.BMSTime = Time;
                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });                         
                    }                        
                    break;
                //9.2.D0 写电池组过压告警阈值
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Threshold write acknowledgements share one shape: a nonzero num raises a
                        // two-second error pulse, and the progress label advances regardless. The
                        // step numbers form one 15-step sequence: D0 1, D2 2, D6 3, D4 4, D8 5, DA
                        // 6, E2 7, AE 8, DC 9, DE 10, E4 11, B5 12, A8 13, E0 14, and E6 ends it
                        // by clearing the label.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                //9.2.D1 读取电池组过压告警阈值
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        // Read replies are decoded even when num is nonzero, right after the error
                        // pulse is started.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var data = _rpack.Bytes;
                        // Layout shared by the D1, D3, D5 and D7 replies: an enable byte, three
                        // big-endian 16-bit values divided by 1000 and printed with three
                        // decimals, then a delay byte multiplied by 100, eight bytes in all.
                        // Example: bytes 0x0E 0x74 = 3700 give "3.700" and a delay byte of 5 gives
                        // "500".
                        int temLen = 0;
                        //使能
                        BmsInstance.FormCfg1[0].IsEnable = data[temLen++] != 0;
                        //告警
                        ushort temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //恢复
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护延时
                        var b = data[temLen++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((b * 100).ToString());                        
                    }                    
                    break;
                //9.2.D2 写电池组欠压告警阈值
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }                       
                    break;
                //9.2.D3 读取电池组欠压告警阈值
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var data = _rpack.Bytes;
                        // Same eight-byte layout as the 0xD1 reply, written to FormCfg1 entry 1.
                        int temLen = 0;
                        //使能
                        BmsInstance.FormCfg1[1].IsEnable = data[temLen++] != 0;
                        //告警
                        ushort temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //恢复
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护延时
                        var b = data[temLen++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((b * 100).ToString());
                    }                        
                    break;
                //9.2.D4 写电池组充电告警阈值
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }                       
                    break;
                //9.2.D5 读取电池组充电告警阈值
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var data = _rpack.Bytes;
                        // Same eight-byte layout as the 0xD1 reply, written to FormCfg1 entry 2.
                        int temLen = 0;
                        //使能
                        BmsInstance.FormCfg1[2].IsEnable = data[temLen++] != 0;
                        //告警
                        ushort temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //恢复
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护延时
                        var b = data[temLen++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((b * 100).ToString());                        
                    }  
                    break;
                //9.2.D6 写电池组放电告警阈值
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }                      
                    break;
                //9.2.D7 读取电池组放电告警阈值
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var data = _rpack.Bytes;
                        // Same eight-byte layout as the 0xD1 reply, written to FormCfg1 entry 3.
                        int temLen = 0;
                        //使能
                        BmsInstance.FormCfg1[3].IsEnable = data[temLen++] != 0;
                        //告警
                        ushort temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //恢复
                        temp = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)temp / 1000, 3).ToString("F3")));
                        //保护延时
                        var b = data[temLen++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((b * 100).ToString());                        
                    }
                    break;
                //9.2.D8 写电池组压差告警阈值
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }                       
                    break;
                //9.2.D9 读取电池组压差告警阈值
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var data = _rpack.Bytes;
                        int pos = 0;//电池电压
                        // BmsCfgs[0] takes an enable byte, two big-endian 16-bit values stored
                        // raw, without the divide by 1000 used for FormCfg1, and a delay byte
                        // multiplied by 100, six bytes in all.
                        BmsInstance.BmsCfgs[0].IsEnable = data[pos++] != 0;
                        var sub = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(sub);
                        var subRetain = (ushort)((data[pos++] << 8) + data[pos++]);//硬件保留
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(subRetain);
                        var subKeep = data[pos++];//硬件保留
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(subKeep * 100);                        
                    }                        
                    break;
                //9.2.DA 写电池组充电电流告警阈值
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                //9.2.DB 读取电池组充电电流告警阈值
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var data = _rpack.Bytes;
                        // Charge-current thresholds in BmsCfgs[2]: the two values are signed
                        // 16-bit and stored as absolute values, so 0xFF9C (-100) and 0x0064 (100)
                        // both store 100; the delay byte is multiplied by 100.
                        int cIPos = 0;//充电电流告警
                        BmsInstance.BmsCfgs[2].IsEnable = data[cIPos++] != 0;
                        //告警
                        short temp = (short)((data[cIPos++] << 8) + data[cIPos++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));
                        //保护
                        temp = (short)((data[cIPos++] << 8) + data[cIPos++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));
                        //保护延时                        
                        var b = data[cIPos++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(b * 100);
                    }                       
                    break;
                //9.2.DC 写单电池过压保护告警阈值
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                //9.2.DD 读取单电池过压保护告警阈值
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var data = _rpack.Bytes;
                        // An enable byte and six 16-bit values, 13 bytes in all. Each raw value is
                        // divided by 10, rounded to two decimals and reduced by 273, the same
                        // offset scale as the monitoring temperatures, so raw 3230 gives "50.00"
                        // and raw 2530 gives "-20.00". The first three values fill FormCfg2[0] and
                        // the next three FormCfg2[2], which takes the same enable flag.
                        int pos = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[pos++] != 0;
                        //过压告警
                        ushort pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)pack / 10,2) - 273).ToString("F2"));
                        //过压保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过压恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //充电
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //过压告警
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过压保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过压恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                    }                        
                    break;
                //9.2.DE 写单电池欠压保护告警阈值
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                //9.2.DF 读取单电池欠压保护告警阈值
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var data = _rpack.Bytes;
                        // Same 13-byte layout and conversion as the 0xDD reply, filling
                        // FormCfg2[1] and then FormCfg2[3], which shares the enable flag.
                        int pos = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[pos++] != 0;
                        //欠压告警
                        ushort pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //欠压保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //欠压恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //充电
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //欠压告警
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //欠压保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //欠压恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                    }                        
                    break;
                //9.2.E2 写电池组充电电池过流保护告警阈值
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                //9.2.E3 读取电池组充电电池过流保护告警阈值
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var data = _rpack.Bytes;
                        // Two more entries of BmsCfgs[2]: a signed 16-bit value stored as its
                        // absolute value, then a delay byte multiplied by 25 rather than 100, e.g.
                        // byte 8 gives 200.
                        int temLen = 0;                        
                        //保护
                        short temp = (short)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp)); 
                        //保护延时                        
                        var b = data[temLen++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(b * 25);                       
                    }
                    break;
                //9.2.E4 写电池组放电过流保护告警阈值
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                //9.2.E5 读取电池组放电过流保护告警阈值
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var data = _rpack.Bytes;
                        // Only the delay byte is read here, multiplied by 25 into BmsCfgs[2] entry
                        // 5.
                        int temLen = 0;
                        //保护延时                        
                        var b = data[temLen++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(b * 25);                        
                    }
                    break;
                //9.2.A8 读取压差阈值
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        // This acknowledgement takes step 13 of the sequence and carries no values
                        // to decode.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                //9.2.A0 读取电池容量
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var data = _rpack.Bytes;
                        // Two 16-bit values: the first divided by 1000 into BmsCfgs[3] entry 2
                        // (raw 300 gives 0.3), the second stored raw into entry 3.
                        int pos = 0;
                        //压差
                        ushort vol = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((vol / 1000.0));
                        //容量
                        ushort capacity = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(capacity);                        
                    }                        
                    break;
                //9.2.B5 写电池容量设置
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                //9.2.B6 读取SOH/SOC设置
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var data = _rpack.Bytes;
                        // Two 16-bit values for BmsCfgs[3] entries 0 and 1: the first divided by
                        // 1000 (raw 3450 gives 3.45), the second stored raw.
                        int pos = 0;
                        //容量
                        ushort capacity = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(capacity / 1000.0));
                        //周期
                        ushort cycle = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(cycle);                        
                    }                        
                    break;
                //9.2.AE 写充电低温告警阈值
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                //9.2.AF 读取充电低温告警阈值
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var data = _rpack.Bytes;
                        // Five bytes for BmsCfgs[1] entries 0, 1 and 2: a 16-bit value divided by
                        // 1000, a raw 16-bit value and a raw single byte.
                        int temLen = 0;
                        //容量
                        ushort pack = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(pack / 1000.0));
                        //周期
                        ushort cycle = (ushort)((data[temLen++] << 8) + data[temLen++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cycle);
                        //满电判断
                        var b = data[temLen++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(b);                       
                    }                        
                    break;
                //9.2.E0 写放电电池故障温度设置
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                //9.2.E1 读取放电电池故障温度设置
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var data = _rpack.Bytes;
                        // Seven bytes: an enable byte and three 16-bit values converted with the
                        // divide by 10 and minus 273 rule into FormCfg2[4].
                        int pos = 0;
                        //过温告警
                        BmsInstance.FormCfg2[4].IsEnable = data[pos++] != 0;
                        ushort pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过温保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过温恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));                        
                    }
                    break;
                //9.2.E6 写充电电池高温告警阈值
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // As the last step of the write sequence, this reply clears ShowExecuting
                        // directly and empties the progress label instead of advancing it.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                //9.2.E7 读取充电电池高温告警阈值
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read step: ShowExecuting is cleared and the label emptied before
                        // decoding. Thirteen bytes follow: an enable byte, three converted values
                        // for FormCfg2[6] and three for FormCfg2[5], which takes the same enable
                        // flag.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var data = _rpack.Bytes;
                        int pos = 0;
                        //告警
                        BmsInstance.FormCfg2[6].IsEnable = data[pos++] != 0;
                        var pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //返充告警
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过温保护
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                        //过温恢复
                        pack = (ushort)((data[pos++] << 8) + data[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)pack / 10, 2) - 273).ToString("F2"));
                    }                        
                    break;
                //9.2.A6 写PC通信协议
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        // Three 16-bit values, each multiplied by 10 and written to SystemCfgs[5]
                        // entries 0 to 2, e.g. bytes 0x00 0x64 = 100 give 1000. A success pulse
                        // follows without checking num.
                        var dog = 0;
                        //时间戳
                        var overallTime = (ushort)((data[dog++] << 8) + data[dog++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (int)overallTime * 10;
                        //时间戳
                        var packTime = (ushort)((data[dog++] << 8) + data[dog++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (int)packTime * 10;
                        //时间戳
                        var batteryTime = (ushort)((data[dog++] << 8) + data[dog++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (int)batteryTime * 10;
                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });                        
                    }                        
                    break;
                //9.2.ED 读取PC通信协议
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        // A single 16-bit value stored unscaled in SystemCfgs[3] entry 0, followed
                        // by a success pulse.
                        var dog = 0;
                        //设备端口号
                        var equipmentNumber = (ushort)((data[dog++] << 8) + data[dog++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = equipmentNumber;
                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });                        
                    }  
                    break;
                //9.2.EB 读取协议模式+
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var dog = 0;
                        // Only a payload of exactly three bytes is decoded, in the order CAN,
                        // RS485, mode; any other length sets all three to -1. The 0x62 reply uses
                        // -2 for the mode instead.
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[dog++];//CAN协议
                            BmsInstance.ProtocolSetting.RS485Protocol = data[dog++];//485协议                           
                            BmsInstance.ProtocolSetting.Mode = data[dog++];//模式
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;//CAN协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;//485协议
                            BmsInstance.ProtocolSetting.Mode = -1;//模式
                        }                        
                    }   
                    break;
                //9.2.60 读取CAN,RS485协议列表 
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var dog = 0;
                        // Layout: a CAN count, that many protocol numbers, an RS485 count, that
                        // many protocol numbers. The payload needs at least one byte for the first
                        // count.
                        var canpro = data[dog++];
                        // canpro + 1 covers the CAN entries plus the RS485 count byte that follows
                        // them, so that byte can be read without a further check. Example: a count
                        // of 3 read at offset 0 leaves dog at 1, and the check needs bytes 1 to 4
                        // to exist.
                        if (!HasBytes(data, dog, canpro + 1))
                            break;
                        // The CAN count is stored only after its entries are known to be present;
                        // each entry wraps one protocol number byte.
                        BmsInstance.CANProtocolNumber = canpro;
                        for (int i = 0; i < canpro; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[dog++]));
                        }
                        var rs485Count = data[dog++];
                        // A failed check exits the branch; when only the RS485 part is short, the
                        // CAN count and list have already been updated and the RS485 ones are left
                        // unchanged.
                        if (!HasBytes(data, dog, rs485Count))
                            break;
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[dog++]));
                        }
                    }
                    break;
                //9.2.61 读取CAN,RS485协议列表 
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var dog = 0;
                        // Names arrive for one list at a time. The request bytes in PACKCOMMAND
                        // steer decoding: byte 0 picks the text decoding, byte 1 picks the list
                        // (0x01 RS485, anything else CAN) and byte 2 is the expected entry count,
                        // which must equal the count byte of the reply or the whole reply is
                        // ignored.
                        var count = data[dog++];
                        var isEncodingGB2312 = _rpack.PACKCOMMAND[0] == 0x00;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is a protocol number followed by a NUL-terminated
                                // name, and the loop stops early when the payload runs out.
                                // Example: count 2 with bytes 05 41 42 00 07 43 00 names serial 5
                                // "AB" and serial 7 "C".
                                if (dog >= data.Length)
                                    break;
                                byte protocolNumber = data[dog++];
                                string name = "";
                                // When PACKCOMMAND[0] is 0x00 the name is decoded byte by byte as
                                // ASCII up to the first NUL or the end of the payload.
                                if (isEncodingGB2312)
                                {
                                    while (dog < data.Length)
                                    {
                                        string zifu = Encoding.ASCII.GetString(data, dog++, 1);
                                        if (zifu == "\0")
                                            break;
                                        else
                                            name += zifu;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (dog < data.Length)
                                    {
                                        byte b = data[dog++];
                                        if (b == 0)
                                            break;
                                        bytes.Add(b);
                                    }
                                    // Otherwise the bytes up to the NUL are collected and the
                                    // encoding chosen from the first byte: the hex string starts
                                    // with E only for a first byte from 0xE0 to 0xEF, a UTF-8
                                    // three-byte lead byte, so such names decode as UTF-8 and all
                                    // others as GB2312. An empty name gives an empty hex string
                                    // and takes the GB2312 path.
                                    var v = BitConverter.ToString(bytes.ToArray()).Replace("-","");
                                    if (v.StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                    
                                }
                                // Names are matched to list entries by ProtocolSerial; numbers not
                                // already in the list from a 0x60 reply are skipped.
                                var protocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = name;
                                }
                            }
                        }                                                
                    }
                    break;
                //9.2.62 读取协议模式
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var dog = 0;
                        // A two-byte payload holds the CAN and RS485 protocol numbers; each is
                        // turned into its position in the list from 0x60, and a number not found
                        // leaves that setting unchanged. Mode is set to -2 in both outcomes, and
                        // any other payload length sets both protocols to -1.
                        if (data.Length == 2)
                        {
                            var canPro = data[dog++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPro)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var _485Pro = data[dog++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == _485Pro)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;//指令模式
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;//CAN协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;//485协议
                            BmsInstance.ProtocolSetting.Mode = -2;//模式
                        }
                    }
                    break;
                //9.2.64 WIFI设置 
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The WiFi, Bluetooth, response, pass-through and MCU replies first clear
                        // the communication slot indexed by the SelectPack of
                        // SerialConnectViewModel, not BmsInstance.SelectPack, and set Analysed
                        // before checking num, so the slot is cleared even when the device reports
                        // an error.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//取消通信
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var pos = 0;
                            // The first payload byte is a support flag: 0x01 means data follows,
                            // 0x00 shows the unsupported pulse and any other value an error pulse.
                            // Layout after it: state, 6-byte MAC, firmware length and text,
                            // license length and text, signal byte, SSID length and text, password
                            // length and text.
                            if (data[pos++] == 0x01)
                            {
                                // Eight bytes cover the state byte, the six MAC bytes and the
                                // firmware length byte.
                                if (!HasBytes(data, pos, 8))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                // States 0 to 4 map to localized labels; any other value shows
                                // Unknown.
                                var state = data[pos++];
                                switch (state)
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
                                        break; ;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }

                                byte[] bytes = new byte[6];
                                Array.Copy(_rpack.Bytes, pos, bytes, 0, 6);
                                // The six MAC bytes are shown as twelve hex digits without
                                // separators, e.g. 001A2B3C4D5E.
                                var mac = BitConverter.ToString(bytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                pos += 6;
                                var firmwareLength = data[pos++];
                                // Each length check also covers the following length or value
                                // bytes: firmwareLength + 1 covers the text and the license length
                                // byte, licenseLength + 2 the text, the signal byte and the SSID
                                // length byte, ssidLength + 1 the text and the password length
                                // byte. Any failed check shows an error pulse and leaves the
                                // fields parsed so far in place.
                                if (!HasBytes(data, pos, firmwareLength + 1))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                string firmwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, pos, firmwareLength)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion;
                                pos += firmwareLength;
                                var licenseLength = data[pos++];
                                if (!HasBytes(data, pos, licenseLength + 2))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                string license = (Encoding.ASCII.GetString(_rpack.Bytes, pos, licenseLength)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license;
                                pos += licenseLength;
                                // The signal byte is shown as its unsigned decimal value.
                                var rssi = data[pos++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                                var ssidLength = data[pos++];
                                if (!HasBytes(data, pos, ssidLength + 1))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                string ssid = (Encoding.ASCII.GetString(_rpack.Bytes, pos, ssidLength)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
                                pos += ssidLength;
                                var passwordLength = data[pos++];
                                if (!HasBytes(data, pos, passwordLength))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                string password = (Encoding.ASCII.GetString(_rpack.Bytes, pos, passwordLength)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;
                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                            }
                            else
                            {
                                if (data[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                            }
                        }
                    }                   
                    break;
                //9.2.66 蓝牙设置
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//取消通信
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var pos = 0;
                            // Same support flag as the WiFi reply; when it is 0x01, a length byte
                            // and that many ASCII bytes of module serial follow.
                            if (data[pos++] == 0x01)
                            {
                                var moduleSNLength = data[pos++];
                                // Only the serial text is checked against the payload length; the
                                // length byte read just before must already be present.
                                if (!HasBytes(data, pos, moduleSNLength))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                                }
                                string moduleSN = (Encoding.ASCII.GetString(_rpack.Bytes, pos, moduleSNLength)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = moduleSN;
                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                            }
                            else
                            {
                                if (data[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                            }
                        }
                    }
                    break;
                //9.2.67 响应
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//取消通信
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            // Byte 5 is the status: 0x00 decodes the sub-command from bytes 3 and
                            // 4, 0x01 shows the unsupported pulse and anything else an error. The
                            // payload needs at least six bytes, and nine for the sub-commands that
                            // read byte 8.
                            switch (data[5])
                            {
                                case 0x00:
                                    // Bytes 3 and 4 form a big-endian sub-command, e.g. 0x0F 0x04
                                    // gives 0x0F04.
                                    var val = (data[3] << 8) + data[4];
                                    // Sub-command 0x0F03 only confirms success; 0x0F04 and 0x0F05
                                    // carry a value in byte 8 written to SystemCfgs entries 10 and
                                    // 11; any other sub-command shows an error.
                                    switch (val)
                                    {
                                        case 0x0F03:
                                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                            break;
                                        case 0x0F04:
                                            // A positive byte 8 is shown with the dbm*(-1) suffix,
                                            // e.g. 65 becomes "65 dbm*(-1)"; zero shows an error
                                            // text and pulse instead.
                                            if (data[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                            }
                                            break;
                                        case 0x0F05:
                                            if (data[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                            }
                                            break;
                                        default:
                                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                            break;
                                    }
                                    break;
                                case 0x01:
                                    Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                                    break;
                                default:
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                    break;
                            }                           
                        }
                    }                        
                    break;
                //远程调试                
                case 0x68:
                    // Pass-through replies sit in a try whose catch rethrows, so any decoding
                    // exception reaches the caller unchanged, unlike the 0x44 branch.
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//取消通信
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // IsPassThrough is raised and the timeout counter of the selected
                            // connection slot reset on every pass-through reply that has a
                            // payload.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            // Header layout: bytes 2 and 3 select the item, byte 4 is the result
                            // code, bytes 5 and 6 the declared data length, and data starts at
                            // offset 7.
                            var cmd = data[0x04];
                            string info = "";
                            // The declared length is capped at the bytes actually present after
                            // the 7-byte header, so the string reads that use len stay within the
                            // payload. Example: a declared length of 20 with a 22-byte payload
                            // gives 15.
                            var len = (ushort)Math.Min((data[0x05] << 8) + data[0x06], Math.Max(data.Length - 0x07, 0));
                            var n = (data[2] << 8) + data[3];
                            switch (n)
                            {
                                // Status item: bytes 7 to 12 and 14 to 18 are single flags
                                // compared with 0x01, byte 13 is skipped and byte 8 is shown as a
                                // raw number; the payload needs at least 19 bytes.
                                case 0x500://协议模组状态
                                    BmsInstance.DMParameter.GpsSignal = (data[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//GPS信号
                                    BmsInstance.DMParameter.Signal = data[8].ToString();//信号质量 CSQ
                                    BmsInstance.DMParameter.SimCard = (data[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//SIM卡状态
                                    BmsInstance.DMParameter.NetworkReg = (data[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//网络注册状态
                                    BmsInstance.DMParameter.Tcp = (data[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//TCP连接状态
                                    BmsInstance.DMParameter.ServerTimeOut = (data[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//服务器超时
                                    BmsInstance.DMParameter.NetWork = (data[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None"));//断网标志
                                    BmsInstance.DMParameter.ModuleStatus = (data[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal"));//GPRS模组状态
                                    BmsInstance.DMParameter.GpsStatus = (data[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal"));//GPS模块状态
                                    BmsInstance.DMParameter.SimStatus = (data[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No"));//SIM卡插入状态
                                    BmsInstance.DMParameter.ModuleSwitch = (data[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No"));//GPRS模块开关
                                    break;
                                case 0x502://软件所连入的服务器IP以及端口
                                    // Host and port are fixed-width: 40 bytes from offset 7 and 6
                                    // bytes from 0x2F, which is 7 + 40, so the payload needs at
                                    // least 53 bytes. They are read at fixed widths rather than
                                    // with len, and no NUL or space stripping is applied here,
                                    // unlike the version replies.
                                    var host = Encoding.ASCII.GetString(data, 0x07, 40) ?? "";
                                    var port = Encoding.ASCII.GetString(data, 0x2F, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = host + ":" + port;
                                    break;
                                case 0x503://板卫星数量
                                    // Satellite count and mileage are 16-bit big-endian values at
                                    // offsets 7 and 8.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (ushort)((data[7] << 8) + data[8]);
                                    break;
                                case 0x505://里程读取
                                    BmsInstance.DMParameter.ReadMileage = (ushort)((data[7] << 8) + data[8]);
                                    break;
                                case 0x506://CCID读取
                                    // The string items decode len bytes from offset 7 as ASCII
                                    // without stripping.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x507://GPS服务读取
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x509://配置信息读取
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x50B://日志打印时间
                                    // A single byte at offset 7, stored as an int.
                                    BmsInstance.DMParameter.ReadLoggingTime = (int)(data[0x07]);
                                    break;
                                case 0x50C://指令数据
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x50F://登录包和心跳包上报服务器IP以及端口
                                    var otherHost = Encoding.ASCII.GetString(data, 0x07, 40) ?? "";
                                    var otherPort = Encoding.ASCII.GetString(data, 0x2F, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = otherHost + ":" + otherPort;
                                    break;
                                case 0x511://上报BMS数据频率
                                    // Two 32-bit big-endian values at offsets 7 to 10 and 11 to
                                    // 14, e.g. bytes 00 00 01 2C give 300.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (data[0x07] << 24) + (data[0x08] << 16) + (data[0x09] << 8) + data[0x0A];//总电池组数据上报频率
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (data[0x0B] << 24) + (data[0x0C] << 16) + (data[0x0D] << 8) + data[0x0E];//单电池组数据上报频率
                                    break;
                                case 0x513://APN内容读取
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x580://透传指令数据
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    break;
                                case 0x581://升级蓝牙固件
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(data, 0x07, len) ?? "";
                                    // Only this item maps the result code to text; for other items
                                    // info stays empty, so their failure notice shows no detail.
                                    switch (cmd)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 0x01:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 0x02:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 0x03:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 0x04:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 0x05:
                                            info = "OTHER ERROR";
                                            break;
                                        default:
                                            break;

                                    }
                                    break;
                            }
                            // The result code alone picks the notice: 0x00 shows success, any
                            // other value the failure notice with info appended.
                            if (cmd == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                                }));
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                }));
                            }
                            // ShowExecuting is cleared on the calling thread while the notice is
                            // still queued to the UI.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {

                        throw;
                    }
                    break;
                //读取MCU运行状态
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//取消通信
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var pos = 0;
                            // Four bytes: clock type (0 external, otherwise internal), MCU state
                            // (0 normal, otherwise abnormal) and a 16-bit run time shown as a
                            // plain number.
                            BmsInstance.MCUFreqClockType = data[pos++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = data[pos++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var maxTime = (ushort)((data[pos++] << 8) + data[pos++]);
                            BmsInstance.InternalMCUOperatingTime = maxTime.ToString();
                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A reply counts as success only when num is 0, the payload is longer than
                        // 25 bytes, starts with 0xE5 and its first 25 bytes equal the fixed head
                        // sequence. A different prefix shows an error pulse, and every other case
                        // shows nothing.
                        if (_rpack.num == 0) //成功
                        {
                            var data = _rpack.Bytes;
                            if (data.Length > 25 && data[0] == 0xE5)
                            {
                                byte[] head = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // SequenceEqual compares the first 25 payload bytes element by
                                // element against head, in order.
                                if (data.Take(25).SequenceEqual(head))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                                //"复位寄存器的值是："
                            }                            
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Commands without their own case are treated as plain acknowledgements:
                        // num 0 shows the success pulse and anything else the error pulse, with
                        // RestoreStatus called in both cases.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                        }
                    }                       
                    break;
            }
        }

        /// <summary>
        /// Reports whether count bytes are available starting at offset. It is written as offset
        /// &lt;= Length - count so the test cannot overflow the way offset + count could. Example:
        /// Length 10, offset 3 and count 7 give true while count 8 gives false; count 0 at offset
        /// 10 gives true, and a negative offset or count gives false.
        /// </summary>
        private static bool HasBytes(byte[] data, int offset, int count)
        {
            return offset >= 0 && count >= 0 && offset <= data.Length - count;
        }
    }
}
