/*
 * Decodes one reply frame from a battery management unit on the serial link and copies its values
 * into the shared BmsInstance model, one switch branch per command byte. AnalyseData receives a
 * RecivePack that has already been split into command, status number, address and payload bytes,
 * and reads payload fields in order with a running index, most as two-byte big-endian numbers.
 * Many branches mark the pending request as answered in TaskManager by resetting the selected
 * pack's communication counter and timeout count and setting Analysed; rejected frames raise
 * errIndex instead. Changes to bound collections are sent to the UI thread with DispatcherHelper,
 * while scalar properties are set on the calling thread. Short status banners are shown by
 * pool-thread tasks that turn ShowSuccess or ShowErr on, sleep and turn it off, and the parameter
 * read and write replies report their step as "(k/14)" in ReadStatu until 0xE6 or 0xE7 clear it.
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

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using UnitsNet;



namespace LorlaTec.Protocols._232Protocol
{
	/// <summary>
	/// PACE_232_XY_V11
	/// </summary>
	public partial class TALREBEX_232_XY_V11 : RS232Protocal
	{
		/// <summary>
		/// 解析接收数据
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			// The command byte picks the decoder. Most cases only check that the payload is not
			// null before indexing into it, so they rely on the reply carrying the full layout for
			// that command; only the 0x44 and 0xA1 branches catch exceptions, so a short payload
			// in another branch throws out of AnalyseData.
			switch (_rpack.cmd)
			{
				// For 0x63 the status number decides the outcome: the value 9 shows a warning
				// notice built from two resource lookups, and any other value shows the success
				// banner. GlobalMaster.RestoreStatus is called on both paths.
				case 0x63:
					if (_rpack.num == 9)
					{
						GlobalMaster.RestoreStatus();
						// Notice.Show has to run on the dispatcher thread, so it is queued with
						// CheckBeginInvokeOnUI instead of being called from the serial thread that
						// delivered the frame.
						DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning); });
					}
					else
					{
						GlobalMaster.RestoreStatus();
						// The banner pattern used throughout: a pool-thread task sets ShowSuccess,
						// blocks for 1000 ms and clears it, so AnalyseData returns at once without
						// waiting for the banner to end.
						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;

				// For 0x00 a payload of fewer than 20 bytes is ignored. Otherwise the whole
				// payload is read as ASCII with NUL characters and spaces removed, so "V1.0\0\0 "
				// becomes "V1.0". This branch does not reset the TaskManager counters.
				case 0x00:
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
					{
						GlobalMaster.RestoreStatus();
						BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
					}
					break;

				// For 0x90 the first payload byte is handed to InitPACKS, which sets up the
				// per-pack model. The three counter lines that follow are the same acknowledgement
				// used by most later cases.
				case 0x90:
					if (_rpack.Bytes != null)
					{
						BmsInstance.InitPACKS(_rpack.Bytes[0]);
						// The acknowledgement indexes TaskManager's arrays with
						// SerialConnectViewModel.SelectPack, whereas monitoring data below is
						// indexed with BmsInstance.SelectPack - 1. Setting communication to
						// byte.MinValue (0), Analysed to true and TimeOutTimes to 0 marks the
						// selected pack's request as answered.
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
					}
					break;

				case 0x42:
					#region 模拟量

					// 0x42 carries live analog values. The frame is checked for plausibility
					// before any MonitoringData field is written, so a rejected frame leaves the
					// previous readings on screen.
					if (_rpack.Bytes != null)
					{
						// PACKAnalog splits the payload using the address and InfoLen; only the
						// first pack it produces, packs[0], is used here.
						var analogs = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (analogs != null && analogs.packs[0] != null)
						{
							double num = 0;
							// CurrentAdr is updated before the plausibility check, so it changes
							// even when the frame is discarded a few lines below.
							BmsInstance.CurrentAdr = _rpack.adr;
							// The cell voltages are summed so that the total can be compared with
							// the pack voltage the unit reports.
							foreach (var item in analogs.packs[0].SingleBatteryVoltages)
							{
								num += item;
							}
							// The sum must lie within 80 % to 120 % of PackAllVoltage. For
							// example, with PackAllVoltage 52000 the bounds are 41600 and 62400;
							// sixteen cells of 3300 give 52800 and pass, while a corrupted frame
							// whose cells add up to 30000 fails.
							if (num < analogs.packs[0].PackAllVoltage * 0.8 || num > analogs.packs[0].PackAllVoltage * 1.2)
							{
								if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								// On rejection errIndex goes up by one and break leaves the case
								// before the acknowledgement lines at the end, so TaskManager
								// still treats the request as unanswered.
								BootStrapper.Resolve<TaskManager>().errIndex += 1;
								break;
							}

							// MonitoringData is indexed with SelectPack - 1, so SelectPack counts
							// from 1. Raw integers are scaled here: voltage divided by 1000 turns
							// 52800 into 52.8, and current divided by 100 turns -1250 into -12.5.
							// SOH, SOC, cycles and capacities are copied unscaled.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogs.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogs.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogs.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogs.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogs.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogs.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogs.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogs.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogs.packs[0].IndependentCurrent / 100.0;

							// The cell list, the extremes and the voltage difference are only
							// refreshed when the frame reports at least one cell. With BatteryNum
							// 0 they keep their previous values.
							if (analogs.packs[0].BatteryNum > 0)
							{
								// SingleBatteries is a bound ObservableCollection, so it is
								// rebuilt on the UI thread. The rebuild is queued, so the max, min
								// and index lines below run on this thread before or while the
								// list is replaced, because they read the decoded array and not
								// the list.
								DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									// When a list already exists, each cell's Alarm and IsBalanced
									// flags are saved first so that the rebuild, which only
									// supplies voltages, keeps the states last set by a 0x44
									// reply.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
										ObservableCollection<bool> balances = new ObservableCollection<bool>();
										foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
										{
											alarms.Add(item.Alarm);
											balances.Add(item.IsBalanced);
										}

										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < analogs.packs[0].BatteryNum; i++)
										{
											// Saved flags are reused only if the new cell count is
											// no larger than the old one. For example, 16 old
											// cells and 16 or 8 new cells keep their flags by
											// position, while 20 new cells against 16 saved ones
											// reset every alarm to 0 and every balance flag to
											// false.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i], analogs.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analogs.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < analogs.packs[0].BatteryNum; i++)
										{
											// With no previous list, cells are numbered from 1 and
											// use the two-argument constructor, so alarm and
											// balance take that constructor's defaults.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i]));
										}
									}
								});

								// Max and Min scan the whole decoded voltage array, not just the
								// first BatteryNum entries.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogs.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogs.packs[0].SingleBatteryVoltages.Min();

								// Array.IndexOf returns the first match, and + 1 turns it into a
								// cell number counted from 1. For voltages [3300, 3350, 3350] the
								// maximum is cell 2, and ties always resolve to the lowest cell.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

								// The difference stays in the raw units of the cell array (for
								// example 3350 - 3300 = 50), unlike AllVoltage, which was divided
								// by 1000.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}

							// Temperatures follow the same rebuild-on-UI-thread pattern: the last
							// two probe entries become the MOS and environment readings, and the
							// others are numbered probes.
							if (analogs.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									// Existing temperature alarms are saved by position. The check
									// i < alarms.Count gives 0 to any probe beyond the old list,
									// so a longer new list does not index past the saved alarms.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											alarms.Add(item.Alarm);
										}

										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

										for (int i = 0; i < analogs.packs[0].TemperatureNum; i++)
										{
											// Each raw value has 2730 subtracted and is scaled by
											// 0.1, then rounded to one decimal: 2981 becomes 25.1.
											// With TemperatureNum 6, indices 0 to 3 are labelled
											// probe 1 to 4, index 4 is MOS and index 5 is
											// environment. With TemperatureNum 1, the single entry
											// is labelled environment.
											if (i < analogs.packs[0].TemperatureNum - 2)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0)); //单体温度
											else if (i == analogs.packs[0].TemperatureNum - 2)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));  //MOS功率管温度
											else if (i == analogs.packs[0].TemperatureNum - 1)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0)); //环境温度
										}
									}
									else
									{
										// The first fill uses the constructor without an alarm
										// argument, with the same labels and conversion as above.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

										for (int i = 0; i < analogs.packs[0].TemperatureNum; i++)
										{
											if (i < analogs.packs[0].TemperatureNum - 2)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1))); //单体温度
											else if (i == analogs.packs[0].TemperatureNum - 2)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));  //MOS功率管温度
											else if (i == analogs.packs[0].TemperatureNum - 1)
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1))); //环境温度
										}
									}
								});
							}

							// The selected pack's data is published as current and the request is
							// acknowledged only after all fields above have been written, so a
							// rejected frame never reaches this point.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
							BootStrapper.Resolve<TaskManager>().Analysed = true;
							BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						}
						else
						{
							// Reached when PACKAnalog yields no first pack. The frame is logged
							// only if logging is enabled in SysConfig, and it always counts toward
							// errIndex.
							if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
								LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
							BootStrapper.Resolve<TaskManager>().errIndex += 1;
						}
					}

					#endregion 模拟量

					break;

				// 0x44 carries alarm, protection, balance and control bits. Any exception while
				// parsing or applying it is logged and counted in errIndex instead of leaving
				// AnalyseData.
				case 0x44:
					if (_rpack.Bytes != null)
					{
						try
						{
							var alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
							if (alarm != null && alarm.packs[0] != null)
							{
								// VAlarm receives the pack-level voltage alarm as it was decoded,
								// without translation.
								BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
								// BalancedStatus2Array turns the two equalisation bytes into an
								// array that is indexed by cell number in the loop below.
								var equalisationStates = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
								// Per-cell alarms are applied only when the alarm array has
								// exactly as many entries as the current cell list. A 0x44 reply
								// handled before a 0x42 rebuild has reached the UI, or one with a
								// different cell count, leaves the per-cell states untouched.
								if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equalisationStates[i];
									}
								}

								// Temperature alarms use the same exact-count rule against the
								// current Temperatures list.
								if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
								{
									for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
									}
								}

								// Status flags are single-bit tests: bit 0x80 of ProtectStates2
								// means fully charged. In InstructionsStates, 0x02 is the charge
								// MOS, 0x04 the discharge MOS, 0x80 the heater, 0x20 AC input and
								// 0x01 the limit flag. InstructionsStates 0x06, for example, turns
								// on both MOS states and nothing else.
								BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
								BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
								BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
								BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);

								BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
								BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
								// The charge and discharge direction comes from the sign of
								// SelectCurrent stored by the last 0x42 reply, not from this
								// frame. A current of exactly 0 sets both flags to false.
								BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
								BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

								// In ControlStates the LED alarm (0x20) and limit (0x10) bits are
								// inverted, so a set bit means disabled, while a set bit 0x01
								// means the beep alarm is enabled.
								BmsInstance.PackStates.UpdateLEDAlarmEnable((alarm.packs[0].ControlStates & 0x20) != 0x20);
								BmsInstance.PackStates.UpdateLimitEnable((alarm.packs[0].ControlStates & 0x10) != 0x10);
								BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

								// Fault, protection and warning text is built from the raw state
								// bytes, stored in the per-pack arrays at SelectPack - 1, and then
								// copied to the Current properties the view shows.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

								// DefaultStatus makes this a one-time update: the first decoded
								// 0x44 after DefaultStatus is set copies the inverted 0x08 bit of
								// ControlStates into system config "0x99_0809", and later frames
								// leave that config alone until DefaultStatus is set again.
								if (DefaultStatus)
								{
									GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarm.packs[0].ControlStates & 0x08) != 0x08;
									DefaultStatus = false;
								}

								// RestoreStatus is called only after a successfully decoded frame.
								// This branch does not touch the TaskManager counters.
								GlobalMaster.RestoreStatus();
							}
							else
							{
								// Reached when PACKAlarms yields no first pack; the frame is
								// logged if logging is enabled and counted in errIndex.
								if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
									LogHelper.WriteLog("解析44命令失败,丢弃");
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
						catch (Exception ex)
						{
							// Any parsing or indexing exception is logged together with the
							// exception text and counted like a rejected frame.
							if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
								LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					break;

				// 0xC1 returns the software version as text.
				case 0xC1:
					#region 软件版本
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						// The first 20 bytes are read as ASCII and NUL characters and spaces are
						// removed, so the payload must hold at least 20 bytes.
						string referto = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = referto;
					}
					#endregion
					break;

				// For 0xC6 the last 10 bytes are the hardware version and everything before them
				// is the software version. A 30-byte payload gives bytes 0 to 19 and 20 to 29, so
				// the payload needs at least 10 bytes.
				case 0xC6:
					#region 内外部软件版本、硬件版本
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						int length = _rpack.Bytes.Length - 10;
						string referto = (Encoding.ASCII.GetString(_rpack.Bytes, 0, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.PACESoftWareVersion = referto;

						referto = (Encoding.ASCII.GetString(_rpack.Bytes, length, 10) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.HardwareVersion = referto;
					}
					#endregion
					break;

				// 0xC2 splits one text reply into a BMS part and an optional PACK part.
				case 0xC2:
					#region 内外部软件生产日期及软件版本ID号、


					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						// The number of characters taken is half of InfoLen. With InfoLen 60, temp
						// is 30: characters 0 to 19 form BMSVersion and characters 20 to 29 form
						// PackVersion.
						int temp = _rpack.InfoLen / 2;
						byte[] dataTime = new byte[20];
						bool packFlag = false;

						int packLenth = temp - 20;
						// Math.Max keeps the array length at zero when the reply holds 20
						// characters or fewer, since packLenth is then zero or negative.
						byte[] packTemp = new byte[Math.Max(packLenth, 0)];
						var BMSVersion = string.Empty;
						var PackVersion = string.Empty;
						for (int i = 0; i < temp; i++)
						{
							if (i <= 19)
							{
								// Each pass decodes the whole payload as ASCII and takes the
								// single character at i, so the payload must hold at least temp
								// bytes.
								var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								BMSVersion += str;
							}
							else
							{
								// packFlag is set only when temp is above 20, so PACKInfo is
								// replaced only when the reply actually carries a PACK part.
								packFlag = true;

								if (i - 20 < packLenth)
								{
									var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
									PackVersion += str;
								}
							}
						}
						BMSVersion = BMSVersion.Replace("\0", "").Replace(" ", "");
						// BMSInfo is always replaced, but PACKInfo keeps its previous value when
						// the reply has no PACK part.
						if (packFlag)
						{
							PackVersion = PackVersion.Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = PackVersion;
						}

						BmsInstance.BMSInfo = BMSVersion;
					}

					#endregion
					break;

				// 0xA1 delivers one stored board record per frame and appends it to BoardData.
				case 0xA1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						// An empty payload is the end-of-records signal: reading stops and the
						// method returns without adding a row.
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;
							return;
						}
						try
						{
							var buffer = _rpack.Bytes;
							var data = new SinglePackData() { PackNo = 1 };
							var nIndex = 0;
							//年-月-日 时-分-秒
							var time = "";
							// The date is six bytes in order: year offset by 2000, month, day,
							// hour, minute, second. They are joined without zero padding, so a
							// month byte of 3 prints as "3".
							time += buffer[nIndex++] + 2000;
							time += "-";
							time += buffer[nIndex++];
							time += "-";
							time += buffer[nIndex++];
							time += " ";
							time += buffer[nIndex++];
							time += ":";
							time += buffer[nIndex++];
							time += ":";
							time += buffer[nIndex++];
							data.DataTime = time;
							// The row number is taken from BoardData.Count before the queued UI
							// add, so it is the position the record will take when rows are added
							// one at a time.
							data.Index = BmsInstance.BoardData.Count + 1;
							//单体数量
							{
								// A count byte comes first, followed by that many two-byte
								// big-endian cell voltages.
								var num = buffer[nIndex++];
								for (int i = 0; i < num; i++)
								{
									// The high byte is shifted left by 8 and added to the low
									// byte: 0x0C, 0xE4 gives 3300.
									data.SingleBMSVoltages.Add(Convert.ToUInt16((buffer[nIndex++] << 8) + buffer[nIndex++]));
								}
							}
							//探针数量
							{
								// The probe block has the same layout: a count byte, then two-byte
								// values.
								var num = buffer[nIndex++];
								for (int i = 0; i < num; i++)
								{
									// Each probe value has 2730 subtracted and is divided by 10:
									// 0x0B, 0xA5 is 2981, which becomes 25.1.
									var temp = (Convert.ToUInt16((buffer[nIndex++] << 8) + buffer[nIndex++]) - 2730) / 10.0;
									data.Temperatures.Add(temp);
								}
							}
							// Current is signed. Casting to Int16 turns 0xFB1E (64286) into -1250,
							// which is stored as -12.5 after dividing by 100.
							data.Current = (Int16)((buffer[nIndex++] << 8) + buffer[nIndex++]) / 100.0;
							data.TotalVoltage = Convert.ToUInt16((buffer[nIndex++] << 8) + buffer[nIndex++]) / 1000.0;
							// Both capacities are stored as the raw 16-bit value multiplied by 10.
							data.RemainingCapacity = Convert.ToUInt16((buffer[nIndex++] << 8) + buffer[nIndex++]) * 10;
							data.FullCapacity = Convert.ToUInt16((buffer[nIndex++] << 8) + buffer[nIndex++]) * 10;
							// SOC is the ratio of remaining to full capacity as a percentage,
							// rounded to a whole number and then clamped to the range 0 to 100.
							var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
							if (soc > 100.0)
							{
								soc = 100;
							}

							if (soc < 0)
							{
								soc = 0;
							}

							data.SOC = soc;
							// Five status bytes follow in fixed order: two protection bytes, two
							// alarm bytes and one fault byte.
							var protectState1 = buffer[nIndex++];
							var protectState2 = buffer[nIndex++];
							var alarmState1 = buffer[nIndex++];
							var alarmState2 = buffer[nIndex++];
							var faultState1 = buffer[nIndex++];
							byte cmdState = 0;
							// The command-state byte is optional. It is read only if at least one
							// byte remains after the fault byte, and otherwise stays 0.
							if (buffer.Count() >= nIndex + 1)
							{
								cmdState = buffer[nIndex++];
							}
							data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
							data.SingleMinVoltage = data.SingleBMSVoltages.Min();
							data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
							// Only one fault byte exists in a record, so 0 is passed as the second
							// fault byte.
							data.ErrMsg = GetFaultStr(faultState1, 0);
							data.ProtectMsg = GetProtectStr(protectState1, protectState2, cmdState);
							data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

							// Until the user has saved the column layout, each record asks the
							// view to generate columns that fit its cell and probe counts.
							if (!BmsInstance.isGenedSaveRecordsCloumn) //用户还没保存表头 动态生成表头
							{
								Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
							}

							// The record is added and the view is told to scroll to the last row
							// on the UI thread, because BoardData is bound to the view.
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								BmsInstance.BoardData.Add(data);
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
						// A null payload also stops reading and leaves the method early.
						BmsInstance.IsReadBoardRecords = false;
						return;
					}
					break;
				// 0xB1 returns the unit's clock. The same six-byte date layout as 0xA1 is used,
				// but month, day and time fields are padded to two digits with "D2", so 3 prints
				// as "03". A success banner follows.
				case 0xB1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var arry = _rpack.Bytes;
						var referto = string.Empty;
						//年-月-日 时-分-秒
						referto += arry[0] + 2000;
						referto += "-";
						referto += arry[1].ToString("D2");
						referto += "-";
						referto += arry[2].ToString("D2");
						referto += " ";
						referto += arry[3].ToString("D2");
						referto += ":";
						referto += arry[4].ToString("D2");
						referto += ":";
						referto += arry[5].ToString("D2");
						BmsInstance.BMSTime = referto;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;

				// From here on, paired commands acknowledge parameter writes and return parameter
				// reads. 0xD0 is the write acknowledgement for step 1. A non-zero status number
				// shows a 2-second error banner and clears ShowExecuting, and ReadStatu shows the
				// step out of 14.
				case 0xD0:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/14)";
					}
					break;

				// 0xD1 read for step 1 fills FormCfg1[0]. The layout is an enable byte, three
				// big-endian 16-bit thresholds (warning, protect, recovery) divided by 1000 with
				// three decimals, and a delay byte multiplied by 100. For example, 0x0E, 0x10 is
				// 3600, which gives "3.600", and a delay byte of 20 gives "2000".
				case 0xD1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg1[0].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(temp2 / 1000.0, 3)).ToString("F3"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(temp3 / 1000.0, 3)).ToString("F3"));
						var temp4 = referto[idx++];
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp4 * 100).ToString());
					}
					break;

				// 0xD2 acknowledges the step-2 write and only updates the status banner and
				// progress text.
				case 0xD2:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/14)";
					}
					break;

				// 0xD3 reads step 2 into FormCfg1[1], with the same layout and scaling as 0xD1.
				case 0xD3:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg1[1].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(temp2 / 1000.0, 3)).ToString("F3"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(temp3 / 1000.0, 3)).ToString("F3"));
						var temp4 = referto[idx++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp4 * 100).ToString());
					}
					break;

				// 0xD4 acknowledges a write and reports step 4, while 0xD6 reports step 3, so
				// progress labels follow this step numbering and not the order of the command
				// codes.
				case 0xD4:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/14)";
					}
					break;

				// 0xD5 reads step 4 into FormCfg1[2], with the same layout as 0xD1.
				case 0xD5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg1[2].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(temp2 / 1000.0, 3)).ToString("F3"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(temp3 / 1000.0, 3)).ToString("F3"));
						var temp4 = referto[idx++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp4 * 100).ToString());
					}
					break;

				// 0xD6 acknowledges the step-3 write.
				case 0xD6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/14)";
					}
					break;

				// 0xD7 reads step 3 into FormCfg1[3], with the same layout as 0xD1.
				case 0xD7:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg1[3].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(temp / 1000.0, 3)).ToString("F3"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(temp2 / 1000.0, 3)).ToString("F3"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(temp3 / 1000.0, 3)).ToString("F3"));
						var temp4 = referto[idx++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp4 * 100).ToString());
					}
					break;

				// 0x70 acknowledges the step-5 write.
				case 0x70:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/14)";
					}
					break;

				// 0x71 reads step 5 into BmsCfgs[0]. It uses 15 payload bytes: one byte, two
				// 16-bit values, eight single bytes and a final 16-bit value, filling Configs[0]
				// to Configs[11] in order.
				case 0x71:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						var temp1 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp1);
						// Only Configs[1] is scaled: the 16-bit value is divided by 10, so 0x01,
						// 0xF4 (500) becomes 50.0.
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp2 / 10.0);
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(temp3);
						var temp4 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[3].SetValue(temp4);
						var temp5 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[4].SetValue(temp5);
						var temp6 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[5].SetValue(temp6);
						var temp7 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[6].SetValue(temp7);
						var temp8 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[7].SetValue(temp8);
						var temp9 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[8].SetValue(temp9);
						var temp10 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[9].SetValue(temp10);
						var temp11 = referto[idx++];
						BmsInstance.BmsCfgs[0].Configs[10].SetValue(temp11);
						var temp12 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[0].Configs[11].SetValue(temp12);
					}
					break;

				// 0x72 acknowledges the step-6 write.
				case 0x72:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/14)";
					}
					break;

				// 0x73 reads step 6: a single byte multiplied by 100 goes into
				// BmsCfgs[2].Configs[1], so 5 becomes 500.
				case 0x73:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						var temp1 = referto[idx++];
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(temp1 * 100);
					}
					break;

				// 0xDC acknowledges the step-8 write.
				case 0xDC:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/14)";
					}
					break;

				// 0xDD reads step 8. One enable byte is followed by two groups of three 16-bit
				// temperature thresholds, the first for FormCfg2[0] and the second for
				// FormCfg2[2]. Each raw value is divided by 10 and has 273 subtracted: 2981 gives
				// 298.1 - 273 = "25.10".
				case 0xDD:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg2[0].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temp / 10.0, 2) - 273)).ToString("F2"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(temp2 / 10.0, 2) - 273)).ToString("F2"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2) - 273)).ToString("F2"));
						// The frame has only one enable byte, so FormCfg2[2] copies the enable
						// state just read for FormCfg2[0].
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

						var temp4 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(temp4 / 10.0, 2) - 273)).ToString("F2"));
						var temp5 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(temp5 / 10.0, 2) - 273)).ToString("F2"));
						var temp6 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2) - 273)).ToString("F2"));
					}
					break;

				// 0xDE acknowledges the step-9 write.
				case 0xDE:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/14)";
					}
					break;

				// 0xDF reads step 9 with the same layout as 0xDD, filling FormCfg2[1] and then
				// FormCfg2[3], which shares its enable state.
				case 0xDF:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg2[1].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(temp / 10.0, 2) - 273)).ToString("F2"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(temp2 / 10.0, 2) - 273)).ToString("F2"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2) - 273)).ToString("F2"));
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

						var temp4 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(temp4 / 10.0, 2) - 273)).ToString("F2"));
						var temp5 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(temp5 / 10.0, 2) - 273)).ToString("F2"));
						var temp6 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2) - 273)).ToString("F2"));
					}
					break;

				// 0xE2 acknowledges the step-7 write.
				case 0xE2:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/14)";
					}
					break;

				// 0xE3 reads step 7. A signed 16-bit value is stored as its absolute value, then a
				// byte multiplied by 25 is stored.
				case 0xE3:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						// The short cast makes the value signed: 0xFF, 0x38 is -200, which is
						// stored as 200 by Math.Abs.
						var temp1 = (short)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp1));
						var temp2 = referto[idx++];
						// The second field is in steps of 25, so a byte of 8 becomes 200.
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(temp2 * 25);
					}
					break;


				// 0xE4 acknowledges the step-10 write.
				case 0xE4:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/14)";
					}
					break;

				// 0xE5 reads step 10 into BmsCfgs[2].Configs[5].
				case 0xE5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						// Only the first byte is read, in steps of 25, into the short-circuit delay.
						var temp1 = referto[idx];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp1 * 25);
					}
					break;

				// 0xA8 acknowledges the step-12 write.
				case 0xA8:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/14)";
					}
					break;

				// 0xA0 reads step 12: a 16-bit value divided by 1000 goes into
				// BmsCfgs[3].Configs[2] (4200 becomes 4.2), and a raw 16-bit value goes into
				// Configs[3].
				case 0xA0:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp2);
					}
					break;

				// 0xB5 acknowledges the step-11 write.
				case 0xB5:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/14)";
					}
					break;

				// 0xB6 reads step 11 with the same two-field layout as 0xA0, but into
				// BmsCfgs[3].Configs[0] and Configs[1].
				case 0xB6:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						var temp1 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(temp1 / 1000.0);
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp2);
					}
					break;

				// 0xAE also reports step 7, the same progress label as 0xE2.
				case 0xAE:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/14)";
					}
					break;

				// 0xAF reads into BmsCfgs[1]: a 16-bit value divided by 1000, a raw 16-bit value
				// and a raw byte, five bytes in all.
				case 0xAF:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						var temp1 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[1].Configs[0].SetValue(temp1 / 1000.0);
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp2);
						var temp3 = referto[idx++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(temp3);
					}
					break;

				// 0xE0 acknowledges the step-13 write.
				case 0xE0:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/14)";
					}
					break;

				// 0xE1 reads step 13: an enable byte and three temperature thresholds for
				// FormCfg2[4], using the same minus-273 conversion as 0xDD.
				case 0xE1:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/14)";
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg2[4].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(temp / 10.0, 2) - 273)).ToString("F2"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(temp2 / 10.0, 2) - 273)).ToString("F2"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2) - 273)).ToString("F2"));
					}
					break;

				// 0xE6 ends a save sequence, so ShowExecuting is cleared at once whatever the
				// status number is, and the progress text is emptied.
				case 0xE6:
					#region //修改保存BMS配置返回
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;
					}
					#endregion
					break;

				// 0xE7 ends a read sequence. It clears ShowExecuting and the progress text, then
				// fills FormCfg2[6] and FormCfg2[5] with the two-group temperature layout used by
				// 0xDD.
				case 0xE7:
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;
						var referto = _rpack.Bytes;
						var idx = 0;
						BmsInstance.FormCfg2[6].IsEnable = referto[idx++] != 0;
						var temp = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(temp / 10.0, 2) - 273)).ToString("F2"));
						var temp2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(temp2 / 10.0, 2) - 273)).ToString("F2"));
						var temp3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2) - 273)).ToString("F2"));

						// FormCfg2[5] takes the enable state read for FormCfg2[6], because the
						// frame carries a single enable byte.
						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						var temp4 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(temp4 / 10.0, 2) - 273)).ToString("F2"));
						var temp5 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(temp5 / 10.0, 2) - 273)).ToString("F2"));
						var temp6 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2) - 273)).ToString("F2"));
					}
					break;

				// 0xA6 reads three 16-bit current settings and stores each multiplied by 10: 0x00,
				// 0x32 (50) becomes 500. Here SetValue is assigned as a member rather than called
				// as a method, unlike the BmsCfgs entries.
				case 0xA6:
					#region 读取 外部电流设置
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var referto = _rpack.Bytes;
						var idx = 0;
						var val1 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
						var val2 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
						var val3 = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					#endregion
					break;

				// 0xED stores one raw 16-bit sensitivity grade, then shows the success banner.
				case 0xED:
					#region 读取采样灵敏度设置
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var referto = _rpack.Bytes;
						var idx = 0;
						var grade = (UInt16)((referto[idx++] << 8) + referto[idx++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = grade;
						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					#endregion
					break;

				// 0xEB accepts only a 3-byte payload: CAN protocol, RS485 protocol and mode,
				// stored raw. Any other length sets all three to -1.
				case 0xEB:
					#region 读取 BMS和PACK协议
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var referto = _rpack.Bytes;
						var idx = 0;
						if (referto.Length == 3)
						{
							BmsInstance.ProtocolSetting.CanProtocol = referto[idx++];
							BmsInstance.ProtocolSetting.RS485Protocol = referto[idx++];
							BmsInstance.ProtocolSetting.Mode = referto[idx++];
						}
						else
						{
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -1;
						}
					}
					#endregion
					break;

				// 0x60 holds two count-prefixed serial lists. For example, 02 05 07 01 03 gives
				// CAN serials 5 and 7 and RS485 serial 3. Items are appended to the existing
				// lists, and nothing here clears them first.
				case 0x60:
					#region 读取 BMS和PACK协议 列表
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var referto = _rpack.Bytes;
						var idx = 0;
						var mask = referto[idx++];
						BmsInstance.CANProtocolNumber = mask;
						for (int i = 0; i < mask; i++)
						{
							BmsInstance.CANProtocolList.Add(new ProtocolItem(referto[idx++]));
						}

						var pack = referto[idx++];
						BmsInstance.RS485ProtocolNumber = pack;
						for (int i = 0; i < pack; i++)
						{
							BmsInstance.RS485ProtocolList.Add(new ProtocolItem(referto[idx++]));
						}
					}
					#endregion
					break;

				// 0x61 fills in names for protocols already listed by 0x60. The payload is a count
				// byte, then for each entry a serial byte and a NUL-terminated name.
				case 0x61:
					#region 读取 BMS和PACK协议名称
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						var referto = _rpack.Bytes;
						int index = 0;

						var num = referto[index++];
						// PACKCOMMAND holds the request's parameters: byte 0 equal to 0 means
						// ASCII names, byte 1 equal to 1 selects the RS485 list and any other
						// value selects the CAN list, and byte 2 must equal the returned count or
						// the whole reply is ignored.
						var ascii = _rpack.PACKCOMMAND[0] == 0;
						if (num == _rpack.PACKCOMMAND[2])
						{
							var array = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
							for (int i = 0; i < num; i++)
							{
								byte serial = referto[index++];
								string name = "";

								if (ascii)
								{
									// The name is read one byte at a time until a NUL or the end
									// of the payload, so the next entry's serial starts right
									// after the terminator.
									while (index < referto.Length)
									{
										var tmp = Encoding.ASCII.GetString(referto, index++, 1);
										if (tmp == "\0")
											break;
										name += tmp;
									}
								}
								else
								{
									// The name bytes are collected up to the NUL so that the
									// encoding can be chosen before decoding.
									List<byte> list = new List<byte>();
									while (index < referto.Length)
									{
										var tmp = referto[index++];
										if (tmp == 0x0)
											break;
										list.Add(tmp);
									}

									// The hex text starts with "E" only when the first byte is in
									// 0xE0 to 0xEF, which in UTF-8 opens a three-byte character.
									// Such names are decoded as UTF-8, and anything else,
									// including an empty name, as GB2312.
									if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
									{
										name = Encoding.UTF8.GetString(list.ToArray());
									}
									else
									{
										name = Encoding.GetEncoding("GB2312").GetString(list.ToArray());
									}
								}

								// Names are matched by serial. A serial not present in the list is
								// skipped, and if a serial appears twice, only its first entry
								// gets the name.
								var temp = array.FirstOrDefault(n => n.ProtocolSerial == serial);
								if (temp != null)
								{
									temp.ProtocolName = name;
								}
							}
						}
					}
					#endregion
					break;

				// 0x62 accepts exactly 2 bytes, the current CAN and RS485 serials. Each is turned
				// into its position in the matching list, and Mode is set to -2 whether or not the
				// payload has that length.
				case 0x62:
					#region 读取 BMS和PACK协议 当前协议
					if (_rpack.Bytes != null)
					{
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						var buffer = _rpack.Bytes;
						int index = 0;
						if (buffer.Length == 2)
						{
							var CANProtocol = buffer[index++];
							// If a serial is not found in the list, the previous index is kept.
							// With CAN serials [5, 7], serial 7 gives index 1.
							for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
							{
								if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANProtocol)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
									break;
								}
							}

							var pack = buffer[index++];
							for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
							{
								if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == pack)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = i;
									break;
								}
							}
							BmsInstance.ProtocolSetting.Mode = -2;
						}
						else
						{
							// A payload of any other length sets both protocol indexes to -1.
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -2;
						}
					}

					#endregion
					break;

				// 0xFF is a function-code reply. Only a status of 0 with more than 25 bytes and a
				// first byte of 0xE5 gets a banner; other 0xFF replies just restore status.
				case 0xFF:
					#region 功能码
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num == 0)
						{
							var buffer = _rpack.Bytes;
							if (buffer.Length > 25 && buffer[0] == 0xE5)
							{
								// The first 25 payload bytes must equal this fixed table exactly
								// to show success; any difference shows the 2-second error banner
								// instead.
								var compareArry = new byte[]
								{ 229,164,141,228,189,141,229,175,132,229,173,152,229,153,168,231,154,132,229,128,188,230,152,175,58 };

								if (buffer.Take(25).SequenceEqual(compareArry))
								{
									Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowSuccess = true;
										Thread.Sleep(1000);
										BmsInstance.ShowSuccess = false;
									});
								}
								else
								{
									Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowErr = true;
										Thread.Sleep(2000);
										BmsInstance.ShowErr = false;
									});
								}
								// Returning here skips the rest of the method, which has the same
								// effect as the break for this case.
								return;
							}
						}
					}
					#endregion
					break;

				// Any other command is treated as a plain acknowledgement. A non-zero status
				// restores status and shows the error banner without resetting the TaskManager
				// counters, while a status of 0 resets them and shows the success banner.
				default:
					if (_rpack.Bytes != null)
					{
						if (_rpack.num != 0)
						{
							GlobalMaster.RestoreStatus();
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = byte.MinValue;
							BootStrapper.Resolve<TaskManager>().Analysed = true;
							BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
						}
					}
					break;
			}
		}
	}
}
