/*
 * Decodes reply frames from a battery management board received over the serial link and stores
 * the results in the shared BmsInstance model, GlobalMaster configs and UI status flags. It also
 * builds the list of system-setting pages that later replies fill in by index. AnalyseData
 * switches on the reply's command byte. Most branches call GlobalMaster.RestoreStatus, read
 * big-endian fields from _rpack.Bytes with a running index, scale them and store them. Per-pack
 * values go to the slot at SelectPack - 1, and collections bound to the view are rebuilt on the UI
 * thread through DispatcherHelper. Parameter read and write replies also update ReadStatu with a
 * step out of 15, and many branches flash ShowSuccess, ShowErr or ShowUnSup for one or two seconds
 * on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol;

public partial class OT017_JS_UART_HS001_V10 : RS232Protocal
{
	/// <summary>
	/// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），应答 0xF0、0xF2、0xF4 的两个值（[13]~[15]），均衡状态页（[16]）。
	/// </summary>
	public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
	{
		// WithB35Pages receives the base page list and the result is extended in place. The order
		// of the Add calls below matters, because AnalyseData writes the 240, 242 and 244 replies
		// into SystemCfgs[13] to [15] and the 107 reply into SystemCfgs[16]; inserting a page
		// earlier would move those targets.
		var packs = WithB35Pages(base.GenSystemSettingPack());
		foreach (byte cmd in new byte[] { 0xF0, 0xF2, 0xF4 })
		{
			// One page per command byte. The matching AnalyseData cases fill two values on each
			// page: Configs[0] with the raw 16-bit value and Configs[1] with that value divided by
			// 1000.
			packs.Add(FramePage(cmd, 1, 2));
		}
		// The equilibrium page comes last, so it lines up with the SystemCfgs[16] slot that the
		// command 107 branch sets.
		packs.Add(EquilibriumPage());
		return packs;
	}

	/// <summary>
	/// _rpack.cmd picks the branch, _rpack.Bytes is the payload, and _rpack.num is a reply status.
	/// Most branches treat a num other than 0 as a device error. Almost every branch does nothing
	/// when Bytes is null. Scalar values are set on the calling thread; only ObservableCollection
	/// edits and the Notice popup are marshalled to the UI thread.
	/// </summary>
	public override void AnalyseData(RecivePack _rpack)
	{
		switch (_rpack.cmd)
		{
		// Status 9 in num means the toggle was rejected and the fault notice is shown. Any other
		// status counts as success. The branch returns instead of breaking, which has the same
		// effect because nothing follows the switch.
		case 99:
			if (_rpack.num == 9)
			{
				GlobalMaster.RestoreStatus();
				// Notice.Show creates UI elements, so it is queued onto the dispatcher thread
				// instead of running on the receive thread.
				DispatcherHelper.CheckBeginInvokeOnUI(delegate
				{
					Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
				});
			}
			else
			{
				GlobalMaster.RestoreStatus();
				// This is the success-flash pattern used throughout: ShowSuccess is raised, held
				// for one second on a thread-pool thread, then cleared. The sleep does not block
				// frame handling.
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			return;
		// Payloads shorter than 20 bytes are ignored entirely, including the RestoreStatus call,
		// so OldProtocol keeps its previous value.
		case 0:
			if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
			{
				GlobalMaster.RestoreStatus();
				// The whole payload is decoded as ASCII, and then NUL padding and spaces are
				// removed. For example, "V1.0" followed by NULs and blanks becomes "V1.0".
				string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				BmsInstance.OldProtocol = oldProtocol;
			}
			break;
		// Only the first payload byte is passed to InitPACKS, so Bytes must hold at least one byte
		// or indexing throws before RestoreStatus runs.
		case 144:
			if (_rpack.Bytes != null)
			{
				BmsInstance.InitPACKS(_rpack.Bytes[0]);
				GlobalMaster.RestoreStatus();
			}
			break;
		// Live analog data. PACKAnalog parses the payload for address adr and payload length
		// InfoLen. Only packs[0] is used, and it is written into the monitoring slot chosen by
		// SelectPack, which must be 1-based and within MonitoringData.
		case 66:
			if (_rpack.Bytes != null)
			{
				PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
				if (analog != null && analog.packs[0] != null)
				{
					BmsInstance.CurrentAdr = _rpack.adr;
					// Voltages arrive as integers divided by 1000 and currents as integers divided
					// by 100. For example, 52340 gives 52.34 and 1250 gives 12.5. The SOH, SOC,
					// cycle and capacity values are copied unscaled.
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[0].PackAllVoltage / 1000.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)analog.packs[0].PackCurrent / 100.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)analog.packs[0].IndependentVoltage / 1000.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)analog.packs[0].IndependentCurrent / 100.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
					// A reply with no cells leaves the existing cell list, the max/min values and
					// the voltage difference untouched.
					if (analog.packs[0].BatteryNum > 0)
					{
						// SingleBatteries is an ObservableCollection bound to the view, so it is
						// cleared and refilled on the dispatcher thread. The rebuild happens
						// asynchronously after this method has moved on.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							// Alarm and balance flags come from command 68, not from this reply.
							// They are copied out before Clear so the rebuilt rows do not lose
							// them until the next 68 reply arrives.
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
							{
								ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
								ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
								foreach (SingleBatteryVoltage battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
								{
									oldAlarms.Add(battery.Alarm);
									oldBalanced.Add(battery.IsBalanced);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									// Old flags are reused only when the new cell count is no
									// larger than the old one. Otherwise every cell restarts as
									// NORMAL and unbalanced. For example, 16 old rows and 15 new
									// cells keep their flags, but 16 old rows and 17 new cells
									// reset all of them.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (analog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[i] : PACKData.AlarmEnum.NORMAL, (analog.packs[0].BatteryNum <= oldBalanced.Count) && oldBalanced[i], false));
								}
							}
							else
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
								}
							}
						});
						// Extremes are taken from the received array on this thread, not from the
						// collection being rebuilt on the UI thread, so they are correct right
						// away.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
						// The cell indexes are 1-based, and a tie reports the first matching cell.
						// For example, voltages [3300, 3350, 3350] give Max 3350 at index 2 and
						// Min 3300 at index 1.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
						// The difference stays in the same raw units as SingleBatteryVoltages,
						// because neither extreme is scaled.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
					}
					// The last two temperature entries are the MOS sensor and the environment
					// sensor; all earlier ones are numbered cell sensors. For example, with
					// TemperatureNum 6, indexes 0 to 3 become TemperatureHeader1 to 4, index 4 is
					// MOS and index 5 is ENV.
					if (analog.packs[0].TemperatureNum > 0)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
							{
								// Temperature alarms are preserved per index whenever the old list
								// has that position. Unlike the cell list, a longer list keeps the
								// alarms it can match and gives NORMAL only to the new entries.
								ObservableCollection<PACKData.AlarmEnum> oldTempAlarms = new ObservableCollection<PACKData.AlarmEnum>();
								foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
								{
									oldTempAlarms.Add(temperature.Alarm);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
								{
									if (i < analog.packs[0].TemperatureNum - 2)
									{
										// Raw temperatures are tenths of a kelvin offset by 2730.
										// For example, 2980 gives (2980 - 2730) * 0.1 = 25.0,
										// rounded to one decimal.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < oldTempAlarms.Count()) ? oldTempAlarms[i] : PACKData.AlarmEnum.NORMAL));
									}
									else if (i == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < oldTempAlarms.Count()) ? oldTempAlarms[i] : PACKData.AlarmEnum.NORMAL));
									}
									else if (i == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < oldTempAlarms.Count()) ? oldTempAlarms[i] : PACKData.AlarmEnum.NORMAL));
									}
								}
							}
							else
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
								{
									if (i < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
								}
							}
						});
					}
					// CurrentMonitoringData refers to the slot object just updated, so views bound
					// to it follow the selected pack.
					BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
					GlobalMaster.RestoreStatus();
				}
				else
				{
					// On a parse failure the frame is dropped. The failure is logged only when
					// logging is enabled in SysConfig, errIndex is counted up, and RestoreStatus
					// is not called on this path.
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
			}
			break;
		// Alarm and status reply. Any exception while parsing or applying it is caught below,
		// logged if enabled, and counted in errIndex.
		case 68:
			if (_rpack.Bytes == null)
			{
				break;
			}
			try
			{
				PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
				if (alarms == null || alarms.packs[0] == null)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
					break;
				}
				// VAlarm is taken as is from the total-voltage alarm field of packs[0].
				BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
				// Each pair of equalisation bytes is expanded into per-cell flags that are indexed
				// by cell position below. These arrays must therefore have at least as many
				// entries as SingleBatteryAlarms.
				bool[] balanced = BalancedStatus2Array(new byte[2] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
				bool[] activeBalanced = BalancedStatus2Array(new byte[2] { alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2 });
				// Cell flags are applied only when the cell list built from the last 66 reply has
				// exactly as many rows as this reply has alarms. If the count differs, or no 66
				// reply has arrived yet, these flags are skipped for this frame.
				if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
				{
					for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = activeBalanced[i];
					}
				}
				// The same count-match rule applies to temperatures, so the list built from the 66
				// reply must include the MOS and ENV rows for the lengths to agree.
				if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
				{
					for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
					}
				}
				// Single-bit status flags: ProtectStates2 bit 7 means fully charged, and
				// ProtectStates3 bits 0 and 1 are the Bluetooth and WiFi states. In
				// InstructionsStates, bit 0 is Limit, bit 1 the charge MOS, bit 2 the discharge
				// MOS, bit 5 ACin and bit 7 the heater. For example, 0x26 turns on both MOS flags
				// and ACin and leaves heater and Limit off.
				BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 128;
				BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 1) == 1;
				BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 2) == 2;
				BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
				BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
				BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 128);
				BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 32;
				BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
				// ControlStates bit 6 drives the system lock flag.
				BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 64);
				// Current direction comes from SelectCurrent as stored by the last 66 reply. A
				// current of exactly 0 sets both flags false.
				BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
				BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
				// These two enable flags are inverted: the LED alarm and the limit are enabled
				// when ControlStates bits 5 and 4 are clear. The beep enable follows bit 0
				// directly.
				BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 32);
				BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 16);
				BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
				// Fault, protection and warning text is built per pack slot first. The Current*
				// properties then copy the selected pack's strings for display.
				BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
				BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
				BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
				BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
				// While DefaultStatus is set, the next 68 reply sets config 0x99_0809 from
				// ControlStates bit 3, inverted, and then clears the flag. Later replies therefore
				// leave that config alone.
				if (DefaultStatus)
				{
					GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
					DefaultStatus = false;
				}
				GlobalMaster.RestoreStatus();
			}
			catch (Exception ex)
			{
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
				{
					LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
				}
				BootStrapper.Resolve<TaskManager>().errIndex++;
			}
			break;
		// The first 20 payload bytes hold the software version as ASCII. A shorter payload makes
		// GetString throw, because no length check is made.
		case 193:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
				BmsInstance.SoftWareVersion = softWareVersion;
			}
			break;
		// The last 10 bytes hold the hardware version and everything before them is the software
		// version. For example, a 30-byte payload splits into 20 + 10. A payload under 10 bytes
		// gives a negative length and GetString throws.
		case 198:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				int softLength = _rpack.Bytes.Length - 10;
				string paceSoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softLength).Replace("\0", "").Replace(" ", "");
				BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
				string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softLength, 10).Replace("\0", "").Replace(" ", "");
				BmsInstance.HardwareVersion = hardwareVersion;
			}
			break;
		// The character count is half of InfoLen. The first 20 characters form BMSInfo and the
		// rest form PACKInfo. For example, InfoLen 80 gives 40 characters, split 20 and 20. With
		// 20 or fewer characters, PACKInfo is not touched.
		case 194:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				int infoLength = _rpack.InfoLen / 2;
				bool hasPackInfo = false;
				int packLength = infoLength - 20;
				string bmsInfo = string.Empty;
				string packInfo = string.Empty;
				for (int i = 0; i < infoLength; i++)
				{
					if (i <= 19)
					{
						// The payload is decoded in full on each iteration and one character is
						// cut out at position i, so i must stay within the decoded string.
						string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
						bmsInfo += character;
						continue;
					}
					hasPackInfo = true;
					if (i - 20 < packLength)
					{
						string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
						packInfo += character;
					}
				}
				bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
				if (hasPackInfo)
				{
					packInfo = packInfo.Replace("\0", "").Replace(" ", "");
					BmsInstance.PACKInfo = packInfo;
				}
				BmsInstance.BMSInfo = bmsInfo;
			}
			break;
		// Stored history records are read one reply at a time. An empty payload marks the end and
		// clears IsReadBoardRecords, and so does a null payload or any parse exception.
		case 161:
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
					byte[] bytes = _rpack.Bytes;
					SinglePackData record = new SinglePackData();
					// Layout: six bytes of year offset from 2000, month, day, hour, minute and
					// second; a cell count followed by 2 bytes per cell; a temperature count
					// followed by 2 bytes each; current, total voltage, remaining and full
					// capacity as 2 bytes each; five status bytes; and an optional instructions
					// byte.
					record.PackNo = 1;
					int index = 0;
					string dataTime = string.Empty;
					// Date and time parts are written without zero padding, unlike the 177 reply
					// that uses D2, so single-digit fields appear as one character.
					dataTime += (2000 + bytes[index++]);
					dataTime += "-";
					dataTime += bytes[index++];
					dataTime += "-";
					dataTime += bytes[index++];
					dataTime += " ";
					dataTime += bytes[index++];
					dataTime += ":";
					dataTime += bytes[index++];
					dataTime += ":";
					dataTime += bytes[index++];
					record.DataTime = dataTime;
					// Record numbers continue from the records already in BoardData, starting at 1
					// for an empty list.
					record.Index = BmsInstance.BoardData.Count() + 1;
					byte cellCount = bytes[index++];
					for (int i = 0; i < cellCount; i++)
					{
						// Cell voltages are kept raw as 16-bit big-endian integers, with the high
						// byte shifted 8 bits before the low byte is added.
						record.SingleBMSVoltages.Add((bytes[index++] << 8) + bytes[index++]);
					}
					byte temperatureCount = bytes[index++];
					for (int i = 0; i < temperatureCount; i++)
					{
						// Same 2730 offset as the live data. For example, bytes 0x0B,0xA4 are
						// 2980, which gives (2980 - 2730) / 10 = 25.0.
						double temperature = (double)((bytes[index++] << 8) + bytes[index++] - 2730) / 10.0;
						record.Temperatures.Add(temperature);
					}
					// Current is cast to short first so values with the top bit set become
					// negative. For example, 0xFF,0x38 gives -200, which becomes -2.00.
					record.Current = (double)(short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
					record.TotalVoltage = (double)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
					// Both capacities are stored at ten times the wire value, so 500 becomes 5000.
					// SOC below uses their ratio, so the factor cancels out.
					record.RemainingCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;
					record.FullCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;
					// SOC is remaining over full as a rounded percentage, clamped to 0 to 100. For
					// example, 4500 / 5000 gives 90. A full capacity of 0 gives infinity, which is
					// clamped to 100, or NaN when both are 0, which passes both checks.
					double soc = Math.Round((double)record.RemainingCapacity / (double)record.FullCapacity * 100.0, 0);
					if (soc > 100.0)
					{
						soc = 100.0;
					}
					if (soc < 0.0)
					{
						soc = 0.0;
					}
					record.SOC = soc;
					byte protectStates1 = bytes[index++];
					byte protectStates2 = bytes[index++];
					byte errStates = bytes[index++];
					byte alarmStates1 = bytes[index++];
					byte alarmStates2 = bytes[index++];
					byte instructionsStates = 0;
					// The instructions byte is read only if the payload extends past the alarm
					// bytes; otherwise it stays 0 and adds no protection text.
					if (bytes.Count() >= index + 1)
					{
						instructionsStates = bytes[index++];
					}
					// Max and Min throw on an empty list, so a record with a cell count of 0 lands
					// in the catch and ends the read.
					record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
					record.SingleMinVoltage = record.SingleBMSVoltages.Min();
					record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
					// A record carries only one fault byte, so 0 stands in for the second fault
					// argument, and the three-argument protection overload is used.
					record.ErrMsg = GetFaultStr(errStates, 0);
					record.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
					record.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
					// The grid columns are requested with this record's cell and temperature
					// counts for as long as isGenedSaveRecordsCloumn is false.
					if (!BmsInstance.isGenedSaveRecordsCloumn)
					{
						Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
					}
					// BoardData is bound to the view, so the add and the scroll message are queued
					// on the UI thread.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						BmsInstance.BoardData.Add(record);
						Messenger.Default.Send(new object(), "ScrollLast1");
					});
				}
				catch (Exception)
				{
					BmsInstance.IsReadBoardRecords = false;
				}
				break;
			}
			BmsInstance.IsReadBoardRecords = false;
			break;
		// The device clock reply has six bytes, with the year offset from 2000 and every other
		// field zero-padded with D2. For example, 9, 7, 2 in the time part give "09:07:02".
		case 177:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				string bMSTime = string.Empty;
				bMSTime += (2000 + bytes[0]);
				bMSTime += "-";
				bMSTime += bytes[1].ToString("D2");
				bMSTime += "-";
				bMSTime += bytes[2].ToString("D2");
				bMSTime += " ";
				bMSTime += bytes[3].ToString("D2");
				bMSTime += ":";
				bMSTime += bytes[4].ToString("D2");
				bMSTime += ":";
				bMSTime += bytes[5].ToString("D2");
				BmsInstance.BMSTime = bMSTime;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Parameter transfer replies come in pairs: the even command acknowledges a write and only
		// advances ReadStatu, and the odd command returns the values read. A nonzero num flashes
		// ShowErr for two seconds, but the progress text is still advanced.
		case 208:
			if (_rpack.Bytes != null)
			{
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
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
			}
			break;
		// Read replies 209, 211, 213 and 215 share one layout: an enable byte, three 16-bit
		// thresholds for warning, protection and recovery divided by 1000 and formatted F3, and a
		// delay byte times 100. For example, 0x0E,0x10 is 3600, which becomes "3.600", and a delay
		// of 20 becomes "2000".
		case 209:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		case 210:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// Same layout as 209, written to FormCfg1[1].
		case 211:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		// The progress step numbers do not follow command order: 212/213 report step 4 while
		// 214/215 report step 3.
		case 212:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// Same layout as 209, written to FormCfg1[2].
		case 213:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		case 214:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// Same layout as 209, written to FormCfg1[3].
		case 215:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
				byte delay = bytes[index++];
				BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
			}
			break;
		case 216:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// BmsCfgs[0] takes its two thresholds raw, without division, and the delay byte is
		// multiplied by 100 as in the FormCfg1 replies.
		case 217:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[0].SetValue(first);
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[1].SetValue(second);
				byte delay = bytes[index++];
				BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
			}
			break;
		case 218:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// Both thresholds are signed 16-bit values stored as magnitudes. For example, 0xFF,0x38 is
		// -200, which becomes 200. A raw 0x8000 is short.MinValue, for which Math.Abs throws
		// OverflowException.
		case 219:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
				short first = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(first));
				short second = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(second));
				byte delay = bytes[index++];
				BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
			}
			break;
		case 220:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// The thresholds are tenths of a kelvin converted to degrees by dividing by 10 and
		// subtracting 273. For example, 3231 becomes 323.1 - 273 = "50.10". One enable byte is
		// followed by two groups of three thresholds: the first goes to FormCfg2[0] and the second
		// to FormCfg2[2], which copies the same enable state.
		case 221:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
				int warnning2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)warnning2 / 10.0, 2) - 273.0).ToString("F2"));
				int protect2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
				int recovery2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		case 222:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// Same two-group layout as 221, written to FormCfg2[1] and FormCfg2[3].
		case 223:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
				int warnning2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)warnning2 / 10.0, 2) - 273.0).ToString("F2"));
				int protect2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
				int recovery2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		case 226:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// A signed current stored as its magnitude, then a delay byte scaled by 25 instead of the
		// 100 used elsewhere. For example, 40 becomes 1000.
		case 227:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				short current = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(current));
				byte delay = bytes[index++];
				BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
			}
			break;
		case 228:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// This reply carries a single delay byte, scaled by 25 and stored into Configs[5].
		case 229:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				byte delay = bytes[index];
				BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
			}
			break;
		case 168:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// A voltage divided by 1000 goes to BmsCfgs[3].Configs[2] and a raw value to Configs[3].
		// The 182 reply fills Configs[0] and [1] of the same group with the same layout.
		case 160:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)voltage / 1000.0);
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[3].SetValue(second);
			}
			break;
		case 181:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		case 182:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)voltage / 1000.0);
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[1].SetValue(second);
			}
			break;
		case 174:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// BmsCfgs[1] gets a voltage divided by 1000, a raw 16-bit value and a raw single byte,
		// five bytes in total.
		case 175:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)voltage / 1000.0);
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[1].SetValue(second);
				byte third = bytes[index++];
				BmsInstance.BmsCfgs[1].Configs[2].SetValue(third);
			}
			break;
		case 224:
			if (_rpack.Bytes != null)
			{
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
			}
			break;
		// A single threshold group (enable byte plus three temperatures, converted as in 221) goes
		// to FormCfg2[4].
		case 225:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// This is the last write step. ShowExecuting is cleared at once, whatever the status, and
		// the progress text is emptied.
		case 230:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				BmsInstance.ShowExecuting = false;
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
				BmsInstance.ReadStatu = string.Empty;
			}
			break;
		// The last read step clears the executing flag and the progress text. Its first threshold
		// group goes to FormCfg2[6] and the second to FormCfg2[5], the reverse of the ordering
		// used by 221 and 223.
		case 231:
			if (_rpack.Bytes != null)
			{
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
				int index = 0;
				BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
				int warnning = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
				int protect = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
				int recovery = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
				int warnning2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)warnning2 / 10.0, 2) - 273.0).ToString("F2"));
				int protect2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
				int recovery2 = (bytes[index++] << 8) + bytes[index++];
				BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		// Three 16-bit values are multiplied by 10 and assigned to the SetValue property. For
		// example, 500 becomes 5000.
		case 166:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[0].SetValue = (int)first * 10;
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[1].SetValue = (int)second * 10;
				ushort third = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[2].SetValue = (int)third * 10;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 237:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[3].Configs[0].SetValue = first;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// Exactly three bytes give the CAN protocol, RS485 protocol and mode values. Any other
		// length sets all three to -1.
		case 235:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes.Length == 3)
				{
					BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
					BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
					BmsInstance.ProtocolSetting.Mode = bytes[index++];
				}
				else
				{
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -1;
				}
			}
			break;
		// Payload: a CAN protocol count followed by that many serial bytes, then an RS485 count
		// followed by its serial bytes. Names arrive separately in the 97 reply.
		case 96:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				byte canCount = bytes[index++];
				BmsInstance.CANProtocolNumber = canCount;
				for (int i = 0; i < canCount; i++)
				{
					BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
				}
				byte rs485Count = bytes[index++];
				BmsInstance.RS485ProtocolNumber = rs485Count;
				for (int i = 0; i < rs485Count; i++)
				{
					BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
				}
			}
			break;
		// Protocol names. PACKCOMMAND[0] set to 0 selects ASCII names, PACKCOMMAND[1] set to 1
		// targets the RS485 list and anything else the CAN list, and PACKCOMMAND[2] must equal the
		// count byte, otherwise the reply is ignored.
		case 97:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				byte count = bytes[index++];
				bool isAscii = _rpack.PACKCOMMAND[0] == 0;
				if (count == _rpack.PACKCOMMAND[2])
				{
					ObservableCollection<ProtocolItem> protocolList = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
					for (int i = 0; i < count; i++)
					{
						// Each entry is a serial byte followed by a NUL-terminated name. The index
						// advances past the terminator so the next entry starts on its serial
						// byte.
						byte protocolNumber = bytes[index++];
						string protocolName = "";
						if (isAscii)
						{
							while (index < bytes.Length)
							{
								string character = Encoding.ASCII.GetString(bytes, index++, 1);
								if (character == "\0")
								{
									break;
								}
								protocolName += character;
							}
						}
						else
						{
							List<byte> nameBytes = new List<byte>();
							while (index < bytes.Length)
							{
								byte item = bytes[index++];
								if (item == 0)
								{
									break;
								}
								nameBytes.Add(item);
							}
							// A name whose first byte is 0xE0 to 0xEF, so its hex text starts with
							// "E", is decoded as UTF-8; any other name is decoded as GB2312. For
							// example, a first byte of 0xE4 gives "E4…" and takes the UTF-8 path.
							if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
							{
								protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
							}
							else
							{
								protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
							}
						}
						// Names are matched by serial to items created from the 96 reply. Serials
						// that are not in the list are skipped.
						ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
						if (protocolItem != null)
						{
							protocolItem.ProtocolName = protocolName;
						}
					}
				}
			}
			break;
		// Two bytes give the active CAN and RS485 serials, which are turned into list positions.
		// If a serial is not found, that property keeps its previous value. Mode is set to -2 on
		// both paths.
		case 98:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes.Length == 2)
				{
					byte canSerial = bytes[index++];
					for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
					{
						if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
						{
							BmsInstance.ProtocolSetting.CanProtocol = i;
							break;
						}
					}
					byte rs485Serial = bytes[index++];
					for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
					{
						if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
						{
							BmsInstance.ProtocolSetting.RS485Protocol = i;
							break;
						}
					}
					BmsInstance.ProtocolSetting.Mode = -2;
					break;
				}
				BmsInstance.ProtocolSetting.CanProtocol = -1;
				BmsInstance.ProtocolSetting.RS485Protocol = -1;
				BmsInstance.ProtocolSetting.Mode = -2;
			}
			break;
		// These replies do not call RestoreStatus. Instead they zero the TaskManager communication
		// entry for the pack selected in SerialConnectViewModel and set Analysed.
		case 100:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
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
				int index = 0;
				// The first byte is 1 for a supported reply. The else-if tests the same byte, so
				// the unsupported check tests bytes[0], and anything else shows an error.
				if (bytes[index++] == 1)
				{
					// The connection state byte maps values 0 to 4 onto resource strings; any
					// other value shows the literal "Unknown".
					switch (bytes[index++])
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
					// Six MAC bytes are shown as 12 hex characters without separators. For
					// example, A1 B2 C3 D4 E5 F6 becomes "A1B2C3D4E5F6".
					byte[] mac = new byte[6];
					Array.Copy(_rpack.Bytes, index, mac, 0, 6);
					string macText = BitConverter.ToString(mac).Replace("-", "");
					BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macText;
					index += 6;
					// The remaining fields are length-prefixed ASCII strings read in order:
					// firmware, license, a single signal-strength byte, SSID and password. Each
					// length byte moves the index past its text.
					byte firmwareLength = bytes[index++];
					string firmwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, firmwareLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion;
					index += firmwareLength;
					byte licenseLength = bytes[index++];
					string license = Encoding.ASCII.GetString(_rpack.Bytes, index, licenseLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license;
					index += licenseLength;
					byte rssi = bytes[index++];
					BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
					byte ssidLength = bytes[index++];
					string ssid = Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
					index += ssidLength;
					byte passwordLength = bytes[index++];
					string password = Encoding.ASCII.GetString(_rpack.Bytes, index, passwordLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				else if (bytes[0] == 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowUnSup = true;
						Thread.Sleep(2000);
						BmsInstance.ShowUnSup = false;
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
			}
			break;
		case 102:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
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
				int index = 0;
				// The supported flag is followed by a length byte and ASCII text, stored into
				// SystemCfgs[9].Configs[0].
				if (bytes[index++] == 1)
				{
					byte length = bytes[index++];
					string text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				else if (bytes[0] == 0)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowUnSup = true;
						Thread.Sleep(2000);
						BmsInstance.ShowUnSup = false;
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
			}
			break;
		case 103:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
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
				// bytes[5] is the result (0 for handled, 1 for unsupported), and bytes[3..4] form
				// a big-endian sub-command. For example, 0x0F,0x04 gives 3844. The payload needs
				// at least 9 bytes for the branches that read bytes[8].
				if (bytes[5] == 0)
				{
					switch ((bytes[3] << 8) + bytes[4])
					{
					case 3843:
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					case 3844:
						// A nonzero byte 8 is shown with the dbm suffix. A zero shows the
						// Bluetooth name error text and flashes an error.
						if (bytes[8] > 0)
						{
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
						}
						else
						{
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						break;
					case 3845:
						// Same rule as 3844, written to SystemCfgs[11] with the SSID error text.
						if (bytes[8] > 0)
						{
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
						}
						else
						{
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						break;
					default:
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
				}
				else if (bytes[5] == 1)
				{
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowUnSup = true;
						Thread.Sleep(2000);
						BmsInstance.ShowUnSup = false;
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
			}
			break;
		case 128:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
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
				int index = 0;
				// A first byte of 0 means the external clock and anything else internal; a second
				// byte of 0 means normal. The next two bytes are a big-endian operating time shown
				// as a decimal string. For example, 0x01,0x2C gives "300".
				BmsInstance.MCUFreqClockType = ((bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal"));
				BmsInstance.AbnormalStatusOfMCU = ((bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal"));
				ushort operatingTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// The 240, 242 and 244 replies fill pages 13 to 15 the same way: a raw 16-bit value, then
		// a 16-bit value divided by 1000. For example, 3650 becomes 3.65.
		case 240:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[13].Configs[0].SetValue = first;
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[13].Configs[1].SetValue = (double)second / 1000.0;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 242:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[14].Configs[0].SetValue = first;
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[14].Configs[1].SetValue = (double)second / 1000.0;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 244:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort first = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[15].Configs[0].SetValue = first;
				ushort second = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[15].Configs[1].SetValue = (double)second / 1000.0;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 107:
			if (_rpack.Bytes != null)
			{
				BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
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
				// Any nonzero first byte turns the equilibrium switch on.
				if (bytes[0] == 0)
				{
					BmsInstance.SystemCfgs[16].Configs[0].BValue = false;
				}
				else
				{
					BmsInstance.SystemCfgs[16].Configs[0].BValue = true;
				}
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		// A successful reply longer than 25 bytes whose first byte is 229 is compared with a fixed
		// 25-byte prefix: a match flashes success and a mismatch flashes an error. Shorter
		// payloads, other first bytes and nonzero status produce no flash.
		case 255:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				if (_rpack.num == 0)
				{
					byte[] bytes = _rpack.Bytes;
					if (bytes.Length > 25 && bytes[0] == 229)
					{
						byte[] expectedPrefix = new byte[25]
						{
							229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
							173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
							188, 230, 152, 175, 58
						};
						if (bytes.Take(25).SequenceEqual(expectedPrefix))
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
							break;
						}
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
				}
			}
			break;
		// Commands without their own branch count as plain acknowledgements: status 0 flashes
		// success, anything else flashes an error, and RestoreStatus runs in both cases.
		default:
			if (_rpack.Bytes != null)
			{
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
		}
	}
}
