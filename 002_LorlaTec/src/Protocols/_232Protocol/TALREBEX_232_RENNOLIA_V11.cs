/*
 * Decodes reply frames from a battery management unit on the serial link. AnalyseData switches on
 * the command byte and writes the decoded values into the shared BmsInstance model, the
 * TaskManager bookkeeping for the selected pack and the GlobalMaster status. Most successful cases
 * zero that pack's communication and TimeOutTimes entries and set Analysed; discarded frames bump
 * TaskManager.errIndex instead. View-bound collections are changed on the UI thread through
 * DispatcherHelper, and the ShowSuccess, ShowErr and ShowExecuting flags are pulsed from
 * thread-pool tasks. The 0x42 analog reply builds the cell and temperature lists that the 0x44
 * alarm reply later fills with flags, so 0x44 needs a prior 0x42.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Interface;
using LorlaTec.Common;
using LorlaTec.Model;
using System.Threading;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight;
using LorlaTec.Model.Setting;
using LorlaTec.Abstract;
using LorlaTec.Interface.PACKData;
using Panuon.UI.Silver;
using LorlaTec.Service;
using System.Windows;
using LorlaTec.Model.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
	//V11版本
	public partial class TALREBEX_232_RENNOLIA_V11 : RS232Protocal
	{
		/// <summary>
		/// Dispatches one received frame by its cmd byte and returns nothing; results are stored as
		/// side effects. Nearly every case first checks that Bytes is not null and then reads fixed
		/// offsets from it. A payload must hold at least the bytes a case reads: only the 0x44 and
		/// 0xA1 cases catch parse exceptions, so a short payload in any other case throws out of
		/// this method to its caller.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			// num, checked by many cases below, acts as the device's result code: zero is treated
			// as success, and any other value triggers the error flash.
			byte Command = _rpack.cmd;
			switch (Command)
			{
				// The 0x63 reply carries no payload check; a result code of exactly 9 is reported
				// as a failure, and every other value, including other nonzero codes, is reported
				// as success.
				case (byte)CommandList._0x63:
					if (_rpack.num == 9)
					{
						GlobalMaster.RestoreStatus();
						// Notice.Show creates UI elements, so it is marshalled to the dispatcher:
						// CheckBeginInvokeOnUI runs the action at once when already on the UI
						// thread and queues it otherwise.
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
						});
					}
					else
					{
						GlobalMaster.RestoreStatus();
						// The success flag is pulsed on a thread-pool task so the one-second sleep
						// never blocks frame parsing; the flag is true for about one second and
						// then cleared.
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				// Only payloads of 20 bytes or more are accepted. The whole payload is decoded as
				// ASCII with NULs and spaces removed, so "AB 12\0\0" becomes "AB12". Shorter
				// payloads are ignored, and then RestoreStatus is not called either.
				case (byte)CommandList._0x00:
					{
						if (_rpack.Bytes != null)
						{
							if (_rpack.Bytes.Length >= 20)
							{
								GlobalMaster.RestoreStatus();
								BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
							}
						}
					}
					break;
				// The first payload byte is handed to InitPACKS as the pack count; an empty but
				// non-null payload throws here before the counters are reset.
				case (byte)CommandList._0x90:
					{
						if (_rpack.Bytes != null)
						{
							BmsInstance.InitPACKS(_rpack.Bytes[0]);
							// communication and TimeOutTimes are indexed by the view model's
							// SelectPack as it stands, while MonitoringData below uses
							// BmsInstance.SelectPack - 1. These three lines, which reset both
							// entries and set Analysed, recur in almost every case.
							BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
							BootStrapper.Resolve<TaskManager>().Analysed = true;
							BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						}
					}
					break;
				// Analog reply: PACKAnalog parses the payload, and only the first pack, packs[0],
				// is used. A null packs[0] is treated as a length error and leads to the
				// log-and-discard branch at the end of this case.
				case (byte)CommandList._0x42:
					{
						if (_rpack.Bytes != null)
						{
							PACKAnalog EP = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
							if (EP != null && EP.packs[0] != null)
							{
								#region 新增加电压判断
								//V11-需要添加极板电压校验
								double VSum = 0;
								// CurrentAdr is stored before the voltage check, so it changes
								// even when the frame is then discarded.
								BmsInstance.CurrentAdr = _rpack.adr;
								foreach (var item in EP.packs[0].SingleBatteryVoltages)
								{
									VSum += item;
								}

								// Plausibility check: the sum of the cell voltages must lie within
								// 80% to 120% of the reported pack voltage, both in the same raw
								// units. With PackAllVoltage 52000 the window is 41600 to 62400,
								// so sixteen cells of 3300 (sum 52800) pass, while a frame whose
								// cell sum is 30000 is dropped.
								if (VSum < (EP.packs[0].PackAllVoltage * 0.8) || VSum > (EP.packs[0].PackAllVoltage * 1.2))
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
									{
										LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
									}
									// A rejected frame only counts toward errIndex; the return
									// skips every model update and leaves communication,
									// TimeOutTimes and Analysed untouched for this pack.
									BootStrapper.Resolve<TaskManager>().errIndex++;
									return;
								}
								#endregion
								// Raw values are scaled here: pack and independent voltage are
								// divided by 1000 and currents by 100, the same factors the 0xA1
								// record parser uses for total voltage and current.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = EP.packs[0].PackAllVoltage / 1000;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = EP.packs[0].PackCurrent / 100;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = EP.packs[0].SOH;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = EP.packs[0].SOC;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = EP.packs[0].Cycles;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = EP.packs[0].PackRemainingCapacity;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = EP.packs[0].PackFullyCapacity;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = EP.packs[0].IndependentVoltage / 1000;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = EP.packs[0].IndependentCurrent / 100;
								// The cell list is only rebuilt when the frame reports at least
								// one cell; with zero cells the previous list and the max/min
								// statistics are kept.
								if (EP.packs[0].BatteryNum > 0)
								{
									// The bound cell collection is rebuilt inside a dispatcher
									// action, which may run after this method returns, so it reads
									// EP and SelectPack at the time it runs.
									DispatcherHelper.CheckBeginInvokeOnUI(() => {
										// Alarm and balance flags come from the 0x44 reply, not
										// from this frame. They are saved by position before Clear
										// and written back into the new entries, so the display
										// keeps them between a 0x42 and the next 0x44.
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
										{
											ObservableCollection<AlarmEnum> tempList = new ObservableCollection<AlarmEnum>();
											ObservableCollection<bool> tempListIsBalanced = new ObservableCollection<bool>();
											foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
											{
												tempList.Add(item.Alarm);
												tempListIsBalanced.Add(item.IsBalanced);
											}
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
											for (int index = 0; index < EP.packs[0].BatteryNum; index++)
											{
												// Saved flags are reused only when the new cell
												// count is not larger than the saved list, and then
												// by index. With 16 saved and 15 reported, cells 1
												// to 15 keep their flags; with 16 saved and 17
												// reported, every cell starts with alarm 0 and
												// unbalanced. Cell numbers are 1-based.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1,
													EP.packs[0].SingleBatteryVoltages[index],
													EP.packs[0].BatteryNum <= tempList.Count ? tempList[index] : 0,
													EP.packs[0].BatteryNum <= tempListIsBalanced.Count ? tempListIsBalanced[index] : false,
													false
													));
											}
										}
										else
										{
											// On first fill there are no flags to keep, so each
											// cell gets only its 1-based number and voltage.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
											for (int index = 0; index < EP.packs[0].BatteryNum; index++)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1,
													EP.packs[0].SingleBatteryVoltages[index]));
											}
										}

									});
									// Max and min are taken straight from the parsed array on the
									// calling thread, so they are current even before the queued
									// list rebuild runs.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = EP.packs[0].SingleBatteryVoltages.Max();
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = EP.packs[0].SingleBatteryVoltages.Min();
									// Array.IndexOf finds the first cell holding the extreme
									// value, and +1 makes the index 1-based. Voltages {3300, 3350,
									// 3350} give max 3350 at index 2, not 3.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(EP.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(EP.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
									// The spread is max minus min, for example 3350 - 3300 = 50 in
									// the raw cell units.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
								}
								// Temperatures follow the same rebuild pattern. The last two
								// sensors are labelled MOS and environment, and the others are
								// numbered. With TemperatureNum 6, indices 0 to 3 become
								// "TemperatureHeader1" to "TemperatureHeader4", index 4 MOS and
								// index 5 ENV.
								if (EP.packs[0].TemperatureNum > 0)
								{
									DispatcherHelper.CheckBeginInvokeOnUI(() => {
										// Unlike cells, a saved temperature alarm is reapplied to
										// each index the old list covered, whatever the new count
										// is; indices beyond it get alarm 0.
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
										{
											ObservableCollection<AlarmEnum> tempList = new ObservableCollection<AlarmEnum>();
											foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
											{
												tempList.Add(item.Alarm);
											}
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
											for (int index = 0; index < EP.packs[0].TemperatureNum; index++)
											{
												// Each raw reading becomes (raw - 2730) * 0.1
												// rounded to one decimal, so 2980 gives 25.0. With
												// only one sensor, index 0 equals TemperatureNum - 1
												// and gets the ENV label; with two sensors, they
												// become MOS and ENV.
												if (index < EP.packs[0].TemperatureNum - 2)
												{
													//20210525 新增温度采样序列
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
													ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1),
													index < tempList.Count() ? tempList[index] : 0)
												);
												}
												else if (index == EP.packs[0].TemperatureNum - 2)
												{
													// The second-to-last sensor has a fixed MOS header
													// without a number.
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1),
														index < tempList.Count() ? tempList[index] : 0)
													);
												}
												else if (index == EP.packs[0].TemperatureNum - 1)
												{
													// The last sensor has a fixed ENV header without a
													// number.
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1),
														index < tempList.Count() ? tempList[index] : 0)
													);
												}
											}
										}
										else
										{
											// First fill: the same labelling and conversion, but
											// every temperature starts without an alarm.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
											for (int index = 0; index < EP.packs[0].TemperatureNum; index++)
											{
												// Numbered sensors use index + 1, so the labels
												// start at 1.
												if (index < EP.packs[0].TemperatureNum - 2)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1))
													);
												}
												else if (index == EP.packs[0].TemperatureNum - 2)
												{
													// The MOS label rule matches the branch above, so
													// both branches label a given index the same way.
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1))
													);
												}
												else if (index == EP.packs[0].TemperatureNum - 1)
												{
													// The environment sensor is always the last one
													// reported.
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((EP.packs[0].Temperatures[index] - 2730) * 0.1, 1))
													);
												}
											}
										}
									});
								}
								// CurrentMonitoringData points at the selected pack's entry, so
								// scalar values update at once, while the cell and temperature
								// collections may still be waiting on the dispatcher.
								BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
								// The counters are reset only after a 0x42 frame has been fully
								// accepted.
								BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
								BootStrapper.Resolve<TaskManager>().Analysed = true;
								BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

							}
							else
							{
								// Reached when PACKAnalog gave no first pack. The frame is logged
								// only when logging is enabled in SysConfig, and is always counted
								// in errIndex.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
								{
									LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
					}
					break;
				// Alarm reply: the whole decode is wrapped in try/catch, so any parse or indexing
				// exception is logged (when logging is on) and counted in errIndex instead of
				// escaping.
				case (byte)CommandList._0x44:
					{
						if (_rpack.Bytes != null)
						{
							try
							{
								PACKAlarms EP = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
								// A null first pack is handled like a failed parse. Note that this
								// case never resets the communication or TimeOutTimes counters,
								// even on success.
								if (EP == null || EP.packs[0] == null)
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
									{
										LogHelper.WriteLog("解析44命令失败,丢弃");
									}
									BootStrapper.Resolve<TaskManager>().errIndex++;
								}
								else
								{
									// The pack-voltage alarm value is copied to VAlarm unchanged.
									BmsInstance.VAlarm = EP.packs[0].PACKAllVoltage;
									//20210526  协议修改
									bool[] balanceList = BalancedStatus2Array(new byte[] { EP.packs[0].EqualisationStates1, EP.packs[0].EqualisationStates2 });
									// Cell alarms are applied only when their count equals the
									// current cell list built by 0x42; before the first 0x42, or
									// after a count change, they are skipped. The balance array
									// built from the two equalisation bytes is indexed per cell
									// and must hold at least that many entries.
									if (EP.packs[0].SingleBatteryAlarms != null)
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == EP.packs[0].SingleBatteryAlarms.Length)
										{
											for (int count = 0; count < EP.packs[0].SingleBatteryAlarms.Length; count++)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[count].Alarm = EP.packs[0].SingleBatteryAlarms[count];
												//20210526  协议修改
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[count].IsBalanced = balanceList[count];
											}
										}
									// Temperature alarms have the same equal-count requirement
									// against the list the 0x42 reply built.
									if (EP.packs[0].TemperatureAlarms != null)
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == EP.packs[0].TemperatureAlarms.Length)
										{
											for (int count = 0; count < EP.packs[0].TemperatureAlarms.Length; count++)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[count].Alarm = EP.packs[0].TemperatureAlarms[count];
											}
										}
									//告警信息和指示信息//V11
									BmsInstance.PackStates.FullyCharge = ((EP.packs[0].ProtectStates2 & 0x80) == 0x80);//充满
									// Charge, discharge, heater and system-lock states go through
									// Update methods on PackStates rather than direct property
									// assignments.
									BmsInstance.PackStates.UpdateChargeMOSState(((EP.packs[0].InstructionsStates & 0x02) == 0x02));//充电
									BmsInstance.PackStates.UpdateDisChargeMOSState(((EP.packs[0].InstructionsStates & 0x04) == 0x04));//放电
									BmsInstance.PackStates.UpdateHeaterEnable(((EP.packs[0].InstructionsStates & 0x80) == 0x80)); //加热温度
									// AC-in and limit are plain property assignments from
									// InstructionsStates bits 0x20 and 0x01.
									BmsInstance.PackStates.ACin = ((EP.packs[0].InstructionsStates & 0x20) == 0x20);//AC在位
									BmsInstance.PackStates.Limit = ((EP.packs[0].InstructionsStates & 0x01) == 0x01);//限流

									//20210526  协议修改
									BmsInstance.PackStates.UpdateSystemLockEnable(((EP.packs[0].ErrStates2 & 0x40) == 0x40));//系统锁机

									// The current-direction flags use SelectCurrent stored by the
									// last 0x42 frame, not this frame: positive means charging and
									// negative means discharging. A zero current leaves both
									// false.
									BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false);
									BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false);

									//20210526  协议修改
									BmsInstance.PackStates.UpdateLEDAlarmEnable(!((EP.packs[0].ControlStates & 0x20) == 0x20));//LED显示
									BmsInstance.PackStates.UpdateLimitEnable(!((EP.packs[0].ControlStates & 0x10) == 0x10));//限流功能
									BmsInstance.PackStates.UpdateBeepAlarmEnable(((EP.packs[0].ControlStates & 0x01) == 0x01) ? true : false);//蜂鸣器

									// Fault, protection and alarm text are stored per pack
									// (SelectPack - 1) and then mirrored into the Current*
									// properties for the selected pack.
									BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(EP.packs[0].ErrStates,EP.packs[0].ErrStates2);//故障
									// The protection text also gets InstructionsStates, which the
									// 0xA1 record parser passes the same way when that byte is
									// present.
									BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(EP.packs[0].ProtectStates1, EP.packs[0].ProtectStates2, EP.packs[0].InstructionsStates);//保护
									BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(EP.packs[0].AlarmStates1, EP.packs[0].AlarmStates2);//告警
									BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
									BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
									BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

									// DefaultStatus makes this a one-shot step: the first
									// successful 0x44 copies the inverted ControlStates bit 0x08
									// into the system config entry, and clearing the flag stops
									// later frames from overwriting a user's change.
									if (DefaultStatus)
									{
										GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((EP.packs[0].ControlStates & 0x08) == 0x08);
										DefaultStatus = false;
									}
									// Status is restored only on a successful decode; the
									// null-pack and exception paths leave it as it was.
									GlobalMaster.RestoreStatus();
								}
							}
							catch (Exception e)
							{
								// The exception text, including its stack trace, is added to the
								// log line only when logging is enabled.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
								{
									LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
					}
					break;
				// Software version reply: exactly the first 20 bytes are decoded as ASCII with
				// NULs and spaces removed. A payload shorter than 20 bytes makes GetString throw
				// out of this method.
				case (byte)CommandList._0xC1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

						// The counters above are reset before decoding, so a failing decode still
						// leaves the request marked as answered.
						string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = softWareVersion;
					}
					break;
				// BMS and pack information reply. The byte count is InfoLen halved; the first 20
				// characters form the BMS text and the rest the pack text. InfoLen 80 gives 40
				// bytes, split 20/20. InfoLen 40 gives exactly 20 bytes, so hasPackInfo stays
				// false and PACKInfo keeps its previous value.
				case (byte)CommandList._0xC2:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = _rpack.InfoLen / 2;
						byte[] bms_barr = new byte[20];
						bool hasPackInfo = false;
						int packInfoLength = len - 20;
						// Math.Max keeps the array size from going negative when fewer than 20
						// bytes are announced; the pack text itself is built from strings, not
						// this array.
						byte[] pack_barr = new byte[Math.Max(packInfoLength, 0)];
						string bmsInfo = string.Empty;
						string packInfo = string.Empty;
						for (int index = 0; index < len; index++)
						{
							if (index <= 19)
							{
								// The whole payload is decoded to ASCII on every iteration and one
								// character is taken; len must not exceed the payload length, or
								// Substring throws.
								string c = Encoding.ASCII.GetString(_rpack.Bytes).Substring(index, 1);
								bmsInfo += c;
							}
							else
							{
								hasPackInfo = true;
								if (index - 20 < packInfoLength)
								{
									string c = Encoding.ASCII.GetString(_rpack.Bytes).Substring(index, 1);
									packInfo += c;
								}
							}
						}
						// Padding NULs and spaces are removed only after both texts have been
						// assembled.
						bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
						if (hasPackInfo)
						{
							packInfo = packInfo.Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = packInfo;
						}
						BmsInstance.BMSInfo = bmsInfo;
					}
					break;
				// Software and hardware version reply. Status is restored, but the communication
				// counters are not reset here.
				case (byte)CommandList._0xC6:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							// The last 10 bytes are the hardware version and everything before
							// them is the software version. Payloads shorter than 10 bytes make
							// softWareLength negative.
							int softWareLength = _rpack.Bytes.Length - 10;
							// For a 30-byte payload, bytes 0 to 19 form the software text and
							// bytes 20 to 29 the hardware text, each with NULs and spaces removed.
							string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softWareLength).Replace("\0", "").Replace(" ", "");
							BmsInstance.PACESoftWareVersion = softWareVersion;
							string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softWareLength, 10).Replace("\0", "").Replace(" ", "");
							BmsInstance.HardwareVersion = hardwareVersion;

						}
					}
					break;
				// Stored-record reply, read one record per frame. A null payload, an empty payload
				// or any parse exception sets IsReadBoardRecords to false, which ends the reading.
				case (byte)CommandList._0xA1:
					if (_rpack.Bytes != null)
					{
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

                        // An empty payload marks the final packet of the record transfer.
                        if (_rpack.Bytes.Length == 0)//最后一包
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                // Record layout in order: six date bytes, a cell count and that
                                // many 2-byte values, a temperature count and values, then
                                // current, total voltage, remaining capacity and full capacity (2
                                // bytes each), five state bytes and an optional instruction byte.
                                // Every 2-byte value is big-endian.
                                SinglePackData singlePackData = new SinglePackData();
                                singlePackData.PackNo = 1;
                                int i = 0;
                                string datetime = "";
                                // Date parts are not zero-padded, unlike the 0xB1 reply: bytes 24,
                                // 3, 5, 9, 7, 2 give "2024-3-5 9:7:2". The year byte is an offset
                                // from 2000.
                                datetime += (_rpack.Bytes[i++] + 2000).ToString();
                                datetime += "-";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += "-";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += " ";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += ":";
                                datetime += _rpack.Bytes[i++].ToString();
                                datetime += ":";
                                datetime += _rpack.Bytes[i++].ToString();
                                singlePackData.DataTime = datetime;
                                // The row number is 1-based and taken from the count already in
                                // BoardData when this record is parsed.
                                singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                                var volCount = _rpack.Bytes[i++];
                                for (int count = 0; count < volCount; count++)
                                {
                                    // High byte first: 0x0C, 0xE4 give 3300. Cell voltages are
                                    // stored raw, without scaling.
                                    double volVal = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                                    singlePackData.SingleBMSVoltages.Add(volVal);
                                }
                                var tmpCount = _rpack.Bytes[i++];
                                for (int count = 0; count < tmpCount; count++)
                                {
                                    // Temperatures use the same offset and scale as the live 0x42
                                    // data: 0x0B, 0xBA give 3002, so (3002 - 2730) / 10.0 = 27.2.
                                    double tmpVal = ((UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730) / 10.0;
                                    singlePackData.Temperatures.Add(tmpVal);
                                }
                                // Current is signed: 0xFF, 0x38 cast to Int16 is -200, which gives
                                // -2.0. Total voltage 0xCB, 0x20 is 52000, which gives 52.0.
                                singlePackData.Current = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 100.0;
                                singlePackData.TotalVoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 1000.0;
                                // Both capacities are multiplied by 10, so raw 500 becomes 5000.
                                singlePackData.RemainingCapacity = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
                                singlePackData.FullCapacity = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
                                // SOC is remaining / full * 100, rounded to a whole number and
                                // clamped to the range 0 to 100. Remaining 5000 with full 10000
                                // gives 50.
                                double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                singlePackData.SOC = soc;
                                var protectState1 = _rpack.Bytes[i++];
                                var protectState2 = _rpack.Bytes[i++];
                                var faultState = _rpack.Bytes[i++];
                                var alarmState1 = _rpack.Bytes[i++];
                                var alarmState2 = _rpack.Bytes[i++];
                                byte instructionState = 0;
                                // The instruction byte is read only if the payload holds one more
                                // byte; otherwise 0 is passed to the protection text.
                                if (_rpack.Bytes.Count() >= i + 1)
                                    instructionState = _rpack.Bytes[i++];
                                // Max on an empty cell list throws, so a record with a cell count
                                // of zero ends in the catch below and stops the reading.
                                singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                                singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                                singlePackData.SingleVoltageDiff = (singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage);

                                // The record holds a single fault byte, so the second fault
                                // argument is 0.
                                singlePackData.ErrMsg = GetFaultStr(faultState, 0);
                                singlePackData.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                                singlePackData.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                // While columns have not been generated yet, a "GenBoardColumn"
                                // message carries this record's cell and temperature counts so
                                // that the table columns can be built.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    //这条是获取总电压串电池个数
                                    Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // Adding to BoardData and the "ScrollLast1" message run together
                                // on the UI thread, so the scroll request comes after the row is
                                // added.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    BmsInstance.BoardData.Add(singlePackData);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any error in the record layout ends the reading instead of
                                // skipping only the bad record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
					else
					{
						// A null payload also ends the record reading.
						BmsInstance.IsReadBoardRecords = false;
					}
					break;
				// Clock reply: the first six bytes give year offset, month, day, hour, minute and
				// second, zero-padded. Bytes 24, 3, 5, 9, 7, 2 give "2024-03-05 09:07:02".
				case (byte)CommandList._0xB1:
					if (_rpack.Bytes != null)
					{

						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;

						string bmsTime = string.Empty;
						bmsTime += (_rpack.Bytes[0] + 2000).ToString();
						bmsTime += "-";
						bmsTime += _rpack.Bytes[1].ToString("D2");
						bmsTime += "-";
						bmsTime += _rpack.Bytes[2].ToString("D2");
						bmsTime += " ";
						bmsTime += _rpack.Bytes[3].ToString("D2");
						bmsTime += ":";
						bmsTime += _rpack.Bytes[4].ToString("D2");
						bmsTime += ":";
						bmsTime += _rpack.Bytes[5].ToString("D2");
						BmsInstance.BMSTime = bmsTime;
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				// Write acknowledgement. The error flash runs on a nonzero result code, and the
				// status always advances to the Writing label. Steps follow the write order, not
				// the command order: D0 1, D2 2, D6 3, D4 4, D8 5, DA 6, E2 7, AE 8, DC 9, DE 10,
				// E4 11, B5 12, A8 13, E0 14, and E6 finishes.
				case (byte)CommandList._0xD0:
					if (_rpack.Bytes != null)
					{

						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							// The error pulse also clears ShowExecuting, and ShowErr stays true
							// for about two seconds.
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
					}
					break;
				// Read reply for the first FormCfg1 entry. The label and the fields are set even
				// when the result code is nonzero. Layout: enable byte, three big-endian values,
				// then a delay byte.
				case (byte)CommandList._0xD1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
						int len = 0;
						BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[len++] != 0;
						//电压通用
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						// Thresholds are divided by 1000 and formatted with three decimals: 0x0E,
						// 0x74 = 3700 gives "3.700".
						BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						byte value = _rpack.Bytes[len++];
						// The delay byte is multiplied by 100, so 20 gives "2000".
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((value * 100).ToString());

					}
					break;
				// Write acknowledgement for the step labelled 2 of 15.
				case (byte)CommandList._0xD2:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
					}
					break;
				// The same five-field layout as 0xD1, filling FormCfg1[1] at read step 2.
				case (byte)CommandList._0xD3:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
						int len = 0;
						// A nonzero first byte means the entry is enabled.
						BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[len++] != 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						byte value = _rpack.Bytes[len++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue((value * 100).ToString());
					}
					break;
				// Write acknowledgement for step 4 of 15.
				case (byte)CommandList._0xD4:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
					}
					break;
				// The same layout as 0xD1, filling FormCfg1[2], with the label for read step 4.
				case (byte)CommandList._0xD5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
						int len = 0;
						BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[len++] != 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						byte value = _rpack.Bytes[len++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue((value * 100).ToString());
					}
					break;
				// Write acknowledgement for step 3 of 15.
				case (byte)CommandList._0xD6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
					}
					break;
				// The same layout as 0xD1, filling FormCfg1[3], with the label for read step 3.
				case (byte)CommandList._0xD7:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
						int len = 0;
						BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[len++] != 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 1000.0, 3)).ToString("F3"));

						byte value = _rpack.Bytes[len++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue((value * 100).ToString());
					}
					break;
				// Write acknowledgement for step 5 of 15.
				case (byte)CommandList._0xD8:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
					}
					break;
				// Read step 5 fills BmsCfgs[0]. Here the two 2-byte values go to SetValue
				// unscaled, and only the delay byte is multiplied by 100.
				case (byte)CommandList._0xD9:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
						int len = 0;
						BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[len++] != 0;

						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(tmpUint16);

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(tmpUint16);

						byte value = _rpack.Bytes[len++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(value * 100);

					}
					break;
				// Write acknowledgement for step 6 of 15.
				case (byte)CommandList._0xDA:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
					}
					break;
				// Read step 6 fills BmsCfgs[2]. Its values are signed and only their magnitude is
				// stored: 0xFF, 0x38 is -200, which stores 200.
				case (byte)CommandList._0xDB:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
						int len = 0;
						BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[len++] != 0;


						Int16 tmpInt16 = (Int16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);

						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmpInt16));


						tmpInt16 = (Int16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);

						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmpInt16));

						byte value = _rpack.Bytes[len++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(value * 100);
					}
					break;
				// Write acknowledgement for step 9 of 15.
				case (byte)CommandList._0xDC:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
					}
					break;
				// Read step 9: one enable byte followed by six 2-byte temperature thresholds,
				// three for FormCfg2[0] and three for FormCfg2[2].
				case (byte)CommandList._0xDD:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
						int len = 0;
						BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[len++] != 0;
						//电芯温度
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						// Each threshold is raw / 10 rounded to two decimals minus 273, formatted
						// with two decimals: 3231 gives 323.1 - 273 = "50.10".
						BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

						////MOS温度与电芯温度一致
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;//温度
																						   //M0S温度
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						// The frame holds only one enable byte, so FormCfg2[2] takes its enable
						// state from FormCfg2[0], and this second triple fills its thresholds.
						BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

					}
					break;
				// Write acknowledgement for step 10 of 15.
				case (byte)CommandList._0xDE:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
					}
					break;
				// Read step 10: the same layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3]
				// with the same temperature conversion.
				case (byte)CommandList._0xDF:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
						int len = 0;
						BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[len++] != 0;
						//环境温度
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

						//电芯温度与环境温度一致
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;//温度
						// FormCfg2[3] takes the single enable byte of FormCfg2[1], and these three
						// values fill its thresholds.
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

					}
					break;
				// Write acknowledgement for step 7 of 15.
				case (byte)CommandList._0xE2:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
					}
					break;
				// Read step 7 has no enable byte: a signed value stored as its magnitude, then a
				// byte multiplied by 25, so 10 gives 250.
				case (byte)CommandList._0xE3:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
						int len = 0;
						Int16 tmpInt16 = (Int16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);

						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmpInt16));

						byte value = _rpack.Bytes[len++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(value * 25);
					}
					break;
				// Write acknowledgement for step 11 of 15.
				case (byte)CommandList._0xE4:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
					}
					break;
				// Read step 11 carries one byte, multiplied by 25 into the sixth BmsCfgs[2]
				// setting.
				case (byte)CommandList._0xE5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
						int len = 0;

						byte value = _rpack.Bytes[len++];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
					}
					break;
				// Write acknowledgement for step 13 of 15.
				case (byte)CommandList._0xA8:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
					}
					break;
				// Read step 13 fills the last two BmsCfgs[3] settings: the first value divided by
				// 1000 (3200 gives 3.2), the second raw.
				case (byte)CommandList._0xA0:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
						int len = 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(tmpUint16 / 1000.0);

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(tmpUint16);
					}
					break;
				// Write acknowledgement for step 12 of 15.
				case (byte)CommandList._0xB5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
					}
					break;
				// Read step 12 fills the first two BmsCfgs[3] settings with the same scaling as
				// 0xA0.
				case (byte)CommandList._0xB6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
						int len = 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(tmpUint16 / 1000.0);

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(tmpUint16);
					}
					break;
				// Write acknowledgement for step 8 of 15.
				case (byte)CommandList._0xAE:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
					}
					break;
				// Read step 8 fills BmsCfgs[1]: a value divided by 1000, a raw 2-byte value and a
				// raw single byte with no multiplier.
				case (byte)CommandList._0xAF:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
						int len = 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);

						BmsInstance.BmsCfgs[1].Configs[0].SetValue((tmpUint16 / 1000.0));

						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(tmpUint16);
						byte value = _rpack.Bytes[len++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(value);

					}
					break;
				// Write acknowledgement for step 14 of 15.
				case (byte)CommandList._0xE0:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
					}
					break;
				// Read step 14: one enable byte and three temperature thresholds for FormCfg2[4],
				// with the same conversion as 0xDD.
				case (byte)CommandList._0xE1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
						int len = 0;
						BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[len++] != 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

					}
					break;
				// Final write acknowledgement. It clears ShowExecuting directly and empties the
				// status label, which ends the progress display whatever the result code.
				case (byte)CommandList._0xE6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;

					}
					break;
				// Final read reply. The progress label is cleared before parsing. FormCfg2[6] gets
				// the enable byte and the first triple, and FormCfg2[5] shares that enable state
				// and gets the second triple.
				case (byte)CommandList._0xE7:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;
						int len = 0;
						BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[len++] != 0;

						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));

						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;//温度
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tmpUint16 / 10.0, 2) - 273).ToString("F2"));
					}
					break;
				// Three 2-byte values, each multiplied by 10 and assigned to the SetValue property
				// of SystemCfgs[5] entries; 0x01, 0xF4 = 500 gives 5000. The result code is not
				// checked, and success is always shown.
				case (byte)CommandList._0xA6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmpUint16 * 10;
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmpUint16 * 10;
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmpUint16 * 10;
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				// One raw 2-byte value for SystemCfgs[3], and success is always shown.
				case (byte)CommandList._0xED:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmpUint16;
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				// Exactly three bytes are read as CAN protocol, RS485 protocol and mode,
				// unchanged. Any other length sets all three to -1.
				case (byte)CommandList._0xEB:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;

						if (_rpack.Bytes.Length == 3)//成功
						{
							BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[len++];
							BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[len++];
							BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[len++];
						}
						else
						{
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -1;
						}

					}
					break;
				// Protocol list reply: a CAN count and that many serial bytes, then an RS485 count
				// and its serials. Bytes 02 01 05 01 03 give CAN serials 1 and 5 and RS485 serial
				// 3. Entries are appended to the existing lists.
				case (byte)CommandList._0x60:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;
						byte CANCount = _rpack.Bytes[len++];
						BmsInstance.CANProtocolNumber = CANCount;
						for (int i = 0; i < CANCount; i++)
						{
							BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[len++]));
						}
						byte RSCount = _rpack.Bytes[len++];
						BmsInstance.RS485ProtocolNumber = RSCount;
						for (int i = 0; i < RSCount; i++)
						{
							BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[len++]));
						}
					}
					break;

				// Protocol name reply. The request kept in PACKCOMMAND selects the decoding: [0]
				// == 0 means ASCII, [1] == 1 picks the RS485 list and any other value the CAN
				// list, and [2] is the expected count. Names are applied only when the reply's
				// count matches it.
				case (byte)CommandList._0x61:
					if (_rpack.Bytes != null)
					{

						GlobalMaster.RestoreStatus();
						int len = 0;
						byte Count = _rpack.Bytes[len++];
						//获取协议类型
						var isAscii = _rpack.PACKCOMMAND[0] == 0 ? true : false;
						if (Count == _rpack.PACKCOMMAND[2])
						{
							var tLists = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
							for (int i = 0; i < Count; i++)
							{
								// Each entry is a serial byte followed by a NUL-terminated name;
								// the reading stops at the NUL or at the end of the payload.
								var number = _rpack.Bytes[len++];
								string protocolName = "";
								if (isAscii)
								{
									//字符串
									while (len < _rpack.Bytes.Length)
									{
										// The ASCII names are built one byte at a time, and the
										// terminating NUL is consumed but not added.
										string c = Encoding.ASCII.GetString(_rpack.Bytes, len++, 1);
										if (c == "\0")
											break;
										protocolName += c;
									}
								}
								else
								{
									//hex字节
									List<byte> tempList = new List<byte>();

									//UTF-8   E4B8AD   GB2312   D6D0
									while (len < _rpack.Bytes.Length)
									{
										var tempByte = _rpack.Bytes[len++];
										if (tempByte == (byte)0)
											break;
										tempList.Add(tempByte);
									}

									// The encoding is chosen from the first hex digit: a first
									// byte from 0xE0 to 0xEF selects UTF-8, and anything else,
									// including an empty name, is decoded as GB2312.
									if (BitConverter.ToString(tempList.ToArray()).Replace("-", "").StartsWith("E"))
									{
										protocolName = Encoding.UTF8.GetString(tempList.ToArray());
									}
									else
									{
										protocolName = Encoding.GetEncoding("GB2312").GetString(tempList.ToArray());
									}
								}

								// The name goes to the first item with a matching serial; a serial
								// not in the list is skipped and its name discarded.
								var item = tLists.FirstOrDefault(n => n.ProtocolSerial == number);
								if (item != null)
									item.ProtocolName = protocolName;
							}
						}
					}
					break;
				// Current protocol reply: a two-byte payload gives the CAN and RS485 serials,
				// which are turned into list positions. With CAN serials [1, 5] and byte 5,
				// CanProtocol becomes 1. A serial not found leaves the previous position.
				case (byte)CommandList._0x62:
					//依次是CAN协议 485协议
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;
						if (_rpack.Bytes.Length == 2)
						{
							byte can = _rpack.Bytes[len++];
							//遍历ID
							for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
							{
								if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
									break;
								}
							}
							byte RsPro = _rpack.Bytes[len++];
							for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
							{
								if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RsPro)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = i;
									break;
								}
							}
							// Mode is set to -2 in both branches, apart from the -1 that 0xEB uses
							// for a bad length.
							BmsInstance.ProtocolSetting.Mode = -2;
						}
						else
						{
							// A payload of any other length marks both protocols as -1.
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -2;
						}
					}
					break;
				// Five 2-byte values fill SystemCfgs[8] in the order the comments give; the
				// leading count byte is read to move past it. The payload needs at least 11 bytes.
				case (byte)CommandList._0x7B:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int len = 0;

						byte chkCount = _rpack.Bytes[len++];
						// 0x10
						UInt16 tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[8].Configs[0].SetValue = tmpUint16;

						//0x11
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[8].Configs[1].SetValue = tmpUint16;

						//0x14
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[8].Configs[2].SetValue = tmpUint16;

						//0x12
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[8].Configs[3].SetValue = tmpUint16;

						//0x13
						tmpUint16 = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.SystemCfgs[8].Configs[4].SetValue = tmpUint16;
					}
					break;

				// MCU status reply. Only communication and Analysed are reset. A nonzero result
				// code flashes the error and returns before any byte is read.
				case (byte)CommandList._0x80:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() => {
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						}
						int len = 0;
						// Byte 0 gives the clock source (0 is external, anything else internal),
						// and byte 1 the MCU state (0 is normal, anything else abnormal). Both are
						// stored as localized text.
						BmsInstance.MCUFreqClockType = _rpack.Bytes[len++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
						BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[len++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
						// The operating time is a big-endian 2-byte value and is stored as plain
						// decimal text.
						UInt16 operatingTime = (UInt16)((_rpack.Bytes[len++] << 8) + _rpack.Bytes[len++]);
						BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;

				// A frame with result code zero is checked only when it has more than 25 bytes and
				// starts with 0xE5. Its first 25 bytes are compared with the fixed table to choose
				// the success or the error flash, and every other frame only restores status.
				case (byte)CommandList._0xFF:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						//开启
						if (_rpack.num == 0)
						{
							if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
							{
								var cmData = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
								if (_rpack.Bytes.Take(25).SequenceEqual(cmData))
								{
									//成功
									Task.Factory.StartNew(() => {
										BmsInstance.ShowSuccess = true;
										Thread.Sleep(1000);
										BmsInstance.ShowSuccess = false;
									});
								}
								else
								{
									//失败
									Task.Factory.StartNew(() => {
										BmsInstance.ShowErr = true;
										Thread.Sleep(2000);
										BmsInstance.ShowErr = false;
									});
								}
							}
						}
					}
					break;
				// Any command byte without its own case: a nonzero result code restores status and
				// flashes the error, and zero resets the pack counters and flashes success. A null
				// payload does nothing.
				default:
					if (_rpack.Bytes != null)
					{
						if (_rpack.num != 0)
						{
							GlobalMaster.RestoreStatus();
							Task.Factory.StartNew(() => {
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
							BootStrapper.Resolve<TaskManager>().Analysed = true;
							BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
							Task.Factory.StartNew(() => {
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
						}
					}
					break;
			}
		}

		/// <summary>
		/// Command codes of the replies AnalyseData decodes, each member named by its value.
		/// </summary>
		public enum CommandList : byte
		{
			/// <summary>
			/// The switch casts these members to byte; a value added here without its own case
			/// falls to the default branch.
			/// </summary>
			_0x00 = 0x00,
			_0x42 = 0x42,
			_0x44 = 0x44,
			_0x60 = 0x60,
			_0x61 = 0x61,
			_0x62 = 0x62,
			_0x63 = 0x63,
			_0x7B = 0x7B,
			_0x80 = 0x80,
			_0x90 = 0x90,
			_0xA0 = 0xA0,
			_0xA1 = 0xA1,
			_0xA6 = 0xA6,
			_0xA8 = 0xA8,
			_0xAE = 0xAE,
			_0xAF = 0xAF,
			_0xB1 = 0xB1,
			_0xB5 = 0xB5,
			_0xB6 = 0xB6,
			_0xC1 = 0xC1,
			_0xC2 = 0xC2,
			_0xC6 = 0xC6,
			_0xD0 = 0xD0,
			_0xD1 = 0xD1,
			_0xD2 = 0xD2,
			_0xD3 = 0xD3,
			_0xD4 = 0xD4,
			_0xD5 = 0xD5,
			_0xD6 = 0xD6,
			_0xD7 = 0xD7,
			_0xD8 = 0xD8,
			_0xD9 = 0xD9,
			_0xDA = 0xDA,
			_0xDB = 0xDB,
			_0xDC = 0xDC,
			_0xDD = 0xDD,
			_0xDE = 0xDE,
			_0xDF = 0xDF,
			_0xE0 = 0xE0,
			_0xE1 = 0xE1,
			_0xE2 = 0xE2,
			_0xE3 = 0xE3,
			_0xE4 = 0xE4,
			_0xE5 = 0xE5,
			_0xE6 = 0xE6,
			_0xE7 = 0xE7,
			_0xEB = 0xEB,
			_0xED = 0xED,
			_0xFF = 0xFF
		}
	}
}
