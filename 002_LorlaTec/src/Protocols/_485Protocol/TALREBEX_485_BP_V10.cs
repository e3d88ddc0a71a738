/*
 * Decodes each response frame from a battery management system on the RS485 link and copies its
 * values into the shared BmsInstance model, the TaskManager counters and the UI status flags.
 * AnalyseData switches on the frame's command code. Each branch checks that a payload exists,
 * usually calls GlobalMaster.RestoreStatus, then reads the bytes by advancing a position index
 * over big-endian fields. Live readings from 0x42 and 0x44 go into the MonitoringData entry picked
 * by BmsInstance.SelectPack; parameter reads fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs and
 * report progress through ReadStatu. Observable collections are rebuilt on the UI thread, and
 * short success or error pulses run on background tasks.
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
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{ 
    public partial class TALREBEX_485_BP_V10 : RS485Protocal
    {
       
        /// <summary>
        /// Handles one parsed frame. _rpack supplies the command code (cmd), the payload (Bytes),
        /// the device address (adr), the declared info length (InfoLen), a status code (num) and
        /// the command bytes that were sent (PACKCOMMAND). The default branch shows success when
        /// num is zero, so zero is read as success. Nothing is returned and every result goes into
        /// shared state, so the order in which frames arrive decides what the UI shows.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case tests Bytes for null before touching it. Command codes not listed here
            // fall to the default branch, which treats the frame as a plain write acknowledgement
            // and only shows a success or error pulse.
            switch (_rpack.cmd)
            {
                case 0:
                    // Payloads shorter than 20 bytes are dropped with no state change, not even
                    // RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII and all NUL and space characters
                        // are removed, so padding inside the text is stripped too, not only at the
                        // ends.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }

                    break;
                case 0x90:    //0x90 通讯地址+模拟量		
                    // Only the first payload byte is read here; any later bytes in the frame are
                    // ignored.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Setting this pack's communication counter to zero and Analysed to true
                        // tells the task manager the poll got a valid answer. The index comes from
                        // the connect view model's SelectPack, while MonitoringData elsewhere is
                        // indexed by BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                case 0x42:    //0x42 实时采集	
                    if (_rpack.Bytes != null)
                    {

                            // PACKAnalog parses the payload using the address and InfoLen. Only
                            // packs[0] is read below, so a frame that holds several packs
                            // contributes just its first one.
                            var packIno = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            if (packIno != null&&packIno.packs[0]!=null)
                            {
                                // The cell voltages are summed to cross-check the pack total that
                                // the frame reports. A frame whose cells disagree with its own
                                // total is treated as corrupt.
                                double total =0;
                                // CurrentAdr is updated before the check runs, so it still changes
                                // when this frame is then dropped.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var it in packIno.packs[0].SingleBatteryVoltages)
                                {
                                total +=it;
                                }
                                // The accepted window is 80 % to 120 % of the reported total.
                                // Example: PackAllVoltage 52000 accepts cell sums from 41600 to
                                // 62400, and a sum of 40000 is rejected. The break here leaves the
                                // switch, so RestoreStatus is skipped for a dropped frame.
                                if(total<packIno.packs[0].PackAllVoltage*0.8||total>packIno.packs[0].PackAllVoltage*1.2)
                                {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                { LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");}
                                // errIndex counts frames that were dropped as bad. It is
                                // incremented whether or not logging is switched on.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                                }
                                // Raw units are scaled here: voltage is divided by 1000 and
                                // current by 100. Example: PackAllVoltage 52000 gives 52.0 and
                                // PackCurrent -1050 gives -10.5. The sign of SelectCurrent is
                                // later used by the 0x44 branch to decide between charging and
                                // discharging.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = ((double)packIno.packs[0].PackAllVoltage)/1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = ((double)packIno.packs[0].PackCurrent) / 100;
                                // SOH, SOC, Cycles and both capacities are copied without any
                                // scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packIno.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packIno.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packIno.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packIno.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packIno.packs[0].PackFullyCapacity;
                                // The independent readings use the same scale factors as the pack
                                // values (divide by 1000 for voltage, by 100 for current).
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = ((double)packIno.packs[0].IndependentVoltage / 1000);
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = ((double)packIno.packs[0].IndependentCurrent / 100);


                                // With BatteryNum zero the cell list and the min/max statistics
                                // keep their previous contents.
                                if (packIno.packs[0].BatteryNum > 0)
                                {

                                    // SingleBatteries is bound to the UI, so it is cleared and
                                    // refilled on the dispatcher thread. The lambda reads packIno
                                    // when it runs, after this method may already have returned.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {

                                        // Alarm and balance flags come from 0x44 frames, not from
                                        // this one. They are collected from the existing rows
                                        // before clearing so the rebuilt rows keep them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            var balance = new ObservableCollection<bool>();
                                            foreach (var it in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarm.Add(it.Alarm);

                                                balance.Add(it.IsBalanced);

                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packIno.packs[0].BatteryNum; i++)
                                            {

                                                // Old flags are kept only when the previous list had
                                                // at least as many rows as the new cell count.
                                                // Example: 16 old rows and 16 new cells keep all
                                                // flags. 16 old rows and 20 new cells reset every
                                                // cell to Nomal and not balanced until the next 0x44
                                                // frame.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packIno.packs[0].SingleBatteryVoltages[i], packIno.packs[0].BatteryNum <= alarm.Count ? alarm[i] : PACKData.AlarmEnum.Nomal, packIno.packs[0].BatteryNum <= balance.Count ? balance[i] : false));
                                            }


                                        }
                                        else
                                        {
                                            // On the first frame there are no old rows, so cells
                                            // are created with default alarm and balance values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packIno.packs[0].BatteryNum; i++)
                                            {

                                                // Cell numbers are 1-based (i + 1), matching the
                                                // MaxSingleIndex and MinSingleIndex computed below.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packIno.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }


                                    }
                                    );
                                    // These statistics are computed on the receiving thread from
                                    // packIno directly, without waiting for the dispatched rebuild
                                    // of the list.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packIno.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packIno.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so when several cells
                                    // share the extreme value the lowest cell number is reported,
                                    // converted to 1-based. Example: voltages {3300, 3310, 3290}
                                    // give max 3310 at cell 2, min 3290 at cell 3, and
                                    // VoltageDifference 20.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packIno.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packIno.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // With TemperatureNum zero the temperature list keeps its previous
                                // rows.
                                if (packIno.packs[0].TemperatureNum > 0)
                                {

                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                      {
                                          // Alarm flags from earlier 0x44 frames are carried over
                                          // per index. Unlike the cell list, a sensor keeps its
                                          // flag whenever its index existed before, even when the
                                          // sensor count grows.
                                          if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                          {
                                              var alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                              foreach (var it in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                              {
                                                  alarm.Add(it.Alarm);
                                              }
                                              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                              for (int i = 0; i < packIno.packs[0].TemperatureNum; i++)
                                              {
                                                  // The last two sensors in the frame get fixed MOS
                                                  // and environment labels and all earlier ones are
                                                  // numbered. Example: TemperatureNum 6 yields
                                                  // TemperatureHeader1 to TemperatureHeader4, then the
                                                  // MOS label, then the ENV label.
                                                  if (i < packIno.packs[0].TemperatureNum - 2)
                                                  {
                                                      // Raw values are tenths of a kelvin offset by 2730.
                                                      // Example: 2980 gives (2980 - 2730) * 0.1 = 25.0,
                                                      // rounded to one decimal.
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : PACKData.AlarmEnum.Nomal));
                                                  }
                                                  else if (i == packIno.packs[0].TemperatureNum - 2)
                                                  {
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : PACKData.AlarmEnum.Nomal));
                                                  }
                                                  else if (i == packIno.packs[0].TemperatureNum - 1)
                                                  {
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : PACKData.AlarmEnum.Nomal));
                                                  }

                                              }
                                          }
                                          else
                                          {
                                              // First frame, or no rows yet: sensors are created
                                              // with default alarm state using the same labelling
                                              // and conversion.
                                              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                              for (int i = 0; i < packIno.packs[0].TemperatureNum; i++)
                                              {
                                                  if (i < packIno.packs[0].TemperatureNum - 2)
                                                  {
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                                  }
                                                  else if (i == packIno.packs[0].TemperatureNum - 2)
                                                  {
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                                  }
                                                  else if (i == packIno.packs[0].TemperatureNum - 1)
                                                  {
                                                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((((double)packIno.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                                  }

                                              }
                                          }

                                      });


                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // while the UI rebuilds queued above may still be pending.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // RestoreStatus runs only on this accepted path. The break below
                                // leaves the switch, so the log line and errIndex increment after
                                // this block do not run.
                                GlobalMaster.RestoreStatus();
                                break;
                            }
                        
                        // Reached only when the parsed first pack is null, because the accepted
                        // and rejected paths above both end with their own break.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex += 1;



                    }
                    break;
                case 0x44:    //0x44 状态+告警	
                    if (_rpack.Bytes != null)
                    {
                        // Any exception from parsing or from indexing the collections below is
                        // caught, logged when logging is on, and counted in errIndex. The frame's
                        // remaining updates are then skipped.
                        try
                        {
                            var packIno = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            // PACKAlarms is created with new, so in practice this test rejects a
                            // null first pack. The break inside the try leaves the switch.
                            if (packIno == null || packIno.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.VAlarm= packIno.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into per-cell balance flags.
                            // Index i of this result is paired with alarm index i in the loop
                            // below.
                            var balance = BalancedStatus2Array(new byte[] { packIno.packs[0].EqualisationStates1, packIno.packs[0].EqualisationStates2 });

                            // Alarms and balance flags are applied only when the cell rows already
                            // built by 0x42 match the alarm count. An alarm frame that arrives
                            // before the first 0x42 frame therefore changes nothing. The values
                            // written here are what the next 0x42 rebuild carries over.
                            if (packIno.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packIno.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (var i = 0; i < packIno.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packIno.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                }
                            }

                            // Temperature alarms follow the same rule: they are written only when
                            // the row count equals the alarm count.
                            if (packIno.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packIno.packs[0].TemperatureAlarms.Length)
                            {
                                for (var i = 0; i < packIno.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packIno.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Fully charged is taken from bit 7 (0x80) of ProtectStates2.
                            BmsInstance.PackStates.FullyCharge = (packIno.packs[0].ProtectStates2 & 0x80) == 0x80 ? true : false;

                            // InstructionsStates bits used in this block: 0x01 current limit, 0x02
                            // charge MOS, 0x04 discharge MOS, 0x20 AC input, 0x80 heater. Example:
                            // 0x06 means both MOS on with no limit, heater or AC input.
                            BmsInstance.PackStates.UpdateChargeMOSState((packIno.packs[0].InstructionsStates & 0x02) == 0x2 ? true : false);    //充电MOS

                            BmsInstance.PackStates.UpdateDisChargeMOSState((packIno.packs[0].InstructionsStates & 0x04) == 0x4 ? true : false);    //放电MOS

                            BmsInstance.PackStates.UpdateHeaterEnable((packIno.packs[0].InstructionsStates & 0x80) == 0x80 ? true : false);  //加热

                            BmsInstance.PackStates.ACin = (packIno.packs[0].InstructionsStates & 0x20) == 0x20 ? true : false;   //交流输入

                            BmsInstance.PackStates.Limit = (packIno.packs[0].InstructionsStates & 0x1) == 0x1 ? true : false;    //限流

                            // Charging and discharging come from the sign of the current stored by
                            // the last 0x42 frame, not from this frame. A current of exactly zero
                            // leaves both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;  //正常充电

                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;  //正常放电


                            // The LED alarm and limit enables are inverted: they are true when bit
                            // 0x20 or 0x10 of ControlStates is clear. Beep uses bit 0x01 directly.
                            // Example: ControlStates 0x21 gives LED alarm false, limit true and
                            // beep true.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packIno.packs[0].ControlStates & 0x20) == 0x20) ? true : false);
                            BmsInstance.PackStates.UpdateLimitEnable(!((packIno.packs[0].ControlStates & 0x10) == 0x10) ? true : false);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packIno.packs[0].ControlStates & 0x01) == 0x01 ? true : false);

                            // The three status texts are stored per pack first and then copied
                            // into the Current properties, so switching packs can show the last
                            // texts stored for that pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packIno.packs[0].ErrStates, packIno.packs[0].ErrStates2);
                            // The instruction byte is passed as the third argument to the
                            // protection text builder, in the same position as the sixth status
                            // byte of a history record in the 0xA1 branch.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packIno.packs[0].ProtectStates1, packIno.packs[0].ProtectStates2, packIno.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packIno.packs[0].AlarmStates1, packIno.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // While DefaultStatus is true, the first alarm frame copies the
                            // inverted bit 0x08 of ControlStates into the system setting
                            // "0x99_0809" and clears the flag. Later frames leave that setting as
                            // it is.
                            if (DefaultStatus)
                            {
                                var AlarmSwitch = GlobalMaster.GetSystemConfig("0x99_0809");
                               AlarmSwitch.BValue = !((packIno.packs[0].ControlStates & 0x08) == 0x08) ? true : false;
							   DefaultStatus = false;
							}

                            // A complete alarm frame resets both the communication counter and the
                            // timeout counter for the view model's selected pack and marks the
                            // poll as analysed. The 0x42 branch does not touch these counters.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception p)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                // The exception text is appended to the log line, so the stack
                                // trace is kept when logging is enabled.
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + p);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:  //0xC1 软件版本号	
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // At most the first 20 bytes are decoded, so longer payloads are
                        // truncated. NULs and spaces are then removed.
                        string value = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = value;
                    }
                    break;
                case 0xC6:  //0xC6 CSU硬件版本号	
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the software version. Example: a 30-byte payload splits into bytes
                        // 0 to 19 and bytes 20 to 29.
                        int pos = _rpack.Bytes.Length - 10;
                        // A payload shorter than 10 bytes leaves both versions unchanged, although
                        // RestoreStatus has already run.
                        if (pos < 0) break;
                        string value = Encoding.ASCII.GetString(_rpack.Bytes, 0, pos).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = value;
                        string hardware = Encoding.ASCII.GetString(_rpack.Bytes, pos, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardware;
                    }
                    break;
                case 0xC2:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();


                        // InfoLen is halved and capped at the real payload length. Example:
                        // InfoLen 80 with a 40-byte payload gives packLength 40, so the BMS text
                        // is bytes 0 to 19 and the pack text is bytes 20 to 39.
                        int packLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);

                        byte[] bmsInfoBytes = new byte[20];
                        bool PACKInfoValid = false;
                        // Anything past the first 20 bytes is pack text. Max keeps the length at
                        // zero for short payloads.
                        int PACKInfoBytesLength = Math.Max(packLength - 20, 0);
                        byte[] PACKInfoBytes = new byte[PACKInfoBytesLength];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;

                        // The loop splits the payload at a fixed 20-byte boundary: indices 0 to 19
                        // go to bmsInfo and the rest go to packInfo.
                        for (int i = 0; i < packLength; i++)
                        {
                            if (i <= 19)
                            {

                                // The full payload is decoded again on each pass and one character
                                // is taken. ASCII decoding turns each byte into exactly one
                                // character, so index i lines up with byte i. Bytes above 0x7F
                                // decode as '?'.
                                string la = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += la;
                            }
                            else
                            {
                                PACKInfoValid = true;

                                if ((i - 20) < PACKInfoBytesLength)
                                {
                                    string la = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += la;
                                }


                            }
                        }

                       bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");

                        // PACKInfo is written only when the payload went past 20 bytes. For
                        // shorter replies it keeps whatever an earlier frame stored there.
                        if(PACKInfoValid)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
						
						// BMSInfo is overwritten on every 0xC2 frame, even with an empty string.
						BmsInstance.BMSInfo = bmsInfo;
                    }

                    break;
                case 0xA1:  //0xA1 历史记录	
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // An empty payload marks the end of the history records. Reading stops,
                        // and the return leaves AnalyseData at once instead of just the switch.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // A record shorter than its own counts claim throws on an array index. A
                        // record with zero cells makes Max throw. In both cases the catch below
                        // ends the history read.
                        try
                        {
                            var dat = _rpack.Bytes;
                            var data = new SinglePackData();
                            // Each record is tagged with the currently selected pack number, not
                            // with an address taken from the record.
                            data.PackNo = BmsInstance.SelectPack;
                            var pos = 0;
                            var time = string.Empty;
                            // The first six bytes are the timestamp: year as an offset from 2000,
                            // then month, day, hour, minute and second. Numbers are added without
                            // zero padding, unlike the 0xB1 branch, so month byte 3 appears as "3"
                            // rather than "03".
                            time += dat[pos++] + 2000;
                            time += "-";
                            time += dat[pos++];
                            time += "-";
                            time += dat[pos++];
                            time += " ";
                            time += dat[pos++];
                            time += ":";
                            time += dat[pos++];
                            time += ":";
                            time += dat[pos++];

                            data.DataTime = time;
                            // Index is 1-based from the number of records already in BoardData. It
                            // is computed here, before the UI-thread Add below has run.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            {
                                // A count byte is followed by that many big-endian 16-bit cell
                                // voltages. C# evaluates operands left to right, so the first
                                // pos++ reads the high byte. Example: 0x0C then 0xE4 gives 3300.
                                var count = dat[pos++];
                                for (var i = 0; i < count; i++)
                                {
                                    data.SingleBMSVoltages.Add((((dat[pos++]) << 8) + dat[pos++]));
                                }
                            }

                            {
                                var count = dat[pos++];
                                for (var i = 0; i < count; i++)
                                {
                                    // Temperatures use the same tenth-of-kelvin encoding as 0x42,
                                    // giving a double. Example: 0x0B 0xA4 is 2980, which becomes
                                    // 25.0.
                                    var t = ((((dat[pos++]) << 8) + dat[pos++]) - 2730) / 10.0;
                                    data.Temperatures.Add(t);
                                }
                            }

                            // Casting to short makes current signed. Example: 0xFF 0x9C is -100,
                            // which becomes -1.00, while 0x00 0x64 gives 1.00.
                            data.Current = ((short)(((dat[pos++]) << 8) + dat[pos++])) / 100.0;


                            // Total voltage is an unsigned 16-bit value divided by 1000, so 0xCB
                            // 0x20 (52000) gives 52.0.
                            data.TotalVoltage = ((((dat[pos++]) << 8) + dat[pos++])) / 1000.0;


                            // Both capacities are sent in units of ten and multiplied back by 10.
                            // Example: 0x01 0xF4 (500) gives 5000.
                            data.RemainingCapacity = ((((dat[pos++]) << 8) + dat[pos++])) * 10;


                            data.FullCapacity = ((((dat[pos++]) << 8) + dat[pos++])) * 10;


                            // SOC is derived from the two capacities rather than read from the
                            // record. It is rounded to a whole number and clamped to 0 to 100.
                            var a = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);


                            if (a > 100) a = 100;
                            if (a < 0) a = 0;
                            data.SOC = a;


                            // Five status bytes follow in fixed order. The first two go to the
                            // protection text, the third to the fault text, and the fourth and
                            // fifth to the alarm text.
                            var adr = dat[pos++];
                            var adr2 = dat[pos++];

                            var adr3 = dat[pos++];

                            var adr4 = dat[pos++];

                            var adr5 = dat[pos++];

                            byte adr6 = 0;
                            // The sixth status byte is optional: it is read only when at least one
                            // byte remains, and it stays 0 otherwise. It fills the protection
                            // builder's third argument.
                            if (dat.Count() >= pos + 1)
                            {
                                adr6 = dat[pos++];
                            }


                            // Max and Min run over the cells just parsed. Their difference is
                            // stored as SingleVoltageDiff.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();


                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();


                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;


                            // The record holds a single fault byte, so zero is passed for the
                            // second fault input.
                            data.ErrMsg = GetFaultStr(adr3, 0);
                            data.ProtectMsg = GetProtectStr(adr, adr2, adr6);
                            data.WarnningMsg = GetAlarmStr(adr4, adr5);
                            // While the grid's columns have not been generated, the cell and
                            // temperature counts of this record are sent under the
                            // "GenBoardColumn" token so the view can build one column per cell and
                            // sensor.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {

                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");


                            }


                            // Adding to BoardData and the "ScrollLast1" scroll request both run on
                            // the UI thread. The record object was fully built on the receiving
                            // thread first.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);

                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)

                        {

                            // A malformed record ends the read silently. Records already added to
                            // BoardData stay there.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BootStrapper.Resolve<TaskManager>();
                        // A frame with no payload object also ends the history read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:   //0xB1 系统时间读取	
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dat = _rpack.Bytes;
                        // The time frame needs six bytes. A shorter one leaves BMSTime unchanged,
                        // although RestoreStatus has already run.
                        if (dat.Length < 6) break;
                        var timestr = string.Empty;
                        // Each field after the year is zero-padded to two digits with "D2".
                        // Example: hour byte 7 becomes "07".
                        timestr += dat[0] + 2000;
                        timestr += "-";
                        timestr += dat[1].ToString("D2");
                        timestr += "-";
                        timestr += dat[2].ToString("D2");
                        timestr += " ";
                        timestr += dat[3].ToString("D2");
                        timestr += ":";
                        timestr += dat[4].ToString("D2");
                        timestr += ":";
                        timestr += dat[5].ToString("D2");
                        BmsInstance.BMSTime = timestr;

                        // The success flag is raised for one second on a thread-pool task, so the
                        // receive path is not blocked while the UI shows the pulse.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;


                // The write acknowledgements below share one pattern. A non-zero num means the
                // device refused, so the busy indicator is cleared and the error flag is shown for
                // two seconds on a background task. ReadStatu then shows the step number.
                case 0xD0: //保护1 写入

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
                        // The step fraction is text built here, so progress depends only on which
                        // command arrived. A write acknowledgement carries no values to parse.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1: //保护1读取

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Read replies use the same error pulse as writes, but parsing below still
                        // runs when num is non-zero, as long as the payload is long enough.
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
                        var adrs = _rpack.Bytes;
                        // The layout is an enable byte, three big-endian 16-bit millivolt values
                        // and a delay byte, so 1 + 2 + 2 + 2 + 1 = 8 bytes are needed. A shorter
                        // reply leaves the form unchanged.
                        if (adrs.Length < 8) break;

                        int pos = 0;
                        // Any non-zero first byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = adrs[pos++] != 0;



                        // Millivolts become volts shown with three decimals. Example: 0x0E 0x10 is
                        // 3600, which gives "3.600".
                        var OverChargeAlarmVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(OverChargeAlarmVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeProtectVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(OverChargeProtectVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeRecoveryVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(OverChargeRecoveryVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeDelayTime = adrs[pos++];
                        // The delay byte is multiplied by 100. Example: 30 gives "3000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((OverChargeDelayTime * 100).ToString());
                    }
                    break;
                case 0xD2: //保护2 写入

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
                case 0xD3: //保护2 读取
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
                        // Same layout and scaling as 0xD1, written into FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var adrs = _rpack.Bytes;
                        if (adrs.Length < 8) break;

                        int pos = 0;
                        BmsInstance.FormCfg1[1].IsEnable = adrs[pos++] != 0;

                        var OverChargeAlarmVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(OverChargeAlarmVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeProtectVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(OverChargeProtectVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeRecoveryVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(OverChargeRecoveryVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeDelayTime = adrs[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((OverChargeDelayTime * 100).ToString());


                    }
                    break;
                case 0xD4: //保护3 写入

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
                        // The step fractions do not follow command order: 0xD4/0xD5 report step 4
                        // and 0xD6/0xD7 report step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5: //保护3 读取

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
                        // Same layout as 0xD1, written into FormCfg1[2].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var adrs = _rpack.Bytes;
                        if (adrs.Length < 8) break;

                        int pos = 0;
                        BmsInstance.FormCfg1[2].IsEnable = adrs[pos++] != 0;

                        var OverChargeAlarmVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(OverChargeAlarmVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeProtectVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(OverChargeProtectVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeRecoveryVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(OverChargeRecoveryVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeDelayTime = adrs[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((OverChargeDelayTime * 100).ToString());

                    }
                    break;
                case 0xD6: //保护4 写入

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
                case 0xD7: //保护4 读取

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
                        // Same layout as 0xD1, written into FormCfg1[3].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var adrs = _rpack.Bytes;
                        if (adrs.Length < 8) break;

                        int pos = 0;
                        BmsInstance.FormCfg1[3].IsEnable = adrs[pos++] != 0;

                        var OverChargeAlarmVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(OverChargeAlarmVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeProtectVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(OverChargeProtectVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeRecoveryVoltage = (UInt16)((adrs[pos++] << 8) + adrs[pos++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(OverChargeRecoveryVoltage / 1000.0, 3).ToString("F3"));

                        var OverChargeDelayTime = adrs[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((OverChargeDelayTime * 100).ToString());

                    }
                    break;
                case 0xD8: //大电流保护1 写入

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
                case 0xD9: //大电流保护1 读取 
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

                        var dats = _rpack.Bytes;
                        // The layout is an enable byte, two unsigned 16-bit values and a delay
                        // byte, six bytes in all. The two 16-bit values are passed on unscaled.
                        if (dats.Length < 6) break;
                        int pos = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = dats[pos++] != 0;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(dat1);


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(dat2);

                        var dat3 = dats[pos++];
                        // The delay byte is scaled by 100, so 20 becomes 2000.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(dat3 * 100);

                    }
                    break;
                case 0xDA: //大电流保护2 写入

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
                case 0xDB: //大电流保护2 读取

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
                        var dats = _rpack.Bytes;
                        // This reply fills BmsCfgs[2], not BmsCfgs[1], with the same six-byte
                        // layout as 0xD9.
                        if (dats.Length < 6) break;
                        int pos = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = dats[pos++] != 0;

                        // The values are signed 16-bit and their magnitude is stored. Example:
                        // 0xFF 0x38 is -200, which becomes 200. Math.Abs on Int16 throws
                        // OverflowException for -32768.
                        var dat1dis = (Int16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(dat1dis));


                        var dat2dis = (Int16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dat2dis));


                        var dat3dis = dats[pos++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(dat3dis * 100);
                    }
                    break;
                case 0xE2: //放电过流2 写入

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
                case 0xE3: //放电过流2 读取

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
                        var dats = _rpack.Bytes;
                        // Three bytes: a signed 16-bit value stored as its magnitude, then a delay
                        // byte. These fill Configs[3] and Configs[4] of the same BmsCfgs[2] group
                        // that 0xDB fills.
                        if (dats.Length < 3) break;

                        int pos = 0;

                        var dat4 = (Int16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dat4));


                        var dat5 = dats[pos++];
                        // This delay uses a factor of 25 instead of 100. Example: 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dat5 * 25);

                    }
                    break;
                case 0xDC:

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
                case 0xDD:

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

                        var dats = _rpack.Bytes;
                        // Thirteen bytes: one enable byte followed by six big-endian 16-bit
                        // temperatures in tenths of a kelvin. The first three go to FormCfg2[0]
                        // and the last three to FormCfg2[2].
                        if (dats.Length < 13) break;
                        int pos = 0;
                        BmsInstance.FormCfg2[0].IsEnable = dats[pos++] != 0;

                        var dat4 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        // Conversion divides by 10 and subtracts 273, shown with two decimals.
                        // Example: 3230 gives 323.0 - 273 = "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(dat4 / 10.0, 2) - 273).ToString("F2"));


                        var dat5 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(dat5 / 10.0, 2) - 273).ToString("F2"));


                        var dat6 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(dat6 / 10.0, 2) - 273).ToString("F2"));

                        // The second form has no enable byte of its own in this reply and copies
                        // the first form's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        var dat7 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dat7 / 10.0, 2) - 273).ToString("F2"));


                        var dat8 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dat8 / 10.0, 2) - 273).ToString("F2"));


                        var dat9 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dat9 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case 0xDE:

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
                case 0xDF:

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
                        var dats = _rpack.Bytes;
                        // Same 13-byte layout as 0xDD, written into FormCfg2[1] and FormCfg2[3],
                        // which again share one enable byte.
                        if (dats.Length < 13) break;
                        int pos = 0;
                        BmsInstance.FormCfg2[1].IsEnable = dats[pos++] != 0;

                        var dat4 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(dat4 / 10.0, 2) - 273).ToString("F2"));


                        var dat5 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(dat5 / 10.0, 2) - 273).ToString("F2"));


                        var dat6 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(dat6 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        var dat7 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dat7 / 10.0, 2) - 273).ToString("F2"));


                        var dat8 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dat8 / 10.0, 2) - 273).ToString("F2"));


                        var dat9 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dat9 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case 0xAE: //均衡 写入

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
                case 0xAF: //读取均衡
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

                        var dats = _rpack.Bytes;
                        // Five bytes: a 16-bit value divided by 1000, a raw 16-bit value and a raw
                        // byte, filling BmsCfgs[1]. Example: 3400 in the first field becomes 3.4.
                        if (dats.Length < 5) break;
                        int pos = 0;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(((Double)dat1 / 1000.0));


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(dat2);


                        var dat3 = dats[pos++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(dat3);

                    }
                    break;
                case 0xA8:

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
                case 0xA0:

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
                        var dats = _rpack.Bytes;
                        // Four bytes fill Configs[2] and Configs[3] of BmsCfgs[3]. The first value
                        // is divided by 1000 and the second is used as sent. The 0xB6 reply fills
                        // Configs[0] and Configs[1] of the same group.
                        if (dats.Length < 4) break;
                        int pos = 0;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(((Double)dat1 / 1000.0));


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(dat2);
                    }
                    break;
                case 0xB5:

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
                case 0xB6:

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

                        var dats = _rpack.Bytes;
                        // Same four-byte layout as 0xA0, written into the first two entries of
                        // BmsCfgs[3].
                        if (dats.Length < 4) break;
                        int pos = 0;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(((Double)dat1 / 1000.0));


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(dat2);
                    }
                    break;
                case 0xE4:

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
                case 0xE5:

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
                        var dats = _rpack.Bytes;
                        if (dats.Length < 1) break;
                        int pos = 0;

                        // A single byte scaled by 25 fills the last BmsCfgs[2] entry used in this
                        // file (Configs[5]). Example: 8 gives 200.
                        var dat1 = dats[pos];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(dat1 * 25);
                    }
                    break;
                case 0xE0:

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
                case 0xE1:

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
                        var dats = _rpack.Bytes;
                        // Seven bytes: an enable byte and three 16-bit temperatures, converted as
                        // in 0xDD and written into FormCfg2[4].
                        if (dats.Length < 7) break;
                        int pos = 0;
                        BmsInstance.FormCfg2[4].IsEnable = dats[pos++] != 0;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(dat1 / 10.0, 2) - 273).ToString("F2"));


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(dat2 / 10.0, 2) - 273).ToString("F2"));


                        var dat3 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(dat3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // This is the last step in the sequence: the busy indicator is cleared
                        // right away and ReadStatu is emptied instead of showing a step number.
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
                    break;
                case 0xE7:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The busy indicator is cleared here on the receiving thread, so the error
                        // pulse task below does not clear it again.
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
                        var dats = _rpack.Bytes;
                        // Same 13-byte layout as 0xDD. The first three temperatures go to
                        // FormCfg2[6] and the last three to FormCfg2[5], which copies [6]'s enable
                        // state.
                        if (dats.Length < 13) break;
                        int pos = 0;
                        BmsInstance.FormCfg2[6].IsEnable = dats[pos++] != 0;


                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(dat1 / 10.0, 2) - 273).ToString("F2"));


                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(dat2 / 10.0, 2) - 273).ToString("F2"));


                        var dat3 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(dat3 / 10.0, 2) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        var dat6 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(dat6 / 10.0, 2) - 273).ToString("F2"));

                        var dat7 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(dat7 / 10.0, 2) - 273).ToString("F2"));


                        var dat8 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(dat8 / 10.0, 2) - 273).ToString("F2"));

                    }

                    break;
                case 0xA6: // 保护参数1

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dats = _rpack.Bytes;
                        int pos = 0;
                        // Six bytes hold three unsigned 16-bit values, each multiplied by 10 into
                        // SystemCfgs[5]. The int result cannot overflow: 65535 * 10 = 655350.
                        // SetValue here is assigned as a member, not called as in the BmsCfgs
                        // branches.
                        if (dats.Length < 6) break;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (dat1 * 10);

                        var dat2 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (dat2 * 10);


                        var dat3 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (dat3 * 10);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED: // 容量 

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dats = _rpack.Bytes;
                        int pos = 0;
                        // Two bytes give one unsigned 16-bit capacity, stored unscaled in
                        // SystemCfgs[3]. Example: 0x00 0x64 is 100.
                        if (dats.Length < 2) break;

                        var dat1 = (UInt16)((dats[pos++] << 8) + dats[pos++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = dat1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB: //读取协议设置

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var adrs = _rpack.Bytes;
                        // Exactly three bytes are needed: the CAN protocol, the RS485 protocol and
                        // the mode. Any other length sets all three to -1.
                        if (adrs.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = adrs[0];
                            BmsInstance.ProtocolSetting.RS485Protocol = adrs[1];
                            BmsInstance.ProtocolSetting.Mode = adrs[2];

                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                case 0x60: //协议个数

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dats = _rpack.Bytes;
                        int pos = 0;
                        if (dats.Length < 1) break;
                        // The payload is a CAN count with that many serial bytes, then an RS485
                        // count with its serials. Both loops stop early if the payload runs out.
                        // The lists are appended to without being cleared here, so a repeated
                        // reply adds duplicate entries.
                        var cp = dats[pos++];
                        BmsInstance.CANProtocolNumber = cp;
                        for (int i = 0; i < cp && pos < dats.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(dats[pos++]));
                        }
                        // If the payload ends after the CAN section, the RS485 count and list are
                        // left unchanged.
                        if (pos >= dats.Length) break;
                        var rp = dats[pos++];
                        BmsInstance.RS485ProtocolNumber = rp;
                        for (int i = 0; i < rp && pos < dats.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(dats[pos++]));
                        }

                    }

                    break;
                case 0x61: //名称

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dats = _rpack.Bytes;
                        int pos = 0;
                        if (dats.Length < 1) break;
                        var num = dats[pos++];

                        // The sent command bytes control decoding: byte 0 equal to 0 means names
                        // are plain ASCII, byte 1 equal to 1 selects the RS485 list and any other
                        // value selects the CAN list, and byte 2 is the number of names requested.
                        bool EnglishOnly = (_rpack.PACKCOMMAND[0] == 0x0);
                        // A reply whose name count differs from the count that was requested is
                        // ignored entirely.
                        if (num == _rpack.PACKCOMMAND[2])
                        {

                            var cur = _rpack.PACKCOMMAND[1] == 0x1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                            for (int i = 0; i < num; i++)
                            {
                                if (pos >= dats.Length) break;
                                // Each entry is a protocol serial byte followed by a name that
                                // ends at a zero byte or at the end of the payload.
                                byte protocolNumber = dats[pos++];
                                string name = "";
                                if (EnglishOnly)
                                {
                                    while (pos < dats.Length)
                                    {
                                        // In ASCII mode the name is built one character at a time
                                        // until a NUL is read. That NUL is consumed, so pos moves
                                        // on to the next entry.
                                        string temp = Encoding.ASCII.GetString(dats, pos++, 1);

                                        if (temp == "\0")
                                        {
                                            break;
                                        }
                                        name += temp;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (pos < dats.Length)
                                    {
                                        var temp = dats[pos++];
                                        if (temp == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(temp);
                                    }

                                    // The collected bytes are turned into a hex string only to
                                    // look at the first byte. A string starting with "E" means a
                                    // first byte from 0xE0 to 0xEF, which is the lead byte of a
                                    // three-byte UTF-8 sequence.
                                    var str = BitConverter.ToString(bytes.ToArray()).Replace("-", "");

                                    if (str.StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        // Names that do not start that way are decoded as GB2312.
                                        // An empty name gives an empty string.
                                        name = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }


                                // The name is attached to the list entry with the same serial.
                                // Names for serials that are not in the list are dropped.
                                var item = cur.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = name;
                                }

                            }


                        }

                    }

                    break;
                case 0x62:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dats = _rpack.Bytes;
                        int pos = 0;

                        // Exactly two bytes are needed: the active CAN serial and the active RS485
                        // serial. Each is turned into its position in the matching list, and if no
                        // entry matches, the previous setting stays.
                        if (dats.Length == 2)
                        {
                            var cap = dats[pos++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cap)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rap = dats[pos++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rap)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches of this reply, unlike 0xEB, which
                            // stores a real mode or -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any other length marks both protocols as unknown with -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case 0xFF:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A reply with a non-zero status code, or with 25 bytes or fewer, shows no
                        // pulse at all after RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            var dats = _rpack.Bytes;
                            // A quick check of the first byte comes before the full comparison of
                            // the first 25 bytes against a fixed sequence.
                            if (dats.Length > 25 && dats[0] == 229)
                            {
                                byte[] bytes = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                // A matching prefix shows success for one second. Any other
                                // content shows the error flag for two seconds.
                                if (dats.Take(25).SequenceEqual(bytes))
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
                    // Unlisted commands are treated as write acknowledgements. Both outcomes call
                    // RestoreStatus and then show a timed pulse. Frames with a null payload do
                    // nothing.
                    if (_rpack.Bytes != null)
                    {
                        // A non-zero status shows the error flag for two seconds. Unlike the
                        // listed write cases, ShowExecuting is not touched here.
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
                        else//写入完成
                        {
                            GlobalMaster.RestoreStatus();
                            // A zero status shows success for one second on a background task.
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
    }
}
