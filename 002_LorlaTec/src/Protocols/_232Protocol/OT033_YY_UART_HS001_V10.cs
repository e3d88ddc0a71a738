/*
 * Decodes reply packets from a battery management unit on the serial link into application state,
 * and declares the system-setting pages that some of those replies fill. AnalyseData switches on
 * the reply's command byte and reads the payload at fixed offsets, mostly high byte first. It
 * writes the results into the shared BmsInstance model, into named SystemConfig entries and into
 * TaskManager counters. Most branches call GlobalMaster.RestoreStatus, but the wireless and
 * pass-through branches instead clear the selected pack's communication counter and set Analysed.
 * Feedback flags such as ShowSuccess, ShowErr and ShowUnSup are pulsed on background tasks, while
 * edits to view-bound collections are queued to the UI dispatcher.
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
using LorlaTec.ViewModel;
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
    public partial class OT033_YY_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）；0x89、0x8B、0x8D 应答按名称填的逆变器请求电压页、焊点检测与标定值两页（同 HS_PC_232_BP_YY_V11_FFFF）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Pages are appended in a fixed sequence: the base pages, then the B35 pages, then the
            // inverter request page, then whatever WithSoldershtsPages adds. Moving one of these
            // calls changes the position of every page that follows it in the returned collection.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // Each row key, such as "InverterSettingRequestCHGVoltage", is the same text as the
            // name of the private property that reads the entry back through nameof. The 0x89
            // branch writes through those properties, so renaming a row key or a property without
            // the other means the lookup no longer finds this row.
            packs.Add(SystemPage(Text("InverterSettingRequest"), SystemRow("InverterSettingRequestCHGVoltage", Text("RequestCHGVoltage")),
                SystemRow("InverterSettingRequestDSGVoltage", Text("RequestDSGVoltage"))));
            // The collection returned by WithSoldershtsPages, not the local packs, is what callers
            // receive, so any page it adds or replaces appears in the final result.
            return WithSoldershtsPages(packs);
        }

        /// <summary>
        /// The setting entries the 0x89, 0x8B and 0x8D replies fill, found by their names (page key + entry key).
        /// </summary>
        private SystemConfig InverterSettingRequestCHGVoltage => GlobalMaster.GetSystemConfig(nameof(InverterSettingRequestCHGVoltage));
        /// <summary>
        /// Each of these properties calls GetSystemConfig on every access and keeps no cached copy,
        /// so a write always goes to whatever entry currently carries that name. Because nameof
        /// supplies the key, renaming a property silently changes which setting it reads and
        /// writes.
        /// </summary>
        private SystemConfig InverterSettingRequestDSGVoltage => GlobalMaster.GetSystemConfig(nameof(InverterSettingRequestDSGVoltage));
        /// <summary>
        /// The five calibration properties are filled together by the 0x8B reply, and the
        /// solder-check flag below is filled by the 0x8D reply.
        /// </summary>
        private SystemConfig CalibrationValueCalibrationValueVoltageDown => GlobalMaster.GetSystemConfig(nameof(CalibrationValueCalibrationValueVoltageDown));
        private SystemConfig CalibrationValueCalibrationValueSOCDown => GlobalMaster.GetSystemConfig(nameof(CalibrationValueCalibrationValueSOCDown));
        private SystemConfig CalibrationValueCalibrationSettingValueSOCDown => GlobalMaster.GetSystemConfig(nameof(CalibrationValueCalibrationSettingValueSOCDown));
        private SystemConfig CalibrationValueCalibrationValueVoltageUp => GlobalMaster.GetSystemConfig(nameof(CalibrationValueCalibrationValueVoltageUp));
        private SystemConfig CalibrationValueCalibrationValueSOCUp => GlobalMaster.GetSystemConfig(nameof(CalibrationValueCalibrationValueSOCUp));
        private SystemConfig SysConfig_SoldershtsSysConfig_Soldershts => GlobalMaster.GetSystemConfig(nameof(SysConfig_SoldershtsSysConfig_Soldershts));

        /// <summary>
        /// Handles one parsed reply. Bytes holds the payload; when it is null, nearly every branch
        /// does nothing. For most acknowledgements, _rpack.num is a result code where non-zero
        /// means failure, but 0x63 treats only the value 9 as failure. Multi-byte numbers are
        /// assembled as (high &lt;&lt; 8) + low. Many read branches still decode the payload when
        /// num is non-zero, so the fields are overwritten even after the error flag is raised.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
                switch (cmd)
                {
                    // Reply to a battery-pack setting command. A num of exactly 9 shows an error
                    // notice, and any other value, including 0, pulses ShowSuccess for one second.
                    // Bytes is never inspected here, so this branch runs even when the payload is
                    // null.
                    case 0x63:
                        {//电池包设置指令响应
                            if (_rpack.num == 9)
                            {
                                GlobalMaster.RestoreStatus();
                                //可能设置失败
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The notice is a UI element, so it is raised through the
                                    // dispatcher, because AnalyseData can run off the UI thread.
                                    // Both the title and the text come from string resources.
                                    Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"),
                                        ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });

                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                // The one-second pulse runs on a pool task so that Thread.Sleep
                                // holds a worker thread instead of the packet handler. Every other
                                // ShowSuccess, ShowErr and ShowUnSup pulse in this method follows
                                // the same pattern.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                //成功
                            }

                        }
                        break;
                    // Protocol identification text. Only payloads of at least 20 bytes are used,
                    // and shorter ones are ignored without calling RestoreStatus. The whole
                    // payload is read as ASCII, and every NUL and space is removed, including
                    // those inside the text.
                    case 0x00:
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 20)
                            {
                                GlobalMaster.RestoreStatus();
                                // 将字节数组转换为字符串
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            }
                        }
                        break;

                    // Only the first payload byte is used. It is passed to InitPACKS before
                    // RestoreStatus runs.
                    case 0x90:
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    // Analog snapshot of one pack. Only packs[0] of the parsed result is used. Its
                    // values go into MonitoringData[SelectPack - 1], so SelectPack is 1-based and
                    // must point at an existing entry. CurrentAdr is taken from the reply address
                    // before the data are validated.
                    case 0x42:
                        if (_rpack.Bytes != null)
                        {
                            PACKAnalog pACKAnalog = new(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pACKAnalog != null && pACKAnalog.packs[0] != null)
                            {
                                // Plausibility check: the sum of the cell readings must fall
                                // between 80% and 120% of the reported pack total, both in raw
                                // units. For example, with PackAllVoltage 52000, any sum below
                                // 41600 or above 62400 rejects the frame.
                                double singleTotal = 0;
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // 计算总电压是否异常
                                foreach (double element in pACKAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    singleTotal += element;
                                }
                                if (singleTotal < pACKAnalog.packs[0].PackAllVoltage * 0.8 || singleTotal > pACKAnalog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    // This break leaves the whole switch. A rejected frame
                                    // therefore changes no monitoring data and does not call
                                    // RestoreStatus; the only trace it leaves is the errIndex
                                    // increment and the optional log line.
                                    break;
                                }
                                // Voltages are divided by 1000 and currents by 100, so a raw 52340
                                // becomes 52.34 and a raw current of -1250 becomes -12.5. SOH,
                                // SOC, cycle count and all capacities are copied without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKAnalog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pACKAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pACKAnalog.packs[0].AllRemainingCapacity;
                                if (pACKAnalog.packs[0].BatteryNum > 0)
                                {
                                    // The cell rows are rebuilt on the UI dispatcher because
                                    // SingleBatteries is an ObservableCollection bound to the
                                    // view. The rebuild is queued, so it can finish after the
                                    // statements below it have already run.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Before clearing, each existing row's Alarm and
                                        // IsBalanced are copied out, so values set by an earlier
                                        // 0x44 reply survive the row rebuild.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> Alarms = new();
                                            ObservableCollection<bool> Beds = new();
                                            foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                Alarms.Add(singleBattery.Alarm);
                                                Beds.Add(singleBattery.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int j = 0; j < pACKAnalog.packs[0].BatteryNum; j++)
                                            {
                                                // The saved alarm and balance values are reused only
                                                // when BatteryNum is no larger than the number of
                                                // saved rows. If the cell count grows, every new row
                                                // starts with alarm 0 and not balanced. Rows are
                                                // numbered j + 1, so cells are 1-based.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, pACKAnalog.packs[0].SingleBatteryVoltages[j], pACKAnalog.packs[0].BatteryNum <= Alarms.Count ? Alarms[j] : 0, pACKAnalog.packs[0].BatteryNum <= Beds.Count ? Beds[j] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int j = 0; j < pACKAnalog.packs[0].BatteryNum; j++)
                                            {
                                                // First fill: there are no earlier rows, so each
                                                // cell is created from its voltage alone and the
                                                // constructor's defaults apply.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, pACKAnalog.packs[0].SingleBatteryVoltages[j]));
                                            }
                                        }
                                    });

                                    // Max, min, their positions and the spread are computed on the
                                    // calling thread from the parsed array rather than from the
                                    // rebuilt rows, so they are ready before the queued UI work
                                    // runs. Array.IndexOf returns the first match, so ties report
                                    // the lowest cell. For example, {3300, 3350, 3350} gives
                                    // MaxSingleIndex 2, MinSingleIndex 1 and VoltageDifference 50,
                                    // all in raw units.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                if (pACKAnalog.packs[0].TemperatureNum > 0)
                                {

                                    // Temperatures are rebuilt on the dispatcher in the same way,
                                    // and each slot's Alarm is saved first so that the last 0x44
                                    // alarm state carries over.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> Alarms = new();
                                            foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                Alarms.Add(temperature.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < pACKAnalog.packs[0].TemperatureNum; j++)
                                            {
                                                // The last two slots get the MOS and environment
                                                // labels, and the earlier slots get
                                                // TemperatureHeader plus a 1-based number. With
                                                // TemperatureNum 6, slots 0 to 3 are numbered 1 to
                                                // 4, slot 4 is MOS and slot 5 is environment. A raw
                                                // value r is shown as round((r - 2730) * 0.1, 1), so
                                                // 2980 shows as 25.0 and 2630 as -10.0.
                                                if (j < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Unlike the cell rows, alarms are reused slot by
                                                    // slot whenever a saved value exists at that index,
                                                    // so only the slots beyond the old count start at 0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)), j < Alarms.Count() ? Alarms[j] : 0));
                                                }
                                                else if (j == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)), j < Alarms.Count() ? Alarms[j] : 0));
                                                }
                                                else if (j == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1)), j < Alarms.Count() ? Alarms[j] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no earlier temperature rows there are no alarms
                                            // to keep, and each entry uses the constructor without
                                            // an alarm argument.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < pACKAnalog.packs[0].TemperatureNum; j++)
                                            {
                                                if (j < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1))));
                                                }
                                                else if (j == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1))));
                                                }
                                                else if (j == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (Math.Round((pACKAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1))));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the same entry after the
                                // scalar fields are written. The queued cell and temperature
                                // rebuilds may still be pending at this moment.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This path is taken when parsing left packs[0] null. It discards
                                // the frame the same way the voltage check does: an optional log
                                // line, an errIndex increment and no RestoreStatus.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
              
                        break;
                    // Alarm and status reply. The whole decode sits inside try/catch, so an
                    // exception from parsing or indexing is logged when logging is on and counted
                    // in errIndex, and it does not leave AnalyseData.
                    case 0x44:
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                PACKAlarms pACKAlarms = new(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (pACKAlarms != null && pACKAlarms.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
                                    // The two equalisation words are turned into one bool per
                                    // cell. arr[i] is read with the same index as
                                    // SingleBatteries[i] below.
                                    bool[] arr = BalancedStatus2Array([pACKAlarms.packs[0].EqualisationStates1, pACKAlarms.packs[0].EqualisationStates2]);

                                    // Cell alarms and balance flags are applied only when the
                                    // reply's alarm count equals the number of rows the last 0x42
                                    // built. Before the first 0x42 reply, or while the counts
                                    // differ, these values are dropped for the frame.
                                    if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Count())
                                    {
                                        for (int i = 0; i < pACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = arr[i];
                                        }
                                    }
                                    // Temperature alarms follow the same equal-count rule against
                                    // the rows built by 0x42.
                                    if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Count())
                                    {
                                        for (int i = 0; i < pACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pACKAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Each status is a single-bit test. For example,
                                    // InstructionsStates 0x26 sets charge MOS (0x02), discharge
                                    // MOS (0x04) and ACin (0x20), and clears Limit (0x01) and
                                    // heater (0x80).
                                    BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (pACKAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (pACKAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (pACKAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (pACKAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // These two flags come from the sign of SelectCurrent stored
                                    // by the last 0x42 reply, not from this frame. A current of
                                    // exactly zero sets both to false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED-alarm and limit enables are inverted, so a set bit
                                    // means disabled; ControlStates 0x20, for example, turns the
                                    // LED alarm off. The beep enable at 0x01 is not inverted.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pACKAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((pACKAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                    // The fault, protection and warning texts are stored per pack
                                    // at SelectPack - 1 and then mirrored into the Current*
                                    // properties. GetProtectStr receives four state bytes here but
                                    // three in the 0xA1 record decode.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates, pACKAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // Only the first alarm reply handled while DefaultStatus is
                                    // true copies the inverted 0x08 control bit into setting
                                    // "0x99_0809". Clearing the flag means later replies never
                                    // overwrite that setting.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pACKAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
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

                    // The first 20 payload bytes are always read as ASCII, whatever the payload
                    // length, and NULs and spaces are then stripped.
                    case 0xC1:
                        if(_rpack.Bytes != null)
                        { 
                            GlobalMaster.RestoreStatus();
                            // 固件版本。将字节数组转换为字符串
                            string FirmwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = FirmwareVersion;
                        }
                        break;
                    // The last 10 payload bytes are the hardware version, and everything before
                    // them is the DSP firmware text. For a 30-byte payload, x is 20, so bytes 0 to
                    // 19 are firmware and bytes 20 to 29 are hardware.
                    case 0xC6:
                        if(_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            //PACE Soft WareVersion解析        DSP固件版本，中间补0，不足20字节
                            long x = _rpack.Bytes.Length - 10;
                            string DSPFirmwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, (int)x).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = DSPFirmwareVersion;
                            string HWVersion = Encoding.ASCII.GetString(_rpack.Bytes, (int)x, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = HWVersion;
                        }
                        
                        break;                   
                    // length is the smaller of half of InfoLen and the payload size. Bytes 0 to 19
                    // form BMSInfo, and bytes from 20 up to length form PACKInfo. For example,
                    // InfoLen 80 with a 40-byte payload gives length 40, so bytes 20 to 39 go to
                    // PACKInfo. When length is 20 or less, PACKInfo keeps its previous value.
                    case 0xC2:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int length = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);

                            byte[] BMSPackByte = new byte[20];
                            bool hasBmsPack = false;
                            int BmsPackLength = length - 20;
                            byte[] BMSBoardByte = new byte[Math.Max(BmsPackLength, 0)];

                            string BMSPack = string.Empty;
                            string BmsBoard = string.Empty;                           
                            for (int i = 0; i < length; i++)
                            {
                                if (i <= 19)
                                {
                                    // ASCII decoding yields exactly one char per byte, so
                                    // Substring(i, 1) of the decoded payload is byte i. The whole
                                    // payload is decoded again on each pass of the loop.
                                    string currentByte = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    BMSPack += currentByte;
                                }
                                else
                                {
                                    hasBmsPack = true;
                                    if ((i - 20) < BmsPackLength)
                                    {
                                        string currentByte = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        BmsBoard += currentByte;
                                    }
                                }
                            }
                            // 将字节数组转换为字符串
                            BMSPack = BMSPack.Replace("\0", "").Replace(" ", "");
                            if (hasBmsPack)
                            {
                                BmsBoard = BmsBoard.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = BmsBoard;
                            }
                            BmsInstance.BMSInfo = BMSPack;
                        }
                        break;
                    // One health-log record arrives per reply. An empty payload marks the end:
                    // IsReadBoardRecords becomes false and nothing is added. A null payload ends
                    // reading too, as does any exception inside the try, such as a read past the
                    // end of a truncated record.
                    case 0xA1:
                        {//读BMS健康日志
                            if (_rpack.Bytes != null)
                            {
                                GlobalMaster.RestoreStatus();
                                if (_rpack.Bytes.Length == 0)
                                {
                                    BmsInstance.IsReadBoardRecords = false;
                                    break;
                                }
                                try
                                {
                                    byte[] Bytess = _rpack.Bytes;
                                    int index = 0;
                                    SinglePackData data = new();
                                    data.PackNo = 1;
                                    //year month day hour miniter second
                                    data.DataTime = ((Bytess[index++] + 2000) + "-" + Bytess[index++] + "-" + Bytess[index++] + " " + Bytess[index++] + ":" + Bytess[index++] + ":" + Bytess[index++]).ToString();
                                    // Index is the 1-based position that the record will take,
                                    // based on the BoardData count at parse time, because the Add
                                    // itself happens later on the dispatcher.
                                    data.Index = BmsInstance.BoardData.Count() + 1;
                                    // A count byte is followed by that many 16-bit cell readings,
                                    // kept raw. The temperature block after it uses the same
                                    // count-then-values layout.
                                    int BMSCellCount = Bytess[index++];
                                    for (int i = 0; i < BMSCellCount; i++)
                                    {
                                        data.SingleBMSVoltages.Add((UInt16)((Bytess[index++] << 8) + Bytess[index++]));
                                    }
                                    int TemperatureCount = Bytess[index++];
                                    for (int i = 0; i < TemperatureCount; i++)
                                    {
                                        // The same 2730 offset and tenth scale as the 0x42
                                        // temperatures apply: raw 2980 gives (2980 - 2730) / 10 =
                                        // 25.0.
                                        double value = ((UInt16)((Bytess[index++] << 8) + Bytess[index++]) - 2730.0) / 10;
                                        data.Temperatures.Add(value);
                                    }
                                    // The current is signed. The bytes 0xFB 0x1E form 0xFB1E,
                                    // which is -1250 as Int16, and divided by 100 this gives
                                    // -12.5. The total voltage that follows is divided by 1000,
                                    // and both capacities are multiplied by 10.
                                    data.Current = (Int16)((Bytess[index++] << 8) + Bytess[index++]) / 100.0;
                                    data.TotalVoltage = (Bytess[index++] * 256 + Bytess[index++]) / 1000.0;
                                    data.RemainingCapacity = (Bytess[index++] * 256 + Bytess[index++]) * 10;
                                    data.FullCapacity = (Bytess[index++] * 256 + Bytess[index++]) * 10;
                                    // SOC is remaining over full, times 100, rounded to a whole
                                    // number and clamped to 0..100. The clamps keep the value in
                                    // range when the remaining capacity exceeds the full capacity.
                                    double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                    if (soc > 100)
                                    {
                                        soc = 100;
                                    }
                                    if (soc < 0)
                                    {
                                        soc = 0;
                                    }
                                    data.SOC = soc;
                                    // Five status bytes always follow the analog block, in this
                                    // order: protection 1 and 2, fault 1, then warning 1 and 2.
                                    byte protectState1 = Bytess[index++];
                                    byte protectState2 = Bytess[index++];
                                    byte faultState1 = Bytess[index++];
                                    byte alarmState1 = Bytess[index++];
                                    byte alarmState2 = Bytess[index++];
                                    // The trailing fields are optional. Each one is read only if
                                    // at least one byte remains, and otherwise stays 0, so a
                                    // record that stops early still decodes.
                                    byte instructionState = 0;
                                    if (Bytess.Count() >= index + 1)
                                    {
                                        instructionState = Bytess[index++];
                                    }
                                    // These two bytes sit between the instruction state and fault
                                    // state 2. They are skipped without being read, even when the
                                    // record ends before them.
                                    index++;
                                    index++;
                                    byte faultState2 = 0;
                                    if (Bytess.Count() >= index + 1)
                                    {
                                        faultState2 = Bytess[index++];
                                    }
                                    byte faultState3 = 0;
                                    if (Bytess.Count() >= index + 1)
                                    {
                                        faultState3 = Bytess[index++];
                                    }
                                    byte statusState1 = 0;
                                    if (Bytess.Count() >= index + 1)
                                    {
                                        statusState1 = Bytess[index++];
                                    }
                                    byte statusState2 = 0;
                                    if (Bytess.Count() >= index + 1)
                                    {
                                        statusState2 = Bytess[index++];
                                    }
                                    //Cells volts
                                    data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                    data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                    data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                    // The decoded fault, protection, warning and reason texts come
                                    // from the same helpers as the live alarm reply, with this
                                    // record's bytes. Absent optional bytes are passed as 0.
                                    data.ErrMsg = GetFaultStr(faultState1, faultState2, faultState3);
                                    data.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                                    data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                    data.RecordReason = GetStatusStr(statusState1, statusState2);
                                    // The column-building message is sent whenever
                                    // isGenedSaveRecordsCloumn is false, using this record's cell
                                    // and temperature counts. This branch never sets the flag.
                                    if (!BmsInstance.isGenedSaveRecordsCloumn)
                                    {
                                        Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                        
                                    }
                                    // The record is added and the view is asked to scroll to the
                                    // end, both on the dispatcher, because BoardData is bound to
                                    // the UI.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(data);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });
                                }
                                catch (Exception ex)
                                {
                                    BmsInstance.IsReadBoardRecords = false;
                                }
                            }
                            else
                            {
                                
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        break;

                    // BMS clock reply. The year is byte 0 plus 2000, and the remaining five fields
                    // are padded to two digits with "D2", so 5 becomes "05".
                    case 0xB1:
                        {//读BMS时间
                            if (_rpack.Bytes != null)
                            {
                                GlobalMaster.RestoreStatus();
                                BmsInstance.BMSTime = ((byte[])_rpack.Bytes)[0] + 2000 + "-" + ((byte[])_rpack.Bytes)[1].ToString("D2") + "-" + ((byte[])_rpack.Bytes)[2].ToString("D2") + " " + ((byte[])_rpack.Bytes)[3].ToString("D2") + ":" + ((byte[])_rpack.Bytes)[4].ToString("D2") + ":" + ((byte[])_rpack.Bytes)[5].ToString("D2");

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                        break;
                    // Write acknowledgements in the numbered configuration sequence share one
                    // shape. A non-zero num hides the executing indicator and shows the error flag
                    // for two seconds. In every case, ReadStatu moves on to that step's label,
                    // here Writing(1/15). Step numbers do not follow command order; D4 is step 4
                    // and D6 is step 3, for example.
                    case 0xD0:
                        //写电池包配置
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    // Read reply for FormCfg1[0]: an enable byte, three 16-bit values in
                    // thousandths, and a delay byte in units of 100. For example, 0x0D 0x48 is
                    // 3400, shown as "3.400", and a delay byte of 5 is shown as "500". This
                    // 10-byte layout is the same for D3, D5 and D7.
                    case 0xD1:
                        //读电池包配置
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[0].IsEnable = (byList[index++] != 0 ? true : false);
                            // C# evaluates operands from left to right, so within this expression
                            // the first index++ reads the high byte and the second reads the low
                            // byte. Swapping the operands would swap the byte order.
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(_value / 1000.0, 3)).ToString("F3"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(__value / 1000.0, 3)).ToString("F3"));
                            byte timing = byList[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((timing * 100).ToString());
                        }
                        break;
                    case 0xD2:
                        //写电芯充电最高电压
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
                    // Same layout as 0xD1, stored in FormCfg1[1] and labelled step 2.
                    case 0xD3:
                        //读电芯充电最高电压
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(_value / 1000.0, 3)).ToString("F3"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(__value / 1000.0, 3)).ToString("F3"));
                            byte timing = byList[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((timing * 100).ToString());
                        }
                        break;
                    case 0xD4:
                        //写电芯放电最低电压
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
                    // Same layout as 0xD1, stored in FormCfg1[2] and labelled step 4.
                    case 0xD5:
                        //读电芯放电最低电压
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(_value / 1000.0, 3)).ToString("F3"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(__value / 1000.0, 3)).ToString("F3"));
                            byte timing = byList[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((timing * 100).ToString());
                        }
                        break;
                    case 0xD6:
                        //写pack最高电压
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
                    // Same layout as 0xD1, stored in FormCfg1[3] and labelled step 3.
                    case 0xD7:
                        //读pack最高电压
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(_value / 1000.0, 3)).ToString("F3"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(__value / 1000.0, 3)).ToString("F3"));
                            byte timing = byList[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((timing * 100).ToString());
                        }
                        break;
                    case 0xD8:
                        //写充电电流配置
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
                    // Charge current read: an enable byte, then two 16-bit values passed unscaled
                    // to configs 0 and 1 of BmsCfgs[0], then a delay byte multiplied by 100 into
                    // config 2. A delay byte of 3 stores 300.
                    case 0xD9:
                        //读充电电流配置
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(_value);
                            byte timing = byList[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(timing * 100);
                        }
                        break;
                    case 0xDA:
                        //写放电电流配置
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
                    // Discharge current read for BmsCfgs[2]. The two values are signed and stored
                    // as magnitudes, so 0xFF 0x38, which is -200 as Int16, is stored as 200. The
                    // first value goes to config 0 and the second to config 1.
                    case 0xDB:
                        //读放电电流配置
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = (byList[index++] != 0 ? true : false);
                            Int16 _value = (Int16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_value));
                            Int16 value = (Int16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));
                            byte timing = byList[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(timing * 100);
                        }
                        break;
                    case 0xDC:
                        //写电芯充电温度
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
                    // Charge temperature read: one enable byte shared by two groups of three
                    // thresholds. The first group goes to FormCfg2[0] and the second to
                    // FormCfg2[2]. A raw r is shown as round(r / 10, 2) - 273 with two decimals,
                    // so 3231 becomes 323.1 - 273, shown as "50.10".
                    case 0xDD:
                        //读电芯充电温度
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(value / 10.0, 2))-273).ToString("F2"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(_value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(__value / 10.0, 2)) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            UInt16 ___value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(___value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 ____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(____value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(_____value / 10.0, 2)) - 273).ToString("F2"));
                        }
                        break;
                    case 0xDE:
                        //写电芯放电温度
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
                    // Same two-group layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3].
                    // Both groups take their enable from the single leading byte.
                    case 0xDF:
                        //读电芯放电温度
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(_value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(__value / 10.0, 2)) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            UInt16 ___value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(___value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 ____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(____value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(_____value / 10.0, 2)) - 273).ToString("F2"));
                        }
                        break;
                    case 0xE2:
                        //写MOS充电温度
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
                    // MOS charge temperature read, with no enable byte: a signed 16-bit value
                    // stored as a magnitude in config 3 of BmsCfgs[2], then a delay byte
                    // multiplied by 25 into config 4. A delay byte of 4 stores 100.
                    case 0xE3:
                        //读MOS充电温度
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;                           
                            Int16 _value = (Int16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_value));
                            byte timing = byList[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(timing * 25);
                        }
                        break;
                    case 0xE4:
                        //写MOS放电温度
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
                    // Only one byte is read here. It is multiplied by 25 into config 5 of
                    // BmsCfgs[2], so a byte of 8 stores 200.
                    case 0xE5:
                        //读MOS放电温度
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
                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            byte timing = byList[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(timing * 25);
                        }
                        break;
                    case 0xA8:
                        //写BMS充电电流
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
                    // BMS charge current read: the first 16-bit value is divided by 1000 into
                    // config 2 of BmsCfgs[3], and the second is stored raw in config 3. For
                    // example, 0x0B 0xB8 is 3000, stored as 3.0.
                    case 0xA0:
                        //读BMS充电电流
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(_value / 1000.0);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                        }
                        break;
                    case 0xB5:
                        //写BMS放电电流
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
                    // BMS discharge current read, same shape as 0xA0 but filling configs 0 and 1
                    // of BmsCfgs[3].
                    case 0xB6:
                        //读BMS放电电流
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(_value / 1000.0);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                        }
                        break;
                    case 0xAE:
                        //写SOC配置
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
                    // SOC configuration read for BmsCfgs[1]: the first value divided by 1000, the
                    // second raw, and a final byte stored unscaled. Other replies multiply their
                    // last byte by 100 or 25.
                    case 0xAF:
                        //读SOC配置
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(_value);
                            byte timing = byList[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(timing);
                        }
                        break;

                    case 0xE0:
                        //预留参数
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
                    // Reserved-parameter read into FormCfg2[4], using the same enable byte and
                    // three temperature thresholds as the 0xDD groups.
                    case 0xE1:
                        //预留参数读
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

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(_value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(__value / 10.0, 2)) - 273).ToString("F2"));
                        }
                        break;
                    // Unlike the numbered steps, this acknowledgement hides the executing
                    // indicator at once and empties ReadStatu. Nothing in this method assigns a
                    // 15/15 label.
                    case 0xE6:
                        //写被动均衡
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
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
                        break;
                    // Same two-group temperature layout, but the first group fills FormCfg2[6] and
                    // the second fills FormCfg2[5], the reverse of the order used by 0xDD and
                    // 0xDF.
                    case 0xE7:
                        //读被动均衡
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
                            BmsInstance.ReadStatu = "";

                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[6].IsEnable = (byList[index++] != 0 ? true : false);
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(_value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(__value / 10.0, 2)) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            UInt16 ___value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(___value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 ____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(____value / 10.0, 2)) - 273).ToString("F2"));
                            UInt16 _____value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(_____value / 10.0, 2)) - 273).ToString("F2"));
                        }
                        break;




                    //读24寄存器
                    case 0xA6:
                        // Three 16-bit values are each multiplied by 10 into configs 0 to 2 of
                        // SystemCfgs[5], so 0x00 0x64, which is 100, stores 1000. Here SetValue is
                        // assigned as a property, not called as a method as in the D-range
                        // replies.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);//限流电流阈值
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;//乘以10倍进而转换为以10mA
                            UInt16 _value = (UInt16)((byList[index++] << 8) + byList[index++]);//Precharge chrage电流阈值
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = _value * 10;
                            UInt16 __value = (UInt16)((byList[index++] << 8) + byList[index++]);//Precharge discharge电流阈值                           
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = __value * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    // A single 16-bit value is stored unscaled in config 0 of SystemCfgs[3],
                    // followed by the one-second success pulse.
                    case 0xED:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;//预充电持续时间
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
                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            // Exactly three bytes are accepted: CAN protocol, RS485 protocol and
                            // mode. Any other length sets all three to -1.
                            if (byList.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = (int)byList[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = (int)byList[index++];
                                BmsInstance.ProtocolSetting.Mode = byList[index++];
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
                            byte[] byList = _rpack.Bytes;
                            int index = 0;

                            // Protocol catalogue: a CAN count byte followed by that many serial
                            // numbers, then the same for RS485. For example, 02 01 05 01 03 gives
                            // CAN serials 1 and 5 and RS485 serial 3. The count stored is the byte
                            // sent, even when the payload ends before that many entries.
                            byte canProtocol = byList.Length > 0 ? byList[index++] : (byte)0;
                            BmsInstance.CANProtocolNumber = canProtocol;
                            for (int i = 0; i < canProtocol && index < byList.Length; i++)
                            {
                                // Items are appended to the existing lists, which are not cleared
                                // here, so a repeated catalogue reply adds the same serials again.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(byList[index++]));
                            }
                            // If the CAN block used up the payload, the RS485 count falls back to
                            // 0 and no RS485 items are added.
                            byte rs485Protocol = index < byList.Length ? byList[index++] : (byte)0;
                            BmsInstance.RS485ProtocolNumber = rs485Protocol;
                            for (int i = 0; i < rs485Protocol && index < byList.Length; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(byList[index++]));
                            }
                        }
                        break;
                    case 0x61:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] byList = _rpack.Bytes;
                            int index = 0;

                            // The reply's first byte is its entry count. Names are applied only
                            // when it equals PACKCOMMAND[2], and otherwise the whole reply is
                            // ignored after RestoreStatus.
                            byte protocolLength = byList[index++];
                            // PACKCOMMAND[0] equal to 0x00 selects byte-by-byte ASCII names.
                            // PACKCOMMAND[1] equal to 0x01 selects the RS485 list, and any other
                            // value selects the CAN list.
                            bool isEnglish = _rpack.PACKCOMMAND[0] == 0x00;
                            if (protocolLength == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> protocolItems = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The loop stops at the payload end, even if fewer entries than
                                // protocolLength were read.
                                for (int i = 0; i < protocolLength && index < byList.Length; i++)
                                {
                                    byte protocolNumber = byList[index++];
                                    string protocolName2 = "";
                                    if (isEnglish)
                                    {
                                        while (index < byList.Length)
                                        {
                                            // ASCII names are built one byte at a time until a NUL
                                            // or the end of the payload. The NUL itself is
                                            // consumed, so index lands on the next entry's serial
                                            // byte.
                                            string s = Encoding.ASCII.GetString(byList, index++, 1);
                                            if (s == "\0")
                                            {
                                                break;
                                            }
                                            else
                                                protocolName2 += s;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> utf8Bytes = new();
                                        while (index < byList.Length)
                                        {
                                            byte currentByte = byList[index++];
                                            if (currentByte == 0)
                                            {
                                                break;
                                            }
                                            utf8Bytes.Add(currentByte);
                                        }

                                        // The hex text starts with "E" exactly when the first byte
                                        // is 0xE0 to 0xEF, which is the lead byte of a three-byte
                                        // UTF-8 sequence, so such names are decoded as UTF-8. All
                                        // others, including an empty name, are decoded as GB2312.
                                        if (BitConverter.ToString(utf8Bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            protocolName2 = Encoding.UTF8.GetString(utf8Bytes.ToArray());
                                        }
                                        else
                                        {
                                            protocolName2 = Encoding.GetEncoding("GB2312").GetString(utf8Bytes.ToArray());
                                        }

                                    }
                                    // Names are matched to existing items by serial number. A name
                                    // whose serial is not in the chosen list is dropped, so the
                                    // catalogue reply has to be handled before this one.
                                    ProtocolItem protocol = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (protocol != null)
                                        protocol.ProtocolName = protocolName2;
                                }
                            }
                        }
                        break;
                    case 0x62:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] byList = _rpack.Bytes;
                            int index = 0;
                            // A two-byte reply holds the active CAN and RS485 serials. Each is
                            // turned into its position in the matching list; for example, serial 5
                            // in CAN list [1, 5] sets CanProtocol to 1. A serial that is not found
                            // leaves the previous index unchanged.
                            if (byList.Length == 2)
                            {

                                byte firstByte = byList[index++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == firstByte)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte secondByte = byList[index++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == secondByte)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both paths of this reply, while the
                                // three-byte 0xEB reply sets it from the payload.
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
                            // Wireless status. In place of RestoreStatus, this clears the
                            // communication counter for the selected pack and sets Analysed. A
                            // non-zero num shows the error flag. A state byte of 1 means data
                            // follow, 0 shows the unsupported flag, and any other value shows an
                            // error.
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
                                byte[] byList = _rpack.Bytes;
                                int index = 0;
                                byte state = byList[index++];
                                if (state == 0x01)
                                {
                                    // All length-prefixed fields are checked against the payload
                                    // size before any of them is read, so a short reply shows the
                                    // error flag and updates no fields.
                                    if (!IsWirelessInfoComplete(byList, index))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                    }
                                    byte deviceState = byList[index++];
                                    // Device states 0 to 4 map to localised labels, and any other
                                    // value shows the literal text "Unknown".
                                    switch (deviceState)
                                    {
                                        case 0x00:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline"); break;//Offline
                                        case 0x01:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break;//Distribution network phase
                                        case 0x02:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting"); break;//Connecting stage
                                        case 0x03:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online"); break;//Online
                                        case 0x04:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound"); break;//Unbound
                                        default:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown"; break;//uknown
                                    }
                                    // The six MAC bytes are shown as uppercase hex without
                                    // separators, so 0A-1B-2C-3D-4E-5F becomes "0A1B2C3D4E5F".
                                    byte[] macBytes = new byte[6];
                                    Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
                                    string macString = BitConverter.ToString(macBytes).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macString;
                                    index = index + 6;

                                    // The TSM address and the Bluetooth SSID are each a length
                                    // byte followed by that many ASCII bytes, with NULs and spaces
                                    // stripped. index is moved past each one before the next field
                                    // is read.
                                    byte tsmLength = byList[index++];
                                    string tsmAddress = Encoding.ASCII.GetString(_rpack.Bytes, index, tsmLength).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = tsmAddress;

                                    index = index + tsmLength;

                                    byte btSSIDLength = byList[index++];
                                    string btString = Encoding.ASCII.GetString(_rpack.Bytes, index, btSSIDLength).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = btString;

                                    index = index + btSSIDLength;

                                    // The subnet mask is one byte shown as its decimal value. It
                                    // has no length prefix, which is why the completeness check
                                    // adds 2 rather than 1 after the SSID.
                                    byte ipSubnetMask = byList[index++];
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ipSubnetMask.ToString();

                                    // Despite the names, ipGateway and ipDNS hold length bytes,
                                    // and the strings that follow them are read as ASCII.
                                    byte ipGateway = byList[index++];
                                    string ipG = Encoding.ASCII.GetString(_rpack.Bytes, index, ipGateway).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ipG;
                                    index = index + ipGateway;

                                    byte ipDNS = byList[index++];
                                    string ipD = Encoding.ASCII.GetString(_rpack.Bytes, index, ipDNS).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ipD;

                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (state == 0x00)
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
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                                else
                                {
                                    byte[] byList = _rpack.Bytes;
                                    int index = 0;
                                    byte state = byList[index++];
                                    if (state == 0x01)
                                    {
                                        // Bluetooth name reply. The guard needs a length byte to
                                        // exist and at most that many bytes to follow it. For a
                                        // payload 01 05 'A' 'B' 'C', the length 5 exceeds the 3
                                        // bytes left, so the error flag is shown and nothing is
                                        // stored.
                                        if (index >= byList.Length || byList[index] > byList.Length - index - 1)
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                            break;
                                        }
                                        byte btLength = byList[index++];
                                        string btNameString = Encoding.ASCII.GetString(_rpack.Bytes, index, btLength).Replace("\0", "").Replace(" ", "");
                                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = btNameString;

                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else if (state == 0x00)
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
                        }
                        break;
                    case 0x67:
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
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                                else
                                {
                                    byte[] byList = _rpack.Bytes;
                                    // Byte 5 is the result: 0 means success, 1 means unsupported,
                                    // and anything else is an error. Bytes 3 and 4 form the
                                    // sub-command.
                                    if (byList[5] == 0)
                                    {
                                        switch ((byList[3] << 8) + byList[4])
                                        {
                                            case 0x0F03:
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                }); break;
                                            case 0x0F04:
                                                // For 0x0F04 and 0x0F05, byte 8 is a signal reading
                                                // shown as "<n> dbm*(-1)", so 65 becomes "65
                                                // dbm*(-1)". The Bluetooth result goes to
                                                // SystemCfgs[10] and the Wi-Fi result to
                                                // SystemCfgs[11]. A reading of 0 stores an error
                                                // text and shows the error flag.
                                                if (byList[8] > 0)
                                                {
                                                    string btString = byList[8] + " dbm*(-1)";
                                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = btString;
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
                                            case 0x0F05:
                                                if (byList[8] > 0)
                                                {
                                                    string wifiString = byList[8]+ " dbm*(-1)";
                                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = wifiString;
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
                                            // Any sub-command other than 0x0F03, 0x0F04 and 0x0F05
                                            // shows the error flag, even when the result byte is
                                            // 0.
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
                                    else if (byList[5] == 1)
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
                        }
                        break;
                    case 0x68:
                        {
                            try
                            {
                                if (_rpack.Bytes != null)
                                {
                                    // Pass-through reply. Besides the usual counter reset and
                                    // Analysed, this sets IsPassThrough and clears the selected
                                    // pack's timeout count. Unlike the other handlers, the catch
                                    // below rethrows, so exceptions from this branch reach the
                                    // caller of AnalyseData.
                                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                                    BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    byte[] byList = _rpack.Bytes;
                                    byte ir = byList[4];
                                    string info = "";
                                    // Layout: bytes 2 and 3 are the parameter id, byte 4 is the
                                    // result code held in ir, and bytes 5 and 6 are the data
                                    // length, capped at what remains after byte 7. A length field
                                    // of 0x0014 in a 15-byte payload gives min(20, 8) = 8.
                                    int dataLengths = Math.Min(byList[5] << 8 | byList[6], byList.Length - 7);
                                    int nameIndex = byList[2] << 8 | byList[3];
                                    switch (nameIndex)
                                    {
                                        // Status flags at fixed offsets 7 to 18, each compared
                                        // with 1 to choose a localised label. Byte 13 is not read,
                                        // and byte 8 is shown as a plain number.
                                        case 0x0500:
                                            BmsInstance.DMParameter.GpsSignal = byList[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.Signal = byList[8].ToString();
                                            BmsInstance.DMParameter.SimCard = byList[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.NetworkReg = byList[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.Tcp = byList[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.ServerTimeOut = byList[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.NetWork = byList[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                            BmsInstance.DMParameter.ModuleStatus = byList[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                            BmsInstance.DMParameter.GpsStatus = byList[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                            BmsInstance.DMParameter.SimStatus = byList[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                            BmsInstance.DMParameter.ModuleSwitch = byList[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                            break;
                                        case 0x0502:
                                            // The address and port are fixed 40-byte and 6-byte
                                            // ASCII fields at offsets 7 and 47. Unlike elsewhere
                                            // in this method, NUL padding is not stripped.
                                            string ipString = Encoding.ASCII.GetString(byList, 7, 40) ?? "";
                                            string portString = Encoding.ASCII.GetString(byList, 47, 6) ?? "";
                                            BmsInstance.DMParameter.ReadIp = ipString + ":" + portString;
                                            break;
                                        case 0x0503:
                                            // Two-byte big-endian value, so 0x01 0x2C gives 300.
                                            BmsInstance.DMParameter.ReadSatelliteNumOfBoard = byList[7] << 8 | byList[8];
                                            break;
                                        case 0x0505:
                                            BmsInstance.DMParameter.ReadMileage = byList[7] << 8 | byList[8];
                                            break;
                                        case 0x0506:
                                            // Variable-length text fields use the capped
                                            // dataLengths, so a length field larger than the
                                            // payload cannot read past the end.
                                            BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x0507:
                                            BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x0509:
                                            BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x050B:
                                            BmsInstance.DMParameter.ReadLoggingTime = byList[7];
                                            break;
                                        case 0x050C:
                                            BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x050F:
                                            string ipString1 = Encoding.ASCII.GetString(byList, 7, 40) ?? "";
                                            string portString1 = Encoding.ASCII.GetString(byList, 47, 6) ?? "";
                                            BmsInstance.DMParameter.ReadOtherIp = ipString1 + ":" + portString1;
                                            break;
                                        case 0x0511:
                                            // Each frequency is a four-byte big-endian number; for
                                            // example, 00 00 0E 10 gives 3600.
                                            BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (byList[7] << 24) + (byList[8] << 16) + (byList[9] << 8) + byList[10];
                                            BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (byList[11] << 24) + (byList[12] << 16) + (byList[13] << 8) + byList[14];
                                            break;
                                        case 0x0513:
                                            BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x0580:
                                            BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            break;
                                        case 0x0581:
                                            BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(byList, 7, dataLengths) ?? "";
                                            // Result codes 0 to 5 are turned into detail text only
                                            // for parameter 0x0581. For every other parameter, and
                                            // for unlisted codes, info stays empty in the failure
                                            // notice.
                                            switch (ir)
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
                                            }
                                            break;

                                    }
                                    // A success or failure notice follows every pass-through
                                    // reply, based only on ir, including replies whose parameter
                                    // id matched no case.
                                    if (ir == 0x00)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"),
                                                ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                                        });
                                    }
                                    else
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info,
                                                ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                        });
                                    }
                                    BmsInstance.ShowExecuting = false;
                                }
                            }
                            catch (Exception)
                            {

                                throw;
                            }
                            

                        }
                        break;
                    case 0x80:
                        {
                            //internal and external signal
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
                                    byte[] byList = _rpack.Bytes;
                                    int index = 0;
                                    // The clock byte reads 0 as external and any other value as
                                    // internal. The next byte reads 0 as normal and any other
                                    // value as abnormal. A 16-bit operating time follows and is
                                    // shown as a plain number.
                                    BmsInstance.MCUFreqClockType = byList[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                                    BmsInstance.AbnormalStatusOfMCU = byList[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                                    UInt16 operatingTime = (UInt16)((byList[index++] << 8) + byList[index++]);
                                    BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                            }
                        }
                        break;

                    case 0x89:
                        //动力总成读取列表
                        if (_rpack.Bytes is not null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] byList = _rpack.Bytes;
                                // Each 16-bit value is cast to ushort and then multiplied by 0.1,
                                // so a combined value of 540 stores 54.0. The values are written
                                // only when num is 0, but MessageWindowInfo reports the result in
                                // both cases.
                                InverterSettingRequestCHGVoltage.SetValue = (ushort)GlobalMaster.ByteArray2Int([byList[0], byList[1]]) * 0.1;
                                InverterSettingRequestDSGVoltage.SetValue = (ushort)GlobalMaster.ByteArray2Int([byList[2], byList[3]]) * 0.1;
                            }
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        }
                        break;
                    case 0x8B:
                        //动力总成读取电压
                        if (_rpack.Bytes is not null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] byList = _rpack.Bytes;
                                int index = 0;
                                // Seven bytes in order: a 16-bit lower voltage, a lower SOC byte,
                                // a lower SOC setting byte, a 16-bit upper voltage and an upper
                                // SOC byte. All are stored unscaled in the named calibration
                                // entries.
                                UInt16 value = (UInt16)((byList[index++] << 8) + byList[index++]);
                                CalibrationValueCalibrationValueVoltageDown.SetValue = value;
                                int value1 = byList[index++];
                                CalibrationValueCalibrationValueSOCDown.SetValue = value1;
                                int calibrationValue = byList[index++];
                                CalibrationValueCalibrationSettingValueSOCDown.SetValue = calibrationValue;
                                UInt16 value2 = (UInt16)((byList[index++] << 8) + byList[index++]);
                                CalibrationValueCalibrationValueVoltageUp.SetValue = value2;
                                double value3 = byList[index++];
                                CalibrationValueCalibrationValueSOCUp.SetValue = value3;
                            }
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        }
                        break;
                    case 0x8D:
                        if ( _rpack.Bytes is not null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] byList = _rpack.Bytes;
                                // Only a first byte of exactly 0x01 sets the flag to true; any
                                // other value sets it to false.
                                SysConfig_SoldershtsSysConfig_Soldershts.BValue = byList[0]==0x01;
                                
                            }
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        }
                        break;
                    case 0xFF:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] bts = _rpack.Bytes;
                                // The payload must be longer than 25 bytes and start with 0xE5
                                // before it is compared. Shorter payloads, or those with a
                                // different first byte, show no feedback at all. A payload that
                                // passes this test but differs from the prefix shows the error
                                // flag.
                                if (bts.Length > 25 && bts[0] == 0xE5)
                                {
                                    byte[] expectedPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // The first 25 bytes are compared with the fixed prefix, and
                                    // only an exact match pulses ShowSuccess.
                                    if (bts.Take(25).SequenceEqual(expectedPrefix))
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
                        if (_rpack.Bytes != null)
                        {
                            // Every command not listed above is treated as a plain
                            // acknowledgement: non-zero num shows the error flag, and zero pulses
                            // ShowSuccess, after RestoreStatus in both cases.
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
        /// Checks that a 0x64 payload is long enough for every length-prefixed field, starting from
        /// index, the position just after the state byte. It walks from one length byte to the
        /// next. For index 1 with lengths TSM 3, SSID 2, gateway 4 and DNS 5, end goes 8, 12, 16,
        /// 21 and then 27, so the payload needs at least 27 bytes.
        /// </summary>
        private static bool IsWirelessInfoComplete(byte[] bytes, int index)
        {
            // device state and MAC, then length-prefixed TSM address, BT SSID (followed by subnet mask), gateway and DNS
            int end = index + 7;
            if (end >= bytes.Length) return false;
            // Each end >= Length test makes sure the next length byte exists before it is read.
            // The 0x64 parser reads these same positions without further checks.
            end += bytes[end] + 1;
            if (end >= bytes.Length) return false;
            // The extra 1 steps over the one-byte subnet mask that follows the SSID and has no
            // length prefix.
            end += bytes[end] + 2;
            if (end >= bytes.Length) return false;
            end += bytes[end] + 1;
            if (end >= bytes.Length) return false;
            end += bytes[end] + 1;
            // end now points just past the DNS text, so equality with the length means the payload
            // ends exactly there, and any extra trailing bytes are allowed.
            return end <= bytes.Length;
        }
    }
    
   
}
