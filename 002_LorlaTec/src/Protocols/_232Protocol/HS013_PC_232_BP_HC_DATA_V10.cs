using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// ExtendBmu-V1.12-X.X.X-20190807-232通讯协议
    /// </summary>
    public partial class HS013_PC_232_BP_HC_DATA_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base class builds its standard page collection first. That collection is then
            // handed to WithB35Pages, and whatever it returns becomes the setting pages for this
            // protocol.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Single entry point for every decoded reply. _rpack.cmd picks the branch, _rpack.Bytes
        /// holds the payload and _rpack.num carries the device's status code. In most reply
        /// branches a num of 0 means success and any other value shows the error flag. Multi-byte
        /// values are assembled high byte first, so bytes 0x0C,0xE4 read as 3300. Almost every
        /// branch first checks that Bytes is non-null, and a null payload makes that branch do
        /// nothing.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte selects exactly one case. An unlisted command falls into the
            // default branch, which reports plain success or failure from _rpack.num.
            byte _command = _rpack.cmd;

            // Running sum of cell voltages. It is used only by the 0x42 plausibility check, and it
            // is reset before each use.
            double singleSum = 0;
            switch (_command)
            {
                // Reply to a generic write. A status of 0x09 produces a warning notice on the UI
                // thread. Any other status pulses ShowSuccess for one second. RestoreStatus runs
                // on both paths.
                case 0x63://BMS写入指令应答
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is queued onto the UI dispatcher. Its message is built from
                        // the GlobalMaster keys "Toggle" and "Fault", and its caption is the
                        // "SoftwareSetting" resource. It is shown with a duration argument of 3
                        // and a warning icon.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }),
                            Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Fire-and-forget task: set the flag, sleep one second on a pool thread,
                        // then clear it. AnalyseData does not wait, so it returns at once. Two
                        // replies arriving within the second each start their own task, so the
                        // later task's clear can cut the earlier pulse short. The same pattern,
                        // with ShowErr or ShowUnSup and a two-second sleep, recurs throughout this
                        // method.
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00://BMS获取当前通讯协议
                    // The protocol name is accepted only when at least 20 bytes arrived. The whole
                    // payload is decoded as ASCII, and every NUL and space is removed, so a padded
                    // name keeps only its printable characters.
                    if(_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://获取模块个数
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used. It is the module count handed to
                        // InitPACKS, which runs before RestoreStatus.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42://单体模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the responder address and InfoLen.
                        // Only packs[0] is consumed below, so a frame carrying several packs still
                        // updates just one MonitoringData entry.
                        PACKAnalog data = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (data != null && data.packs[0] != null)
                        {
                            singleSum = 0;

                            // CurrentAdr is recorded before the plausibility check. A frame that
                            // fails the check still leaves its address here.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            foreach (var single in data.packs[0].SingleBatteryVoltages)
                            {
                                singleSum += single;
                            }

                            // Plausibility check: the sum of the cell voltages must lie within
                            // 80%–120% of the reported pack voltage. For example, with
                            // PackAllVoltage 52000 the accepted range is 41600–62400, so sixteen
                            // cells of 3300 (sum 52800) pass. A failing frame is optionally logged
                            // and counted in errIndex. It then returns from the whole method, so
                            // RestoreStatus is not called and nothing below runs.
                            if (singleSum < data.packs[0].PackAllVoltage * 0.8 || singleSum > data.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }


                            // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                            // one-based and must be at least 1. The pack voltage arrives in
                            // thousandths and the current in hundredths. For example, 52000
                            // becomes 52.0 and a current of -1250 becomes -12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000.0; //电池总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100.0;  //电池总电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;  //健康状态
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;  //电池电量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;  //循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;  //电池容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity; //电池满充容量
                            // The independent voltage and current use the same scaling as the pack
                            // totals above: divided by 1000 and by 100 respectively. The capacity
                            // and SOC/SOH fields are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[0].IndependentVoltage / 1000.0; //单个独立电压值
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[0].IndependentCurrent / 100.0; //单个独立电流值
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = data.packs[0].AllFullyCapacity;  //充满容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = data.packs[0].AllRemainingCapacity;  //剩余容量

                            // The cell list is rebuilt only when the frame reports at least one
                            // cell. With BatteryNum 0, the previous cells and their max/min
                            // statistics stay as they were.
                            if (data.packs[0].BatteryNum > 0)
                            {
                                // The rebuild runs later on the UI thread, because SingleBatteries
                                // is a bound collection. The max/min statistics below are computed
                                // immediately on the calling thread from the decoded array, not
                                // from the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before clearing, the alarm and balance flags set by the last
                                    // 0x44 reply are copied out so they survive the rebuild. They
                                    // are carried over only when the new count does not exceed the
                                    // old one. With 16 previous cells and BatteryNum 16, every
                                    // flag is kept. With BatteryNum 18, every new cell starts with
                                    // alarm 0 and not balanced.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var balanced = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1 for display. The voltage
                                            // is stored raw, in the same units as
                                            // SingleBatteryVoltages.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i], data.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, data.packs[0].BatteryNum <= balanced.Count ? balanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, with no earlier entries to inherit alarm or
                                        // balance state from.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }
                                );

                                // Max and Min run over the decoded voltage array. Array.IndexOf
                                // returns the first match, and adding 1 gives the same one-based
                                // numbering as the cell list. For [3300, 3350, 3350], the maximum
                                // is 3350 at index 2, the minimum is 3300 at index 1, and
                                // VoltageDifference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max(); //最高单体电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();   //最低单体电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1; //最高单体电压索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;  //最低单体电压索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage; //压差
                            }

                            // Temperature probes are rebuilt the same way, with one labelling
                            // rule: the last two readings are named MOS and ENV, and the others
                            // are numbered. With TemperatureNum 6, positions 0–3 become
                            // TemperatureHeader1 to TemperatureHeader4, position 4 is MOS and
                            // position 5 is ENV. Each value is (raw - 2730) * 0.1 rounded to one
                            // decimal, so 2980 gives 25.0 and 2650 gives -8.0.
                            if (data.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell list, probe alarms are carried over one
                                        // position at a time. Each index below the old count keeps
                                        // its old alarm, and any new positions start at 0.
                                        var alarms = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));

                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                }
                                );
                            }
                            // CurrentMonitoringData is pointed at the same entry that was just
                            // filled, not at a copy. Later writes through either reference are
                            // seen by both.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // RestoreStatus is reached only on the accepted path. Both rejection
                            // paths skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {

                            // PACKAnalog returned null, or its first pack is null. The frame is
                            // dropped and counted in errIndex with no other state change.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44://告警状态量
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing happens inside the try. Any exception from PACKAlarms or
                            // from the state updates below is logged when logging is on and
                            // counted in errIndex, and the rest of the frame is ignored.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarm == null || alarm.packs[0] == null)
                            {

                                if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // The pack-voltage alarm is taken straight from the first pack,
                                // before any of the per-cell work.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                //均衡状态
                                bool[] status = this.BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                // Cell alarms and balance flags are applied only when the alarm
                                // count equals the current cell list length, which the 0x42 reply
                                // builds. A mismatch skips the whole block, and stale flags
                                // remain. status is indexed with the same i, so it needs at least
                                // as many entries as there are cells. These are direct property
                                // writes on existing items, not dispatched collection changes.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = status[i];
                                    }
                                }
                                // Probe alarms follow the same count-match rule against the
                                // Temperatures list built by 0x42.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Single-bit flags: bit 0x80 of ProtectStates2 is FullyCharge, and
                                // bits 0x01 and 0x02 of ProtectStates3 are the Bluetooth and WiFi
                                // status. For example, ProtectStates3 = 0x03 sets both to true.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarm.packs[0].ProtectStates3 & 0x02) == 0x02;

                                // InstructionsStates bits: 0x02 is the charge MOS, 0x04 the
                                // discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. For
                                // example, 0x26 turns on the charge MOS, the discharge MOS and
                                // ACin, and leaves the heater and Limit off.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;

                                // ControlStates bit 0x40 drives the system-lock state.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction are not taken from this frame.
                                // They come from the sign of the current stored by the latest 0x42
                                // reply. A current of exactly zero makes both false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // These two bits are inverted, so a set bit means the feature is
                                // disabled, while the beep bit is direct. For example,
                                // ControlStates 0x21 gives LED alarm false, limit true and beep
                                // true.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                                //故障
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);

                                //保护
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2,alarm.packs[0].InstructionsStates,alarm.packs[0].ProtectStates3);

                                //告警
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);

                                // GetFaultStr, GetProtectStr and GetAlarmStr have just produced
                                // the per-pack texts for the selected pack. Each is mirrored into
                                // its Current* property so views bound to those properties see the
                                // selected pack's state.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // One-shot initialisation: while DefaultStatus is set, the first
                                // good 0x44 frame copies ControlStates bit 0x08 into setting
                                // "0x99_0809", inverted so a set bit becomes false. Clearing the
                                // flag means later frames leave that setting untouched.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception in the block above ends here. The frame is optionally
                            // logged with the exception text and counted in errIndex.
                            // RestoreStatus is not called on this path.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                case 0xC1: //pack软件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The version is at most the first 20 bytes, decoded as ASCII with NULs
                        // and spaces removed. A shorter payload is decoded in full.
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0","").Replace(" ","");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                case 0xC6://BMS 版本信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes are the hardware version and everything before them is
                        // the software version. A 30-byte payload splits into bytes 0–19 and
                        // 20–29. With fewer than 10 bytes, len is negative and neither property
                        // changes.
                        var len = _rpack.Bytes.Length - 10;
                        if (len >= 0)
                        {
                            string v = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = v;
                            string h = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = h;
                        }
                    }
                    break;
                case 0xC2://BMU BSP软件版本号 & 单体和PACK模块个数 & PACK探头个数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen, capped at the payload size. The
                        // first 20 characters form BMSInfo, and any characters beyond 20 form
                        // PACKInfo. With InfoLen 60 and 30 bytes, length is 30, BMSInfo takes
                        // bytes 0–19 and PACKInfo takes 20–29. With length 20 or less, PACKInfo is
                        // left unchanged.
                        int length = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] sb = new byte[20];
                        bool hasBspAndABN = false;
                        int len = Math.Max(length - 20, 0);
                        byte[] abn = new byte[len];
                        string sbStr = string.Empty;
                        string abnStr = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on each pass and one character is
                                // taken at position i. Since ASCII maps one byte to one character,
                                // position i is byte i.
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                sbStr += s;
                            }
                            else
                            {
                                hasBspAndABN = true;
                                if (i - 20 < len)
                                {
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    abnStr += s;
                                }
                            }
                        }
                        // NULs and spaces are removed only after collection, so internal padding
                        // disappears as well as trailing padding.
                        sbStr = sbStr.Replace("\0", "").Replace(" ", "");
                        if (hasBspAndABN)
                        {
                            abnStr = abnStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = abnStr;
                        }
                        BmsInstance.BMSInfo = sbStr;
                    }
                    break;
                case 0xA1://读取板卡数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records, so reading is
                        // switched off. RestoreStatus has already run.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] temp = _rpack.Bytes;
                            int index = 0;

                            SinglePackData data = new SinglePackData();

                            data.PackNo = 1;

                            string sdata = string.Empty;

                            // The timestamp is six bytes: year offset, month, day, hour, minute
                            // and second. The year byte is added to 2000 as a number, so a byte of
                            // 24 gives 2024. The other fields are not zero-padded, so a minute of
                            // 7 shows as "7", unlike the padded 0xB1 time.
                            sdata += temp[index++] + 2000;
                            sdata += "-";
                            sdata += temp[index++].ToString();
                            sdata += "-";
                            sdata += temp[index++].ToString();
                            sdata += " ";
                            sdata += temp[index++].ToString();
                            sdata += ":";
                            sdata += temp[index++].ToString();
                            sdata += ":";
                            sdata += temp[index++].ToString();

                            data.DataTime = sdata;

                            // The record number is the count of records already in BoardData plus
                            // one. BoardData only grows when the queued UI action below runs.
                            data.Index = BmsInstance.BoardData.Count + 1;

                            //BMS单体电压

                            {
                                // The count byte gives the number of cell voltages that follow,
                                // each a big-endian 16-bit value. For example, count 2 followed by
                                // 0C E4 0C F8 adds 3300 and 3320.
                                byte count = temp[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    var value = (((temp[index++] << 8) + temp[index++]));
                                    data.SingleBMSVoltages.Add(value);
                                }
                            }



                            //温度

                            {
                                byte count = temp[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    // Temperatures use the same offset as the live data but divide
                                    // by 10.0 without rounding, so 2985 gives 25.5.
                                    var value = (((temp[index++] << 8) + temp[index++]) - 2730) / 10.0;
                                    data.Temperatures.Add(value);
                                }
                            }

                            //电池总电流
                            data.Current = (short)((temp[index++] << 8) + temp[index++]) / 100.0;

                            //总电压
                            data.TotalVoltage = ((temp[index++] << 8) + temp[index++]) / 1000.0;

                            //剩余容量
                            data.RemainingCapacity = ((temp[index++] << 8) + temp[index++]) * 10;

                            //实际容量
                            data.FullCapacity = ((temp[index++] << 8) + temp[index++]) * 10;

                            //SOC 计算
                            var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            // Clamp the first SOC estimate into 0–100. It is computed again from
                            // the final capacities further down.
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;

                            //延长帧

                            //BMU LVD 次数
                            byte adr = temp[index++];
                            //BMU LVDC 次数
                            byte led = temp[index++];
                            //BMU 故障状态
                            byte bms = temp[index++];
                            //BMU 告警状态
                            byte can = temp[index++];
                            //BMU 保护状态
                            byte chk = temp[index++];
                            //BMU 信息状态
                            byte cmd = 0;
                            // From here on the fields are optional. Each one is read only if the
                            // payload still has a byte at index, and a missing field keeps its
                            // default of 0.
                            if (System.Linq.Enumerable.Count(temp) >= index + 1)
                            {
                                cmd = temp[index++];
                            }
                            //BMU WIFI 状态
                            byte end = 0;
                            // These two bytes are skipped without being read and without a length
                            // check. If the payload ends here, index passes the end and every
                            // later optional check fails.
                            index++;
                            //BMU 蓝牙状态
                            index++;
                            if (System.Linq.Enumerable.Count(temp) >= index + 1)
                            {
                                end = temp[index++];
                            }
                            //充电计数器
                            byte fan = 0;
                            if (System.Linq.Enumerable.Count(temp) >= index + 1)
                            {
                                fan = temp[index++];
                            }
                            //放电计数器
                            byte forc = 0;
                            if (System.Linq.Enumerable.Count(temp) >= index + 1)
                            {
                                forc = temp[index++];
                            }
                            //记录保护状态
                            byte get = 0;
                            if (System.Linq.Enumerable.Count(temp) >= index + 1)
                            {
                                get = temp[index++];
                            }

                            // Newer records carry 4-byte big-endian capacities that replace the
                            // 2-byte values. The SOC is then computed again from the final values.
                            if (System.Linq.Enumerable.Count(temp) >= index + 4)
                            {
                                // When four more bytes are present, a 32-bit big-endian value
                                // replaces the 16-bit remaining capacity, using the same ×10
                                // scale. For example, 00 00 27 10 is 10000, stored as 100000.
                                data.RemainingCapacity = (((temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++])) * 10.0;
                            }

                            if (System.Linq.Enumerable.Count(temp) >= index + 4)
                            {
                                data.FullCapacity = ((temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++]) * 10.0;
                            }

                            if (System.Linq.Enumerable.Count(temp) >= index + 4)
                            {
                                // DesignCapacity is set only from this optional field. Older,
                                // shorter records leave it at its default.
                                data.DesignCapacity = ((temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++]) * 10.0;
                            }
                            // Final SOC = remaining / full × 100, rounded to a whole number and
                            // clamped into 0–100. Remaining 50000 with full 100000 gives 50.
                            data.SOC = Math.Max(0, Math.Min(100, Math.Round((double)data.RemainingCapacity / (double)data.FullCapacity * 100, 0)));


                            // Enumerable.Max throws on an empty sequence. A record with zero cells
                            // therefore jumps to the catch below, which stops reading records.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage + 0.0;
                            // The status bytes are matched to messages by position. Fault text
                            // uses the third byte, the byte after the two skipped ones and the one
                            // after that. Protection uses the first, second and optional sixth
                            // byte. Alarm uses the fourth and fifth byte, and the record reason
                            // uses the last two optional bytes.
                            data.ErrMsg = GetFaultStr(bms, end, fan);
                            data.ProtectMsg = GetProtectStr(adr, led, cmd);
                            data.WarnningMsg = GetAlarmStr(can, chk);
                            data.RecordReason = GetStatusStr(forc, get);

                            // The grid-column request is sent with the cell and probe counts of
                            // this record. It is sent for each record while
                            // isGenedSaveRecordsCloumn is false, because this method never sets
                            // that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the UI, so the add and the scroll request are
                            // queued to the dispatcher. This record becomes visible only when that
                            // queued action runs.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse failure, such as a payload shorter than its counts demand,
                            // silently ends board-record reading. No log entry and no errIndex
                            // increment are made here.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends board-record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1://PC 机读取 BMS 当前时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        string sdata = string.Empty;
                        // Same six-byte time layout as the board records, except that every field
                        // after the year is padded to two digits with "D2". A byte of 9 becomes
                        // "09".
                        sdata += temp[0] + 2000;
                        sdata += "-";
                        sdata += temp[1].ToString("D2");
                        sdata += "-";
                        sdata += temp[2].ToString("D2");
                        sdata += " ";
                        sdata += temp[3].ToString("D2");
                        sdata += ":";
                        sdata += temp[4].ToString("D2");
                        sdata += ":";
                        sdata += temp[5].ToString("D2");
                        BmsInstance.BMSTime = sdata;
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    // Write and read replies for the threshold pages share one pattern. A non-zero
                    // num hides the executing indicator and flashes ShowErr for two seconds, and
                    // ReadStatu still shows the step. Step numbers pair commands: D0/D1 1, D2/D3
                    // 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10,
                    // E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14. E6/E7 then clear the text.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu =Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:
                    // Read replies parse their payload even when num reports an error, so a
                    // failing reply still overwrites the form with whatever bytes it carries.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading")+ "(1/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Layout for the first voltage form: an enable byte, then three big-endian
                        // 16-bit values (warning, protect, recovery) in thousandths, then a delay
                        // byte scaled by 100. For example, 0E 10 is 3600 and shows "3.600", and a
                        // delay byte of 20 shows "2000".
                        BmsInstance.FormCfg1[0].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(pr / 1000.0, 3).ToString("F3"));
                        UInt16 prr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(prr / 1000.0, 3).ToString("F3"));
                        byte pd = temp[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xD1, filling the second voltage form.
                        BmsInstance.FormCfg1[1].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(pr / 1000.0, 3).ToString("F3"));
                        UInt16 prr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(prr / 1000.0, 3).ToString("F3"));
                        byte pd = temp[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Same layout again, filling the third voltage form, although its progress
                        // text says step 4.
                        BmsInstance.FormCfg1[2].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(pr / 1000.0, 3).ToString("F3"));
                        UInt16 prr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(prr/ 1000.0, 3).ToString("F3"));
                        byte pd = temp[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                case 0xD6://单体其他阈值写入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7://单体其他阈值读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Same layout once more, filling the fourth voltage form.
                        BmsInstance.FormCfg1[3].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(pr / 1000.0, 3).ToString("F3"));
                        UInt16 prr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(prr / 1000.0, 3).ToString("F3"));
                        byte pd = temp[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;

                case 0xD8://PACK 充电过流参数写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9://PACK 充电过流参数请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Charge overcurrent: an enable byte, two unsigned 16-bit values stored
                        // raw, and a delay byte times 100 in BmsCfgs[0]. For example, 00 64 stores
                        // 100.
                        BmsInstance.BmsCfgs[0].IsEnable = (temp[index++]) != 0x00;
                        ushort value = (ushort)((temp[index++] << 8) + temp[index++]);
                        var val = value;
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                        ushort ct1 = (ushort)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(ct1);
                        byte ct2 = temp[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(ct2 * 100);
                    }
                    break;
                case 0xDA://PACK 放电过流参数写应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB://PACK 放电过流参数请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (temp[index++]) != 0x00;
                        // Discharge overcurrent values arrive as signed 16-bit numbers. The int
                        // built from two bytes is cast to short, so 0xFF38 becomes -200, and
                        // Math.Abs stores 200. The enable flag and the delay byte times 100 go to
                        // BmsCfgs[2].
                        short value = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        short dct1 = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dct1));
                        byte dct2 = temp[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(dct2 * 100);
                    }
                    break;
                case 0xDC://BMU 充电相关阈值写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD://BMU 充电相关阈值请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Temperature form: an enable byte, then two triples of 16-bit values
                        // (warning, protect, recovery) in tenths. Each shows as round(raw / 10, 2)
                        // - 273, so raw 3230 gives "50.00". FormCfg2[0] takes the first triple,
                        // and FormCfg2[2] takes the second triple and shares the same enable byte.
                        BmsInstance.FormCfg2[0].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(w / 10.0, 2) - 273).ToString("F2"));
                        UInt16 p = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(p/ 10.0, 2) - 273).ToString("F2"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(pr / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 w1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(w1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 p1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 pr1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE://BMU 放电相关阈值写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF://BMU 放电相关阈值请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Same two-triple layout as 0xDD, filling FormCfg2[1] and FormCfg2[3],
                        // which share one enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = (temp[index++]) != 0x00;
                        UInt16 w = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(w / 10.0, 2) - 273).ToString("F2"));
                        UInt16 p = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(p / 10.0, 2) - 273).ToString("F2"));
                        UInt16 pr = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(pr / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 w1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(w1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 p1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 pr1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(pr1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://BMU 其他阈值写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3://BMU 其他阈值写入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // A signed 16-bit value goes through Math.Abs into BmsCfgs[2].Configs[3],
                        // and the next byte times 25 goes into Configs[4]. A byte of 4 stores 100.
                        short toa = (short)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(toa));
                        byte too = temp[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(too * 25);
                    }
                    break;

                case 0xE4://BMU 温差写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5://BMU 其他阈值写入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // A single byte times 25 goes into BmsCfgs[2].Configs[5]. For example, 8
                        // stores 200.
                        byte sod = temp[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(sod * 25);
                    }
                    break;
                case 0xA8://板卡记录参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // The first 16-bit value is stored in thousandths and the second raw, both
                        // in BmsCfgs[3]. For example, 0D 48 stores 3.4.
                        UInt16 dat1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(dat1 / 1000.0);
                        UInt16 dat2 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(dat2);
                    }
                    break;
                case 0xB5://BMU 其他阈值写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6://BMU 其他阈值请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Same pair layout as 0xA0 but for the first two BmsCfgs[3] entries: 3400
                        // stores 3.4, and the second value is stored raw.
                        UInt16 dcv = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(dcv / 1000.0));
                        UInt16 diff = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(diff);
                    }
                    break;

                case 0xAE://PACK 均衡参数写入写应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF://PACK 均衡参数请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Balance parameters: a 16-bit value in thousandths, a raw 16-bit value
                        // and a raw byte, stored in that order into BmsCfgs[1].
                        UInt16 bdv = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(bdv / 1000.0);
                        UInt16 bdiff = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(bdiff);
                        byte bend = temp[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(bend);
                    }
                    break;
                case 0xE0://BMU 风扇写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1://BMU 风扇请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // One enable byte and a single temperature triple, decoded like 0xDD (raw
                        // 3230 shows "50.00"), filling FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = temp[index++] != 0x00;
                        UInt16 dbtt1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(dbtt1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt2 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(dbtt2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt3 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(dbtt3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6://BMU 风扇写入应答
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This write reply ends the sequence. The executing indicator is cleared
                        // unconditionally and ReadStatu is emptied instead of showing a step.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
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
                    break;
                case 0xE7://BMU 风扇请求
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read step: the executing indicator and the progress text are
                        // cleared before parsing. The first triple fills FormCfg2[6] and the
                        // second fills FormCfg2[5], and both share one enable byte.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;

                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = temp[index++] != 0x00;
                        UInt16 dbtt1 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(dbtt1 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt2 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(dbtt2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt3 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(dbtt3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 dbtt11 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(dbtt11 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt21 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(dbtt21 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dbtt31 = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(dbtt31 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Six single bytes are read first, which moves index to offset 6. Three
                        // 32-bit big-endian values follow, each multiplied by 10 into
                        // SystemCfgs[5]. For example, 00 00 03 E8 is 1000, stored as 10000. These
                        // pages are filled through a SetValue property, not the SetValue methods
                        // used for BmsCfgs.
                        byte cs = temp[index++];
                        byte n = temp[index++];
                        byte c = temp[index++];
                        byte s = temp[index++];
                        byte crc = temp[index++];
                        byte cr = temp[index++];
                        double cmax = (temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = cmax * 10;
                        double cmin = (temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = cmin * 10;
                        double cfull = (temp[index++] << 24) | (temp[index++] << 16) | (temp[index++] << 8) | temp[index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = cfull * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // A single big-endian 16-bit value is stored raw into the first entry of
                        // SystemCfgs[3], followed by a success pulse.
                        UInt16 temur = (UInt16)((temp[index++] << 8) + temp[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = temur;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes give the CAN protocol, RS485 protocol and mode. Any
                        // other length sets all three to -1.
                        if (temp.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = temp[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = temp[index++];
                            BmsInstance.ProtocolSetting.Mode = temp[index++];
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
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Two count-prefixed serial lists, CAN first and RS485 second, both read
                        // with bounds checks. For example, 02 05 07 01 03 adds CAN serials 5 and 7
                        // and RS485 serial 3. New entries are appended to whatever the lists
                        // already hold, because nothing here clears them.
                        var canNumber = index < temp.Length ? temp[index++] : (byte)0;
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber && index < temp.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(temp[index++]));
                        }
                        var rs485Number = index < temp.Length ? temp[index++] : (byte)0;
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int i = 0; i < rs485Number && index < temp.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(temp[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        string s = string.Empty;
                        if (temp.Length == 0)
                        {
                            // An empty payload leaves the branch after RestoreStatus, with no list
                            // changes.
                            break;
                        }
                        var num = temp[index++];

                        // The request echoed in PACKCOMMAND drives decoding. Element 0 equal to 0
                        // selects byte-by-byte ASCII names. Element 1 equal to 1 targets the RS485
                        // list and any other value targets the CAN list. Element 2 must equal the
                        // count byte, or the whole reply is ignored.
                        bool isCh = _rpack.PACKCOMMAND[0] == 0;
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a serial byte followed by a NUL-terminated name. For
                            // example, 05 41 42 00 names serial 5 "AB". A name missing its NUL
                            // runs to the end of the payload.
                            for (int i = 0; i < num && index < temp.Length; i++)
                            {
                                var protocolNumber = temp[index++];
                                string protocolName = "";
                                if (isCh)
                                {
                                    while (index < temp.Length)
                                    {
                                        string str = Encoding.ASCII.GetString(temp, index++, 1);
                                        if (str == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += str;
                                    }
                                }
                                else
                                {
                                    var bytes = new List<byte>();
                                    while (index < temp.Length)
                                    {
                                        var b = temp[index++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(b);
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte is
                                    // 0xE0–0xEF, because its hex text then starts with "E".
                                    // Otherwise they are decoded as GB2312. For example, a name
                                    // starting with 0xE4 is read as UTF-8.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                    
                                }
                                // A serial with no entry is skipped, so the names depend
                                // on the list already being filled by the 0x60 reply.
                                var item = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temp = _rpack.Bytes;
                        int index = 0;
                        // Exactly two bytes give the active CAN and RS485 serials, which are
                        // converted into positions in the lists built by 0x60. For example, serial
                        // 7 at list position 1 stores 1. A serial with no entry leaves the
                        // previous selection untouched. Both paths set Mode to -2, while 0xEB
                        // stores the mode from the payload or -1.
                        if (temp.Length == 2)
                        {
                            var canProtocol = temp[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Protocol = temp[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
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
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Wireless-module replies do not call RestoreStatus. Instead they reset
                        // the communication counter of the pack selected in SerialConnectViewModel
                        // and mark the task as analysed.
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        taskManager.communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        taskManager.Analysed = true;
                        if (_rpack.num != 0x00)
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
                            byte[] temp = _rpack.Bytes;
                            int index = 0;
                            // The first payload byte is a support flag: 0x01 carries data, 0x00
                            // shows the unsupported flag for two seconds, and anything else shows
                            // the error flag.
                            if (temp[index++] == 0x01)
                            {
                                // Before anything is read, the variable layout is walked to
                                // confirm every field fits. The layout is a type byte and six MAC
                                // bytes, then length-prefixed SN and version, a single byte, and
                                // length-prefixed fields for ct and ip. A 19-byte payload with SN
                                // length 3, version length 2, ct length 0 and ip length 1 ends
                                // exactly at 19 and passes. One byte fewer fails.
                                int end = index + 7;
                                bool complete = end <= temp.Length
                                    && SkipLengthPrefixedField(temp, ref end)
                                    && SkipLengthPrefixedField(temp, ref end)
                                    && ++end <= temp.Length
                                    && SkipLengthPrefixedField(temp, ref end)
                                    && SkipLengthPrefixedField(temp, ref end);
                                if (!complete)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                                }
                                // Connection state codes 0–4 map to resource strings. Any other
                                // code shows the literal "Unknown".
                                byte type = temp[index++];
                                switch (type)
                                {
                                    case 0x00:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    case 0x01:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                        break;
                                    case 0x02:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    case 0x03:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    case 0x04:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                byte[] macarry = new byte[6];
                                Array.Copy(_rpack.Bytes, index, macarry, 0, 6);
                                // The six MAC bytes become uppercase hex with the separators
                                // removed, so 0A 1B 2C 3D 4E 5F shows "0A1B2C3D4E5F".
                                string mac = BitConverter.ToString(macarry).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                index += 6;
                                // Each string field is a length byte followed by that many ASCII
                                // bytes, with NULs and spaces removed. index moves past the text
                                // afterwards so the next prefix is read in the right place.
                                byte snlen = temp[index++];
                                string sn = Encoding.ASCII.GetString(_rpack.Bytes, index, snlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = sn;
                                index += snlen;
                                byte verlen = temp[index++];
                                string ver = Encoding.ASCII.GetString(_rpack.Bytes, index, verlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ver;
                                index += verlen;
                                // This unprefixed byte is shown as its decimal number.
                                byte at = temp[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = at.ToString();
                                byte ctlen = temp[index++];
                                string ct = Encoding.ASCII.GetString(_rpack.Bytes, index, ctlen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ct;
                                index += ctlen;
                                byte iplen = temp[index++];
                                string ip = Encoding.ASCII.GetString(_rpack.Bytes, index, iplen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ip;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (temp[0] == 0x00)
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
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        taskManager.communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        taskManager.Analysed = true;
                        if (_rpack.num != 0x00)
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
                            byte[] temp = _rpack.Bytes;
                            int index = 0;
                            if (temp[index++] == 0x01)
                            {
                                int end = index;
                                // A single length-prefixed serial-number field is checked first. A
                                // length byte claiming more bytes than remain shows the error flag
                                // instead.
                                if (!SkipLengthPrefixedField(temp, ref end))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                                }
                                byte length = temp[index++];
                                string bsn = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = bsn;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (temp[0] == 0x00)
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
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        taskManager.communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        taskManager.Analysed = true;
                        if (_rpack.num != 0x00)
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
                            byte[] temp = _rpack.Bytes;
                            // Byte 5 is the result code: 0 is success, 1 is unsupported and
                            // anything else is an error. The sub-command is the big-endian value
                            // in bytes 3–4.
                            if (temp[5] == 0x00)
                            {
                                var command = ((temp[3] << 8) + temp[4]);
                                switch (command)
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // For 0x0F04 and 0x0F05, byte 8 is shown as a number
                                        // followed by " dbm*(-1)", so 65 shows "65 dbm*(-1)". A
                                        // zero shows the matching name plus "HasErr" and flashes
                                        // ShowErr.
                                        if (temp[8] != 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = temp[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0x0F05:
                                        if (temp[8] != 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = temp[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("SSID") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // An unrecognised sub-command with a success code still counts
                                    // as an error.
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
                            else if (temp[5] == 0x01)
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
                case 0x68:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Pass-through replies also switch the task manager into pass-through
                            // mode and reset the timeout counter for the selected pack.
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            taskManager.communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            taskManager.Analysed = true;
                            taskManager.IsPassThrough = true;
                            taskManager.TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                            byte[] temp = _rpack.Bytes;
                            // Header fields: bytes 2–3 are the pass-through command, byte 4 is the
                            // status and bytes 5–6 give the data length. The data starts at offset
                            // 7. The length is capped to the bytes actually present, so a declared
                            // 32 with only 20 data bytes reads 20.
                            byte status = temp[4];
                            string info = "";
                            int length = Math.Min((temp[5] << 8) | temp[6], temp.Length - 7);
                            var commType = (temp[2] << 8) | temp[3];
                            switch (commType)
                            {
                                case 1280:
                                    // Status bits sit at fixed offsets 7–18, with offset 13 not
                                    // read. The Valid/Successful/Yes/Restarting texts are used
                                    // only when the byte equals 1.
                                    BmsInstance.DMParameter.GpsSignal = (temp[7] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = temp[8].ToString();
                                    BmsInstance.DMParameter.SimCard = (temp[9] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = (temp[10] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = (temp[11] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = (temp[12] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = (temp[14] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = (temp[15] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = (temp[16] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = (temp[17] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = (temp[18] == 1) ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 1282:
                                    // Address replies are a fixed 40-byte host field and a 6-byte
                                    // port field joined with ":". NUL padding is kept in both
                                    // parts.
                                    var str1 = Encoding.ASCII.GetString(temp, 7, 40) ?? "";
                                    var str2 = Encoding.ASCII.GetString(temp, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = str1 + ":" + str2;
                                    break;
                                case 1283:
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (((temp[7] << 8) + temp[8]));
                                    break;
                                case 1285:
                                    BmsInstance.DMParameter.ReadMileage = (((temp[7] << 8) + temp[8]));
                                    break;
                                case 1286:
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1287:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1289:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1291:
                                    BmsInstance.DMParameter.ReadLoggingTime = temp[7];
                                    break;
                                case 1292:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1295:
                                    var otherStr1 = Encoding.ASCII.GetString(temp, 7, 40) ?? "";
                                    var otherStr2 = Encoding.ASCII.GetString(temp, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = otherStr1 + ":" + otherStr2;
                                    break;
                                case 1297:
                                    // Two 32-bit big-endian values are read from offsets 7–10 and
                                    // 11–14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (((temp[7] << 24) + (temp[8] << 16) + (temp[9] << 8) + temp[10]));
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (((temp[11] << 24) + (temp[12] << 16) + (temp[13] << 8) + temp[14]));
                                    break;
                                case 1299:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1408:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(temp, 7, length) ?? "";
                                    break;
                                case 1409:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(temp, 7, length) ?? "";

                                    // Only the firmware-upgrade reply turns status 1–5 into error
                                    // text. For other commands, info stays empty, so a failure
                                    // notice shows just the "ExecutionFailed" text.
                                    switch (status)
                                    {
                                        case 0:
                                            info = Model.ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 1:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 2:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 3:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 4:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 5:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;
                            }
                            // Any status other than 0 produces a warning notice. The notice is
                            // queued to the UI thread before the executing indicator is cleared.
                            if (status == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success));
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning));
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                        catch(Exception)
                        {
                            // Exceptions are rethrown unchanged to the caller. On that path
                            // ShowExecuting keeps its previous value.
                            throw;
                        }
                    }
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        taskManager.communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        taskManager.Analysed = true;
                        if (_rpack.num != 0x00)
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
                            byte[] temp = _rpack.Bytes;
                            int index = 0;
                            // A first byte of 0 means an external clock source and 0 in the second
                            // byte means normal. The next two bytes are a 16-bit time shown as a
                            // decimal string.
                            BmsInstance.MCUFreqClockType = (temp[index++] == 0x00) ? Model.ResourceManager.Current.GetStringResourceByKey("external") : Model.ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = (temp[index++] == 0x00) ? Model.ResourceManager.Current.GetStringResourceByKey("normal") : Model.ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort time = (ushort)(((temp[index++] << 8) + temp[index++]));
                            BmsInstance.InternalMCUOperatingTime = time.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0x00)
                        {
                            byte[] temp = _rpack.Bytes;
                            // Success is confirmed only when num is 0 and the payload is longer
                            // than 25 bytes and begins with 0xE5. Its first 25 bytes must then
                            // equal the fixed prefix, which shows success, and any other prefix
                            // shows error. Shorter payloads give no feedback beyond RestoreStatus.
                            if ((temp.Length > 25) && (temp[0] == 0xE5))
                            {
                                var ts = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A, };
                                if (temp.Take(25).SequenceEqual(ts))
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
                default:
                    // Any other command with a payload is treated as a plain acknowledgement: a
                    // non-zero num flashes ShowErr for two seconds, zero flashes ShowSuccess for
                    // one second, and RestoreStatus runs in both cases.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0x00)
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
        /// Moves index past one field made of a length byte followed by that many bytes, returning
        /// false without moving index when the field does not fit. With a 10-byte buffer, index 4
        /// and buffer[4] = 3, the check 3 ≤ 10 - 4 - 1 = 5 passes and index becomes 8. A length of
        /// 6 fails.
        /// </summary>
        private static bool SkipLengthPrefixedField(byte[] buffer, ref int index)
        {
            // An index at or past the end means not even the length byte exists, so the field is
            // incomplete.
            if (index < 0 || index >= buffer.Length)
            {
                return false;
            }
            int length = buffer[index];
            // The bytes after the prefix are buffer.Length - index - 1. Comparing against that
            // remainder, instead of adding to index, keeps the check free of overflow.
            if (length > buffer.Length - index - 1)
            {
                return false;
            }
            index += length + 1;
            return true;
        }
    }
}
