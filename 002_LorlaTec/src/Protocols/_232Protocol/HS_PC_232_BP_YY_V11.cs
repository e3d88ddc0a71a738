/*
 * Decodes replies from a serial battery-management link into the shared BmsInstance model,
 * choosing a branch by the reply's command code. Most branches first reset the TaskManager's
 * per-pack communication and timeout counters, set Analysed, and then read big-endian fields from
 * the payload. The success and error flags are raised on pool threads and cleared after a sleep.
 * Live values (code 66) and alarm and state words (code 68) update the selected pack's
 * MonitoringData entry and its Current* mirrors, and collection edits are posted to the UI thread.
 * A fifteen-step parameter exchange reports each acknowledged write or decoded read in ReadStatu,
 * and codes 100 and 98 fill the two extra system pages that GenSystemSettingPack adds.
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
using Panuon.UI.Silver;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace LorlaTec.Protocols._232Protocol;
public partial class HS_PC_232_BP_YY_V11 : RS232Protocal
{
	/// <summary>
	/// 系统设定页：焊点检测（SystemCfgs[8]）与标定值（[9]）两页，同 HS_PC_232_BP_YY_V11_FFFF。
	/// </summary>
	public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
	{
		// The base pages are built first and then passed through WithSoldershtsPages. Cases 100
		// and 98 in AnalyseData write into SystemCfgs[8] and SystemCfgs[9], so they rely on this
		// wrapper having added those pages.
		return WithSoldershtsPages(base.GenSystemSettingPack());
	}

	/// <summary>
	/// Handles one received frame. A null Bytes means there is no payload, and nearly every branch
	/// then does nothing. num works as a result code: zero leads to success handling and any other
	/// value to the error flash. Most branches index MonitoringData by BmsInstance.SelectPack - 1,
	/// so that value is 1-based.
	/// </summary>
	public override void AnalyseData(RecivePack _rpack)
	{
		// The log texts name codes 66 and 68 by their hexadecimal values, 0x42 and 0x44.
		switch (_rpack.cmd)
		{
		// Catches every command code without its own case. Nothing happens unless a payload is
		// present.
		default:
			if (_rpack.Bytes != null)
			{
				// A nonzero result restores the global status and shows the error flag. The
				// counters are left as they are.
				if (_rpack.num != 0)
				{
					GlobalMaster.RestoreStatus();
					// The flag is set and cleared inside a pool task so that the two-second sleep
					// does not block the caller. The UI sees ShowErr true for about 2000 ms.
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				else
				{
					// The success path does not call RestoreStatus. It zeroes communication and
					// TimeOutTimes for the pack selected in SerialConnectViewModel and sets
					// Analysed, which is the same bookkeeping trio used in most cases below.
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					// ShowSuccess stays true for about one second. Like the error flash, it runs
					// on a pool thread.
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
			}
			break;
		// A result of 9 shows a localized fault notice. Every other result, zero included, shows
		// the success flash. RestoreStatus runs on both paths.
		case 99:
			if (_rpack.num == 9)
			{
				GlobalMaster.RestoreStatus();
				// CheckBeginInvokeOnUI runs the notice at once when the caller is already on the
				// UI thread and posts it to the dispatcher otherwise, so the notice works from any
				// calling thread.
				DispatcherHelper.CheckBeginInvokeOnUI((Action)delegate
				{
					Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, (MessageBoxIcon)3);
				});
			}
			else
			{
				GlobalMaster.RestoreStatus();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					System.Threading.Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Only payloads of 20 bytes or more are used. A shorter payload is ignored, with no status
		// restore and no counter reset.
		case 0:
			if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
			{
				GlobalMaster.RestoreStatus();
				// The whole payload is decoded as ASCII and every NUL and space is removed. For
				// example, the bytes of "AB 12" followed by two NULs become "AB12".
				BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
			}
			break;
		// The first payload byte goes to InitPACKS, and then the counters are reset. This case
		// gives no flash and no RestoreStatus.
		case 144:
			if (_rpack.Bytes != null)
			{
				BmsInstance.InitPACKS(_rpack.Bytes[0]);
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			}
			break;
		// Live analog data, logged as 0x42. The whole frame is dropped if the pack slot is missing
		// or the voltage plausibility check fails, and each drop increments errIndex.
		case 66:
			if (_rpack.Bytes != null)
			{
				// The second argument is true only when the first PACKCOMMAND byte is 0xFF, so the
				// same reply code is parsed in two layouts.
				PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == byte.MaxValue, _rpack.adr, _rpack.InfoLen);
				// Only the first pack slot of the parsed reply is read. Later slots are ignored.
				int packIndex = 0;
				if (analog != null && analog.packs != null && analog.packs.Length > packIndex && analog.packs[packIndex] != null)
				{
					// The address is stored before the plausibility check, so a frame rejected
					// below still updates CurrentAdr.
					BmsInstance.CurrentAdr = _rpack.adr;
					// The cell voltages are summed so they can be compared against the pack total
					// reported in the same frame.
					double voltageSum = 0.0;
					double[] singleBatteryVoltages = analog.packs[packIndex].SingleBatteryVoltages;
					foreach (double voltage in singleBatteryVoltages)
					{
						voltageSum += voltage;
					}
					// The cell sum must lie within 80 % to 120 % of PackAllVoltage. For example, a
					// PackAllVoltage of 52000 accepts sums from 41600 to 62400 in the same units,
					// and anything outside is treated as a corrupt frame.
					if (voltageSum < (double)analog.packs[packIndex].PackAllVoltage * 0.8 || voltageSum > (double)analog.packs[packIndex].PackAllVoltage * 1.2)
					{
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
						{
							LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
						}
						// A rejected frame only raises errIndex. The counters are not reset and
						// Analysed is not set.
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
					else
					{
						// The total is divided by 1000, so a raw 52000 shows as 52.0.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[packIndex].PackAllVoltage / 1000.0;
						// The current is divided by 100, so a raw 1250 becomes 12.5. A zero
						// current reads as neither charging nor discharging in the code 68
						// handler.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)analog.packs[packIndex].PackCurrent / 100.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packIndex].SOH;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packIndex].SOC;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packIndex].Cycles;
						// Both capacities are copied unscaled, unlike the capacities in the
						// board-record parser of code 161, which multiplies them by ten.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packIndex].PackRemainingCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packIndex].PackFullyCapacity;
						// The cell list and the min/max figures change only when the frame reports
						// at least one cell. Otherwise the previous values stay on screen.
						if (analog.packs[packIndex].BatteryNum > 0)
						{
							// SingleBatteries is rebuilt on the UI thread. The scalar assignments
							// after this call run immediately, so they can appear before the list
							// is rebuilt.
							DispatcherHelper.CheckBeginInvokeOnUI((Action)delegate
							{
								// When a list already exists, its alarm and balance flags are
								// saved before clearing. This keeps flags set by the code 68
								// handler across each live-data refresh.
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
								{
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									ObservableCollection<bool> balances = new ObservableCollection<bool>();
									foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
									{
										alarms.Add(singleBattery.Alarm);
										balances.Add(singleBattery.IsBalanced);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
									for (int i = 0; i < analog.packs[packIndex].BatteryNum; i++)
									{
										// Saved flags are reused only if the old list had at least
										// BatteryNum entries. With 16 old cells and 16 new ones,
										// every flag carries over; with 8 old cells and 16 new
										// ones, every cell restarts with alarm 0 and not balanced.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)((analog.packs[0].BatteryNum <= alarms.Count) ? ((int)alarms[i]) : 0), (analog.packs[0].BatteryNum <= balances.Count) ? balances[i] : false));
									}
								}
								else
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
									for (int i = 0; i < analog.packs[packIndex].BatteryNum; i++)
									{
										// This is the first fill, so the cells get the default
										// alarm and balance state.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packIndex].SingleBatteryVoltages[i]));
									}
								}
							});
							// The maximum and minimum are taken over the whole
							// SingleBatteryVoltages array, not just its first BatteryNum entries.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packIndex].SingleBatteryVoltages.Max();
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packIndex].SingleBatteryVoltages.Min();
							// The index is 1-based and points to the first occurrence. For
							// voltages of 3.30, 3.35 and 3.35, MaxSingleIndex is 2.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
							// The spread is the maximum minus the minimum; for the voltages above,
							// that is 0.05.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
						}
						// Temperatures are rebuilt in the same way as the cells, also on the UI
						// thread.
						if (analog.packs[packIndex].TemperatureNum > 0)
						{
							DispatcherHelper.CheckBeginInvokeOnUI((Action)delegate
							{
								// Unlike the cell list, alarms are kept per index here: any
								// position below the old count keeps its alarm, and new positions
								// start at 0.
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
								{
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
									{
										alarms.Add(temperature.Alarm);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
									for (int i = 0; i < analog.packs[packIndex].TemperatureNum; i++)
									{
										// The last two readings are the MOS and environment
										// sensors, and the others are numbered. With
										// TemperatureNum 6, indexes 0 to 3 become header plus 1 to
										// 4, index 4 is MOS and index 5 is ENV.
										if (i < analog.packs[packIndex].TemperatureNum - 2)
										{
											// Each raw value has 2730 subtracted and is then
											// scaled by 0.1 and rounded to one decimal. A raw 2980
											// becomes 25.0.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(string.Concat(new string[2]
											{
												ResourceManager.Current.GetStringResourceByKey("TemperatureHeader"),
												(i + 1).ToString()
											}), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < alarms.Count()) ? ((int)alarms[i]) : 0)));
										}
										else if (i == analog.packs[packIndex].TemperatureNum - 2)
										{
											// Second-to-last slot. With TemperatureNum 2, index 0
											// lands here and there are no numbered sensors.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < alarms.Count()) ? ((int)alarms[i]) : 0)));
										}
										else if (i == analog.packs[packIndex].TemperatureNum - 1)
										{
											// Last slot. With TemperatureNum 1, the only reading
											// is labelled ENV, because both earlier conditions
											// fail for i = 0.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < alarms.Count()) ? ((int)alarms[i]) : 0)));
										}
									}
								}
								else
								{
									// This is the first fill, so no alarms exist yet and each
									// TemperatureInfo is built without one.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
									for (int i = 0; i < analog.packs[packIndex].TemperatureNum; i++)
									{
										if (i < analog.packs[packIndex].TemperatureNum - 2)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(string.Concat(new string[2]
											{
												ResourceManager.Current.GetStringResourceByKey("TemperatureHeader"),
												(i + 1).ToString()
											}), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1)));
										}
										else if (i == analog.packs[packIndex].TemperatureNum - 2)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1)));
										}
										else if (i == analog.packs[packIndex].TemperatureNum - 1)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[packIndex].Temperatures[i] - 2730.0) * 0.1, 1)));
										}
									}
								}
							});
						}
						// The selected pack's entry is copied to CurrentMonitoringData. The
						// communication counters are reset only after a frame has passed every
						// check.
						BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					}
				}
				else
				{
					// This branch is reached when the parsed reply has no first pack slot.
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
					{
						LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
			}
			break;
		// Alarm and state words, logged as 0x44. Parsing is wrapped in try so that any exception
		// is logged and counted instead of escaping.
		case 68:
			if (_rpack.Bytes == null)
			{
				break;
			}
			try
			{
				// Unlike code 66, this reply is always parsed in the non-0xFF layout.
				PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _isFF: false, _rpack.adr, _rpack.InfoLen);
				int packIndex = 0;
				if (packAlarms == null || packAlarms.packs[packIndex] == null)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
					break;
				}
				// CurrentAdr is updated from this frame as soon as the pack slot is present.
				BmsInstance.CurrentAdr = _rpack.adr;
				BmsInstance.VAlarm = packAlarms.packs[packIndex].PACKAllVoltage;
				// The two equalisation bytes are expanded into a per-cell array of balance flags.
				bool[] balanced = BalancedStatus2Array(new byte[2] { packAlarms.packs[packIndex].EqualisationStates1, packAlarms.packs[packIndex].EqualisationStates2 });
				// Alarms are copied only when the cell list built by the code 66 handler has
				// exactly as many entries as this reply. For example, if the UI-thread rebuild has
				// not run yet, the copy is skipped.
				if (packAlarms.packs[packIndex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[packIndex].SingleBatteryAlarms.Length)
				{
					for (int i = 0; i < packAlarms.packs[packIndex].SingleBatteryAlarms.Length; i++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[packIndex].SingleBatteryAlarms[i];
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
					}
				}
				// The same count rule applies to the temperature list.
				if (packAlarms.packs[packIndex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[packIndex].TemperatureAlarms.Length)
				{
					for (int j = 0; j < packAlarms.packs[packIndex].TemperatureAlarms.Length; j++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = packAlarms.packs[packIndex].TemperatureAlarms[j];
					}
				}
				// Bit 7 of ProtectStates2 (0x80) marks the pack as fully charged.
				BmsInstance.PackStates.FullyCharge = (packAlarms.packs[packIndex].ProtectStates2 & 0x80u) == 128;
				// InstructionsStates bits feed the state panel. Bit 1 is the charge MOS, bit 2 the
				// discharge MOS, bit 7 the heater, bit 5 the ACin flag and bit 0 the Limit flag.
				BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[packIndex].InstructionsStates & 2) == 2);
				BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[packIndex].InstructionsStates & 4) == 4);
				BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[packIndex].InstructionsStates & 0x80) == 128);
				BmsInstance.PackStates.ACin = (packAlarms.packs[packIndex].InstructionsStates & 0x20) == 32;
				BmsInstance.PackStates.Limit = (packAlarms.packs[packIndex].InstructionsStates & 1) == 1;
				// The charge and discharge flags come from the sign of the current stored by the
				// last code 66 frame, not from this reply.
				BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
				BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
				// These two are inverted: the LED alarm counts as enabled when bit 5 (0x20) of
				// ControlStates is clear, and the limit when bit 4 (0x10) is clear. The beep flag
				// follows bit 0 directly.
				BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[packIndex].ControlStates & 0x20) != 32);
				BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[packIndex].ControlStates & 0x10) != 16);
				BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[packIndex].ControlStates & 1) == 1);
				// Fault, protection and warning texts are stored per pack at SelectPack - 1 and
				// then copied to the Current* properties that show the selected pack.
				BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[packIndex].ErrStates);
				BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[packIndex].ProtectStates1, packAlarms.packs[packIndex].ProtectStates2, packAlarms.packs[packIndex].InstructionsStates);
				BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[packIndex].AlarmStates1, packAlarms.packs[packIndex].AlarmStates2);
				BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
				// The config is seeded from ControlStates only once. DefaultStatus is cleared
				// right away, so later frames no longer overwrite a value the user may have
				// changed.
				if (DefaultStatus)
				{
					GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
					DefaultStatus = false;
				}
				// This handler never resets the communication counters or sets Analysed. It only
				// restores the global status, and only on the success path.
				GlobalMaster.RestoreStatus();
				break;
			}
			catch (Exception ex)
			{
				// The exception text is logged only when logging is on. errIndex is always
				// incremented.
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
				{
					LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
				}
				BootStrapper.Resolve<TaskManager>().errIndex++;
				break;
			}
		// Acknowledges write step 14 of 15. The counters are reset even when num reports a
		// failure.
		case 224:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				// On failure, ShowExecuting is cleared inside the error task. On success it is
				// left unchanged here, unlike codes 230 and 231.
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				// The progress text is the localized Writing string plus the step, for example
				// Writing(14/15).
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
			}
			break;
		// Acknowledges the last write step. ShowExecuting is cleared whatever the result, and
		// ReadStatu is emptied to end the progress display.
		case 230:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BmsInstance.ShowExecuting = false;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = string.Empty;
			}
			break;
		// Reply to the last read step. The progress text is cleared and two temperature threshold
		// groups are decoded: FormCfg2[6] and then FormCfg2[5].
		case 231:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BmsInstance.ShowExecuting = false;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = string.Empty;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// The layout is one enable byte and then three big-endian 16-bit values: warning,
				// protection and recovery.
				BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// Each value is divided by ten, then has 273 subtracted, and is formatted with two
				// decimals. Bytes 0x0C 0x9E give 3230, which becomes 323.0 and then "50.00".
				BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)(int)warnValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)(int)protectValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
				// FormCfg2[5] has no enable byte of its own and copies the flag of FormCfg2[6].
				BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
				// The second triple follows at byte offset 7.
				ushort warnValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)(int)warnValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)(int)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// The reply is judged by comparing its start with a fixed 25-byte prefix. Success or error
		// is shown only when num is 0 and the payload is longer than 25 bytes.
		case 255:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				if (_rpack.num == 0)
				{
					byte[] bytes = _rpack.Bytes;
					// The first byte is checked before the full prefix array is built and
					// compared. Any payload of 25 bytes or fewer is ignored without a flash.
					if (bytes.Length > 25 && bytes[0] == 229)
					{
						byte[] expectedPrefix = new byte[25]
						{
							229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
							173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
							188, 230, 152, 175, 58
						};
						// A match shows success for one second. A longer payload starting with the
						// same first byte but differing later shows the two-second error flag.
						if (bytes.Take(25).SequenceEqual(expectedPrefix))
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								System.Threading.Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
						}
						else
						{
							Task.Factory.StartNew(delegate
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
		// Reply to read step 14: the enable byte and one temperature triple go to FormCfg2[4],
		// using the same layout and scaling as code 231.
		case 225:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				// The progress text is set before decoding, so it advances even when num reports a
				// failure.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)(int)warnValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)(int)protectValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// Acknowledges write step 1. Write acknowledgements carry no data, so only the counters,
		// the error flash and the progress text change.
		case 208:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 1: FormCfg1[0] receives one enable byte, three big-endian 16-bit
		// thresholds and one delay byte.
		case 209:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// Thresholds are divided by 1000 and shown with three decimals. Bytes 0x0E 0x42
				// give 3650, shown as "3.650".
				BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)(int)warnValue / 1000.0, 3).ToString("F3"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)(int)protectValue / 1000.0, 3).ToString("F3"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)(int)recoveryValue / 1000.0, 3).ToString("F3"));
				// The delay byte is multiplied by 100, so 5 is shown as "500".
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		// Acknowledges write step 2.
		case 210:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 2: the same layout as code 209, written into FormCfg1[1].
		case 211:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)(int)warnValue / 1000.0, 3).ToString("F3"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)(int)protectValue / 1000.0, 3).ToString("F3"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)(int)recoveryValue / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		// Acknowledges write step 4. The even codes acknowledge writes and the following odd codes
		// carry the matching read, but the step numbers do not follow code order.
		case 212:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 4, written into FormCfg1[2], while step 3 (code 215) fills
		// FormCfg1[3].
		case 213:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)(int)warnValue / 1000.0, 3).ToString("F3"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)(int)protectValue / 1000.0, 3).ToString("F3"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)(int)recoveryValue / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		// Acknowledges write step 3.
		case 214:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 3, written into FormCfg1[3], with the same decoding as code 209.
		case 215:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)(int)warnValue / 1000.0, 3).ToString("F3"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)(int)protectValue / 1000.0, 3).ToString("F3"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)(int)recoveryValue / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		// Acknowledges write step 5.
		case 216:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 5: BmsCfgs[0] receives an enable flag, two unsigned 16-bit values and
		// a delay.
		case 217:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
				// Both 16-bit values go to SetValue unscaled, unlike the FormCfg1 thresholds that
				// are divided by 1000.
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[0].SetValue(value0);
				ushort value1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[1].SetValue(value1);
				byte delay = bytes[index++];
				// The delay byte is multiplied by 100, as in the threshold replies.
				BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
			}
			break;
		// Acknowledges write step 6.
		case 218:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 6: BmsCfgs[2] Configs 0 to 2 are filled, and the group's remaining
		// configs come from steps 7 and 11.
		case 219:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
				// The two bytes are read as a signed 16-bit value and stored as its magnitude.
				// Bytes 0xFF 0x38 give -200, which is stored as 200.
				short value0 = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value0));
				short value1 = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value1));
				byte delay = bytes[index++];
				BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
			}
			break;
		// Acknowledges write step 9.
		case 220:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 9: two temperature triples go to FormCfg2[0] and FormCfg2[2], decoded
		// as in code 231.
		case 221:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)(int)warnValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)(int)protectValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
				// FormCfg2[2] shares the single enable byte read for FormCfg2[0].
				BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
				ushort warnValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)(int)warnValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)(int)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// Acknowledges write step 10.
		case 222:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 10: two temperature triples go to FormCfg2[1] and FormCfg2[3], the
		// second sharing the first's enable flag.
		case 223:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
				ushort warnValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)(int)warnValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)(int)protectValue / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
				ushort warnValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)(int)warnValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort protectValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)(int)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
				ushort recoveryValue2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)(int)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// Acknowledges write step 7.
		case 226:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 7: BmsCfgs[2] Configs 3 and 4 are filled. There is no enable byte, so
		// decoding starts at offset 0.
		case 227:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// A signed 16-bit value is stored as its magnitude, as in code 219.
				short value = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
				// The byte is multiplied by 25, so 4 becomes 100.
				byte step = bytes[index++];
				BmsInstance.BmsCfgs[2].Configs[4].SetValue(step * 25);
			}
			break;
		// Acknowledges write step 11.
		case 228:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 11: only the first payload byte is read.
		case 229:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					System.Threading.Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			byte value = bytes[index];
			// This value is also multiplied by 25, so 2 becomes 50 in BmsCfgs[2].Configs[5].
			BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
			break;
		}
		// Acknowledges write step 13.
		case 168:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 13: BmsCfgs[3] Configs 2 and 3 are filled, and step 12 (code 182)
		// fills Configs 0 and 1 of the same group.
		case 160:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// The first value is divided by 1000, so 3400 becomes 3.4. The second value is
				// stored raw.
				BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)(int)value0 / 1000.0);
				ushort value1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[3].SetValue(value1);
			}
			break;
		// Acknowledges write step 12.
		case 181:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 12: BmsCfgs[3] Configs 0 and 1 are filled with the same scaling as
		// code 160.
		case 182:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(int)value0 / 1000.0);
				ushort value1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[1].SetValue(value1);
			}
			break;
		// Acknowledges write step 8.
		case 174:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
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
		// Reply to read step 8: BmsCfgs[1] receives two 16-bit values and one byte.
		case 175:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				if (_rpack.num != 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(int)value0 / 1000.0);
				ushort value1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[1].SetValue(value1);
				// The third value is stored as the raw byte, without the times-100 scaling used
				// for delays in other steps.
				byte value2 = bytes[index++];
				BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
			}
			break;
		// Reads the protocol selection. It resets the counters but shows no success or error
		// flash.
		case 235:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Only a 3-byte payload is decoded: CAN code, RS485 code and mode, in that order.
				if (bytes.Length == 3)
				{
					byte canCode = bytes[index++];
					byte rs485Code = bytes[index++];
					BmsInstance.ProtocolSetting.Mode = bytes[index++];
					// The stored setting is the list index whose Code matches, not the code
					// itself. If several entries match, the last one wins; if none match, the
					// previous index stays.
					for (int i = 0; i < CANProtocolCodes.Count(); i++)
					{
						if (CANProtocolCodes[i].Code == canCode)
						{
							BmsInstance.ProtocolSetting.CanProtocol = i;
						}
					}
					for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
					{
						if (RS485ProtocolCodes[j].Code == rs485Code)
						{
							BmsInstance.ProtocolSetting.RS485Protocol = j;
						}
					}
				}
				else
				{
					// Any other payload length marks all three settings as unknown with -1.
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -1;
				}
			}
			break;
		// Reads one big-endian 16-bit value into the first config of SystemCfgs[3] and then
		// flashes success. num is not checked.
		case 237:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					System.Threading.Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Reads the solder-point detection switch into SystemCfgs[8].
		case 100:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Only a first byte of exactly 1 counts as on. Values of 0 or 2 both read as off.
				BmsInstance.SystemCfgs[8].Configs[0].BValue = bytes[index] == 1;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					System.Threading.Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Fills the calibration page SystemCfgs[9] from a fixed 7-byte layout.
		case 98:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// The layout is a 16-bit value, two single bytes, a second 16-bit value and a
				// final byte, written to Configs 0 to 4 in that order.
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[9].Configs[0].SetValue = value0;
				int value1 = bytes[index++];
				BmsInstance.SystemCfgs[9].Configs[1].SetValue = value1;
				int value2 = bytes[index++];
				BmsInstance.SystemCfgs[9].Configs[2].SetValue = value2;
				ushort value3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[9].Configs[3].SetValue = value3;
				double value4 = bytes[index++];
				BmsInstance.SystemCfgs[9].Configs[4].SetValue = value4;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					System.Threading.Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Reads three big-endian 16-bit values into SystemCfgs[5].
		case 166:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort value0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// Each value is multiplied by ten, so a raw 500 is stored as 5000.
				BmsInstance.SystemCfgs[5].Configs[0].SetValue = value0 * 10;
				ushort value1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[1].SetValue = value1 * 10;
				ushort value2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[2].SetValue = value2 * 10;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					System.Threading.Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// One stored board record per reply. A null payload stops record reading without resetting
		// the counters.
		case 161:
		{
			if (_rpack.Bytes == null)
			{
				BmsInstance.IsReadBoardRecords = false;
				break;
			}
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			// An empty payload also ends reading, but only after the counters have been reset.
			if (_rpack.Bytes.Length == 0)
			{
				BmsInstance.IsReadBoardRecords = false;
				break;
			}
			try
			{
				byte[] bytes = _rpack.Bytes;
				LorlaTec.Model.SinglePackData data = new LorlaTec.Model.SinglePackData();
				data.PackNo = 1;
				int index = 0;
				string time = string.Empty;
				// The first byte plus 2000 forms the year, and the other five fields are joined
				// unpadded. This differs from the zero-padded format built for code 177.
				data.DataTime = time + (bytes[index++] + 2000) + "-" + bytes[index++] + "-" + bytes[index++] + " " + bytes[index++] + ":" + bytes[index++] + ":" + bytes[index++];
				// The row number comes from the current BoardData count, before this record is
				// added on the UI thread.
				data.Index = BmsInstance.BoardData.Count() + 1;
				// The record has variable length: a count byte is followed by that many 16-bit
				// cell voltages, and the same pattern repeats for temperatures.
				int cellCount = bytes[index++];
				for (int i = 0; i < cellCount; i++)
				{
					data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
				}
				int temperatureCount = bytes[index++];
				for (int j = 0; j < temperatureCount; j++)
				{
					// Each raw value has 2730 subtracted and is then divided by ten, so a raw 2980
					// becomes 25.0.
					double temperature = ((int)((ushort)((bytes[index++] << 8) + bytes[index++])) - 2730) / 10.0;
					data.Temperatures.Add(temperature);
				}
				// The current is signed and divided by 100. Bytes 0xFB 0x1E give -1250, which
				// becomes -12.5.
				data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
				// The total voltage is unsigned and divided by 1000.
				data.TotalVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
				// Both capacities are multiplied by ten, unlike the unscaled capacities in code
				// 66.
				data.RemainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
				data.FullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
				// The SOC is remaining over full capacity as a percentage, rounded to a whole
				// number and clamped to the range 0 to 100.
				double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
				if (soc > 100.0)
				{
					soc = 100.0;
				}
				if (soc < 0.0)
				{
					soc = 0.0;
				}
				data.SOC = soc;
				// Five status bytes follow in this order: protect1, protect2, fault, alarm1 and
				// alarm2.
				byte protect1 = bytes[index++];
				byte protect2 = bytes[index++];
				byte fault = bytes[index++];
				byte alarm1 = bytes[index++];
				byte alarm2 = bytes[index++];
				byte instructions = 0;
				// The instruction byte is optional. If the payload ends before it, 0 is passed to
				// GetProtectStr.
				if (bytes.Count() >= index + 1)
				{
					instructions = bytes[index++];
				}
				// Max and Min need at least one cell voltage. If the list is empty, the exception
				// lands in the catch below and reading stops.
				data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
				data.SingleMinVoltage = data.SingleBMSVoltages.Min();
				data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
				data.ErrMsg = GetFaultStr(fault);
				data.ProtectMsg = GetProtectStr(protect1, protect2, instructions);
				data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
				if (!BmsInstance.isGenedSaveRecordsCloumn)
				{
					// The message asking for grid columns sized to this record's cell and
					// temperature counts is sent only while isGenedSaveRecordsCloumn is false.
					Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
				}
				// The row is added on the UI thread and is followed by a message asking the view
				// to scroll to the last row.
				DispatcherHelper.CheckBeginInvokeOnUI((Action)delegate
				{
					BmsInstance.BoardData.Add(data);
					Messenger.Default.Send(new object(), "ScrollLast1");
				});
			}
			catch (Exception)
			{
				// Any parse failure, such as a payload shorter than its count bytes imply, stops
				// record reading. The partly filled record is discarded.
				BmsInstance.IsReadBoardRecords = false;
			}
			break;
		}
		// Reads the board clock into BMSTime from six bytes.
		case 177:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			byte[] bytes = _rpack.Bytes;
			string time = string.Empty;
			// The year is the first byte plus 2000. Month, day, hour, minute and second are
			// zero-padded to two digits.
			time = time + (bytes[0] + 2000) + "-";
			time = time + bytes[1].ToString("D2") + "-";
			time = time + bytes[2].ToString("D2") + " ";
			time = time + bytes[3].ToString("D2") + ":";
			time = time + bytes[4].ToString("D2") + ":";
			time += bytes[5].ToString("D2");
			BmsInstance.BMSTime = time;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				System.Threading.Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// Reads identification text. The first 20 characters go to BMSInfo and any further
		// characters go to PACKInfo.
		case 194:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			BmsInstance.CurrentAdr = _rpack.adr;
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			// Half of InfoLen characters are taken. An InfoLen of 80 gives 40 characters: 20 for
			// BMS and 20 for the pack.
			int length = _rpack.InfoLen / 2;
			bool hasPackInfo = false;
			int packInfoLength = length - 20;
			string bmsInfo = string.Empty;
			string packInfo = string.Empty;
			for (int i = 0; i < length; i++)
			{
				// Positions 0 to 19 belong to the BMS string, and every later position goes to the
				// pack string.
				if (i <= 19)
				{
					string bmsChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
					bmsInfo += bmsChar;
					continue;
				}
				hasPackInfo = true;
				if (i - 20 >= packInfoLength)
				{
					continue;
				}
				string packChar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
				packInfo += packChar;
			}
			bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
			// PACKInfo is replaced only when there were more than 20 characters. With InfoLen 40,
			// only BMSInfo changes and PACKInfo keeps its old value.
			if (hasPackInfo)
			{
				packInfo = packInfo.Replace("\0", "").Replace(" ", "");
				BmsInstance.PACKInfo = packInfo;
			}
			BmsInstance.BMSInfo = bmsInfo;
			break;
		}
		// Reads the software version and the reply's address.
		case 193:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				// Exactly the first 20 payload bytes are decoded as ASCII, and NULs and spaces are
				// then removed.
				string value = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
				BmsInstance.SoftWareVersion = value;
				BmsInstance.CurrentAdr = _rpack.adr;
			}
			break;
		}
	}
}
