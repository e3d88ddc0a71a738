/*
 * Turns replies from a battery management unit on a serial link into application state, and adds
 * three extra system-setting pages whose keys the 0xFF reply handler fills. AnalyseData switches
 * on the reply's command byte and fills the shared BmsInstance and GlobalMaster objects: live
 * analog values and cell lists from 0x42, alarm and switch states from 0x44, version and identity
 * strings, history records, device time, and threshold groups. Most branches call
 * GlobalMaster.RestoreStatus once their data is accepted, and some also show a short success or
 * error notice. The threshold replies arrive as write/read pairs, and each one sets ReadStatu to a
 * step out of 15; the 0xE6/0xE7 pair ends the run by clearing ReadStatu and ShowExecuting. The
 * 0x42 reply builds the cell and temperature lists, and the 0x44 reply then copies alarms onto
 * them only when the counts match, so a 0x42 reply must be handled before the matching 0x44 reply.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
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

namespace LorlaTec.Protocols._232Protocol;

public partial class BS_PACE_232_GALNETIX_V10 : RS232Protocal
{
	/// <summary>
	/// 系统设定页：0xFF 子命令 0xC0、0xC2、0xC4 应答按名称填的各两个值（0xFF_C0_0 等）。
	/// </summary>
	public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
	{
		// Keeps the base class pages and appends one page per sub-command after them.
		var packs = base.GenSystemSettingPack();
		// These three sub-command codes are the decimal cases 192, 194 and 196 in the 0xFF branch
		// of AnalyseData, which store into these rows.
		foreach (var sub in new[] { "C0", "C2", "C4" })
		{
			// The first argument of each SystemRow, for example "0xFF_C2_1", is the exact key that
			// the 0xFF handler passes to GlobalMaster.GetSystemConfig, so renaming one without the
			// other leaves that value unset.
			packs.Add(SystemPage($"0xFF {sub}", SystemRow($"0xFF_{sub}_0", $"0xFF {sub} 1"), SystemRow($"0xFF_{sub}_1", $"0xFF {sub} 2")));
		}
		return packs;
	}

	/// <summary>
	/// Dispatches on the command byte and writes into the shared BmsInstance, GlobalMaster and
	/// TaskManager state. A null Bytes makes almost every branch return without changes. Most of
	/// the 16-bit fields are read high byte first, as (b[i] &lt;&lt; 8) + b[i+1]. A non-zero num is
	/// treated as an error reply, but many read branches still parse the payload after showing the
	/// error notice.
	/// </summary>
	public override void AnalyseData(RecivePack _rpack)
	{
		switch (_rpack.cmd)
		{
		// Catch-all for commands with no branch of their own: a reply with data shows a 2-second
		// error flag when num is non-zero and a 1-second success flag otherwise.
		default:
			if (_rpack.Bytes != null)
			{
				// The notices are plain flag toggles on a thread-pool task that sleeps in between,
				// so each one holds a pool thread for 1 or 2 seconds.
				if (_rpack.num != 0)
				{
					GlobalMaster.RestoreStatus();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				else
				{
					GlobalMaster.RestoreStatus();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
			}
			break;
		// Protocol or old-version string reply. Payloads shorter than 20 bytes are ignored, and
		// RestoreStatus is not called for them either.
		case 0:
			if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// The whole payload is read as ASCII, and all NUL padding and all spaces are stripped,
			// including spaces inside the text.
			BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
			break;
		// Pack count reply (0x90): the first byte sizes the per-pack structures, then the selected
		// pack's communication counter and timeout counter are reset and TaskManager.Analysed is
		// set.
		case 144:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// InitPACKS runs before the counters are reset, so the selected pack index is read
			// after the pack structures have been rebuilt.
			BmsInstance.InitPACKS(_rpack.Bytes[0]);
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			break;
		}
		// Analog reply (0x42): parses pack 0, checks its cell voltages against its total voltage,
		// and only then copies the values into the selected pack's monitoring slot.
		case 66:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// Returns null or an empty packs[0] for a payload it cannot parse; that case goes to
			// the else branch near the end, which logs a length error.
			PACKAnalog analog = PACKAnalog(isBS: true, _rpack.Bytes, _rpack.adr, _rpack.InfoLen);
			if (analog != null && analog.packs[0] != null)
			{
				// The cell voltages are summed in the same units as PackAllVoltage, because the
				// two are compared directly below.
				double cellSum = 0.0;
				BmsInstance.CurrentAdr = _rpack.adr;
				double[] singleBatteryVoltages = analog.packs[0].SingleBatteryVoltages;
				foreach (double cellVoltage in singleBatteryVoltages)
				{
					cellSum += cellVoltage;
				}
				// Rejects the frame when the cell sum is more than 20% away from the reported
				// total. Example: a total of 52000 accepts a cell sum from 41600 to 62400. A
				// rejected frame changes no monitoring value and increments TaskManager.errIndex.
				if (cellSum < (double)analog.packs[0].PackAllVoltage * 0.8 || cellSum > (double)analog.packs[0].PackAllVoltage * 1.2)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
					{
						LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
					}
					// errIndex is shared with TaskManager and counts frames that were discarded.
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
				else
				{
					// MonitoringData is indexed with SelectPack - 1, so SelectPack is 1-based.
					// Voltages are scaled by 1/1000, for example 52000 becomes 52.0.
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[0].PackAllVoltage / 1000.0;
					// Current is scaled by 1/100 and keeps its sign, for example -250 becomes
					// -2.5. The 0x44 handler later uses this sign to set the charge and discharge
					// flags.
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)analog.packs[0].PackCurrent / 100.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)analog.packs[0].IndependentVoltage / 1000.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)analog.packs[0].IndependentCurrent / 100.0;
					// The cell list is rebuilt only when the reply reports at least one cell;
					// otherwise the previous list, maximum and minimum stay in place.
					if (analog.packs[0].BatteryNum > 0)
					{
						// The bound collections are changed on the UI thread, but the maximum,
						// minimum and difference below are computed at once on this thread from
						// the parsed array, so they can be updated before the list is rebuilt.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							// Alarm and balance flags from the previous list are saved before it
							// is cleared, so that values set by the last 0x44 reply survive the
							// rebuild.
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
							{
								ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
								ObservableCollection<bool> balanced = new ObservableCollection<bool>();
								foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
								{
									alarms.Add(singleBattery.Alarm);
									balanced.Add(singleBattery.IsBalanced);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int index = 0; index < analog.packs[0].BatteryNum; index++)
								{
									// The saved flags are reused by position only when the new
									// cell count is not larger than the old one. Example: 16 old
									// entries and 16 new cells keep their flags, while 15 old
									// entries and 16 new cells reset every flag to its default.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, analog.packs[0].SingleBatteryVoltages[index], (analog.packs[0].BatteryNum <= alarms.Count) ? alarms[index] : default(PACKData.AlarmEnum), (analog.packs[0].BatteryNum <= balanced.Count) ? balanced[index] : false, false));
								}
							}
							else
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int index = 0; index < analog.packs[0].BatteryNum; index++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, analog.packs[0].SingleBatteryVoltages[index]));
								}
							}
						});
						// Max and Min run over the whole SingleBatteryVoltages array, not only the
						// first BatteryNum entries.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
						// Array.IndexOf returns the first match, so when several cells share the
						// extreme value the lowest one is reported. The +1 gives a 1-based cell
						// number.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
					}
					// The temperature list is rebuilt the same way. Raw values are in tenths of a
					// kelvin from 2730, for example 2980 gives (2980 - 2730) × 0.1 = 25.0.
					if (analog.packs[0].TemperatureNum > 0)
					{
						// Unlike the cell list, a saved temperature alarm is reused for every
						// index that exists in the old list, whatever the new count is.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
							{
								ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
								foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
								{
									alarms.Add(temperature.Alarm);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int index = 0; index < analog.packs[0].TemperatureNum; index++)
								{
									// The last two sensors are named MOS and environment, and the
									// rest are numbered. Example: 6 sensors give numbered entries
									// 1 to 4, then MOS at index 4 and environment at index 5. With
									// a single sensor, only the environment entry is created.
									if (index < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < alarms.Count()) ? alarms[index] : default(PACKData.AlarmEnum)));
									}
									else if (index == analog.packs[0].TemperatureNum - 2)
									{
										// Second-to-last sensor, labelled with the MOS resource
										// string.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < alarms.Count()) ? alarms[index] : default(PACKData.AlarmEnum)));
									}
									else if (index == analog.packs[0].TemperatureNum - 1)
									{
										// Last sensor, labelled with the environment resource
										// string.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < alarms.Count()) ? alarms[index] : default(PACKData.AlarmEnum)));
									}
								}
							}
							else
							{
								// With no earlier list there are no alarms to carry over, so the
								// constructor without an alarm argument is used and the same
								// naming rules apply.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int index = 0; index < analog.packs[0].TemperatureNum; index++)
								{
									if (index < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
									}
									else if (index == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
									}
									else if (index == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(analog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
									}
								}
							}
						});
					}
					// Sets CurrentMonitoringData to the selected pack's slot, so code bound to the
					// current data sees this pack.
					BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
					GlobalMaster.RestoreStatus();
				}
			}
			else
			{
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
				{
					LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
				}
				BootStrapper.Resolve<TaskManager>().errIndex++;
			}
			break;
		}
		// Alarm and state reply (0x44). Any exception while parsing or applying it is logged when
		// logging is on and counted in errIndex.
		case 68:
			if (_rpack.Bytes == null)
			{
				break;
			}
			try
			{
				// The second argument is true when PACKCOMMAND[0] is 0xFF; it is passed to
				// PACKAlarms along with the address and the info length.
				PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == byte.MaxValue, _rpack.adr, _rpack.InfoLen);
				// The null test on the constructed object can never be true; only an empty
				// packs[0] reaches this discard path.
				if (packAlarms == null || packAlarms.packs[0] == null)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
				else
				{
					// The pack total-voltage alarm is stored directly as VAlarm.
					BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
					// The two equalisation bytes become per-cell balance flags, indexed in the
					// same order as SingleBatteryAlarms.
					bool[] balancedStates = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
					// Per-cell alarms are applied only when the alarm count equals the cell list
					// built by the last 0x42 reply. On a mismatch, for example before any 0x42
					// reply, they are skipped without any error.
					if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
					{
						for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
						{
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStates[i];
						}
					}
					// Temperature alarms follow the same rule as cell alarms: they are applied
					// only when the count matches the current temperature list.
					if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
					{
						for (int j = 0; j < packAlarms.packs[0].TemperatureAlarms.Length; j++)
						{
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = packAlarms.packs[0].TemperatureAlarms[j];
						}
					}
					// Bit 7 (0x80) of ProtectStates2 means the pack is fully charged.
					BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 128;
					// InstructionsStates bits: 1 is charge MOS, 2 is discharge MOS, 7 is heater, 5
					// is AC input and 0 is current limiting.
					BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
					BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
					BmsInstance.PackStates.Heater = (packAlarms.packs[0].InstructionsStates & 0x80) == 128;
					BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 32;
					BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 1) == 1;
					// The charge and discharge flags come from the current sign stored by the last
					// 0x42 reply, not from this frame; a current of exactly 0 clears both.
					BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
					BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
					// In ControlStates, a clear bit 5 enables the LED alarm and a clear bit 4
					// enables limiting, while a set bit 0 enables the beep.
					BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20) != 32);
					BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10) != 16);
					BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
					// The fault text comes from AlarmStates bytes 4 and 9, the protection text
					// from bytes 0 to 2, and the warning text from bytes 7 and 8. Each text is
					// stored per pack and copied to the Current* properties.
					BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].AlarmStates[4], packAlarms.packs[0].AlarmStates[9]);
					BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].AlarmStates[0], packAlarms.packs[0].AlarmStates[1], packAlarms.packs[0].AlarmStates[2]);
					BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates[7], packAlarms.packs[0].AlarmStates[8]);
					BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
					// Runs once while DefaultStatus is set: the "0x99_0809" system setting takes
					// its initial value from ControlStates bit 3, where a clear bit gives true.
					// The flag is then cleared, so later frames do not overwrite what the user
					// changes.
					if (DefaultStatus)
					{
						GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
						DefaultStatus = false;
					}
					GlobalMaster.RestoreStatus();
				}
			}
			catch (Exception ex)
			{
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
				{
					LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
				}
				BootStrapper.Resolve<TaskManager>().errIndex++;
			}
			break;
		// Software version reply: exactly the first 20 payload bytes are decoded as ASCII.
		case 193:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// NUL padding and all spaces are stripped before storing.
			string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
			BmsInstance.SoftWareVersion = softWareVersion;
			break;
		}
		// Identity reply: the first 20 characters become BMSInfo and any characters after them
		// become PACKInfo.
		case 194:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// The character count is half of InfoLen. Example: an InfoLen of 80 gives 40
			// characters, that is 20 for BMSInfo and 20 for PACKInfo.
			int charCount = _rpack.InfoLen / 2;
			bool hasPackInfo = false;
			// When InfoLen is 40 or less, no character goes past index 19, so hasPackInfo stays
			// false and PACKInfo keeps its previous value.
			int packInfoLength = charCount - 20;
			string bmsInfo = string.Empty;
			string cs = string.Empty;
			// The whole payload is decoded again for each character, and characters are taken from
			// it by position.
			for (int index = 0; index < charCount; index++)
			{
				if (index <= 19)
				{
					string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(index, 1);
					bmsInfo += character;
					continue;
				}
				hasPackInfo = true;
				if (index - 20 < packInfoLength)
				{
					string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(index, 1);
					cs += character;
				}
			}
			// NUL padding and spaces are stripped from both parts before storing.
			bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
			if (hasPackInfo)
			{
				cs = cs.Replace("\0", "").Replace(" ", "");
				BmsInstance.PACKInfo = cs;
			}
			BmsInstance.BMSInfo = bmsInfo;
			break;
		}
		// History record reply: each frame holds one stored record and is added to BoardData. A
		// null or empty payload, or any exception while parsing, clears IsReadBoardRecords, which
		// ends the record read.
		case 161:
			if (_rpack.Bytes == null)
			{
				// A null payload clears IsReadBoardRecords before RestoreStatus is reached.
				BmsInstance.IsReadBoardRecords = false;
				break;
			}
			GlobalMaster.RestoreStatus();
			// An empty payload clears the flag after RestoreStatus has already run.
			if (_rpack.Bytes.Length == 0)
			{
				BmsInstance.IsReadBoardRecords = false;
				break;
			}
			try
			{
				byte[] bytes = _rpack.Bytes;
				SinglePackData packData = new SinglePackData();
				packData.PackNo = 1;
				int offset = 0;
				string dataTime = string.Empty;
				// The six time bytes are year from 2000, month, day, hour, minute and second. They
				// are written without zero padding, so month 3 gives "3", unlike the time reply
				// below.
				dataTime += (bytes[offset++] + 2000).ToString();
				dataTime += "-";
				dataTime += bytes[offset++];
				dataTime += "-";
				dataTime += bytes[offset++];
				dataTime += " ";
				dataTime += bytes[offset++];
				dataTime += ":";
				dataTime += bytes[offset++];
				dataTime += ":";
				dataTime += bytes[offset++];
				packData.DataTime = dataTime;
				// The row number is taken from BoardData's count on this thread, while the add
				// itself is queued to the UI thread further down.
				packData.Index = BmsInstance.BoardData.Count() + 1;
				// Layout after the time: cell count, then a 16-bit value per cell, then
				// temperature count, then a 16-bit value per sensor, each value high byte first.
				int cellCount = bytes[offset++];
				for (int i = 0; i < cellCount; i++)
				{
					packData.SingleBMSVoltages.Add((ushort)((bytes[offset++] << 8) + bytes[offset++]));
				}
				int temperatureCount = bytes[offset++];
				for (int j = 0; j < temperatureCount; j++)
				{
					// Temperatures use tenths of a kelvin from 2730, for example 2980 gives 25.0.
					double temperature = ((ushort)((bytes[offset++] << 8) + bytes[offset++]) - 2730) / 10.0;
					packData.Temperatures.Add(temperature);
				}
				// Current is a signed 16-bit value in hundredths, for example 0xFF 0x38 is -200,
				// which gives -2.0.
				packData.Current = (short)((bytes[offset++] << 8) + bytes[offset++]) / 100.0;
				// Total voltage is scaled by 1/1000; the two capacity values are multiplied by 10.
				packData.TotalVoltage = (ushort)((bytes[offset++] << 8) + bytes[offset++]) / 1000.0;
				packData.RemainingCapacity = (ushort)((bytes[offset++] << 8) + bytes[offset++]) * 10;
				packData.FullCapacity = (ushort)((bytes[offset++] << 8) + bytes[offset++]) * 10;
				// SOC is remaining capacity divided by full capacity, as a percentage, rounded and
				// clamped to the range 0 to 100.
				double soc = Math.Round(packData.RemainingCapacity / packData.FullCapacity * 100.0);
				if (soc > 100.0)
				{
					soc = 100.0;
				}
				if (soc < 0.0)
				{
					soc = 0.0;
				}
				packData.SOC = soc;
				byte protect1 = bytes[offset++];
				byte protect2 = bytes[offset++];
				byte fault = bytes[offset++];
				byte alarm1 = bytes[offset++];
				byte alarm2 = bytes[offset++];
				byte protect3 = 0;
				// The third protection byte is optional and is read only if the payload has a byte
				// left; otherwise it stays 0.
				if (bytes.Count() >= offset + 1)
				{
					protect3 = bytes[offset++];
				}
				// Max and Min throw on an empty sequence, so a record with no cells ends up in the
				// catch block.
				packData.SingleMaxVoltage = packData.SingleBMSVoltages.Max();
				packData.SingleMinVoltage = packData.SingleBMSVoltages.Min();
				packData.SingleVoltageDiff = packData.SingleMaxVoltage - packData.SingleMinVoltage;
				packData.ErrMsg = GetFaultStr(fault);
				packData.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
				packData.WarnningMsg = GetAlarmStr(alarm1, alarm2);
				// Asks the view to build its columns from this record's cell and temperature
				// counts while isGenedSaveRecordsCloumn is false; that flag is not changed here.
				if (!BmsInstance.isGenedSaveRecordsCloumn)
				{
					Messenger.Default.Send(new DynamicBMSTEM(packData.SingleBMSVoltages.Count(), packData.Temperatures.Count()), "GenBoardColumn");
				}
				// Adds the record on the UI thread and then sends the scroll message so the newest
				// row is shown.
				DispatcherHelper.CheckBeginInvokeOnUI(delegate
				{
					BmsInstance.BoardData.Add(packData);
					Messenger.Default.Send(new object(), "ScrollLast1");
				});
			}
			catch (Exception)
			{
				// A malformed or short record throws an exception from the byte indexing; this
				// stops further reading instead of adding a partial row.
				BmsInstance.IsReadBoardRecords = false;
			}
			break;
		// Device time reply: the same six-byte layout as the history record time, but with
		// two-digit zero padding, for example "05". A success notice follows.
		case 177:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			string bmsTime = string.Empty;
			bmsTime += (bytes[0] + 2000).ToString();
			bmsTime += "-";
			bmsTime += bytes[1].ToString("D2");
			bmsTime += "-";
			bmsTime += bytes[2].ToString("D2");
			bmsTime += " ";
			bmsTime += bytes[3].ToString("D2");
			bmsTime += ":";
			bmsTime += bytes[4].ToString("D2");
			bmsTime += ":";
			bmsTime += bytes[5].ToString("D2");
			BmsInstance.BMSTime = bmsTime;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// From here, each write/read pair of commands updates ReadStatu with its step out of 15.
		// The step order does not follow the command order; for example 0xD4/0xD5 is step 4 and
		// 0xD6/0xD7 is step 3.
		case 208:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// An error reply shows the error notice and clears ShowExecuting, but the progress
			// text is still moved on to this step.
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
			break;
		// Read reply for the first voltage group, FormCfg1[0]. Layout: enable byte, warning,
		// protection and recovery as 16-bit values in thousandths, then a delay byte.
		case 209:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			// Any non-zero byte counts as enabled.
			BmsInstance.FormCfg1[0].IsEnable = bytes[offset++] != 0;
			ushort warnning = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			// Shown with three decimals, for example 3650 gives "3.650".
			BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[offset++];
			// The delay byte is multiplied by 100, for example 30 gives "3000".
			BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
			break;
		}
		// Write acknowledgement for step 2, the read of which fills FormCfg1[1].
		case 210:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
			break;
		case 211:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg1[1].IsEnable = bytes[offset++] != 0;
			ushort warnning = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[offset++];
			BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
			break;
		}
		// Write acknowledgement for step 4; its read (0xD5) fills FormCfg1[2].
		case 212:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
			break;
		// Same layout as the 0xD1 reply, stored into FormCfg1[2].
		case 213:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg1[2].IsEnable = bytes[offset++] != 0;
			ushort warnning = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[offset++];
			BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
			break;
		}
		// Write acknowledgement for step 3; its read (0xD7) fills FormCfg1[3].
		case 214:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
			break;
		// Same layout as the 0xD1 reply, stored into FormCfg1[3].
		case 215:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg1[3].IsEnable = bytes[offset++] != 0;
			ushort warnning = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[offset++];
			BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
			break;
		}
		// Write acknowledgement for step 5, the read of which fills BmsCfgs[0].
		case 216:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
			break;
		// BmsCfgs[0] gets an enable byte, two unscaled 16-bit values and a delay byte multiplied
		// by 100.
		case 217:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.BmsCfgs[0].IsEnable = bytes[offset++] != 0;
			ushort firstValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
			ushort secondValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
			byte delay = bytes[offset++];
			BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
			break;
		}
		// Write acknowledgement for step 6, the read of which fills BmsCfgs[2].
		case 218:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
			break;
		// Same layout as 0xD9, but the two values are signed and stored as their magnitude.
		case 219:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.BmsCfgs[2].IsEnable = bytes[offset++] != 0;
			// Read as a signed 16-bit value and stored as its absolute value, for example 0xFF
			// 0x9C is -100, which is stored as 100.
			short firstValue = (short)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
			short secondValue = (short)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
			byte delay = bytes[offset++];
			BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
			break;
		}
		// Write acknowledgement for step 9, the read of which fills two temperature groups.
		case 220:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
			break;
		}
		// One enable byte is followed by two sets of warning, protection and recovery values, for
		// FormCfg2[0] and then FormCfg2[2].
		case 221:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg2[0].IsEnable = bytes[offset++] != 0;
			ushort warnning1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			// Temperatures are in tenths of a kelvin, and 273 is subtracted after scaling, for
			// example 2980 gives 298.0 - 273 = "25.00".
			BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273.0).ToString("F2"));
			// The second group has no enable byte of its own and copies the first group's enable
			// state.
			BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
			ushort warnning2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnning2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		// Write acknowledgement for step 10, the read of which fills FormCfg2[1] and FormCfg2[3].
		case 222:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
			break;
		// Same layout as 0xDD, stored into FormCfg2[1] and then FormCfg2[3], which shares the
		// first group's enable byte.
		case 223:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg2[1].IsEnable = bytes[offset++] != 0;
			ushort warnning1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273.0).ToString("F2"));
			BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
			ushort warnning2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnning2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		// Write acknowledgement for step 7, the read of which adds to BmsCfgs[2].
		case 226:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
			break;
		// Fills entries 3 and 4 of BmsCfgs[2]: a signed 16-bit value stored as its magnitude, then
		// a delay byte.
		case 227:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			short firstValue = (short)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(firstValue));
			byte delay = bytes[offset++];
			// This delay is multiplied by 25, not 100, for example 4 gives 100.
			BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
			break;
		}
		// Write acknowledgement for step 11, the read of which fills one more delay in BmsCfgs[2].
		case 228:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
			break;
		// The payload is a single delay byte, multiplied by 25 into BmsCfgs[2] entry 5.
		case 229:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			byte delay = bytes[offset];
			BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
			break;
		}
		// Write acknowledgement for step 13; the read with the same step label is command 0xA0.
		case 168:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
			break;
		// Fills BmsCfgs[3] entries 2 and 3: the first value scaled by 1/1000, the second unscaled.
		case 160:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			ushort firstValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[3].Configs[2].SetValue(firstValue / 1000.0);
			ushort secondValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondValue);
			break;
		}
		// Write acknowledgement for step 12, the read of which is command 0xB6.
		case 181:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
			break;
		// Fills BmsCfgs[3] entries 0 and 1 in the same way as 0xA0 fills entries 2 and 3.
		case 182:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			ushort firstValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[3].Configs[0].SetValue(firstValue / 1000.0);
			ushort secondValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondValue);
			break;
		}
		// Write acknowledgement for step 8, the read of which fills BmsCfgs[1].
		case 174:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
			break;
		// BmsCfgs[1] gets a 16-bit value scaled by 1/1000, an unscaled 16-bit value and an
		// unscaled byte.
		case 175:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			ushort firstValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[1].Configs[0].SetValue(firstValue / 1000.0);
			ushort secondValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondValue);
			byte thirdValue = bytes[offset++];
			BmsInstance.BmsCfgs[1].Configs[2].SetValue(thirdValue);
			break;
		}
		// Write acknowledgement for step 14, the read of which fills FormCfg2[4].
		case 224:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
			break;
		// One temperature group with its own enable byte, in the same kelvin scaling as 0xDD.
		case 225:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg2[4].IsEnable = bytes[offset++] != 0;
			ushort warnning = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		// Write acknowledgement for the last step: it clears ShowExecuting right away and resets
		// ReadStatu to empty instead of showing a step.
		case 230:
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Unlike the earlier steps, ShowExecuting is cleared whether or not the reply is an
			// error.
			BmsInstance.ShowExecuting = false;
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = string.Empty;
			break;
		// Last read step: it ends the progress display like 0xE6, then fills FormCfg2[6] and
		// copies its enable byte to FormCfg2[5].
		case 231:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			BmsInstance.ShowExecuting = false;
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = string.Empty;
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			BmsInstance.FormCfg2[6].IsEnable = bytes[offset++] != 0;
			ushort warnning1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery1 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273.0).ToString("F2"));
			// The order is reversed compared with 0xDD and 0xDF: the first set goes to index 6 and
			// the second to index 5.
			BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
			ushort warnning2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnning2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect2 / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery2 = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		// Reads three 16-bit values into SystemCfgs[5], each multiplied by 10, then shows a
		// success notice.
		case 166:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			ushort firstValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
			ushort secondValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
			ushort thirdValue = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// Reads one unscaled 16-bit value into SystemCfgs[3] entry 0 and shows a success notice.
		case 237:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			ushort value = (ushort)((bytes[offset++] << 8) + bytes[offset++]);
			BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// The reply byte is looked up in RS485ProtocolCodes, and the index found becomes the
		// selected RS485 protocol.
		case 235:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int offset = 0;
			byte code = bytes[offset++];
			// The loop does not stop at the first match, so with duplicate codes the last index
			// wins. An unknown code leaves the setting unchanged.
			for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
			{
				if (RS485ProtocolCodes[i].Code == code)
				{
					BmsInstance.ProtocolSetting.RS485Protocol = i;
				}
			}
			break;
		}
		// Reply to the 0xFF command; its first payload byte is a sub-command that chooses how the
		// rest is read.
		case byte.MaxValue:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// An error reply shows only the error notice and stores nothing.
			if (_rpack.num != 0)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
				break;
			}
			byte[] bytes = _rpack.Bytes;
			// An empty payload has no sub-command byte and is ignored without a notice.
			if (bytes.Length == 0)
			{
				break;
			}
			byte subCommand = bytes[0];
			switch (subCommand)
			{
			// Sub-command 0xC0: byte 1 and the 16-bit value in bytes 2 and 3 go to the two rows
			// that GenSystemSettingPack created under the matching keys.
			case 192:
			{
				SystemConfig firstConfig = GlobalMaster.GetSystemConfig("0xFF_C0_0");
				SystemConfig secondConfig = GlobalMaster.GetSystemConfig("0xFF_C0_1");
				firstConfig.SetValue = bytes[1];
				// High byte first, for example 0x01 0x2C gives 300.
				secondConfig.SetValue = (bytes[2] << 8) + bytes[3];
				break;
			}
			case 194:
			{
				SystemConfig firstConfig = GlobalMaster.GetSystemConfig("0xFF_C2_0");
				SystemConfig secondConfig = GlobalMaster.GetSystemConfig("0xFF_C2_1");
				firstConfig.SetValue = bytes[1];
				secondConfig.SetValue = (bytes[2] << 8) + bytes[3];
				break;
			}
			case 196:
			{
				SystemConfig firstConfig = GlobalMaster.GetSystemConfig("0xFF_C4_0");
				SystemConfig secondConfig = GlobalMaster.GetSystemConfig("0xFF_C4_1");
				firstConfig.SetValue = bytes[1];
				secondConfig.SetValue = (bytes[2] << 8) + bytes[3];
				break;
			}
			// Sub-command 0xE5 is checked against a fixed byte sequence, and its result decides
			// between the success and error notices.
			case 229:
			{
				// The payload must be longer than 25 bytes. A shorter one leaves the inner switch
				// with no notice at all, because the common success notice below skips this
				// sub-command.
				if (bytes.Length <= 25)
				{
					break;
				}
				// Fixed 25-byte reference; the first 25 payload bytes must equal it exactly.
				byte[] expected = new byte[25]
				{
					229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
					173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
					188, 230, 152, 175, 58
				};
				// Only the first 25 bytes are compared; any bytes after them are not checked.
				if (bytes.Take(25).SequenceEqual(expected))
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				else
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				break;
			}
			// These sub-commands store nothing and only get the common success notice below. Any
			// other value not listed here does the same.
			case 193:
			case 195:
				break;
			}
			// This success notice fires after every sub-command that reaches this point, except
			// 229, which shows its own notice above.
			if (subCommand != 229)
			{
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		}
		}
	}
}
