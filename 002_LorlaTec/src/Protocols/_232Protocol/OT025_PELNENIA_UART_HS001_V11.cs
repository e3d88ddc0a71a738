/*
 * Decodes replies from a battery management board, chosen by command byte, into the shared
 * BmsInstance model, GlobalMaster configuration entries and the short-lived success, error and
 * unsupported flags the UI watches. Live readings arrive through 0x42 and 0x44. 0x44 can only
 * attach per-cell and per-sensor alarms once 0x42 has built lists of the same length. Parameter
 * reads fill FormCfg1, FormCfg2 and BmsCfgs and label each reply with a fixed Reading or Writing
 * step out of 15. Other branches append history records, load protocol lists and network details,
 * and report the outcome of one-off commands.
 */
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

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT025_PELNENIA_UART_HS001_V11 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的焊点检测2页（Soldershts2Setting 加 SOC、TotalVoltages、TotalVoltages2、VoltagesThreshold）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Whatever WithB35Pages returns is extended in place. Add appends to the end, so the
            // named page built on the next line is always the last entry in the returned
            // collection.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The 0xF0 branch of AnalyseData looks up configs whose names are this page name
            // joined to these field names, such as Soldershts2SettingSOC. Keep the spellings in
            // both places in step.
            packs.Add(KeyPage("Soldershts2Setting", false, "SOC", "TotalVoltages", "TotalVoltages2", "VoltagesThreshold"));
            return packs;
        }

        /// <summary>
        /// Dispatches one decoded reply on its cmd byte. num is the status code the branches test,
        /// and Bytes is the payload. Branches write into the shared BmsInstance. Bound collections
        /// are only changed through DispatcherHelper.CheckBeginInvokeOnUI, so this method can be
        /// called from a non-UI thread.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {

                case 0x63:
                    {
                        // Status 9 is the only failure handled here. It shows a three-second
                        // warning notice and returns before the success flash further down.
                        if (_rpack.num == 9)
                        {
                            // The status is restored before the notice is posted, so it is
                            // restored whether or not the notice is ever displayed.
                            GlobalMaster.RestoreStatus();
                            // Notice.Show is a UI call, so it is posted to the dispatcher rather
                            // than run on the thread that received the reply.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), (string)ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Warning);
                            });
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        // The flag pulse runs on a pool thread so the one-second sleep does not
                        // hold up reply handling. The same set, sleep, clear pattern drives
                        // ShowSuccess, ShowErr and ShowUnSup throughout this method. Success lasts
                        // one second and errors or unsupported notices two.
                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0:
                    {
                        // Replies shorter than 20 bytes are ignored, and OldProtocol keeps its
                        // previous value. A long enough payload is decoded as ASCII in full, not
                        // just its first 20 bytes.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Removing every space also removes spaces inside the text, so a value
                            // with inner spaces comes out joined together. NULs are removed the
                            // same way.
                            BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is used. It is passed to InitPACKS
                            // before the status is restored, and any further bytes are ignored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the whole payload, but only packs[0] is read
                            // below. Every write goes to the MonitoringData slot at SelectPack -
                            // 1, so SelectPack must be 1-based and within range of MonitoringData.
                            PACKAnalog pAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pAnalog != null && pAnalog.packs[0] != null)
                            {
                                double sv = 0;
                                // CurrentAdr records which board address answered. It is taken
                                // from the frame header, not the payload.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var v in pAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    sv += v;
                                }
                                // Raw values are scaled as they are stored. Total and independent
                                // voltage are divided by 1000 and both currents by 100, so a raw
                                // 53200 becomes 53.2 and a raw -1500 becomes -15. SOH, SOC, cycles
                                // and all capacities are stored unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pAnalog.packs[0].PackAllVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pAnalog.packs[0].PackCurrent / 100d; 
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pAnalog.packs[0].IndependentVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pAnalog.packs[0].IndependentCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pAnalog.packs[0].AllRemainingCapacity;
                                // The cell list and the voltage extremes are refreshed only when
                                // the pack reports at least one cell. With zero cells, the
                                // previous list, maximum, minimum and difference stay as they
                                // were.
                                if (pAnalog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is bound to the view, so the rebuild is
                                    // posted to the UI thread. It may run after the extremes below
                                    // are written. Those values read the parsed array directly, so
                                    // they do not depend on the rebuild having finished.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, each old cell's Alarm and
                                        // IsBalanced are copied out before Clear. Flags set
                                        // earlier by a 0x44 reply therefore survive the rebuild
                                        // instead of resetting on every 0x42.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> tmp = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balan = new ObservableCollection<bool>();

                                            foreach (var single in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                tmp.Add(single.Alarm);
                                                balan.Add(single.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // is not larger than the saved count. If the pack now
                                            // reports more cells, every rebuilt cell starts Normal
                                            // and unbalanced. Example: 16 saved and 16 reported
                                            // reuses all sixteen, but 15 saved and 16 reported
                                            // reuses none.
                                            for (int i = 0; i < pAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pAnalog.packs[0].SingleBatteryVoltages[i], pAnalog.packs[0].BatteryNum <= tmp.Count ? tmp[i] : PACKData.AlarmEnum.Normal, pAnalog.packs[0].BatteryNum <= balan.Count ? balan[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // With an empty list there is nothing to preserve, so
                                            // cells are rebuilt without alarm or balance state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < pAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // The two-argument SingleBatteryVoltage constructor
                                                // is used, numbering cells from 1 to BatteryNum.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }

                                    });
                                    // Max and Min come from the parsed array. Array.IndexOf
                                    // returns the first cell holding that value, so with equal
                                    // readings the lowest cell number wins, shifted to 1-based.
                                    // Example: voltages 3301, 3310, 3310 give MaxSingleIndex 2,
                                    // MinSingleIndex 1 and VoltageDifference 9.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pAnalog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // The temperature list follows the same save, clear and rebuild
                                // pattern. It is skipped when no sensors are reported, which
                                // leaves the previous list in place.
                                if (pAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Unlike the cell list, a saved temperature alarm is
                                        // reused for every index that existed before. Growing from
                                        // 5 to 6 sensors keeps the first five alarms and sets the
                                        // sixth to Normal.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> tmp = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var single in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                tmp.Add(single.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two slots are always labelled MOS and
                                                // environment, and every earlier slot gets
                                                // TemperatureHeader plus its 1-based number. With 6
                                                // sensors, slots 0 to 3 are numbered 1 to 4, slot 4
                                                // is MOS and slot 5 is environment. With 2 sensors,
                                                // there are no numbered slots at all.
                                                if (i < pAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are tenths of a kelvin with 2730 as
                                                    // zero, rounded to one decimal. A raw 2980 becomes
                                                    // (2980 - 2730) * 0.1 = 25.0, and a raw 2700 becomes
                                                    // -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp.Count() ? tmp[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == pAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp.Count() ? tmp[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == pAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp.Count() ? tmp[i] : PACKData.AlarmEnum.Normal));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This branch uses the same labels and conversion as
                                            // above, but with no prior alarms to carry over, so it
                                            // uses the two-argument TemperatureInfo constructor.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < pAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo((string)ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // after all scalar fields are set. The collection rebuilds posted
                                // above may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A null first pack counts as a failed parse. It is logged only
                                // when logging is enabled but always increments
                                // TaskManager.errIndex. No monitoring field is changed and the
                                // status is not restored.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                    }
                    break;
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The whole 0x44 parse sits in a try block. Any exception from the
                                // parser or from indexing is logged and counted in errIndex like a
                                // failed parse, instead of leaving AnalyseData.
                                PACKAlarms pAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (pAlarms != null && pAlarms.packs[0] != null)
                                {
                                    // The pack-voltage alarm is stored as delivered, with no
                                    // conversion.
                                    BmsInstance.VAlarm = pAlarms.packs[0].PACKAllVoltage;
                                    // Two equalisation status bytes are expanded by
                                    // BalancedStatus2Array into one bool per cell. These are
                                    // indexed in step with the cell alarms below.
                                    bool[] b = BalancedStatus2Array(new byte[] { pAlarms.packs[0].EqualisationStates1, pAlarms.packs[0].EqualisationStates2 });
                                    // Per-cell alarms are applied only when their count equals the
                                    // length of the list built by 0x42. On a mismatch, for example
                                    // before any 0x42 reply or after a cell-count change that has
                                    // not yet been rebuilt, they are skipped until the lengths
                                    // agree.
                                    if (pAlarms.packs[0].SingleBatteryAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pAlarms.packs[0].SingleBatteryAlarms.Length))
                                    {

                                        for (int i = 0; i < pAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Setting these in place on the existing items keeps
                                            // them for the next 0x42 rebuild, which copies Alarm
                                            // and IsBalanced forward.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = b[i];
                                        }
                                    }

                                    // Temperature alarms follow the same length rule against the
                                    // Temperatures list. That list includes the MOS and
                                    // environment slots, so the alarm array must cover them too.
                                    if (pAlarms.packs[0].TemperatureAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pAlarms.packs[0].TemperatureAlarms.Length))
                                    {
                                        for (int i = 0; i < pAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Status bits are decoded by mask. ProtectStates2 bit 7 marks
                                    // full charge, and ProtectStates3 bits 0 and 1 give the
                                    // Bluetooth and Wi-Fi states. InstructionsStates bits 1, 2, 7
                                    // and 5 give charge MOS, discharge MOS, heater and AC input.
                                    BmsInstance.PackStates.FullyCharge = (pAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (pAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (pAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    BmsInstance.PackStates.UpdateChargeMOSState((pAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((pAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((pAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (pAlarms.packs[0].InstructionsStates & 0x20) == 0x20;


                                    // InstructionsStates bit 0 sets Limit, and ControlStates bit 6
                                    // sets the system lock. Charge and discharge direction are not
                                    // read from this frame but from the sign of SelectCurrent
                                    // stored by the last 0x42. Zero current sets both false.
                                    BmsInstance.PackStates.Limit = (pAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    BmsInstance.PackStates.UpdateSystemLockEnable((pAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // The LED alarm and limit enables are inverted: a set bit 5 or
                                    // bit 4 in ControlStates means disabled. Bit 0 for the beeper
                                    // is direct. Example: ControlStates 0x21 disables the LED
                                    // alarm, enables limiting and enables the beeper.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((pAlarms.packs[0].ControlStates & 0x20) != 0x20);
                                    BmsInstance.PackStates.UpdateLimitEnable((pAlarms.packs[0].ControlStates & 0x10) != 0x10);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((pAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                    
                                    // Fault, protection and warning texts are built from the raw
                                    // status bytes and stored per pack at SelectPack - 1. They are
                                    // then copied to the Current properties the view reads, so all
                                    // three must be written before the copies.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack-1]= GetFaultStr(pAlarms.packs[0].ErrStates, pAlarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack-1] = GetProtectStr(pAlarms.packs[0].ProtectStates1, pAlarms.packs[0].ProtectStates2, pAlarms.packs[0].InstructionsStates, pAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack-1]  = GetAlarmStr(pAlarms.packs[0].AlarmStates1, pAlarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus makes this a one-time sync. The first accepted
                                    // 0x44 sets config 0x99_0809 to the inverse of ControlStates
                                    // bit 3; for example, 0x08 gives false and 0x00 gives true.
                                    // Later replies leave it alone while DefaultStatus stays
                                    // false.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // This path is reached when the parser returns no first pack.
                                    // The catch below handles exceptions, and both increment
                                    // errIndex the same way.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The version is read from the first 20 bytes only, as ASCII with NULs
                            // and spaces removed. Any bytes after the twentieth are ignored.
                            string tmpStr = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = tmpStr;
                        }
                    }
                    break;
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes are the hardware version and everything before
                            // them is the software version. A 30-byte payload splits into 20 and
                            // 10.
                            int leng = _rpack.Bytes.Length - 10;
                            string tmpStr = (Encoding.ASCII.GetString(_rpack.Bytes, 0, leng) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = tmpStr;

                            string tmpStr2 = (Encoding.ASCII.GetString(_rpack.Bytes, leng, 10) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = tmpStr2;
                        }
                    }
                    break;
                case 0xc2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // The character count is half of InfoLen. The first 20 characters
                            // become BMSInfo, and characters from position 20 up to that count go
                            // to PACKInfo. Example: InfoLen 80 gives 40 characters, split 20 and
                            // 20, while InfoLen 40 gives only BMSInfo.
                            int leng = _rpack.InfoLen / 2;
                            byte[] vtmp = new byte[20]; //协议1
                            // newDevice becomes true only when the loop reaches index 20. PACKInfo
                            // therefore keeps its old value for payloads of 20 characters or
                            // fewer.
                            bool newDevice = false;
                            int l3 = leng - 20; //协议2
                            byte[] vtmp2 = new byte[Math.Max(l3, 0)];
                            string tmpStr = string.Empty;
                            string tmpStr2 = string.Empty;

                            for (int i = 0; i < leng; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each pass decodes the whole payload as ASCII and takes the
                                    // single character at position i.
                                    string tmp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    tmpStr += tmp;
                                }
                                else
                                {
                                    newDevice = true;
                                    if (i - 20 < l3)
                                    {
                                        string tmp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        tmpStr2 += tmp;
                                    }
                                }
                            }

                            tmpStr = tmpStr.Replace("\0", "").Replace(" ", "");
                            if (newDevice)
                            {
                                tmpStr2 = tmpStr2.Replace("\0", "").Replace(" ", "");

                                BmsInstance.PACKInfo = tmpStr2;
                            }

                            // BMSInfo is written on every accepted reply, after PACKInfo when that
                            // is present.
                            BmsInstance.BMSInfo = tmpStr;
                        }
                    }
                    break;
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // An empty payload ends the record read: IsReadBoardRecords is cleared
                            // and nothing is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }

                            try
                            {
                                var hex = _rpack.Bytes;
                                // Record layout, in order: six date-time bytes, then a cell count
                                // with two big-endian bytes per cell, then a sensor count with two
                                // bytes per sensor. Current, total voltage, remaining capacity and
                                // full capacity follow at two bytes each, then five status bytes
                                // and an optional sixth. The cursor i walks through it once.
                                SinglePackData p = new SinglePackData();
                                var pl = hex;
                                p.PackNo = 1;
                                int i = 0;
                                string strRtno = string.Empty;
                                // The year byte is an offset from 2000. Month through second are
                                // printed without zero padding, unlike the 0xB1 clock reply, so a
                                // month of 3 prints as 3.
                                strRtno += (pl[i++] + 2000).ToString();
                                strRtno += "-";
                                strRtno += (pl[i++]).ToString();
                                strRtno += "-";
                                strRtno += (pl[i++]).ToString();
                                strRtno += " ";
                                strRtno += (pl[i++]).ToString();
                                strRtno += ":";
                                strRtno += (pl[i++]).ToString();
                                strRtno += ":";
                                strRtno += (pl[i++]).ToString();
                                p.DataTime = strRtno;
                                // Index is one past the current BoardData count. It is read here,
                                // before the record is added on the UI thread.
                                p.Index = BmsInstance.BoardData.Count() + 1;
                                int NumBMSVoltages = pl[i++];
                                for (int j = 0; j < NumBMSVoltages; j++)
                                {
                                    // Cell voltages are kept as raw big-endian values.
                                    // Temperatures below use the same 2730-offset tenths
                                    // conversion as 0x42, without rounding; a raw 2980 gives 25.0.
                                    p.SingleBMSVoltages.Add((double)(((pl[i++] << 8) + (pl[i++]))));
                                }

                                int NumTemperature = pl[i++];
                                for (int j = 0; j < NumTemperature; j++)
                                {
                                    double item = ((((pl[i++] << 8) + (pl[i++])) - 2730) / 10.0);

                                    p.Temperatures.Add(item);
                                }

                                // Current is signed through the Int16 cast: bytes 0xFF 0x38 are
                                // -200, giving -2.0. Total voltage is unsigned thousandths, and
                                // both capacities are raw values multiplied by 10.
                                p.Current = (Int16)((pl[i++] << 8) + (pl[i++])) / 100.0;

                                p.TotalVoltage = (UInt16)((pl[i++] << 8) + (pl[i++])) / 1000.0;

                                p.RemainingCapacity = (UInt16)((pl[i++] << 8) + (pl[i++])) * 10;
                                p.FullCapacity = (UInt16)((pl[i++] << 8) + (pl[i++]))*10;
                                // SOC is derived from the two capacities and rounded to a whole
                                // number, not read from the record. The result is then clamped to
                                // the range 0 to 100.
                                double tmp =Math.Round(p.RemainingCapacity / p.FullCapacity*100,0);
                                if (tmp > 100) tmp =100;
                                if (tmp < 0) tmp =  0;

                                p.SOC = tmp;

                                byte adr = pl[i++];
                                byte ctrlDevice = pl[i++];
                                byte bms = pl[i++];
                                byte can = pl[i++];
                                byte chk = pl[i++];
                                byte cmd = 0;
                                // The sixth status byte is optional. When the payload ends after
                                // five, cmd stays 0 when it is passed to GetProtectStr.
                                if (pl.Count() >= i + 1)
                                {
                                    cmd = pl[i++];
                                }

                                // Enumerable.Max and Min throw on an empty sequence. A record with
                                // zero cells therefore lands in the catch below and stops record
                                // reading.
                                p.SingleMaxVoltage = p.SingleBMSVoltages.Max();
                                p.SingleMinVoltage = p.SingleBMSVoltages.Min();
                                p.SingleVoltageDiff = p.SingleMaxVoltage - p.SingleMinVoltage;
                                // The trailing status bytes are passed on by position: bms to
                                // GetFaultStr, adr, ctrlDevice and cmd to GetProtectStr, and can
                                // with chk to GetAlarmStr.
                                p.ErrMsg = GetFaultStr(bms, 0);
                                p.ProtectMsg = GetProtectStr(adr, ctrlDevice, cmd);
                                p.WarnningMsg = GetAlarmStr(can, chk);
                                // While isGenedSaveRecordsCloumn is false, every record sends
                                // GenBoardColumn with its cell and sensor counts. The flag is not
                                // set in this method.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    DynamicBMSTEM dynamicBMSTEM = new DynamicBMSTEM(p.SingleBMSVoltages.Count(), p.Temperatures.Count());
                                    Messenger.Default.Send(dynamicBMSTEM, "GenBoardColumn");

                                }
                                // BoardData is bound to the view, so the add and the ScrollLast1
                                // message both run on the UI thread, with the add first.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(p);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });

                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }

                        }
                        else
                        {
                            // A null payload also ends record reading, and the status is not
                            // restored.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                    }
                    break;
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            var hex = _rpack.Bytes;
                            string strRtno = string.Empty;
                            // Unlike 0xA1, each date-time field here is zero-padded to two digits
                            // with D2, so a month of 3 prints as 03.
                            strRtno += (hex[0] + 2000).ToString();
                            strRtno += "-";
                            strRtno += ((hex[1]).ToString("D2"));
                            strRtno += "-";
                            strRtno += ((hex[2]).ToString("D2"));
                            strRtno += " ";
                            strRtno += ((hex[3]).ToString("D2"));
                            strRtno += ":";
                            strRtno += ((hex[4]).ToString("D2"));
                            strRtno += ":";
                            strRtno += ((hex[5]).ToString("D2"));
                            BmsInstance.BMSTime = strRtno;
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                case 0xD0: // 系统设置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Configuration reply pattern: a nonzero num hides the executing indicator
                        // and flashes the error flag for two seconds. The progress text is still
                        // set regardless, and in read replies the payload below is still decoded.
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Each reply sets a fixed step out of 15 that belongs to its command, not
                        // to the order replies arrive in. Write acknowledgements use Writing and
                        // read replies use Reading.
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1: // 系统设置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Threshold layout: an enable byte, then three big-endian UInt16 values in
                        // thousandths for warning, protection and recovery, then a delay byte in
                        // units of 100. Example: 0x0E 0x10 is 3600, shown as 3.600, and a delay
                        // byte of 20 becomes 2000.
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // Any nonzero first byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(((tmp1) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(((tmp2) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(((tmp3) / 1000.0), 3).ToString("F3"));

                        var tmp4 = tmp[l++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;
                case 0xD2: // 系统设置1回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Write acknowledgement for step 2. The payload is not read, only its
                        // presence is required.
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3: // 系统设置2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Uses the same layout as 0xD1 but fills FormCfg1[1].
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        BmsInstance.FormCfg1[1].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(((tmp1) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(((tmp2) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(((tmp3) / 1000.0), 3).ToString("F3"));
                        // The scale by 100 happens before formatting, so a delay byte of 5 is
                        // shown as 500.
                        var tmp4 = tmp[l++] * 100;
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmp4).ToString());
                    }
                    break;
                case 0xD4: // 系统设置2回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Writing steps do not follow command order: 0xD4 reports 4/15 and 0xD6
                        // reports 3/15. This matches the read side, where 0xD5 is 4/15 and 0xD7 is
                        // 3/15.
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5: // 系统设置3
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Fills FormCfg1[2] using the 0xD1 layout.
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        BmsInstance.FormCfg1[2].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(((tmp1) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(((tmp2) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(((tmp3) / 1000.0), 3).ToString("F3"));

                        var tmp4 = tmp[l++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;
                case 0xD6: // 系统设置3回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7: // 系统设置2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // Fills FormCfg1[3] using the 0xD1 layout.
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        BmsInstance.FormCfg1[3].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(((tmp1) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(((tmp2) / 1000.0), 3).ToString("F3"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(((tmp3) / 1000.0), 3).ToString("F3"));
                        var tmp4 = tmp[l++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp4 * 100).ToString());
                    }
                    break;
                case 0xD8: // 系统设置2回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9: // 电池配置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        // Battery config layout: an enable byte, two UInt16 values stored raw in
                        // Configs[0] and [1], and a byte multiplied by 100 in Configs[2]. Values
                        // go through SetValue as numbers, not as the formatted strings used for
                        // FormCfg1.
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tmp1);
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tmp2);
                        byte tmp3 = tmp[l++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tmp3 * 100);
                    }
                    break;
                case 0xDA: // 电池配置1回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB: // 电池配置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // Values here are signed 16-bit and stored as absolute values: 0xFF 0x9C
                        // is -100 and becomes 100. BmsCfgs[2] is shared with 0xE3 and 0xE5, which
                        // fill Configs[3] to [5].
                        BmsInstance.BmsCfgs[2].IsEnable = tmp[l++] != 0;
                        short tmp1 = (short)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmp1));
                        short tmp2 = (short)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmp2));
                        byte tmp3 = tmp[l++];
                        // The delay byte is multiplied by 100 as in 0xD9, so 30 becomes 3000.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tmp3 * 100);
                    }
                    break;
                case 0xDC: // 电池配置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD: // 电池配置2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;

                        // Temperature thresholds are tenths of a kelvin minus 273, shown with two
                        // decimals: raw 3231 is 323.1 - 273 = 50.10. One enable byte covers two
                        // entries, FormCfg2[0] and FormCfg2[2], with three values each, read in
                        // that order.
                        BmsInstance.FormCfg2[0].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own in this reply and copies the
                        // one just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 tmp4 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp5 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp6 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(tmp6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE: // 电池配置2回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF: // 电池配置2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;

                        // Uses the same paired layout as 0xDD, filling FormCfg2[1] and then
                        // FormCfg2[3] with one shared enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 tmp4 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp5 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp6 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(tmp6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2: // 保护回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3: // 保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // This reply has no enable byte. A signed value is stored as its absolute
                        // value in Configs[3], then a byte scaled by 25 goes into Configs[4]; a
                        // raw 4 gives 100.
                        short tmp1 = (short)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmp1));
                        byte tmp2 = tmp[l++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tmp2 * 25);
                    }
                    break;
                case 0xE4: // 保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5: // 保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // A single byte scaled by 25 fills BmsCfgs[2].Configs[5]; a raw 8 gives
                        // 200.
                        byte tmp2 = tmp[l++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp2 * 25);
                    }
                    break;
                case 0xA8: // 补偿回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0: // 补偿
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // Two big-endian UInt16 values with no enable byte: the first in
                        // thousandths for BmsCfgs[3].Configs[2], the second raw for Configs[3].
                        // 0xB6 fills Configs[0] and [1] the same way.
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(tmp1 / 1000.0);
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tmp2);
                    }
                    break;
                case 0xB5: // 补偿回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6: // 补偿回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // Uses the same pair layout as 0xA0 for the first two entries of
                        // BmsCfgs[3]; 0x0C 0xE4 gives 3300, stored as 3.3.
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(tmp1 / 1000.0);
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tmp2);
                    }
                    break;
                case 0xAE: // 电池配置回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";

                    }
                    break;
                case 0xAF: // 电池配置1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // BmsCfgs[1] gets a thousandths value, a raw UInt16 and a plain byte.
                        // Unlike 0xD9, this reply has no enable byte and the last byte is not
                        // multiplied by 100.
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(tmp1 / 1000.0);
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tmp2);
                        byte tmp3 = tmp[l++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp3);
                    }
                    break;
                case 0xE0: // 保护回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1: // 补偿保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = (string)ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // FormCfg2[4] uses the 0xDD temperature conversion for a single entry of
                        // enable byte plus three values.
                        BmsInstance.FormCfg2[4].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6: // 补偿保护回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last write step. The executing indicator is cleared unconditionally, and
                        // ReadStatu is emptied instead of showing 15/15.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7: // 补偿保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read step, ending the sequence like 0xE6. The error pulse here does
                        // not touch ShowExecuting, since it was already cleared.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // The order is reversed from 0xDD: the enable byte and first triple go to
                        // FormCfg2[6]. FormCfg2[5] then copies that enable and takes the second
                        // triple.
                        BmsInstance.FormCfg2[6].IsEnable = tmp[l++] != 0;
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 tmp4 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp5 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 tmp6 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(tmp6 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // Three UInt16 values are scaled by 10 into SystemCfgs[5]; a raw 500
                        // becomes 5000. These assign the SetValue property directly rather than
                        // calling a method as the BmsCfgs branches do.
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmp1 * 10;
                        UInt16 tmp2 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmp2 * 10;
                        UInt16 tmp3 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmp3 * 10;
                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmp = _rpack.Bytes;
                        int l = 0;
                        // One raw UInt16 goes unscaled into SystemCfgs[3].Configs[0], followed by
                        // a success flash.
                        UInt16 tmp1 = (UInt16)((((tmp[l++] << 8) + (tmp[l++]))));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmp1;
                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] resBts = _rpack.Bytes;
                        int resRead = 0;
                        // Only a payload of exactly three bytes is accepted, read in order as CAN
                        // protocol, RS485 protocol and mode. Any other length sets all three to
                        // -1. Unlike 0x62, these are the raw byte values, not positions in the
                        // protocol lists.
                        if (resBts.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = resBts[resRead++];
                            BmsInstance.ProtocolSetting.RS485Protocol = resBts[resRead++];
                            BmsInstance.ProtocolSetting.Mode = resBts[resRead++];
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
                        byte[] resBts = _rpack.Bytes;
                        int resRead = 0;
                        // The payload holds two count-prefixed byte lists: a CAN count followed by
                        // that many serials, then an RS485 count and its serials. Example: 02 01
                        // 05 01 03 adds CAN serials 1 and 5 and RS485 serial 3. Items are appended
                        // to the existing lists; nothing here clears them first.
                        byte canCount = resBts[resRead++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {

                            BmsInstance.CANProtocolList.Add(new ProtocolItem(resBts[resRead++]));
                        }
                        byte rsCount = resBts[resRead++];
                        BmsInstance.RS485ProtocolNumber = rsCount;
                        for (int i = 0; i < rsCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(resBts[resRead++]));
                        }
                    }
                    break;

                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] values = _rpack.Bytes;
                        int indexValue = 0;
                        byte getted = values[indexValue++];
                        // PACKCOMMAND drives decoding. Byte 0 selects ASCII names when zero. Byte
                        // 1 equal to 1 targets the RS485 list and anything else the CAN list. Byte
                        // 2 must equal the count this reply declares, or the whole reply is
                        // ignored.
                        bool isEng = _rpack.PACKCOMMAND[0] == 0;
                        if (getted == _rpack.PACKCOMMAND[2])
                        {
                            var whiteList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < getted; i++)
                            {

                                // Each entry is a protocol serial followed by a NUL-terminated
                                // name. The cursor carries across entries, so a name without a
                                // terminator consumes the rest of the payload and later entries
                                // read past it.
                                var protocolNumber = values[indexValue++];
                                string protocolNames = "";
                                if (isEng)
                                {
                                    while (indexValue < values.Length)
                                    {
                                        // ASCII names are built one byte at a time until a NUL or
                                        // the end of the payload.
                                        string a = Encoding.ASCII.GetString(values, indexValue++, 1);
                                        if (a == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolNames += a;
                                        }
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (indexValue < values.Length)
                                    {
                                        byte a = values[indexValue++];
                                        if (a == 0x00)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            bytes.Add(a);
                                        }
                                    }

                                    // The encoding is chosen by the first byte's high nibble. The
                                    // hex string starts with E only for a first byte from 0xE0 to
                                    // 0xEF, which is read as UTF-8. Any other first byte, or an
                                    // empty name, is read as GB2312.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolNames = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else {
                                        protocolNames = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }

                                // Names are matched by serial, not by position. A serial absent
                                // from the list filled by 0x60 is skipped, so 0x60 must have been
                                // handled first for any name to be applied.
                                var refixProtocol = whiteList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (refixProtocol != null)
                                {
                                    refixProtocol.ProtocolName = protocolNames;
                                }

                            }
                        }
                    }
                    break;

                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] resBts = _rpack.Bytes;
                        int resRead = 0;
                        // Exactly two bytes, a CAN serial and an RS485 serial, are turned into
                        // their positions in the lists from 0x60. Example: a CAN list with serials
                        // 1 and 5 and a reply byte of 5 set CanProtocol to 1. A serial not in its
                        // list leaves that setting unchanged.
                        if (resBts.Length == 2)
                        {

                            byte can = resBts[resRead++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }

                            }
                            byte rs485 = resBts[resRead++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }

                            }
                            // Mode is set to -2 on both paths, distinct from the -1 that 0xEB uses
                            // for a bad reply.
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
                        // This network reply and those that follow reset the communication counter
                        // of the pack selected in SerialConnectViewModel and set Analysed. They do
                        // this instead of calling RestoreStatus, and do it before num is checked.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] result = _rpack.Bytes;
                            int rIndex = 0;
                            // The first byte is a success flag. On failure, the same byte is 0 for
                            // unsupported and anything else for an error.
                            var success = result[rIndex++];
                            if (success == 1)
                            {
                                // Connection status codes 0 to 4 map to resource strings. Any
                                // other value shows the literal text Unknown.
                                var connstatu = result[rIndex++];
                                switch (connstatu)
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

                                // The six bytes after the status are shown as uppercase hex with
                                // no separators, giving 12 characters.
                                byte[] destinationArray = new byte[6];
                                Array.Copy((Array)_rpack.Bytes, rIndex, (Array)destinationArray, 0, 6);
                                string deviceAdr = BitConverter.ToString(destinationArray).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = deviceAdr;
                                rIndex += 6;

                                // From here the fields are length-prefixed. Each length byte is
                                // read, that many ASCII bytes are decoded with NULs and spaces
                                // stripped, and the cursor moves past them. Configs[2] and [3]
                                // take the first two such fields.
                                byte lengthIndex = result[rIndex++];
                                string username = (Encoding.ASCII.GetString(_rpack.Bytes, rIndex, lengthIndex) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = username;
                                rIndex += lengthIndex;

                                byte lengthPassword = result[rIndex++];
                                string password = (Encoding.ASCII.GetString(_rpack.Bytes, rIndex, lengthPassword) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = password;
                                rIndex += lengthPassword;

                                // This byte is not a length. It is shown as its decimal value in
                                // Configs[4], and the byte after it is the length of the string
                                // for Configs[5].
                                byte lengthID = result[rIndex++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = lengthID.ToString();
                                byte lengthIDAdr = result[rIndex++];

                                string deviceid = (Encoding.ASCII.GetString(_rpack.Bytes, rIndex, lengthIDAdr) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = deviceid;

                                rIndex += lengthIDAdr;

                                // The final field is length-prefixed as well. Nothing follows it,
                                // so the cursor is not advanced again.
                                byte lengthIntro = result[rIndex++];
                                string intro = (Encoding.ASCII.GetString(_rpack.Bytes, rIndex, lengthIntro) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = intro;

                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));

                            }
                            else
                            {
                                byte unspp = result[0];
                                if (unspp == 0)
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    }));
                                }
                                else
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] result = _rpack.Bytes;
                            int rIndex = 0;
                            var success = result[rIndex++];
                            if (success == 1)
                            {
                                // A success payload is a length byte followed by that many ASCII
                                // bytes, shown in SystemCfgs[9].Configs[0].
                                var length = result[rIndex++];
                                string res = (Encoding.ASCII.GetString(_rpack.Bytes, rIndex, length) ?? string.Empty).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = res;
                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else//失败
                            {
                                var unssp = result[0];
                                if (unssp == 0)
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    }));
                                }
                                else
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] result = _rpack.Bytes;
                            // Byte 5 is the result: 0 means success, 1 unsupported, and anything
                            // else an error. On success, bytes 3 and 4 form the big-endian
                            // sub-command, so 0x0F 0x04 gives 0xF04.
                            if (result[5] == 0)
                            {
                                var cmd = (result[3] << 8) + result[4];
                                switch (cmd)
                                {
                                    //重置csq
                                    case 0xF03:
                                        // This sub-command carries no value to display; it only
                                        // flashes success.
                                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));

                                        break;
                                    case 0xF04: //查询csq
                                        // A positive byte 8 is shown with a " dbm*(-1)" suffix, so
                                        // 85 displays as 85 dbm*(-1). Zero shows an error text in
                                        // SystemCfgs[10] and flashes the error flag.
                                        if (result[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = result[8] + " dbm*(-1)";
                                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            }));
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            }));
                                        }
                                        break;

                                    case 0xF05://查询csq
                                        // Behaves like 0xF04 but writes to SystemCfgs[11] and uses
                                        // the SSID key in the error text.
                                        if (result[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = result[8] + " dbm*(-1)";
                                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            }));
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            }));
                                        }
                                        break;
                                    default://失败
                                        // Any other sub-command is treated as a failure, even
                                        // though byte 5 reported success.
                                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                        break;
                                }
                            }
                            else if (result[5] == 1)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                }));
                            }
                            else//失败
                            {

                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                        }
                    }
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] result = _rpack.Bytes;
                            int rIndex = 0;

                            // Two flag bytes pick resource strings, with 0 meaning external clock
                            // and normal status. A big-endian UInt16 is then shown as plain
                            // decimal run time.
                            BmsInstance.MCUFreqClockType = result[rIndex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = result[rIndex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 runTime = (UInt16)((((result[rIndex++] << 8) + (result[rIndex++]))));
                            BmsInstance.InternalMCUOperatingTime = runTime.ToString();

                            System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }

                    }
                    break;
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num == 0)
                        {
                            byte[] result = _rpack.Bytes;
                            // Only a status-0 reply longer than 25 bytes whose first byte is 0xE5
                            // is judged, by comparing its first 25 bytes with the fixed table.
                            // Shorter replies, another first byte or a nonzero num give no flash
                            // at all.
                            if (result.Length > 25 && result[0] == 0xE5)
                            {
                                byte[] zsBytes = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) with SequenceEqual compares byte by byte and needs all
                                // 25 to match. Anything after the 25th byte is not checked.
                                if (result.Take(25).SequenceEqual(zsBytes))
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }

                            }
                        }
                    }
                    break;
                case 0xf0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            if (_rpack.num == 0)
                            {
                                byte[] result = _rpack.Bytes;

                                // The first byte selects which value the reply carries. 1 fills
                                // SOC and TotalVoltages from the next two bytes, unscaled. 6 fills
                                // VoltagesThreshold in tenths, so raw 35 gives 3.5. 8 fills
                                // TotalVoltages2 from a big-endian pair in tenths, so 0x02 0x1C
                                // gives 54.0. Any other first byte only flashes success.
                                switch (result[0])
                                {
                                    case 1:
                                        GlobalMaster.GetSystemConfig("Soldershts2SettingSOC").SetValue = result[1];
                                        GlobalMaster.GetSystemConfig("Soldershts2SettingTotalVoltages").SetValue = result[2];
                                        break;
                                    case 6:
                                        GlobalMaster.GetSystemConfig("Soldershts2SettingVoltagesThreshold").SetValue = result[1] * 0.1;
                                        break;
                                    case 8:
                                        GlobalMaster.GetSystemConfig("Soldershts2SettingTotalVoltages2").SetValue = ((result[1] << 8 | result[2]) * 0.1);
                                        break;
                                    default:
                                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                       {
                                           BmsInstance.ShowSuccess = true;
                                           Thread.Sleep(1000);
                                           BmsInstance.ShowSuccess = false;
                                       }));
                                        break;
                                }
                            }
                            else
                            {
                                // Among nonzero statuses, only 5 shows a notice; other codes are
                                // dropped silently.
                                if (_rpack.num == 5)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show((string)ResourceManager.Current.GetStringResourceByKey("ErrNotice5"), (string)ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3.0, MessageBoxIcon.Warning);
                                    });
                                }
                            }
                        }
                    }
                    break;
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Commands with no branch of their own are treated as plain
                            // acknowledgements. A nonzero num flashes the error flag for two
                            // seconds and zero flashes success for one. A null payload does
                            // nothing, not even RestoreStatus.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));

                            }

                        }
                    }
                    break;
            }
        }
    }
}
