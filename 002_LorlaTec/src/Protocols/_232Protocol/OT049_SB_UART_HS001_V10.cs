/*
 * Turns reply frames from a battery management board into updates of the shared BmsInstance model,
 * its settings collections and its status flags. AnalyseData switches on the frame's command byte.
 * A branch typically checks the payload, calls GlobalMaster.RestoreStatus, walks big-endian fields
 * with a running index, scales them and stores them. UI-bound collections are rebuilt on the
 * dispatcher thread, and success, error and unsupported flags are raised for one or two seconds on
 * background tasks. Two static helpers check length-prefixed fields before the protocol-list and
 * network-status branches read them, and GenSystemSettingPack defines the page whose keys the 0xF1
 * branch fills.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Abstract;
using LorlaTec.ViewModel.Monitoring;
using UnitsNet;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT049_SB_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的累计信息页（累计充、放电量与自耗电）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base pack list goes through WithB35Pages first, and the TotalInfo page is
            // appended after whatever that call returns. The 0xF1 branch of AnalyseData looks
            // these values up with the page name written directly in front of each key, for
            // example TotalInfo followed by MO_TotalCHGElectronic. Renaming the page or a key here
            // must therefore be matched by the lookup strings in that branch.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            packs.Add(KeyPage("TotalInfo", false, "MO_TotalCHGElectronic", "MO_TotalDSGElectronic", "SelfConsumption"));
            return packs;
        }

        /// <summary>
        /// V11 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public OT049_SB_UART_HS001_V10(BMS bms)
        {
        }

        /// <summary>
        /// 解析收到的通信数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte alone selects the branch. Unknown commands reach the default
            // branch, which only reads num as a result code: zero raises ShowSuccess for one
            // second, and anything else raises ShowErr for two. Several read replies below parse
            // their payload even when num is non-zero, so the result code and the payload are
            // handled independently of each other.
            byte cmd = _rpack.cmd;
            string t;
            switch (cmd)
            {
                    //升级
                case 0x63:
                    {
                        // For the 0x63 reply, a num of exactly 9 is treated as failure and shows
                        // an error notice. Every other value, including other non-zero ones, is
                        // reported as success through the ShowSuccess pulse.
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show touches WPF controls, so it is marshalled through
                            // DispatcherHelper. That helper runs the action at once when already
                            // on the UI thread and otherwise queues it. RestoreStatus has already
                            // run before the notice is queued.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                    ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();

                            // The pulse runs on a pool thread: ShowSuccess is set, held for one
                            // second with Thread.Sleep, then cleared, while AnalyseData returns at
                            // once without waiting. The same pattern, with two seconds for ShowErr
                            // and ShowUnSup, is used throughout this method.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                //通信协议协议
                case 0x00:
                    {
                        // The protocol string is accepted only when at least 20 bytes arrived. A
                        // shorter or missing payload is dropped, and RestoreStatus is not called
                        // for it.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // All received bytes are decoded as ASCII, and every NUL and space is
                            // removed wherever it sits, so a padded value such as "AB 12\0\0"
                            // becomes "AB12". The result is stored without further checks.
                            t = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            //只是临时赋值
                            BmsInstance.OldProtocol = t;
                        }
                    }
                    break;
                //读取接口数量
                case 0x90:
                    {
                        // The first payload byte is the pack count handed to InitPACKS, so the
                        // payload must hold at least one byte. Here RestoreStatus runs after
                        // InitPACKS, not before it as in most other branches.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                case 0x42:               // 读取电池组的电压电流数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog parses the payload using the reply address and InfoLen,
                            // and only packs[0] is read afterwards. Every value goes into
                            // MonitoringData at SelectPack - 1, so the slot written is the one
                            // currently selected, not one derived from the reply address; that
                            // address is only kept in CurrentAdr.
                            PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            if (packAnalog != null && packAnalog.packs[0] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;

                                // SelectPack is 1-based, so a selection of 1 writes slot 0. Total
                                // voltage arrives in millivolts and is divided by 1000, so a raw
                                // 52300 is stored as 52.3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                                // Current arrives in hundredths and can be negative, so a raw
                                // -1250 becomes -12.5. The 0x44 branch later reads the sign stored
                                // here to set NomalChargeCurrent (above zero) and
                                // NomalDisChargeCurrent (below zero). Those flags therefore
                                // reflect the most recent 0x42 reply.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC and Cycles are cast to int. If the parsed value has a
                                // fractional part, the cast drops it instead of rounding.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = (int)packAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = (int)packAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = (int)packAnalog.packs[0].Cycles;
                                // The capacity values, including the all-pack figures and the
                                // lifetime charge and discharge totals, are copied as parsed with
                                // no scaling, unlike voltage and current.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same millivolt and
                                // hundredth scaling as the pack voltage and current above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = packAnalog.packs[0].TotalCHGCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = packAnalog.packs[0].TotalDSGCapacity;

                                // The cell list and cell statistics are refreshed only when the
                                // reply reports at least one cell. When BatteryNum is zero, the
                                // previous list, maximum, minimum and difference stay as they
                                // were.
                                if (packAnalog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is an ObservableCollection, so clearing and
                                    // refilling it is queued to the UI thread. The maximum,
                                    // minimum and difference below are computed on the calling
                                    // thread straight from the parsed array, so they do not depend
                                    // on when the queued rebuild runs.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells already exist, their Alarm and IsBalanced
                                        // values are saved into g and bs before Clear; those
                                        // values were last set by a 0x44 reply. The rebuilt
                                        // entries then keep them. Without this step, each 0x42
                                        // reply would reset every alarm and balancing flag until
                                        // the next 0x44 arrived.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> g = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> bs = new ObservableCollection<bool>();
                                            foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                g.Add(v.Alarm);
                                                bs.Add(v.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // is not greater than the number saved; the test
                                            // compares BatteryNum with the saved count, not i. If
                                            // 15 cells were saved and 16 are reported, every new
                                            // cell starts with alarm 0 and not balanced. If 16
                                            // were saved and 15 reported, cells 1 to 15 keep their
                                            // flags. Cell numbers are i + 1.
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                                        (PACKData.AlarmEnum)(packAnalog.packs[0].BatteryNum <= g.Count ? (int)(g[i]) : 0),
                                                                        packAnalog.packs[0].BatteryNum <= bs.Count ? bs[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // An empty list means this is the first fill for the
                                            // slot. Cells are created with only their number and
                                            // voltage, and the constructor's defaults apply for
                                            // alarm and balancing.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }

                                    });

                                    // Max and Min scan the whole SingleBatteryVoltages array.
                                    // Array.IndexOf returns the first match, made 1-based to line
                                    // up with the cell numbers. For voltages 3300, 3350 and 3310,
                                    // the maximum is 3350 at cell 2, the minimum is 3300 at cell 1
                                    // and the difference is 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = (packAnalog.packs[0].SingleBatteryVoltages).Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = (packAnalog.packs[0].SingleBatteryVoltages).Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                }
                                // Temperature probes are ordered with the cell sensors first, then
                                // one MOS sensor, then one ambient sensor. With TemperatureNum 6,
                                // the labels are TemperatureHeader followed by 1 to 4, then
                                // MOSTemperatureHeader, then ENVTemperatureHeader. With
                                // TemperatureNum 1, the only entry gets the ambient label, because
                                // index 0 equals TemperatureNum - 1.
                                if (packAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // As with the cells, existing Alarm values are saved and
                                        // reapplied. Here, though, each index is checked on its
                                        // own against the saved count. When probes are added, the
                                        // existing ones keep their alarms and only the new ones
                                        // start at 0.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> g = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                g.Add(v.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Raw temperatures are tenths of a kelvin with 273.0
                                                // as zero. The value is shifted by 2730, scaled by
                                                // 0.1 and rounded to one decimal, so a raw 2980
                                                // gives 25.0 and a raw 2630 gives -10.0.
                                                if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1)), (PACKData.AlarmEnum)(i < g.Count() ? (int)(g[i]) : 0)));
                                                }
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1)), (PACKData.AlarmEnum)(i < g.Count() ? (int)(g[i]) : 0)));
                                                }
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1)), (PACKData.AlarmEnum)(i < g.Count() ? (int)(g[i]) : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On the first fill for this slot, entries get the
                                            // same labels and the same conversion, but no alarm
                                            // value is passed.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1))));
                                                }
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                     (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1))));
                                                }
                                                else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        (Math.Round(0.1 * ((packAnalog.packs[0].Temperatures[i] - 2730)), 1))));
                                                }
                                            }
                                        }
                                    });

                                }

                                // CurrentMonitoringData is pointed at the selected slot while the
                                // UI rebuilds are only queued. Listeners of this property may
                                // therefore see the slot before its cell and temperature lists are
                                // refilled.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // The lambda ignores its argument and reads SysConfig.Log itself.
                                // The message is therefore written only when logging is switched
                                // on in the resolved ConfigManager. errIndex below is incremented
                                // either way.
                                if(new Func<dynamic, bool>(param => {
                                    return BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true;
                                })(BootStrapper.Resolve<ConfigManager>().SysConfig.Log))   
                                   {   
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                // errIndex on the resolved TaskManager counts rejected frames.
                                // This branch is reached when packs[0] is null after parsing.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0x44:                                   //  读取保护状态信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Everything after the parse runs inside the try, including
                                // indexing into the monitoring lists. Any exception is logged when
                                // logging is on and counted in errIndex instead of leaving the
                                // method.
                                PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (packAlarms != null && packAlarms.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                    // BalancedStatus2Array turns the two equalisation bytes into a
                                    // per-cell array, which the loop below indexes by cell. It
                                    // must therefore have at least as many entries as
                                    // SingleBatteryAlarms; a shorter array throws and lands in the
                                    // catch.
                                    var equaliseStatusArray = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                    // Cell alarms are applied only when the alarm array length
                                    // equals the cell count built by the last 0x42 reply. This can
                                    // fail if 0x44 arrives before any 0x42 has filled the list, or
                                    // after the cell count changed. In that case the per-cell part
                                    // is skipped and picked up on a later reply, while the status
                                    // flags below are still set.
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equaliseStatusArray[i];
                                        }
                                    }
                                    // Temperature alarms follow the same rule. They are written
                                    // only when the count matches the Temperatures list, which
                                    // includes the MOS and ambient entries.
                                    if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==packAlarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                     
                                    // Status flags are single bits. Bit 7 of ProtectStates2 is
                                    // FullyCharge, and bits 0 and 1 of ProtectStates3 are the
                                    // Bluetooth and WiFi states, so a ProtectStates3 of 0x03 sets
                                    // both.
                                    BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    // In InstructionsStates, bit 0 is Limit, bit 1 the charge MOS,
                                    // bit 2 the discharge MOS, bit 5 ACin and bit 7 the heater. A
                                    // value of 0x26 sets the charge MOS, discharge MOS and ACin,
                                    // and leaves Limit and the heater off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // In ControlStates, bit 6 is the system lock and bit 0 the
                                    // beeper. Bits 5 and 4 are inverted: a set bit reports the LED
                                    // alarm or the limit as disabled, so 0x30 turns both off.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // The charge and discharge current flags come from the
                                    // SelectCurrent stored by the 0x42 branch, not from this
                                    // reply. A current of exactly zero leaves both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                    BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);
                                    
                                    // GetFaultStr, GetProtectStr and GetAlarmStr turn the raw
                                    // status bytes into text for each pack slot. The Current
                                    // properties then mirror the selected slot, which is the same
                                    // slot the 0x42 branch wrote.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1,
                                        packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1,
                                        packAlarms.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];//当前选择的那组flag
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus makes this a one-shot copy. The first reply
                                    // while it is true writes the inverse of ControlStates bit 3
                                    // into the 0x99_0809 setting and clears the flag. Later
                                    // replies leave that setting alone until DefaultStatus is set
                                    // again.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (new Func<dynamic, bool>(param => {
                                        return BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true;
                                    })(BootStrapper.Resolve<ConfigManager>().SysConfig.Log))
                                       {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // When logging is on, parse failures inside the try are logged
                                // with the exception text. They are counted the same way as a null
                                // packs[0].
                                if (new Func<dynamic, bool>(param => {
                                    return BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true;
                                })(BootStrapper.Resolve<ConfigManager>().SysConfig.Log))
                                   {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                    }
                    break;
                // 获取软件版本信息
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The version string is limited to the first 20 bytes; a shorter
                            // payload is decoded in full. NUL and space characters are removed, as
                            // in the protocol branch.
                            t = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = t;
                        }
                    }
                    break;
                case 0xC6://0xC6版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version, and everything before
                            // them holds the software version; a 26-byte payload gives 16 software
                            // bytes and 10 hardware bytes. A payload shorter than 10 bytes makes
                            // softVerNum negative and nothing is stored. Exactly 10 bytes gives an
                            // empty software version.
                            var softVerNum = _rpack.Bytes.Length - 10;
                            if (softVerNum >= 0)
                            {
                                //软件版本号
                                string pacesoftWare = Encoding.ASCII.GetString(_rpack.Bytes, 0, softVerNum).Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACESoftWareVersion = pacesoftWare;

                                //硬件版本号
                                string hardWare = Encoding.ASCII.GetString(_rpack.Bytes, softVerNum, 10).Replace("\0", "").Replace(" ", "");
                                BmsInstance.HardwareVersion = hardWare;
                            }
                        }
                    }
                    break;
                case 0xC2: //BMS与设备标志信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            //0xC2功能 INFO总共40个 分为两块 前20个 和后20个
                            //前20个为BMS信息 后20个为设备标志
                            //测试时不填写什么内容，则后20个IFNO为0 理论上这个地方的长度应该为40*2 方便后面显示做次判断
                            int num = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                            // num is the smaller of half of InfoLen and the payload length, so a
                            // frame whose InfoLen claims more than was received is cut to the
                            // bytes present. With InfoLen 80 and 40 bytes received, characters 0
                            // to 19 form BMSInfo and characters 20 to 39 form PACKInfo.
                            byte[] bmsInfos = new byte[20];
                            var restIsExist = false;
                            int infoNum = num - 20;
                            byte[] packInfos = new byte[Math.Max(infoNum, 0)];
                            string bmsinfo = string.Empty;
                            string packInfo = string.Empty;
                            // Each iteration decodes the whole payload as ASCII and takes the
                            // character at i, so index i of the string is byte i of the payload.
                            // Characters up to index 19 go to the BMS text, and the rest go to the
                            // pack text.
                            for (int i = 0; i < num; i++)
                            {
                                if (i <= 19)
                                {
                                    string info = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1));
                                    bmsinfo += info;
                                }
                                else
                                {
                                    restIsExist = true;
                                    if (i - 20 < infoNum)
                                    {
                                        string info = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1));
                                        packInfo += info;
                                    }
                                }
                            }
                            bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when more than 20 characters were read. A
                            // reply of 20 bytes or fewer updates BMSInfo and keeps the previous
                            // PACKInfo. Both texts have NULs and spaces removed, so an all-zero
                            // second half yields an empty PACKInfo.
                            if (restIsExist)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsinfo;
                        }
                    }
                    break;
                case 0xA1:
                    // Each 0xA1 reply carries one stored record. A null or empty payload, or any
                    // exception while parsing, clears IsReadBoardRecords and returns. An empty
                    // payload does so after RestoreStatus, a null one without it.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] recordsData = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string r = string.Empty;
                            // The timestamp is six bytes: a year offset from 2000, then month,
                            // day, hour, minute and second. They are printed without zero padding,
                            // so single-digit parts appear as one character; the 0xB1 branch pads
                            // the same fields to two digits.
                            r += (recordsData[index++] + 2000).ToString();
                            r += "-";
                            r += recordsData[index++].ToString();
                            r += "-";
                            r += recordsData[index++].ToString();
                            r += " ";
                            r += recordsData[index++].ToString();
                            r += ":";
                            r += recordsData[index++].ToString();
                            r += ":";
                            r += recordsData[index++].ToString();
                            data.DataTime = r;
                            // Index numbers the records from 1, using the count already in
                            // BoardData. The record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // After the timestamp come a cell count byte and that many big-endian
                            // 16-bit voltages. C# evaluates the left operand of + first, so the
                            // first index++ reads the high byte and the second reads the low byte:
                            // 0x0C then 0xE4 gives 3300.
                            var singleNumts = recordsData[index++];
                            //单体电压
                            for (int i = 0; i < singleNumts; i++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((recordsData[index++] << 8) + recordsData[index++]));
                            }
                            var singleNumcs = recordsData[index++];
                            //温度(0.1K)转度(摄氏度)
                            for (int i = 0; i < singleNumcs; i++)
                            {
                                // Temperatures follow with their own count byte, each a 16-bit
                                // value in tenths of a kelvin. For example, 0x0B then 0xA4 is
                                // 2980, and (2980 - 2730) / 10.0 gives 25.0.
                                double d = ((ushort)((recordsData[index++] << 8) + recordsData[index++]) - 2730) / 10.0;
                                data.Temperatures.Add(d);
                            }
                            // Current is cast to short before scaling, so it keeps its sign: 0xFB
                            // then 0x1E is -1250, which becomes -12.5. Total voltage on the next
                            // line is unsigned millivolts divided by 1000.
                            data.Current = (short)((recordsData[index++] << 8) + recordsData[index++]) / 100.0;
                            data.TotalVoltage = (ushort)((recordsData[index++] << 8) + recordsData[index++]) / 1000.0;
                            // Both capacities are multiplied by 10 as read, so a raw 500 becomes
                            // 5000.
                            data.RemainingCapacity = (ushort)((recordsData[index++] << 8) + recordsData[index++]) * 10;
                            data.FullCapacity = (ushort)((recordsData[index++] << 8) + recordsData[index++]) * 10;
                            // SOC is the ratio of remaining to full capacity times 100, rounded to
                            // a whole number and then clamped to 0 to 100. A remaining capacity
                            // above the full capacity therefore still shows 100.
                            var tempSOC = (Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0));
                            if (tempSOC > 100)
                            {
                                tempSOC = 100;
                            }
                            if (tempSOC < 0)
                            {
                                tempSOC = 0;
                            }
                            data.SOC = tempSOC;

                            // The status bytes follow in a fixed order: two protection bytes, one
                            // fault byte, then two alarm bytes.
                            byte protectState1 = recordsData[index++];
                            byte protectState2 = recordsData[index++];
                            var bms = recordsData[index++];
                            byte alarmState1 = recordsData[index++];
                            byte alarmState2 = recordsData[index++];
                            byte instructionState = 0;
                            // The instruction byte is optional and is read only if at least one
                            // byte is left. Otherwise it stays 0, and GetProtectStr sees no
                            // instruction bits.
                            if (recordsData.Count() >= (index + 1))
                            {
                                instructionState = (recordsData[index++]);
                            }
                            //BMS 故障分析
                            //自行分析
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            // Min, like Max on the line above, throws on an empty voltage list. A
                            // record reporting zero cells therefore ends board reading through the
                            // catch.
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The record has one fault byte, which is passed with 0 as the second
                            // argument of GetFaultStr.
                            data.ErrMsg = GetFaultStr(bms, 0);
                            data.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                            data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                            //前端动态生成界面列
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                // While isGenedSaveRecordsCloumn is false, every record sends
                                // GenBoardColumn with its cell and temperature counts. This branch
                                // never sets that flag itself.
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the add and the ScrollLast1
                            // message are queued to the UI thread together.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xb1:                                   //读取BMS 的自身运行时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The 0xB1 payload must hold at least six bytes: a year offset from
                            // 2000, then month, day, hour, minute and second. Each is formatted
                            // with D2, so 7 becomes "07".
                            byte[] hex = _rpack.Bytes;
                            string time = string.Empty;
                            time += (hex[0] + 2000).ToString();
                            time += "-";
                            time += hex[1].ToString("D2");
                            time += "-";
                            time += hex[2].ToString("D2");
                            time += " ";
                            time += hex[3].ToString("D2");
                            time += ":";
                            time += hex[4].ToString("D2");
                            time += ":";
                            time += hex[5].ToString("D2");

                            BmsInstance.BMSTime = (time);

                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                #region 下载参数
                //电池组设置亚单体欠压保护 
                case 0xD0:
                    // The write acknowledgements for the parameter download all follow this shape.
                    // First comes RestoreStatus, then an error pulse that also clears
                    // ShowExecuting when num is non-zero, then a ReadStatu progress text of
                    // Writing with a step out of 15. The progress text is set even after an error.
                    // Step numbers follow the download order rather than the command values, so
                    // 0xD6 is step 3 and 0xD4 is step 4.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                //电池组设置亚单体欠压读取
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The read replies in this group share one layout. First comes an enable
                        // byte, where any non-zero value enables. Then come big-endian 16-bit
                        // warning, protection and recovery values in thousandths, and finally a
                        // delay byte. The values are divided by 1000 and formatted with three
                        // decimals, so 0x0B 0xB8 is 3000 and shows as 3.000. The delay is
                        // multiplied by 100, so 10 shows as 1000. The payload is parsed even when
                        // num reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        BmsInstance.FormCfg1[0].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(recValitem1 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(recValitem2 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recValitem3 / 1000.0, 3)).ToString("F3"));
                        byte recValitem4 = recData[index_p++];  //延时
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((recValitem4 * 100).ToString());
                    }
                    break;
                //电池组设置亚单电压过低温度设置
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                //电池组设置亚单电压过低温度读取
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // This reply uses the same ten-byte layout and scaling as 0xD1 and fills
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(recValitem1 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(recValitem2 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recValitem3 / 1000.0, 3)).ToString("F3"));
                        byte recValitem4 = recData[index_p++];  //延时
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((recValitem4 * 100).ToString());
                    }
                    break;
                //电池组设置放电过流保护
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                //电池组设置放电过流保护读取
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // This reply uses the same ten-byte layout as 0xD1 and fills FormCfg1[2].
                        // The division by 1000 and the three-decimal format apply here too.
                        BmsInstance.FormCfg1[2].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(recValitem1 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(recValitem2 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recValitem3 / 1000.0, 3)).ToString("F3"));
                        byte recValitem4 = recData[index_p++];  //延时
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((recValitem4 * 100).ToString());
                    }
                    break;
                //电池组设置充电过流保护
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                //电池组设置充电过流保护读取
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // 0xD7 fills FormCfg1[3], one slot after 0xD5, even though its progress
                        // step is 3 and the step for 0xD5 is 4.
                        BmsInstance.FormCfg1[3].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(recValitem1 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(recValitem2 / 1000.0, 3)).ToString("F3"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recValitem3 / 1000.0, 3)).ToString("F3"));
                        byte recValitem4 = recData[index_p++];  //延时
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((recValitem4 * 100).ToString());
                    }
                    break;
                //BMS设置电池组电压检测
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                //BMS设置电池组电压检测读取
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // This reply has no recovery value: an enable byte, two raw 16-bit values
                        // and a delay byte, seven bytes in all. The values go to BmsCfgs[0]
                        // unscaled through SetValue, and only the delay is multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(recValitem1);
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(recValitem2);
                        byte recValitem4 = recData[index_p++];  //延时
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(recValitem4 * 100);
                    }
                    break;
                //BMS设置BMS内部温度检测
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                //BMS设置BMS内部温度检测读取
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = recData[index_p++] == 0 ? false : true;
                        //充电高保护温度 int Int16
                        short recValitem1 = (short)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(recValitem1));
                        //充电低保护温度  int Int16
                        short recValitem2 = (short)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(recValitem2));
                        byte recValitem3 = recData[index_p++];  //延时
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(recValitem3 * 100);
                    }
                    break;
                //电池组设置外部电池组温度保护 
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                //电池组设置外部电池组温度保护读取
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // Temperature thresholds are tenths of a kelvin. Each value is divided by
                        // 10, rounded to two decimals and reduced by 273, so 3230 shows as 50.00.
                        // The reply carries one enable byte and six values, 13 bytes in all, and
                        // fills two settings rows.
                        BmsInstance.FormCfg2[0].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(recValitem1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(recValitem2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recValitem3 / 10.0, 2)) - 273).ToString("F2"));

                        // The second row, FormCfg2[2], has no enable byte of its own and copies
                        // the one read for FormCfg2[0]. The running index continues straight into
                        // its three values.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort recValitem11 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(recValitem11 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem12 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(recValitem12 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem13 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recValitem13 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // This reply has the same 13-byte, two-row layout and kelvin conversion as
                        // 0xDD, starting with FormCfg2[1].
                        BmsInstance.FormCfg2[1].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(recValitem1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(recValitem2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recValitem3 / 10.0, 2)) - 273).ToString("F2"));

                        // As in 0xDD, FormCfg2[3] takes the enable flag of FormCfg2[1] and the
                        // next three values.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort recValitem11 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(recValitem11 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem12 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(recValitem12 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem13 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(recValitem13 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                //BMS放电过流过劳降载点读取
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //放电过流过载点 int Int16
                        short recValitem1 = (short)((recData[index_p++] << 8) + recData[index_p++]);
                        // The overload point is signed and stored as its magnitude. The delay byte
                        // is multiplied by 25 here rather than 100, so 8 becomes 200.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(recValitem1));
                        //放电过载延时  单位毫秒
                        byte recValitem2 = recData[index_p++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(recValitem2 * 25);
                    }
                    break;
                //BMS 放电过流程序降载延时时间设置
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // Only the first byte is read. It is multiplied by 25, so 4 becomes 100,
                        // and the result goes to the sixth config of BmsCfgs[2].
                        byte recValitem1 = recData[index_p];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(recValitem1 * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //放电过载警告 int Int16
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        // The first value is divided by 1000, so 2500 becomes 2.5, and the second
                        // 16-bit value is stored as read. Both go to configs 2 and 3 of
                        // BmsCfgs[3]; 0xB6 fills configs 0 and 1 with the same layout.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(recValitem1 / 1000.0);
                        //放电过载延时  单位毫秒
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(recValitem2);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //长时过流告警 int Int16
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        // This reply uses the same four-byte layout and scaling as 0xA0, stored in
                        // the first two configs of BmsCfgs[3].
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(recValitem1 / 1000.0);
                        //长时过流延时  单位毫秒
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(recValitem2);
                    }
                    break;
                //电池组设置温度状态变化告警
                case 0xAE:  //写入数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                //电池组设置温度状态变化告警读取
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //电池温度告警 int Int16
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        // The first value is divided by 1000 and the second stored as read, as in
                        // 0xA0. One more byte follows and is stored without scaling, making five
                        // bytes in all for BmsCfgs[1].
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(recValitem1 / 1000.0);
                        //电池温度告警延时  单位毫秒
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(recValitem2);
                        byte recValitem3 = recData[index_p++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(recValitem3);
                    }
                    break;
                //BMS设置BMS加热温度
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                //BMS设置BMS加热温度读取
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // This reply holds a single row: an enable byte and three temperature
                        // values with the same tenths-of-a-kelvin conversion as 0xDD, seven bytes
                        // in all for FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(recValitem1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(recValitem2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recValitem3 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                //BMS设置充电温度保护恢复
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE6 and 0xE7 are the last step. ShowExecuting is cleared whether or not
                        // num reports an error, and ReadStatu is emptied instead of showing a
                        // step, which ends the progress text.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                //BMS设置充电温度保护恢复读取
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = String.Empty;
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // Unlike 0xDD and 0xDF, the first row here goes to FormCfg2[6], and the
                        // second row, sharing its enable flag, goes to FormCfg2[5].
                        BmsInstance.FormCfg2[6].IsEnable = recData[index_p++] == 0 ? false : true;
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(recValitem1 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(recValitem2 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recValitem3 / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort recValitem11 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //告警值
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(recValitem11 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem12 = (ushort)((recData[index_p++] << 8) + recData[index_p++]); //保护值
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(recValitem12 / 10.0, 2)) - 273).ToString("F2"));
                        ushort recValitem13 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);  //解除保护值
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(recValitem13 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //电池组荷电SOC校正
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        // SystemCfgs[5] values are stored by assigning SetValue, and each raw
                        // 16-bit value is multiplied by 10, so 85 becomes 850. No result code is
                        // checked; ShowSuccess is pulsed for every non-null payload.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = recValitem1 * 10;
                        //电池组SOH校正
                        ushort recValitem2 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = recValitem2 * 10;
                        //电池组SOC上溢特征值
                        ushort recValitem3 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = recValitem3 * 10;

                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //电池组容量上报
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        //电池组额定容量
                        ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                        // The rated capacity is stored unscaled in SystemCfgs[3]. As with 0xA6,
                        // success is shown without checking num.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = recValitem1;
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recData = _rpack.Bytes;
                        int index_p = 0;
                        // The reply must be exactly three bytes: CAN protocol, RS485 protocol and
                        // mode, each stored as a raw value. Any other length sets all three to -1.
                        if (recData.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = recData[index_p++];
                            BmsInstance.ProtocolSetting.RS485Protocol = recData[index_p++];
                            BmsInstance.ProtocolSetting.Mode = recData[index_p++];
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
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recData = _rpack.Bytes;
                            int index_p = 0;
                            // The payload is a count byte followed by that many CAN protocol
                            // numbers, then a second count and the RS485 numbers.
                            // HasLengthPrefixedField checks that both runs fit. For 2, 5, 7, 1, 3
                            // the second run starts at 1 + 2 = 3 and ends at 5, so CAN gets 5 and
                            // 7 and RS485 gets 3. The lists are appended to rather than cleared,
                            // and a truncated payload changes nothing.
                            if (HasLengthPrefixedField(recData, 0) && HasLengthPrefixedField(recData, 1 + recData[0]))
                            {
                                byte CANProtocolNumber = recData[index_p++];
                                BmsInstance.CANProtocolNumber = CANProtocolNumber;
                                for (byte i = 0; i < CANProtocolNumber; i++)
                                {
                                    BmsInstance.CANProtocolList.Add(new ProtocolItem(recData[index_p++]));
                                }
                                byte RS485ProtocolNumber = recData[index_p++];
                                BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;
                                for (byte i = 0; i < RS485ProtocolNumber; i++)
                                {
                                    BmsInstance.RS485ProtocolList.Add(new ProtocolItem(recData[index_p++]));
                                }
                            }
                        }
                    }
                    break;
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recData = _rpack.Bytes;
                            int index_p = 0;
                            // PACKCOMMAND, carried with the reply, steers this branch. Byte 0
                            // equal to 0 means ASCII names, byte 1 equal to 1 picks the RS485 list
                            // over the CAN list, and byte 2 is the expected count. A reply whose
                            // first byte differs from that count is ignored, and an empty payload
                            // counts as 0.
                            byte protocolNum = recData.Length > 0 ? recData[index_p++] : (byte)0;
                            bool isCString = _rpack.PACKCOMMAND[0] == (byte)0;
                            if (protocolNum == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> currentList = (_rpack.PACKCOMMAND[1] == (byte)1) ?
                                    BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int m = 0; m < protocolNum; m++)
                                {
                                    // Each entry is a protocol number followed by a name ending in
                                    // a NUL byte. The loop stops early when the payload runs out,
                                    // and a name without its NUL takes the rest of the payload.
                                    if (index_p >= recData.Length)
                                    {
                                        break;
                                    }
                                    byte protocolNumber = recData[index_p++];
                                    string protocolName = "";
                                    if (isCString)
                                    {
                                        while (index_p < recData.Length)
                                        {
                                            string ss = System.Text.Encoding.ASCII.GetString(recData, index_p++, 1);
                                            if (ss == "\0")
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                protocolName += ss;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<byte> bytelist = new List<byte>();
                                        while (index_p < recData.Length)
                                        {
                                            byte aByte = recData[index_p++];
                                            if (aByte == (byte)00)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                bytelist.Add(aByte);
                                            }
                                        }
                                        // Without the ASCII flag, the name bytes are decoded as
                                        // UTF-8 when the hex text starts with E, which means the
                                        // first byte is 0xE0 to 0xEF. Otherwise they are decoded
                                        // as GB2312. An empty name gives an empty hex string and
                                        // falls to GB2312.
                                        string bsString = BitConverter.ToString(bytelist.ToArray()).Replace("-", "");
                                        if (bsString.StartsWith("E"))
                                        {
                                            protocolName = System.Text.Encoding.UTF8.GetString(bytelist.ToArray());
                                        }
                                        else
                                        {
                                            protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(bytelist.ToArray());
                                        }
                                    }
                                    // Names are attached only to protocols already in the list
                                    // from the 0x60 reply. Numbers with no matching entry are
                                    // skipped, and a duplicated number updates only its first
                                    // match.
                                    ProtocolItem protocolItem = currentList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (protocolItem != null)
                                    {
                                        protocolItem.ProtocolName = protocolName;
                                    }
                                }
                            }


                        }
                    }
                    break;
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] recData = _rpack.Bytes;
                            int index_p = 0;
                            // Exactly two bytes are expected: the active CAN and RS485 protocol
                            // numbers. Each is turned into its position in the matching list, so
                            // with a CAN list of 5 and 7, a reply byte of 7 selects position 1. A
                            // number not in the list leaves the previous position. Mode is set to
                            // -2 in both outcomes, and any other length sets both positions to -1.
                            if (recData.Length == 2)
                            {
                                byte canPro = recData[index_p++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canPro)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte rsProto = recData[index_p++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsProto)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                BmsInstance.ProtocolSetting.Mode = (-2);
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = (-2);
                            }
                        }
                    }
                    break;
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // This group does not call RestoreStatus. Instead, it resets the
                            // communication counter at the SelectPack of the resolved
                            // SerialConnectViewModel and sets Analysed on the TaskManager. A
                            // non-zero num shows an error and skips the payload.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                byte[] recData = _rpack.Bytes;
                                int index_p = 0;
                                // Supported replies start with 0x01. HasNetworkStatusLayout is
                                // given the index of the state byte and confirms that all four
                                // length-prefixed strings fit before any field is read. The &&
                                // chain reaches it only after index_p has moved past the first
                                // byte.
                                if (recData.Length > 0 && recData[index_p++] == 0x01 && HasNetworkStatusLayout(recData, index_p))//支持
                                {
                                    var netState = recData[index_p++];
                                    // State codes 0 to 4 map to the Offline, DistributionNetwork,
                                    // Connecting, Online and Unbound resource strings. Any other
                                    // value shows Unknown.
                                    switch (netState)
                                    {
                                        case 0x00:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        case 0x01:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        case 0x02:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        case 0x03:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        case 0x04:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        default:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                            break;
                                    }
                                    byte[] boundCloudBytes = new byte[6];
                                    // The six raw bytes after the state are shown as uppercase hex
                                    // with no separators, so 01 02 03 0A 0B 0C shows as
                                    // 0102030A0B0C.
                                    Array.Copy(_rpack.Bytes, index_p, boundCloudBytes, 0, 6);
                                    string boundCloudString = BitConverter.ToString(boundCloudBytes).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = boundCloudString;
                                    index_p += 6;
                                    // Each string is a length byte followed by that many ASCII
                                    // bytes, with NULs and spaces removed. index_p is advanced
                                    // past the text after it is read.
                                    var len1 = recData[index_p++];
                                    string hardbitString = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index_p, len1)).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = hardbitString;
                                    index_p += len1;

                                    var len2 = recData[index_p++];
                                    string version = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index_p, len2)).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = version;

                                    index_p += len2;

                                    // A single byte between the version and the next string is
                                    // shown as its decimal value. This is the byte
                                    // HasNetworkStatusLayout skips before its third field.
                                    var temp = recData[index_p++];
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = temp.ToString();

                                    var len3 = recData[index_p++];
                                    string deviceHardbit = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index_p, len3)).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = deviceHardbit;
                                    index_p += len3;

                                    var len4 = recData[index_p++];
                                    // The last string is read without advancing index_p, since
                                    // nothing follows it.
                                    string iccid = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index_p, len4)).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = iccid;


                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });

                                }
                                else if (recData.Length > 0 && recData[index_p - 1] == 0x00)//不支持
                                {
                                    // The first test advanced index_p when the payload was
                                    // non-empty, so index_p - 1 is the support byte, and 0x00
                                    // there means unsupported. A first byte of 0x01 with a
                                    // truncated layout, or any other first byte, reaches the error
                                    // branch.
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else//错误
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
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
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                byte[] recData = _rpack.Bytes;
                                int index_p = 0;
                                // The 0x66 reply is a support byte followed by one length-prefixed
                                // ASCII string. HasLengthPrefixedField checks the string, which is
                                // then stored in SystemCfgs[9].
                                if (recData.Length > 0 && recData[index_p++] == 0x01 && HasLengthPrefixedField(recData, index_p))//支持
                                {
                                    var len1 = recData[index_p++];
                                    string cloudSITE = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index_p, len1)).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = (cloudSITE);


                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });

                                }
                                else if (recData.Length > 0 && recData[index_p - 1] == 0x00)//不支持
                                {
                                    // The 0x00 test mirrors 0x64: index_p - 1 is the first byte,
                                    // so a truncated 0x01 reply falls to the error pulse instead.
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else//错误
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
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
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                byte[] recData = _rpack.Bytes;
                                // The 0x67 payload is read at fixed offsets. Byte 5 is the result
                                // (0 success, 1 unsupported, anything else an error), bytes 3 and
                                // 4 form the sub-command, and byte 8 holds the value. For example,
                                // bytes 3 and 4 of 0x0F then 0x04 give 0x0F04.
                                if (recData[5] == 0x00)
                                {
                                    int subCmd = (recData[3] << 8) + recData[4];
                                    switch (subCmd)
                                    {
                                        case 0x0F03:
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        case 0x0F04:
                                            // A positive byte 8 is shown with a dbm*(-1) suffix,
                                            // so 65 appears as 65 dbm*(-1). A zero stores an error
                                            // text built from two resource strings instead. 0x0F04
                                            // fills SystemCfgs[10], 0x0F05 fills SystemCfgs[11],
                                            // and 0x0F03 only reports success.
                                            if (recData[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = recData[8].ToString() + " dbm*(-1)";
                                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });

                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") +
                                                    ResourceManager.Current.GetStringResourceByKey("HasErr");

                                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        case 0x0F05:
                                            if (recData[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = recData[8].ToString() + " dbm*(-1)";
                                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") +
                                                    ResourceManager.Current.GetStringResourceByKey("HasErr");

                                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        default:
                                            // Any other sub-command is reported as an error, even
                                            // when byte 5 signalled success.
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                            break;
                                    }
                                }
                                else if (recData[5] == 0x01)//不支持
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else//错误
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(() =>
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
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                byte[] recData = _rpack.Bytes;
                                int index_p = 0;
                                // The first two bytes are flags, where 0 means an external clock
                                // and a normal state. The next big-endian 16-bit value is shown
                                // unscaled as the operating time.
                                BmsInstance.MCUFreqClockType = (ResourceManager.Current.GetStringResourceByKey(recData[index_p++] == (byte)0 ? "external" : "internal"));
                                BmsInstance.AbnormalStatusOfMCU = (ResourceManager.Current.GetStringResourceByKey(recData[index_p++] == (byte)0 ? "normal" : "abnormal"));

                                ushort recValitem1 = (ushort)((recData[index_p++] << 8) + recData[index_p++]);
                                BmsInstance.InternalMCUOperatingTime = (recValitem1.ToString());

                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
                case 0xf1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] recData = _rpack.Bytes;
                                int index_p = 0;
                                // The two totals are four bytes each, converted by
                                // ByteArray2Double and multiplied by 0.001, so a decoded 123456
                                // becomes 123.456. Self-consumption is two bytes through
                                // ByteArray2Int times 0.1. The lookup keys must match the
                                // TotalInfo page built in GenSystemSettingPack.
                                GlobalMaster.GetSystemConfig("TotalInfoMO_TotalCHGElectronic").SetValue =
                                    GlobalMaster.ByteArray2Double(new byte[] { recData[index_p++], recData[index_p++], recData[index_p++], recData[index_p++] }) * 0.001;
                                GlobalMaster.GetSystemConfig("TotalInfoMO_TotalDSGElectronic").SetValue =
                                    GlobalMaster.ByteArray2Double(new byte[] { recData[index_p++], recData[index_p++], recData[index_p++], recData[index_p++] }) * 0.001;
                                GlobalMaster.GetSystemConfig("TotalInfoSelfConsumption").SetValue =
                                    GlobalMaster.ByteArray2Int(new byte[] { recData[index_p++], recData[index_p++] }) * 0.1;
                            }
                            // The message window is shown whether or not num reported success,
                            // with the outcome passed as its first argument.
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0, null, Panuon.UI.Silver.MessageBoxIcon.None);
                        }
                    }
                    break;
                //升级固件
                case 0xff:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] recData = _rpack.Bytes;
                                // A successful 0xFF reply is checked by comparing its first 25
                                // bytes with the fixed table cc. A match pulses success and a
                                // mismatch pulses error. A payload of 25 bytes or fewer, or one
                                // with another first byte, shows nothing.
                                if (recData.Length > 25 && recData[0] == 0xe5)
                                {
                                    byte[] cc = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    if (recData.Take(25).SequenceEqual(cc))
                                    {
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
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
                    break;
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Unlisted commands carry no parsed data here. Only num decides
                            // between the two-second error pulse and the one-second success pulse,
                            // each after RestoreStatus.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }

                        }

                    }
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// 判断从index开始是否为完整的"长度字节+内容"字段
        /// </summary>
        private static bool HasLengthPrefixedField(byte[] data, int index)
        {
            // A field at index is a length byte followed by that many bytes. The short-circuit
            // reads data[index] only after index is known to be inside the array. For data 3, a,
            // b, c, index 0 gives 0 + 1 + 3 = 4, which fits a length of 4, while index 4 is
            // outside and fails. A length byte of 0 at the last position still passes.
            return index >= 0 && index < data.Length && index + 1 + data[index] <= data.Length;
        }

        /// <summary>
        /// 判断0x64网络状态数据(从网络状态字节开始)是否完整
        /// </summary>
        private static bool HasNetworkStatusLayout(byte[] data, int index)
        {
            // The index points at the state byte, so adding 7 skips it and the six raw bytes and
            // lands on the first length byte. One extra byte is skipped before the third string.
            // Starting at 1 with lengths 2 and 3, then the single byte, then lengths 1 and 0, the
            // fields sit at 8, 11, 16 and 18, so the payload needs at least 19 bytes.
            index += 7;
            for (int field = 0; field < 4; field++)
            {
                if (field == 2)
                {
                    index += 1;
                }
                if (!HasLengthPrefixedField(data, index))
                {
                    return false;
                }
                index += 1 + data[index];
            }
            return true;
        }



    }
}
