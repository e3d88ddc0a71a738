/*
 * Decodes each reply frame from the RS-232 link by its command byte and writes the results into
 * the shared BmsInstance model, its per-pack monitoring collections and its configuration entries.
 * Most branches first call GlobalMaster.RestoreStatus, then read the payload with a running index,
 * taking two-byte values high byte first and scaling them into display numbers or strings.
 * Observable collections are rebuilt on the UI thread through DispatcherHelper, while scalar
 * properties are set on the calling thread, and short status flags are raised and cleared from
 * background tasks. The 0x42 reply rebuilds the cell and temperature lists; the 0x44 reply
 * overlays alarm and balance states onto those lists only when the counts match, so it relies on
 * an earlier 0x42. Parameter read and write replies show a step out of fifteen in ReadStatu, and
 * 0x42 and 0x44 frames that fail to decode are counted in TaskManager.errIndex.
 */
using System;
using System.Linq;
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
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class TALREBEX_232_RENNOLIA_V13:RS232Protocal
	{
		/// <summary>
		/// Entry point for one received frame. The branches use cmd to choose a decoder, Bytes as
		/// the payload, and num as a result code where zero means success for most read and write
		/// replies. The 0x61 branch also reads PACKCOMMAND. Only the 0x44, 0xA1, 0x64 and 0x66
		/// branches catch exceptions, so an index past the end of a payload in any other branch
		/// escapes to the caller.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte cmd = _rpack.cmd;
			switch (cmd)
			{
				case 0x63:
					// A num of 9 raises an error notice. Notice is a UI element, so it is shown
					// through CheckBeginInvokeOnUI. Any other num value flashes the success flag
					// instead.
					if (_rpack.num == 9)
					{
						GlobalMaster.RestoreStatus();
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"),
								ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3D,
								MessageBoxIcon.Error);
						});
					}
					else
					{
						GlobalMaster.RestoreStatus();
						// The flag is set, a thread-pool thread sleeps one second, and the flag is
						// cleared. Later branches use the same pattern for ShowErr and ShowUnSup,
						// with a two-second sleep.
						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							System.Threading.Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				case 0x00://获取协议版本号
					// The payload must be at least 20 bytes. It is decoded as ASCII and all NUL
					// characters and spaces are removed. A shorter payload leaves OldProtocol
					// unchanged and skips RestoreStatus.
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
						GlobalMaster.RestoreStatus();
						BmsInstance.OldProtocol =
							System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "")
								.Replace(" ", "");
					}

					break;
				case 0x90://获取串口数量

					if (_rpack.Bytes != null)
					{
						// The first payload byte is passed to InitPACKS, so an empty array throws
						// here. The communication counter and the timeout counter are reset for
						// the entry keyed by SerialConnectViewModel.SelectPack, and Analysed is
						// set to true.
						BmsInstance.InitPACKS(_rpack.Bytes[0]);
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					}

					break;
				case 0x42://相关的模拟量值
					if (_rpack.Bytes != null)
					{
						// PACKAnalog decodes the payload using adr and InfoLen. Only packs[0] is
						// used below.
						PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (analog != null && analog.packs[0] != null)
						{
							double allVoltage = 0;
							BmsInstance.CurrentAdr = _rpack.adr;
							// The cell values are summed for a consistency check against the pack
							// total. The sum must fall between 80% and 120% of PackAllVoltage. For
							// example, a total of 52000 accepts sums from 41600 to 62400.
							foreach (var d in analog.packs[0].SingleBatteryVoltages)
							{
								allVoltage += d;
							}

							//异常处理，总电压与单体电压不一致则丢弃
							if (allVoltage < analog.packs[0].PackAllVoltage * 0.8 ||
							    allVoltage > analog.packs[0].PackAllVoltage * 1.2)
							{
								// This path runs when the cell sum is out of range. The frame is
								// dropped before any MonitoringData field is touched. errIndex
								// counts it, a log line is written only when SysConfig.Log is set,
								// and RestoreStatus is not called.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log==true)
								{
									//如果开启了日志，那么打印日志
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");	
								}

								BootStrapper.Resolve<TaskManager>().errIndex += 1;
								return;
							}
							// SelectPack is used as a 1-based position, so entry SelectPack-1 is
							// updated, and a SelectPack of 0 would index -1. The raw total is
							// divided by 1000 and the current by 100. For example, 52340 becomes
							// 52.34 and -1250 becomes -12.5.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
								analog.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
								analog.packs[0].PackCurrent / 100.0;
							// SOH, SOC, cycle count and both capacities are copied without
							// scaling. The independent voltage and current use the same divisors
							// as the pack values.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
								analog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
								analog.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
								analog.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
								analog.packs[0].IndependentCurrent / 100.0;
							// Cell data is processed only when the frame reports at least one
							// cell. Otherwise the existing cell list and the min/max fields keep
							// their previous values.
							if (analog.packs[0].BatteryNum > 0)
							{
								// SingleBatteries is an observable collection bound to the UI, so
								// the rebuild is queued to the UI thread. It may run after the
								// statements below have already completed.
								DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									// Before the list is cleared, each cell's Alarm and IsBalanced
									// values are saved. Those values are written by the 0x44
									// branch, so a new voltage reading does not erase alarm marks
									// before the next alarm frame arrives.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count >
									    0)
									{
										var alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
										var balanceds = new System.Collections.ObjectModel.ObservableCollection<bool>();
										foreach (var t in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
											.SingleBatteries)
										{
											alarms.Add(t.Alarm);
											balanceds.Add(t.IsBalanced);
										}

										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
											.Clear();
										// Saved states are reapplied by position only when the new
										// BatteryNum is no larger than the saved count. With 16
										// saved cells and 16 new cells, all states are kept. With
										// 16 saved and 17 new, every cell gets NORMAL and false.
										// SingleBatteryVoltages must hold at least BatteryNum
										// entries.
										for (int i = 0; i < analog.packs[0].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
												.SingleBatteries.Add(new  SingleBatteryVoltage(i + 1,
													analog.packs[0].SingleBatteryVoltages[i],
													(analog.packs[0].BatteryNum <= alarms.Count)?alarms[i]:PACKData.AlarmEnum.NORMAL,
													(analog.packs[0].BatteryNum <= balanceds.Count)?balanceds[i]:false,
													false));
										}
									}
									else
									{
										// This is the first fill for the pack, when there are no
										// earlier states to carry over. It uses the constructor
										// that takes only the number and the voltage.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < analog.packs[0].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
												.SingleBatteries.Add(new  SingleBatteryVoltage(i + 1,
													analog.packs[0].SingleBatteryVoltages[i]
												));
										}
									}
								});

								// Max and Min come from the decoded array on this thread, not from
								// the collection being rebuilt, so they are current even while the
								// UI update is pending.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
									analog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
									analog.packs[0].SingleBatteryVoltages.Min();
								// Array.IndexOf returns the first match, so a tie reports the
								// lowest cell. Adding 1 gives 1-based cell numbers. For example,
								// [3301, 3320, 3320] gives a maximum of 3320 at cell 2 and a
								// minimum of 3301 at cell 1.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
									Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
											.MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
									Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
											.MinSingleBatteryVoltage) + 1;
								// The difference is computed in raw cell units. With the example
								// above it is 3320 - 3301 = 19.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}

							// The temperature list is rebuilt in the same way as the cell list: on
							// the UI thread, and only when the frame reports at least one sensor.
							if (analog.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									// Saved alarm states are reapplied by position. Unlike the
									// cell list, each entry checks i < alarms.Count on its own, so
									// a longer new list keeps the states of its first entries.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										var alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
										foreach (var t in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
											.Temperatures)
										{
											alarms.Add(t.Alarm);
										}

										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
										{
											// The last two entries are labelled MOS and ENV, and
											// the earlier entries are numbered from 1. With 6
											// sensors the labels are TemperatureHeader1 to 4, then
											// MOS, then ENV. With 1 sensor, the only entry gets
											// the ENV label. Each value is (raw - 2730) × 0.1
											// rounded to one decimal, so 2981 becomes 25.1.
											if (i < analog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
														(i < alarms.Count())?alarms[i]:PACKData.AlarmEnum.NORMAL));
											}
											else if (i == analog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
														(i < alarms.Count())?alarms[i]:PACKData.AlarmEnum.NORMAL));
											}
											else if (i == analog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
														(i < alarms.Count())?alarms[i]:PACKData.AlarmEnum.NORMAL));
											}
										}
									}
									else
									{
										// This is the first fill for the pack. It has the same
										// labelling and conversion as above, but no alarm states.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
										{
											if (i < analog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
											}
											else if (i == analog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
											}
											else if (i == analog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
													.Temperatures.Add(new TemperatureInfo(
														ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
														Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
											}
										}
									}
								});
							}

							// CurrentMonitoringData points at the same element that was just
							// updated. Its collection rebuilds may still be waiting on the UI
							// thread.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
						else
						{
							// PACKAnalog produced no packs[0]. The frame is counted in errIndex,
							// and nothing is updated.
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								//如果开启了日志，那么打印日志
								LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");	
							}

							BootStrapper.Resolve<TaskManager>().errIndex += 1;
						}
					}

					break;
				case 0x44://相关的告警值
					if (null != _rpack.Bytes)
					{
						try
						{
							// The whole alarm decode runs inside a try block. Any exception,
							// including an index that does not exist in a monitoring list, is
							// logged when logging is on, counted in errIndex, and leaves the
							// remaining fields unset.
							PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
							if (null != alarms && alarms.packs[0] != null)
							{
								BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
								// The two equalisation bytes are turned into a bool array by
								// BalancedStatus2Array. The loop below reads it by cell position,
								// so it must have at least as many entries as there are cells.
								bool[] b = BalancedStatus2Array(new byte[]
								{
									alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2
								});
								// Cell alarms are applied only when their count equals the current
								// SingleBatteries count. That collection is filled by the 0x42 UI
								// rebuild, so an alarm frame that arrives before any analog frame,
								// or while the cell count is changing, skips the cells.
								if (alarms.packs[0].SingleBatteryAlarms != null &&
								    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
								    alarms.packs[0].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
											.Alarm = alarms.packs[0].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
												.IsBalanced
											= b[i];
									}
								}

								// Temperature alarms follow the same count rule against the
								// Temperatures collection.
								if (alarms.packs[0].TemperatureAlarms != null &&
								    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
								    alarms.packs[0].TemperatureAlarms.Length)
								{
									for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
											alarms.packs[0].TemperatureAlarms[i];
									}
								}

								// Each flag is a single bit. Bit 0x80 of ProtectStates2 marks full
								// charge. In InstructionsStates, 0x02 is the charge MOS, 0x04 the
								// discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. For
								// example, InstructionsStates 0x06 turns both MOS flags on and all
								// the others off.
								BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);
								BmsInstance.PackStates.UpdateChargeMOSState(
									((alarms.packs[0].InstructionsStates & (byte) 0x02) == 0x02));
								BmsInstance.PackStates.UpdateDisChargeMOSState(
									((alarms.packs[0].InstructionsStates & (byte) 0x04) == 0x04));
								BmsInstance.PackStates.UpdateHeaterEnable(
									((alarms.packs[0].InstructionsStates & (byte) 0x80) == 0x80));
								BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & (byte) 0x20) ==
								                               (byte) 0x20);
								BmsInstance.PackStates.Limit =
									((alarms.packs[0].InstructionsStates & (byte) 0x01) == (byte) 0x01);
								// The system lock state comes from bit 0x40 of ErrStates2, not
								// from InstructionsStates.
								BmsInstance.PackStates.UpdateSystemLockEnable(
									((alarms.packs[0].ErrStates2 & (byte) 0x40) == (byte) 0x40));
								// Charge and discharge are judged by the sign of the current
								// stored by the last 0x42 frame. A current of exactly zero sets
								// both flags to false.
								BmsInstance.PackStates.NomalChargeCurrent =
									(BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
								BmsInstance.PackStates.NomalDisChargeCurrent =
									(BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);

								// In ControlStates, bits 0x20 and 0x10 are inverted, so a clear
								// bit means enabled, while bit 0x01 is read directly. For example,
								// ControlStates 0x21 gives LED alarm off, limit on and beep on.
								BmsInstance.PackStates.UpdateLEDAlarmEnable(
									((alarms.packs[0].ControlStates & 0x20) != (byte) 0x20));
								BmsInstance.PackStates.UpdateLimitEnable(
									((alarms.packs[0].ControlStates & 0x10) != (byte) 0x10));
								BmsInstance.PackStates.UpdateBeepAlarmEnable(
									((alarms.packs[0].ControlStates & 0x01) == (byte) 0x01));
								//故障
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
									GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
								//保护
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
									GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2,
										alarms.packs[0].InstructionsStates);
								//警示
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
									GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

								// The fault, protection and warning strings built by GetFaultStr,
								// GetProtectStr and GetAlarmStr are stored per pack at
								// SelectPack-1. They are then copied into the Current properties
								// for the selected pack.
								BmsInstance.CurrentMalfunctionState =
									BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState =
									BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState =
									BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

								// This runs once. While DefaultStatus is true, the next decoded
								// alarm frame copies the inverted 0x08 bit of ControlStates into
								// the named system config entry and clears the flag. Later frames
								// leave that entry alone.
								if (DefaultStatus == true)
								{
									GlobalMaster.GetSystemConfig("0x99_0809").BValue =
										((alarms.packs[0].ControlStates & 0x08) != (byte) 0x08);
									DefaultStatus = false;
								}

								// RestoreStatus is reached only when packs[0] was decoded.
								GlobalMaster.RestoreStatus();
							}
							else
							{
								// PACKAlarms produced no packs[0]. The frame is counted in
								// errIndex without changing any state.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
								{
									//如果开启了日志，那么打印日志
									LogHelper.WriteLog("解析44命令失败,丢弃");	
								}

								BootStrapper.Resolve<TaskManager>().errIndex++;
							 }
						}
						catch (Exception ex)
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								//如果开启了日志，那么打印日志
								LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);	
							}

							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}

					break;
				case 0xC1://获取软件版本号
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// Exactly 20 bytes are read from offset 0. A shorter payload makes
						// GetString throw, and there is no catch here.
						string str = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "")
							.Replace(" ", "");
						BmsInstance.SoftWareVersion = str;
					}

					break;
				case 0xC2://获取BMS版本号，获取PACK版本号

					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// InfoLen is halved and capped at the payload length. The first 20
						// characters form the BMS text and the rest form the PACK text. For
						// example, InfoLen 80 with a 40-byte payload gives 40: characters 0 to 19
						// are BMS and 20 to 39 are PACK. InfoLen 30 gives only 15 BMS characters
						// and no PACK text.
						int infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
						byte[] bmsInfoBytes = new byte[20]; //BMS
						bool hasPackInfo = false;
						int packInfoLength = infoLength - 20;
						byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)]; //PACK
						string bmsInfo = string.Empty;
						string packInfo = string.Empty;
						// ASCII decoding yields one character per byte, so Substring(i, 1) picks
						// the character for byte i. The payload is decoded again on every pass.
						for (int i = 0; i < infoLength; i++)
						{
							if (i <= 19)
							{
								string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								bmsInfo += character;
							}
							else
							{
								hasPackInfo = true;
								if (i - 20 < packInfoLength)
								{
									string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
									packInfo += character;
								}
							}
						}

						bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
						// PACKInfo is replaced only when there are more than 20 characters, so a
						// shorter reply keeps the previous PACK text. BMSInfo is always replaced.
						if (hasPackInfo)
						{
							packInfo = packInfo.Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = packInfo;
						}

						BmsInstance.BMSInfo = bmsInfo;

					}

					break;
				case 0xC6://获取PACE软件版本号和硬件版本号
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// The last 10 bytes hold the hardware version and everything before them
						// holds the software version. A 30-byte payload splits 20 and 10. Fewer
						// than 10 bytes gives a negative count, and GetString throws.
						int len = _rpack.Bytes.Length - 10;
						string PACESoftWareVersion =
							(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len) ?? "")
							.Replace("\0", "")
							.Replace(" ", "");
						BmsInstance.PACESoftWareVersion = PACESoftWareVersion;
						string hardVersion =
							(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, 10) ?? "")
							.Replace("\0", "")
							.Replace(" ", "");
						BmsInstance.HardwareVersion = hardVersion;

					}

					break;
				case 0xA1://返回板端历史数据
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// An empty payload marks the end of the board records, so reading stops. A
						// null payload also stops reading, through the else branch below.
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;
						}
						else
						{
							try
							{
								byte[] bytes = _rpack.Bytes;

								SinglePackData data = new SinglePackData();
								data.PackNo = 1;

								//解析时间
								int idx = 0;
								//年月日，时:秒:分
								string hex = String.Empty;
								// The six header bytes are joined as "Y-M-D h:m:s". The first byte
								// has 2000 added, and unlike the 0xB1 time, no part is
								// zero-padded. Each idx++ hands the next byte to the next part in
								// order.
								hex += (bytes[idx++] + 2000).ToString();
								hex += "-";
								hex += bytes[idx++].ToString();
								hex += "-";
								hex += bytes[idx++].ToString();
								hex += " ";
								hex += bytes[idx++].ToString();
								hex += ":";
								hex += bytes[idx++].ToString();
								hex += ":";
								hex += bytes[idx++].ToString();

								data.DataTime = hex;

								//记录条数
								data.Index = BmsInstance.BoardData.Count() + 1;

								//解析单体电压
								int singleVoltNum = bytes[idx++];

								// A cell count byte comes first, then two bytes per cell. C#
								// evaluates operands left to right, so the first idx++ is the high
								// byte. For example, 0x0C then 0xE4 gives 3300. Cell values are
								// stored unscaled.
								for (int i = 0; i < singleVoltNum; i++)
								{
									data.SingleBMSVoltages.Add((double) ((bytes[idx++] << 8) + bytes[idx++]));
								}

								//解析温度
								int TempNum = bytes[idx++];

								// A count byte is followed by two bytes per sensor, converted as
								// (raw - 2730) / 10 without rounding. A raw value of 2980 gives
								// 25.0.
								for (int i = 0; i < TempNum; i++)
								{
									var temp = (((bytes[idx++] << 8) + bytes[idx++]) - 2730) / 10.0;
									data.Temperatures.Add(temp);
								}


								//解析电流
								data.Current = (((short) ((bytes[idx++] << 8) + bytes[idx++]))) / 100.0;

								//总电压
								data.TotalVoltage = (ushort) ((bytes[idx++] << 8) + bytes[idx++]) / 1000.0;

								//剩余Ah
								data.RemainingCapacity = (ushort) ((bytes[idx++] << 8) + bytes[idx++]) * 10;

								//满充Ah
								data.FullCapacity = (ushort) ((bytes[idx++] << 8) + bytes[idx++]) * 10;

								//解析SOC
								double temSoc = Math.Round((data.RemainingCapacity / (double) data.FullCapacity) * 100.0, 0);

								// The fields read above, in order, are: signed current ÷ 100 (FF
								// 38 → -200 → -2.00), unsigned total ÷ 1000, then remaining and
								// full capacity × 10. SOC is remaining ÷ full × 100, rounded, then
								// clamped to 0 to 100, so 4500 ÷ 9000 gives 50. A full capacity of
								// 0 gives infinity, which is clamped to 100, or NaN for 0 ÷ 0,
								// which neither check changes.
								if (temSoc > 100)
								{
									temSoc = 100;
								}
								if (temSoc < 0)
								{
									temSoc = 0;
								}
								data.SOC = temSoc;

								// Five status bytes always follow. The instruction byte is read
								// only if the payload still has a byte left; otherwise it stays 0.
								byte protectState1 = bytes[idx++];

								byte protectState2 = bytes[idx++];

								byte faultState = bytes[idx++];

								byte alarmState1 = bytes[idx++];

								byte alarmState2 = bytes[idx++];
								byte instructionState = byte.MinValue;
								if (bytes.Count() >= idx + 1)
								{
									instructionState = bytes[idx++];
								}

								// With zero cells, Max and Min throw InvalidOperationException.
								// The catch below turns that, or any read past the end of the
								// payload, into IsReadBoardRecords = false. The fault text is
								// built with 0 as its second byte.
								data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
								data.SingleMinVoltage = data.SingleBMSVoltages.Min();
								data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
								data.ErrMsg = GetFaultStr(faultState, 0);
								data.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
								data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

								// While isGenedSaveRecordsCloumn is false, each record sends the
								// cell and temperature counts so the history columns can be built.
								// This message is sent before the record is queued for the UI.
								if (!BmsInstance.isGenedSaveRecordsCloumn)
								{
									//如果尚未创建好历史记录的DataTable的话则进行创建
									Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(),data.Temperatures.Count()), "GenBoardColumn");
								}
								
								// The record is added and the scroll message is sent on the UI
								// thread, because BoardData is bound there.
								DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									BmsInstance.BoardData.Add(data);
									Messenger.Default.Send(new object(), "ScrollLast1");
								});
							}
							catch (Exception e)
							{
								// Any decode failure drops this record and stops further reading
								// of board records.
								BmsInstance.IsReadBoardRecords = false;
							}
						}
					}
					else
					{
						BmsInstance.IsReadBoardRecords = false;
					}

					break;
				case 0xB1://读板端时间
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bytes = _rpack.Bytes;
						string hex = String.Empty;
						//年月日，时:秒:分
						hex += (bytes[0] + 2000).ToString();
						hex += "-";
						// The payload needs at least six bytes; a shorter one throws, with no
						// catch here. The parts after the year use D2, so a byte of 5 becomes
						// "05". The year is the first byte plus 2000.
						hex += bytes[1].ToString("D2");
						hex += "-";
						hex += bytes[2].ToString("D2");
						hex += " ";
						hex += bytes[3].ToString("D2");
						hex += ":";
						hex += bytes[4].ToString("D2");
						hex += ":";
						hex += bytes[5].ToString("D2");
						BmsInstance.BMSTime = hex;
						
						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							System.Threading.Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}

					break;
				case 0xD0://写入过放告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// For write acknowledgements the payload content is ignored. A nonzero num
						// flashes the error flag, and ReadStatu shows the step either way. The
						// fifteen steps go in this order: D0/D1, D2/D3, D6/D7, D4/D5, D8/D9,
						// DA/DB, E2/E3, AE/AF, DC/DD, DE/DF, E4/E5, B5/B6, A8/A0, E0/E1, and
						// finally E6/E7.
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xD1://读取过放告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// The read layout is one enable byte, three two-byte values divided by
						// 1000 and shown with three decimals, and a delay byte multiplied by 100.
						// For example, 0x0C 0xE4 shows "3.300" and a delay of 5 shows "500".
						// Parsing goes on even when num is nonzero, and a payload under 8 bytes
						// throws.
						BmsInstance.FormCfg1[0].IsEnable = bdata[index++] == 0 ? false : true; //使能
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[0]
							.SetWarnningValue((Math.Round(temWarnningVal / 1000.0, 3)).ToString("F3"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(temProtectVal / 1000.0, 3)).ToString("F3"));

						var temProtectRecoveryVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[0]
							.SetProtectionRecoveryValue((Math.Round(temProtectRecoveryVal / 1000.0, 3)).ToString("F3"));

						var delaytime = bdata[index++];
						BmsInstance.FormCfg1[0].SetProtectionDelayValue(
							((int) delaytime * 100).ToString());
					}

					break;
				case 0xD2://写入过压告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xD3://读取过压告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This uses the same 8-byte layout and scaling as 0xD1, written to
						// FormCfg1[1].
						BmsInstance.FormCfg1[1].IsEnable = bdata[index++] == 0 ? false : true; //使能
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[1]
							.SetWarnningValue((Math.Round(temWarnningVal / 1000.0, 3)).ToString("F3"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(temProtectVal / 1000.0, 3)).ToString("F3"));

						var temProtectRecoveryVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[1]
							.SetProtectionRecoveryValue((Math.Round(temProtectRecoveryVal / 1000.0, 3)).ToString("F3"));

						var temProtectTimeVal = bdata[index++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue(
							((int) temProtectTimeVal * 100).ToString());
					}

					break;
				case 0xD4://写入过流告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xD5://读取过流告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This uses the same layout, written to FormCfg1[2]. The step text says
						// 4/15 because this pair comes after the 0xD6/0xD7 pair in the step order.
						BmsInstance.FormCfg1[2].IsEnable = bdata[index++] == 0 ? false : true; //使能
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(temWarnningVal / 1000.0, 3)).ToString("F3"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(temProtectVal / 1000.0, 3)).ToString("F3"));

						var temProtectRecoveryVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[2]
							.SetProtectionRecoveryValue((Math.Round(temProtectRecoveryVal / 1000.0, 3)).ToString("F3"));
						var temProtectTimeVal = bdata[index++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue(
							((int) temProtectTimeVal * 100).ToString());
					}

					break;
				case 0xD6://写入充电器输入告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xD7://读取充电器输入告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This uses the same layout, written to FormCfg1[3], at step 3 of the
						// sequence.
						BmsInstance.FormCfg1[3].IsEnable = bdata[index++] == 0 ? false : true;

						var temWranningVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(temWranningVal / 1000.0, 3)).ToString("F3"));
						var temProtectVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(temProtectVal / 1000.0, 3)).ToString("F3"));
						var temProtectRecoveryVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(
							(Math.Round(temProtectRecoveryVal / 1000.0, 3)).ToString("F3"));
						var temProtectionTimeVal = bdata[index++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue(
							((int) temProtectionTimeVal * 100).ToString());
					}

					break;
				case 0xD8://写入SOC告警值
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xD9: //读取SOC告警值
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// The layout is an enable byte, two two-byte values and a delay byte,
						// written to BmsCfgs[0]. The two values are passed unscaled, unlike the
						// FormCfg1 reads; only the delay is multiplied by 100.
						BmsInstance.BmsCfgs[0].IsEnable = bdata[index++] == 0 ? false : true;
						var preStartVoltage = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(preStartVoltage);
						var batFullVoltage = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(batFullVoltage);
						var delayTime = bdata[index++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(((int) delayTime * 100));
					}

					break;
				case 0xDA://写入充电电流配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xDB: //读取充电电流配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						BmsInstance.BmsCfgs[2].IsEnable = bdata[index++] == 0 ? false : true;
						// The values are read as signed 16-bit numbers and stored as magnitudes,
						// so FF 9C → -100 → 100. Bytes 80 00 give short.MinValue, for which
						// Math.Abs throws OverflowException.
						var chargeCurrent = (Int16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(chargeCurrent));
						var chargeEndCurrent = (Int16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(chargeEndCurrent));
						var chargeDelayTime = bdata[index++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(((int) chargeDelayTime * 100));
					}

					break;
				case 0xDC://写入SOC异常、数据异常，压差倍率配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xDD://读取SOC异常、数据异常，压差倍率配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						BmsInstance.FormCfg2[0].IsEnable = bdata[index++] == 0 ? false : true;
						// Each value is divided by 10, rounded to two decimals, reduced by 273,
						// and shown as F2. A raw value of 2980 gives "25.00", and a raw 0 gives
						// "-273.00".
						var temWarnningVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[0]
							.SetWarnningValue(((Math.Round(temWarnningVal / 10.0, 2) - 273)).ToString("F2"));

						var temProtectVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[0]
							.SetProtectValue((Math.Round(temProtectVal / 10.0, 2) - 273).ToString("F2"));

						var temProtectRecoverVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[0]
							.SetProtectionRecoveryValue(
								(Math.Round(temProtectRecoverVal / 10.0, 2) - 273).ToString("F2"));

						// A second group of three values follows with no enable byte of its own.
						// It reuses the first group's enable state, so the payload is 1 + 6 × 2 =
						// 13 bytes.
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
						var temWarningVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[2]
							.SetWarnningValue(((Math.Round(temWarningVal / 10.0, 2) - 273)).ToString("F2"));

						var temProtectionVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[2]
							.SetProtectValue((Math.Round(temProtectionVal / 10.0, 2) - 273).ToString("F2"));

						var temProtectionRecoverVal = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[2]
							.SetProtectionRecoveryValue(
								(Math.Round(temProtectionRecoverVal / 10.0, 2) - 273).ToString("F2"));
					}

					break;
				case 0xDE://写入绝对温差告警值
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xDF: //读取绝对温差告警值
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This uses the same 13-byte layout and conversion as 0xDD, written to
						// FormCfg2[1] and then FormCfg2[3].
						BmsInstance.FormCfg2[1].IsEnable = bdata[index++] == 0 ? false : true;
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[1]
							.SetWarnningValue(((Math.Round(temWarnningVal / 10.0, 2) - 273)).ToString("F2"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[1]
							.SetProtectValue((Math.Round(temProtectVal / 10.0, 2) - 273).ToString("F2"));

						var temProtectRecoverVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[1]
							.SetProtectionRecoveryValue(
								(Math.Round(temProtectRecoverVal / 10.0, 2) - 273).ToString("F2"));

						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
						var temWarningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[3]
							.SetWarnningValue(((Math.Round(temWarningVal / 10.0, 2) - 273)).ToString("F2"));

						var temProtectionVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[3]
							.SetProtectValue((Math.Round(temProtectionVal / 10.0, 2) - 273).ToString("F2"));

						var temProtectionRecoverVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[3]
							.SetProtectionRecoveryValue(
								(Math.Round(temProtectionRecoverVal / 10.0, 2) - 273).ToString("F2"));
					}

					break;
				case 0xE2: //写入系统锁定配置
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xE3://读取系统锁定配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// There is no enable byte here. The signed current is stored as its
						// magnitude, and the delay byte is multiplied by 25, so 4 becomes 100.
						var lockCurrent = (Int16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(lockCurrent));
						var lockDelayTime = bdata[index++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(((int) lockDelayTime * 25));
					}

					break;
				case 0xE4: //写入过放锁定配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xE5: //读取过放锁定配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Only the first byte is read, multiplied by 25 and written to the sixth
						// entry of BmsCfgs[2].
						var lockDelayTime = bdata[index];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(((int) lockDelayTime * 25));
					}

					break;

				case 0xA8://应急启动（两个修改，开始升级，进入升级模式，放电）
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xA0://读取应急启动
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu =
							ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// The first value is divided by 1000 and the second is stored raw. Both go
						// to BmsCfgs[3], entries 2 and 3.
						var pressEnergycurrent = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(pressEnergycurrent / 1000.0);

						var pressEnergyTime = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(pressEnergyTime);
					}

					break;
				case 0xB5: //写入BMS地址配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xB6: //读取BMS地址配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This is the same two-value layout as 0xA0, written to BmsCfgs[3] entries
						// 0 and 1.
						var adrWarn = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(adrWarn / 1000.0);

						var adrDelay = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(adrDelay);
					}

					break;
				case 0xAE://写入预充电电容配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
				case 0xAF://读取预充电电容配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Only the first value is divided by 1000. The second value and the delay
						// byte are stored raw; unlike 0xD9, the delay is not multiplied by 100.
						var preStartVoltage = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[1].Configs[0].SetValue(preStartVoltage / 1000.0);
						var batFullVoltage = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(batFullVoltage);
						var delayTime = bdata[index++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(delayTime);
					}

					break;
				case 0xE0:
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						// This is the write acknowledgement at step 14. It pairs with the 0xE1
						// read below.
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
					}

					break;
				case 0xE1://读取电池包暴涨参数
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// The layout is an enable byte and three temperature-style values, with no
						// second group. Values are converted as in 0xDD and written to
						// FormCfg2[4].
						BmsInstance.FormCfg2[4].IsEnable = (bdata[index++] == 0 ? false : true);
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[4]
							.SetWarnningValue((Math.Round((temWarnningVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[4]
							.SetProtectValue((Math.Round((temProtectVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectRecoverVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[4]
							.SetProtectionRecoveryValue((Math.Round((temProtectRecoverVal / 10.0), 2) - 273).ToString("F2"));
					}

					break;
				case 0xE6://写入电池包待机参数
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						// This is the last write step. ShowExecuting is cleared at once and
						// ReadStatu is emptied, which ends the progress display.
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = String.Empty;
					}

					break;
				case 0xE7://读取电池包待机参数
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = string.Empty;
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// This is the last read step, with two groups sharing one enable byte as
						// in 0xDD. The first group goes to FormCfg2[6]; FormCfg2[5] copies its
						// enable state and takes the second group.
						BmsInstance.FormCfg2[6].IsEnable = (bdata[index++] == 0 ? false : true);
						var temWarnningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[6]
							.SetWarnningValue((Math.Round((temWarnningVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[6]
							.SetProtectValue((Math.Round((temProtectVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectRecoverVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[6]
							.SetProtectionRecoveryValue((Math.Round((temProtectRecoverVal / 10.0), 2) - 273)
								.ToString("F2"));

						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						var temWarningVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[5]
							.SetWarnningValue((Math.Round((temWarningVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectionVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[5]
							.SetProtectValue((Math.Round((temProtectionVal / 10.0), 2) - 273).ToString("F2"));

						var temProtectionRecoverVal = (UInt16) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.FormCfg2[5]
							.SetProtectionRecoveryValue((Math.Round((temProtectionRecoverVal / 10.0), 2) - 273)
								.ToString("F2"));
					}

					break;
				case 0xA6: //获取BMS故障清除配置
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Three two-byte counts are each multiplied by 10 and assigned to the
						// SetValue property of SystemCfgs[5]. num is not checked, and success is
						// always flashed.
						var preVolCount = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = (preVolCount * 10);
						var totalVolCount = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = (totalVolCount * 10);
						var acinVolCount = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = (acinVolCount * 10);
						
						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							System.Threading.Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}

					break;
				case 0xED://单体过压故障清除次数
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// One two-byte count is stored unscaled, followed by a success flash.
						var singleVolCount = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = (singleVolCount);
						
						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							System.Threading.Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				case 0xEB://升级C文件方式
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Exactly three bytes give the CAN protocol, the RS485 protocol and the
						// mode. Any other length sets all three to -1.
						if (bdata.Length == 3)
						{
							BmsInstance.ProtocolSetting.CanProtocol = bdata[index++];
							BmsInstance.ProtocolSetting.RS485Protocol = bdata[index++];
							BmsInstance.ProtocolSetting.Mode = bdata[index++];
						}
						else
						{
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -1;
						}
					}

					break;
				case 0x60://通讯协议列表
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Each part is a count byte followed by that many protocol serials, first
						// CAN and then RS485. The loops stop at the end of the payload, so a short
						// payload adds fewer items than the stored count. Items are appended; this
						// branch does not clear the lists.
						byte can_num = index < bdata.Length ? bdata[index++] : (byte) 0;
						this.BmsInstance.CANProtocolNumber = can_num;
						for (int p_i = 0; p_i < can_num && index < bdata.Length; p_i++)
						{
							this.BmsInstance.CANProtocolList.Add(new ProtocolItem(bdata[index++]));
						}

						byte rs485_num = index < bdata.Length ? bdata[index++] : (byte) 0;
						this.BmsInstance.RS485ProtocolNumber = rs485_num;
						for (int p_i = 0; p_i < rs485_num && index < bdata.Length; p_i++)
						{
							this.BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bdata[index++]));
						}
					}

					break;
				case 0x61: //通讯协议列表详情
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						var count = index < bdata.Length ? bdata[index++] : (byte) 0;
						// PACKCOMMAND decides how the reply is read. Byte 0 equal to 0 selects
						// ASCII names, and byte 1 equal to 1 selects the RS485 list (any other
						// value selects CAN). The reply is used only when its first payload byte
						// equals byte 2.
						var isRS485 = (_rpack.PACKCOMMAND[0] == 0x00);

						if (count == _rpack.PACKCOMMAND[2])
						{
							var tempProtocolList = ((_rpack.PACKCOMMAND[1] == 0x01)
								? this.BmsInstance.RS485ProtocolList
								: this.BmsInstance.CANProtocolList);
							// Each entry is a serial byte followed by a name that ends at a zero
							// byte or at the end of the payload.
							for (int p_i = 0; p_i < count && index < bdata.Length; p_i++)
							{
								var protocolNumber = bdata[index++];
								string Define = "";
								if (isRS485)
								{
									while (index < bdata.Length)
									{
										string c = System.Text.Encoding.ASCII.GetString(bdata, index++, 1);
										if (c == "\0")
										{
											break;
										}

										Define += c;
									}
								}
								else
								{
									var hexBytes = new System.Collections.Generic.List<byte>();
									while (index < bdata.Length)
									{
										byte c = bdata[index++];
										if (c == 0)
										{
											break;
										}

										hexBytes.Add(c);
									}

									// If the hex form of the name starts with "E", the first byte
									// is in 0xE0 to 0xEF and the name is decoded as UTF-8;
									// otherwise GB2312 is used. An empty name goes to GB2312 and
									// becomes an empty string.
									if (BitConverter.ToString(hexBytes.ToArray()).Replace("-", "").StartsWith("E"))
									{
										Define = System.Text.Encoding.UTF8.GetString(hexBytes.ToArray());
									}
									else
									{
										Define = System.Text.Encoding.GetEncoding("GB2312").GetString(hexBytes.ToArray());
									}
								}

								// The name is matched to the first list item with the same
								// ProtocolSerial. Serials not already added by a 0x60 reply are
								// ignored.
								var item = tempProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
								if (item != null)
								{
									item.ProtocolName = Define;
								}
							}
						}
					}

					break;
				case 0x62: //当前通讯协议
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// Two bytes give the current CAN serial and RS485 serial. Each is turned
						// into its position in the matching list, and an unmatched serial leaves
						// the previous position in place. Mode becomes -2 in both branches, while
						// a wrong length sets both protocols to -1.
						if (bdata.Length == 2)
						{
							var canNo = bdata[index++];
							for (int p_i = 0; p_i < this.BmsInstance.CANProtocolList.Count(); p_i++)
							{
								if (this.BmsInstance.CANProtocolList[p_i].ProtocolSerial == canNo)
								{
									this.BmsInstance.ProtocolSetting.CanProtocol = p_i;
									break;
								}
							}

							var RS485No = bdata[index++];
							for (int p_i = 0; p_i < this.BmsInstance.RS485ProtocolList.Count(); p_i++)
							{
								if (this.BmsInstance.RS485ProtocolList[p_i].ProtocolSerial == RS485No)
								{
									this.BmsInstance.ProtocolSetting.RS485Protocol = p_i;
									break;
								}
							}

							this.BmsInstance.ProtocolSetting.Mode = -2;
						}
						else
						{
							this.BmsInstance.ProtocolSetting.CanProtocol = -1;
							this.BmsInstance.ProtocolSetting.RS485Protocol = -1;
							this.BmsInstance.ProtocolSetting.Mode = -2;
						}
					}

					break;

				case 0x64: //设备首页扫描
					if (null != _rpack.Bytes)
					{
						// Like 0x90, this branch resets the communication counter and sets
						// Analysed. It does not call RestoreStatus.
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							byte[] bData = _rpack.Bytes;
							int index = 0;
							try
							{
								// A first byte of 0x01 means data follows, 0x00 flashes the
								// unsupported flag, and any other value flashes the error flag.
								// The else-if reads bData[0], which is the same byte.
								if (bData[index++] == 0x01)
								{
									byte status = bData[index++];
									switch (status)
									{
										// Status values 0 to 4 map to resource strings. Any other
										// value is shown as the literal "Unknown".
										case 0:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("Offline");
											break;
										case 1:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
											break;
										case 2:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("Connecting");
											break;
										case 3:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("Online");
											break;
										case 4:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("Unbound");
											break;
										default:
											BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
											break;
									}

									// The six bytes are shown as twelve uppercase hex digits with
									// no separators.
									byte[] macData = new byte[6];
									Array.Copy(_rpack.Bytes, index, macData, 0, 6);

									string mac = BitConverter.ToString(macData).Replace("-", "");
									BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
									index += 6;

									// The fields come in this order: SSID, BLE name, one RSSI byte
									// shown as unsigned decimal, hardware version, software
									// version. Each text field has a length byte in front, and the
									// index moves past it. Reading past the end throws and is
									// caught below as an error flash.
									byte ssidLen = bData[index++];
									string ssid =
										(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLen) ?? "")
										.Replace("\0", "").Trim();
									BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
									index += ssidLen;

									byte bleLen = bData[index++];
									string ble =
										(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, bleLen) ?? "")
										.Replace("\0", "").Trim();
									BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ble;
									index += bleLen;
									byte rssi = bData[index++];
									BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
									byte hardLen = bData[index++];
									string hardVer =
										(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, hardLen) ??
										 "").Replace("\0", "").Trim();
									BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = hardVer;
									index += hardLen;
									byte softLen = bData[index++];
									string softVer =
										(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, softLen) ?? "")
										.Replace("\0", "").Replace(" ", "");
									BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = softVer;
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowSuccess = true;
										System.Threading.Thread.Sleep(1000);
										BmsInstance.ShowSuccess = false;
									});
								}
								else if (bData[0] == 0x00)
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowUnSup = true;
										System.Threading.Thread.Sleep(2000);
										BmsInstance.ShowUnSup = false;
									});
								}
								else
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowErr = true;
										System.Threading.Thread.Sleep(2000);
										BmsInstance.ShowErr = false;
									});
								}
							}
							catch (Exception)
							{
								System.Threading.Tasks.Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowErr = true;
									System.Threading.Thread.Sleep(2000);
									BmsInstance.ShowErr = false;
								});
							}
						}
					}

					break;
				case 0x66://蓝牙列表扫描
					if (null != _rpack.Bytes)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							// The payload holds one name with a length byte in front. It is
							// written to SystemCfgs[9] with NUL characters and spaces removed.
							byte[] bData = _rpack.Bytes;
							int index = 0;
							try
							{
								if (bData[index++] == 0x01)
								{
									byte ssidLen = bData[index++];
									string ble =
										(System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLen) ?? "")
										.Replace("\0", "").Replace(" ", "");

									BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ble;
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowSuccess = true;
										System.Threading.Thread.Sleep(1000);
										BmsInstance.ShowSuccess = false;
									});
								}
								else if (bData[0] == 0x00)
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowUnSup = true;
										System.Threading.Thread.Sleep(2000);
										BmsInstance.ShowUnSup = false;
									});
								}
								else
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowErr = true;
										System.Threading.Thread.Sleep(2000);
										BmsInstance.ShowErr = false;
									});
								}
							}
							catch (Exception)
							{
								System.Threading.Tasks.Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowErr = true;
									System.Threading.Thread.Sleep(2000);
									BmsInstance.ShowErr = false;
								});
							}
						}
					}

					break;
				case 0x67: //模块通讯异常首次发生时间
					if (null != _rpack.Bytes)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							byte[] bData = _rpack.Bytes;
							// Byte 5 is the status: 0 means data, 1 unsupported, anything else an
							// error. Bytes 3 and 4 form a big-endian module id, and byte 8 holds
							// the value. There is no catch here, so a payload shorter than 9 bytes
							// throws out of AnalyseData.
							if (bData[5] == 0x00)
							{
								switch ((bData[3] << 8) + bData[4])
								{
									case 0x0F04: //蓝牙
										// A nonzero byte 8 is shown as a number with the suffix "
										// dbm*(-1)", so 65 becomes "65 dbm*(-1)". A zero shows the
										// BlueToothName text followed by HasErr and flashes the
										// error flag. Id 0x0F04 writes to SystemCfgs[10].
										if (bData[8] > 0)
										{
											BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
												bData[8] + " dbm*(-1)";
											System.Threading.Tasks.Task.Factory.StartNew(() =>
											{
												BmsInstance.ShowSuccess = true;
												System.Threading.Thread.Sleep(1000);
												BmsInstance.ShowSuccess = false;
											});
										}
										else
										{
											BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("BlueToothName") +
												ResourceManager.Current.GetStringResourceByKey("HasErr");
											System.Threading.Tasks.Task.Factory.StartNew(() =>
											{
												BmsInstance.ShowErr = true;
												System.Threading.Thread.Sleep(2000);
												BmsInstance.ShowErr = false;
											});
										}

										break;
									case 0x0F05:
										// This is the same rule for id 0x0F05, written to
										// SystemCfgs[11] using the SSID resource text. Any other
										// id flashes the error flag.
										if (bData[8] > 0)
										{
											BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
												bData[8] + " dbm*(-1)";
											System.Threading.Tasks.Task.Factory.StartNew(() =>
											{
												BmsInstance.ShowSuccess = true;
												System.Threading.Thread.Sleep(1000);
												BmsInstance.ShowSuccess = false;
											});
										}
										else
										{
											BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
												ResourceManager.Current.GetStringResourceByKey("SSID") +
												ResourceManager.Current.GetStringResourceByKey("HasErr");
											System.Threading.Tasks.Task.Factory.StartNew(() =>
											{
												BmsInstance.ShowErr = true;
												System.Threading.Thread.Sleep(2000);
												BmsInstance.ShowErr = false;
											});
										}

										break;
									default:
										System.Threading.Tasks.Task.Factory.StartNew(() =>
										{
											BmsInstance.ShowErr = true;
											System.Threading.Thread.Sleep(2000);
											BmsInstance.ShowErr = false;
										});
										break;
								}
							}
							else if (bData[5] == 0x01)
							{
								System.Threading.Tasks.Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowUnSup = true;
									System.Threading.Thread.Sleep(2000);
									BmsInstance.ShowUnSup = false;
								});
							}
							else
							{
								System.Threading.Tasks.Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowErr = true;
									System.Threading.Thread.Sleep(2000);
									BmsInstance.ShowErr = false;
								});
							}
						}
					}

					break;
				case 0x7B://累计时间呗
					if (null != _rpack.Bytes)
					{
						GlobalMaster.RestoreStatus();
						byte[] bdata = _rpack.Bytes;
						int index = 0;
						// The first byte is skipped. Five two-byte values follow, each stored
						// unscaled into SystemCfgs[12] in order.
						index += 1; //保留 时间单位
						var _switchTime = (ushort) ((bdata[index++] << 8) + bdata[index++]); //开关电时间
						BmsInstance.SystemCfgs[12].Configs[0].SetValue = _switchTime;
						var _chargeTime = (ushort) ((bdata[index++] << 8) + bdata[index++]); //充电时间
						BmsInstance.SystemCfgs[12].Configs[1].SetValue = _chargeTime;
						var _dischargeTime = (ushort) ((bdata[index++] << 8) + bdata[index++]); //放电时间
						BmsInstance.SystemCfgs[12].Configs[2].SetValue = _dischargeTime;
						var _sleepTime = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[12].Configs[3].SetValue = _sleepTime;
						var _wakeTime = (ushort) ((bdata[index++] << 8) + bdata[index++]);
						BmsInstance.SystemCfgs[12].Configs[4].SetValue = _wakeTime;

					}

					break;
				case 0x80:
					if (null != _rpack.Bytes)
					{
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						if (_rpack.num != 0)
						{
							System.Threading.Tasks.Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								System.Threading.Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							byte[] bData = _rpack.Bytes;
							int index = 0;
							// A byte 0 of 0 shows "external" and any other value "internal". Byte
							// 1 gives normal or abnormal. Bytes 2 and 3 give the operating time as
							// a decimal string. There is no catch here, so a payload under 4 bytes
							// throws.
							BmsInstance.MCUFreqClockType = bData[index++] == 0
								? ResourceManager.Current.GetStringResourceByKey("external")
								: ResourceManager.Current.GetStringResourceByKey("internal");

							BmsInstance.AbnormalStatusOfMCU = bData[index++] == 0
								? ResourceManager.Current.GetStringResourceByKey("normal")
								: ResourceManager.Current.GetStringResourceByKey("abnormal");

							ushort operatingTime = (ushort) ((bData[index++] << 8) + bData[index++]);
							BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
						if (_rpack.num == 0)
						{
							byte[] bytes = _rpack.Bytes;
							// A result is shown only when num is 0, the payload is longer than 25
							// bytes and the first byte is 0xE5. Its first 25 bytes are then
							// compared with the fixed table: a match flashes success and anything
							// else flashes error. Frames that fail the outer checks show nothing,
							// although RestoreStatus has already run.
							if (bytes.Length > 25 && bytes[0] == 0xE5)
							{
								byte[] enarr = new byte[]
								{
									229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231,
									154, 132, 229, 128, 188, 230, 152, 175, 58
								};
								if (bytes.Take(25).SequenceEqual(enarr))
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
									{
										BmsInstance.ShowSuccess = true;
										System.Threading.Thread.Sleep(1000);
										BmsInstance.ShowSuccess = false;
									});
								}
								else
								{
									System.Threading.Tasks.Task.Factory.StartNew(() =>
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
						// For any other command, num 0 flashes success for one second and any
						// other value flashes error for two seconds. A null payload does nothing,
						// not even RestoreStatus.
						if (_rpack.num != 0)
						{
							GlobalMaster.RestoreStatus();
							System.Threading.Tasks.Task.Factory.StartNew(() =>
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
