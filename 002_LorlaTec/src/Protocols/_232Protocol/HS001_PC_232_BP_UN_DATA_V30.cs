/*
 * Decodes one reply frame from the battery management board over the serial link and writes the
 * result into the shared BmsInstance model that the monitoring and settings views read.
 * AnalyseData switches on the command byte and, in most branches, first calls
 * GlobalMaster.RestoreStatus, then reads big-endian fields from the payload with a running index,
 * and finally flashes ShowSuccess, ShowErr or ShowUnSup from a thread-pool task so the decoding
 * thread never sleeps. Changes to bound ObservableCollections are queued to the UI thread through
 * DispatcherHelper, while scalar properties are set on the calling thread. Paired write and read
 * replies for the parameter pages advance ReadStatu through "(n/15)" steps and fill FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs. The alarm reply (68) only updates per-cell and per-sensor
 * entries after the analog reply (66) has built lists of matching length, and the protocol-name
 * reply (97) only renames items that the protocol-list reply (96) has already added.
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
	
	public partial class HS001_PC_232_BP_UN_DATA_V30 : RS232Protocal
	{
		
		/// <summary>
		/// Handles one received pack: cmd selects the branch, Bytes is the payload, and num is read
		/// as a result code by many branches, where nonzero means the board refused or failed the
		/// request. The method returns nothing; every effect lands on BmsInstance, GlobalMaster,
		/// the TaskManager counters or the log. A null payload makes nearly every branch do
		/// nothing, not even RestoreStatus.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte command = _rpack.cmd;
			// Case labels are decimal command codes; for example 66 is 0x42 and 68 is 0x44, the
			// hex forms that appear in the log messages of those branches.
			switch (command)
			{
			case 99:
			{
				// A result code of 9 is the only failure handled here; any other num value for
				// command 99 counts as success.
				if (_rpack.num == 9)
				{
					// RestoreStatus runs on both the failure and the success path, before any
					// feedback is shown.
					GlobalMaster.RestoreStatus();
					// Notice.Show is a WPF call, so it is posted to the dispatcher;
					// CheckBeginInvokeOnUI runs the delegate inline when already on the UI thread
					// and queues it otherwise. The notice uses the combined Toggle and Fault text,
					// the SoftwareSetting title, a 3 second duration and an error icon.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate()
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[]
						{
							"Toggle",
							"Fault"
						}), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
					});
					return;
				}
				GlobalMaster.RestoreStatus();
				// Success is shown by raising ShowSuccess for one second on a thread-pool task,
				// the same pattern used by every later success branch; the analyser thread returns
				// at once.
				Task.Factory.StartNew(delegate()
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				return;
			}
			case 0:
			{
				// Replies shorter than 20 bytes fall through to break, so neither RestoreStatus
				// nor OldProtocol is touched.
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					// The whole payload is read as ASCII and every NUL and space is removed, so a
					// payload such as "AB 1" followed by NULs becomes "AB1".
					BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
					return;
				}
				break;
			}
			case 144:
			{
				if (_rpack.Bytes != null)
				{
					// The first payload byte is passed to InitPACKS; this branch then clears the
					// communication and TimeOutTimes entries at the
					// SerialConnectViewModel.SelectPack index and sets Analysed, without calling
					// RestoreStatus.
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					// TaskManager arrays are indexed directly by
					// SerialConnectViewModel.SelectPack, while MonitoringData below is indexed by
					// BmsInstance.SelectPack - 1; the two selectors are different properties with
					// different bases.
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().TimeOutTimes[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					return;
				}
				break;
			}
			case 66:
			{
				if (_rpack.Bytes != null)
				{
					// PACKAnalog parses the analog payload using the reply address and InfoLen;
					// only its first pack entry is used in the rest of this branch.
					PACKAnalog packanalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (packanalog != null && packanalog.packs[0] != null)
					{
						// Plausibility check: the sum of the cell voltages must lie within 80% to
						// 120% of the reported pack voltage, both in the same raw units. With
						// PackAllVoltage 52000 the accepted range is 41600 to 62400, so a sum of
						// 40000 is rejected.
						double voltageSum = 0.0;
						// CurrentAdr is updated before the check, so it changes even when the
						// frame is later discarded.
						BmsInstance.CurrentAdr = _rpack.adr;
						foreach (double voltage in packanalog.packs[0].SingleBatteryVoltages)
						{
							voltageSum += voltage;
						}
						// A rejected frame is logged only when SysConfig.Log is true, increments
						// TaskManager.errIndex, and returns without touching MonitoringData or
						// calling RestoreStatus.
						if (voltageSum < packanalog.packs[0].PackAllVoltage * 0.8 || voltageSum > packanalog.packs[0].PackAllVoltage * 1.2)
						{
							if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
							}
							LorlaTec.Service.BootStrapper.Resolve<TaskManager>().errIndex++;
							return;
						}
						// MonitoringData is a zero-based list addressed by the one-based
						// BmsInstance.SelectPack, so pack 1 writes slot 0. Voltages are divided by
						// 1000 and currents by 100: a raw 52000 becomes 52.0 and a raw -1234
						// becomes -12.34.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packanalog.packs[0].PackAllVoltage / 1000.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packanalog.packs[0].PackCurrent / 100.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packanalog.packs[0].SOH;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packanalog.packs[0].SOC;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packanalog.packs[0].Cycles;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packanalog.packs[0].PackRemainingCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packanalog.packs[0].PackFullyCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packanalog.packs[0].IndependentVoltage / 1000.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packanalog.packs[0].IndependentCurrent / 100.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packanalog.packs[0].AllFullyCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packanalog.packs[0].AllRemainingCapacity;
						// Cell entries and the min/max statistics are refreshed only when the
						// frame reports at least one cell; with zero cells the previous list and
						// statistics stay as they were.
						if (packanalog.packs[0].BatteryNum > 0)
						{
							// SingleBatteries is a UI-bound collection, so it is rebuilt on the
							// dispatcher; the lambda captures packanalog and reads it when the
							// dispatcher runs it, which can be after this method has returned.
							DispatcherHelper.CheckBeginInvokeOnUI(delegate()
							{
								// When the list already has entries, each cell's Alarm and
								// IsBalanced are saved by position before the list is cleared, so
								// the states written by the alarm reply survive the rebuild.
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
								{
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									ObservableCollection<bool> balanced = new ObservableCollection<bool>();
									ObservableCollection<bool> activeBalanced = new ObservableCollection<bool>();
									foreach (SingleBatteryVoltage singleBatteryVoltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
									{
										alarms.Add(singleBatteryVoltage.Alarm);
										balanced.Add(singleBatteryVoltage.IsBalanced);
										activeBalanced.Add(singleBatteryVoltage.IsActiveBalanced);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
									for (int i = 0; i < packanalog.packs[0].BatteryNum; i++)
									{
										// Saved states are reused only if the new cell count is
										// not larger than the saved count: 16 saved and 16 new
										// keeps all of them, while 17 new against 16 saved resets
										// every cell to NONE and false. The last constructor
										// argument is always false here.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packanalog.packs[0].SingleBatteryVoltages[i], (packanalog.packs[0].BatteryNum <= alarms.Count) ? alarms[i] : PACKData.AlarmEnum.NONE, (packanalog.packs[0].BatteryNum <= balanced.Count) && balanced[i], false));
									}
									return;
								}
								// First fill with an empty list: cells get only their one-based
								// number and voltage, with the constructor's default states.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < packanalog.packs[0].BatteryNum; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packanalog.packs[0].SingleBatteryVoltages[i]));
								}
							});
							// Min and max come from the parsed array on the calling thread, so
							// they are set without waiting for the dispatcher rebuild.
							// Array.IndexOf returns the first match, plus one for a one-based cell
							// number: voltages 3300, 3350, 3290 give max 3350 at cell 2, min 3290
							// at cell 3, and a difference of 60.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Max();
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packanalog.packs[0].SingleBatteryVoltages.Min();
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(packanalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(packanalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
						}
						// The last two sensors are named with the MOS and ENV headers and all
						// earlier ones are numbered: with TemperatureNum 6, indices 0 to 3 become
						// TemperatureHeader1 to TemperatureHeader4, index 4 is MOS and index 5 is
						// ENV.
						if (packanalog.packs[0].TemperatureNum > 0)
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate()
							{
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
								{
									// Temperature alarms are reused per position when that index
									// existed before, unlike the all-or-nothing rule used for
									// cells, so a grown sensor list keeps the alarms of its first
									// entries.
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									foreach (TemperatureInfo temperatureInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
									{
										alarms.Add(temperatureInfo.Alarm);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
									for (int i = 0; i < packanalog.packs[0].TemperatureNum; i++)
									{
										if (i < packanalog.packs[0].TemperatureNum - 2)
										{
											// Each raw value is converted as (raw - 2730) * 0.1
											// and rounded to one decimal: 2980 gives 25.0 and 2700
											// gives -3.0.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < alarms.Count) ? alarms[i] : PACKData.AlarmEnum.NONE));
										}
										else if (i == packanalog.packs[0].TemperatureNum - 2)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < alarms.Count) ? alarms[i] : PACKData.AlarmEnum.NONE));
										}
										else if (i == packanalog.packs[0].TemperatureNum - 1)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < alarms.Count) ? alarms[i] : PACKData.AlarmEnum.NONE));
										}
									}
									return;
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < packanalog.packs[0].TemperatureNum; i++)
								{
									if (i < packanalog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
									}
									else if (i == packanalog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
									}
									else if (i == packanalog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packanalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
									}
								}
							});
						}
						// CurrentMonitoringData is set to the same object held in the pack slot,
						// and RestoreStatus runs only on this accepted path.
						BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
						GlobalMaster.RestoreStatus();
						return;
					}
					// Reached when the parser yields no first pack; the entry is logged as a
					// length problem when logging is on, and errIndex is incremented.
					if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
					}
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().errIndex++;
					return;
				}
				break;
			}
			case 68:
			{
				if (_rpack.Bytes != null)
				{
					try
					{
						// Parsing and applying the alarm frame happen inside try; any exception is
						// logged with its text when logging is on and increments errIndex, leaving
						// RestoreStatus uncalled.
						PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (packAlarms == null || packAlarms.packs[0] == null)
						{
							if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析44命令失败,丢弃");
							}
							LorlaTec.Service.BootStrapper.Resolve<TaskManager>().errIndex++;
							break;
						}
						BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
						// Both balancing state bytes are expanded by BalancedStatus2Array, and the
						// results are read by cell index in the loop below.
						bool[] balancedStates = BalancedStatus2Array(new byte[]
						{
							packAlarms.packs[0].EqualisationStates1,
							packAlarms.packs[0].EqualisationStates2
						});
						bool[] activeBalancedStates = BalancedStatus2Array(new byte[]
						{
							packAlarms.packs[0].ActiveEqualisationStates1,
							packAlarms.packs[0].ActiveEqualisationStates2
						});
						// Per-cell alarms and balancing flags are applied only when the cell list
						// built by command 66 has exactly as many entries as the alarm array. An
						// alarm frame that arrives before the first analog frame, or with a
						// different count, leaves the cells untouched.
						if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
						{
							for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStates[i];
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = activeBalancedStates[i];
							}
						}
						// The same equal-length rule applies to temperatures, so positions line up
						// with the sensor list built by command 66, including the MOS and ENV
						// entries at the end.
						if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
						{
							for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
							}
						}
						// Single status bits: bit 7 (128) of ProtectStates2, bits 0 and 1 of
						// ProtectStates3, and bits 0, 1, 2, 5 and 7 of InstructionsStates. For
						// example InstructionsStates 0x86 (134) sets bits 1, 2 and 7, so the
						// charge MOS, discharge MOS and heater flags are true while ACin and Limit
						// are false.
						BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 128) == 128;
						BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 1) == 1;
						BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 2) == 2;
						BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
						BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
						BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 128) == 128);
						BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 32) == 32;
						BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 1) == 1;
						BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 64) == 64);
						// These two flags come from the sign of SelectCurrent, which was stored by
						// the last accepted 66 frame and is not part of this payload; a current of
						// exactly zero makes both false.
						BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
						BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
						// LED alarm and limit enables are inverted, so a set bit means disabled:
						// ControlStates 0x20 disables the LED alarm. The beep enable on bit 0 is
						// not inverted.
						BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 32) != 32);
						BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 16) != 16);
						BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
						// Fault, protection and warning texts are stored in the pack's slot and
						// then copied to the Current properties shown for the selected pack.
						BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
						BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, new byte?(packAlarms.packs[0].InstructionsStates), new byte?(packAlarms.packs[0].ProtectStates3));
						BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
						BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
						BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
						BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
						// DefaultStatus acts as a one-shot: only the first successful alarm frame
						// seeds system config "0x99_0809" from ControlStates bit 3, inverted, and
						// later frames leave it alone.
						if (DefaultStatus)
						{
							GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
							DefaultStatus = false;
						}
						GlobalMaster.RestoreStatus();
					}
					catch (Exception ex)
					{
						if (LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
						{
							LogHelper.WriteLog("解析44命令失败,丢弃，" + ((ex != null) ? ex.ToString() : null));
						}
						LorlaTec.Service.BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			}
			case 193:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Only the first 20 bytes at most are read as the version, and NULs and spaces
					// are removed.
					string softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softwareVersion;
					return;
				}
				break;
			}
			case 198:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The last 10 bytes hold the hardware version and everything before them the
					// software version. A 30-byte payload splits into bytes 0-19 and 20-29. A
					// payload shorter than 10 bytes gives a software length of 0, so the whole
					// payload becomes the hardware version.
					int softwareLength = Math.Max(_rpack.Bytes.Length - 10, 0);
					string softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = softwareVersion;
					string hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, softwareLength, _rpack.Bytes.Length - softwareLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
					return;
				}
				break;
			}
			case 194:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The character count is half of InfoLen, capped at the payload length. The
					// first 20 characters become BMSInfo and the rest PACKInfo: InfoLen 80 with 40
					// payload bytes gives 40 characters, split 0-19 and 20-39.
					int infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
					bool hasPackInfo = false;
					int packInfoLength = infoLength - 20;
					string bmsInfo = string.Empty;
					string packInfo = string.Empty;
					for (int i = 0; i < infoLength; i++)
					{
						if (i <= 19)
						{
							// ASCII maps one byte to one character, so Substring(i, 1) of the
							// decoded payload is the character for byte i.
							string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
							bmsInfo += character;
						}
						else
						{
							hasPackInfo = true;
							if (i - 20 < packInfoLength)
							{
								string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								packInfo += character;
							}
						}
					}
					bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
					// When 20 or fewer characters are available, PACKInfo keeps its previous value
					// and only BMSInfo is replaced.
					if (hasPackInfo)
					{
						packInfo = packInfo.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = packInfo;
					}
					BmsInstance.BMSInfo = bmsInfo;
					return;
				}
				break;
			}
			case 161:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// An empty payload marks the end of the stored-record transfer and clears
					// IsReadBoardRecords.
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
						return;
					}
					try
					{
						byte[] bytes = _rpack.Bytes;
						SinglePackData singlePackData = new SinglePackData();
						singlePackData.PackNo = 1;
						int index = 0;
						// Record layout begins with six time bytes; the year byte is added to 2000
						// and no field is zero-padded, so a minute byte of 5 shows as "5", unlike
						// the padded clock text of command 177.
						singlePackData.DataTime = string.Concat(new string[]
						{
							(bytes[index++] + 2000).ToString(),
							"-",
							bytes[index++].ToString(),
							"-",
							bytes[index++].ToString(),
							" ",
							bytes[index++].ToString(),
							":",
							bytes[index++].ToString(),
							":",
							bytes[index++].ToString()
						});
						// Records are numbered one-based from the current BoardData count.
						singlePackData.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
						// A count byte is followed by that many big-endian 16-bit cell voltages,
						// kept unscaled. Temperatures follow in the same count-then-values form,
						// converted as (raw - 2730) / 10.
						int voltageCount = bytes[index++];
						for (int i = 0; i < voltageCount; i++)
						{
							singlePackData.SingleBMSVoltages.Add((double)(ushort)((bytes[index++] << 8) + bytes[index++]));
						}
						int temperatureCount = bytes[index++];
						for (int i = 0; i < temperatureCount; i++)
						{
							double temperature = ((ushort)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
							singlePackData.Temperatures.Add(temperature);
						}
						// Current is signed and divided by 100, so bytes FF 38 give -200 and then
						// -2.00. Total voltage is unsigned divided by 1000, and both capacities
						// are multiplied by 10.
						singlePackData.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
						singlePackData.TotalVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
						singlePackData.RemainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
						singlePackData.FullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
						// SOC is remaining over full capacity as a rounded percentage, clamped to
						// 0-100: 5000 of 10000 gives 50. With a full capacity of 0, a nonzero
						// remaining capacity gives infinity, which clamps to 100, and a zero
						// remaining capacity gives NaN, which neither comparison changes.
						double soc = Math.Round((double)singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0, 0);
						if (soc > 100.0)
						{
							soc = 100.0;
						}
						if (soc < 0.0)
						{
							soc = 0.0;
						}
						singlePackData.SOC = soc;
						byte protectStates1 = bytes[index++];
						byte protectStates2 = bytes[index++];
						byte errStates = bytes[index++];
						byte alarmStates1 = bytes[index++];
						byte alarmStates2 = bytes[index++];
						// The instruction byte is read only when the payload still has a byte
						// left; otherwise 0 is used.
						byte instructionsStates = 0;
						if (bytes.Length >= index + 1)
						{
							instructionsStates = bytes[index++];
						}
						// Max and Min throw on an empty voltage list, and short payloads throw on
						// indexing. Both land in the catch below, which stops the record read.
						singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
						singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
						singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
						// A record carries a single fault byte and no fourth protection byte, so 0
						// and null are passed where the live alarm frame passes real values.
						singlePackData.ErrMsg = GetFaultStr(errStates, 0);
						singlePackData.ProtectMsg = GetProtectStr(protectStates1, protectStates2, new byte?(instructionsStates), null);
						singlePackData.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
						// While the column flag is false, each record asks the view to generate
						// board columns sized to its cell and temperature counts; the flag is not
						// changed here.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count<double>(), singlePackData.Temperatures.Count<double>()), "GenBoardColumn");
						}
						// The record is added on the UI thread because BoardData is bound to the
						// view; the message that follows asks the view to scroll to the last row.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate()
						{
							BmsInstance.BoardData.Add(singlePackData);
							Messenger.Default.Send<object>(new object(), "ScrollLast1");
						});
					}
					catch (Exception)
					{
						BmsInstance.IsReadBoardRecords = false;
					}
				}
				else
				{
					BmsInstance.IsReadBoardRecords = false;
					return;
				}
				break;
			}
			case 177:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					string time = string.Empty;
					// The clock text is year + 2000, then month, day, hour, minute and second
					// padded to two digits with D2, so bytes 9 and 5 show as "09" and "05".
					time += (bytes[0] + 2000).ToString();
					time += "-";
					time += bytes[1].ToString("D2");
					time += "-";
					time += bytes[2].ToString("D2");
					time += " ";
					time += bytes[3].ToString("D2");
					time += ":";
					time += bytes[4].ToString("D2");
					time += ":";
					time += bytes[5].ToString("D2");
					BmsInstance.BMSTime = time;
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			}
			case 208:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Write acknowledgements for the parameter pages: a nonzero result clears
					// ShowExecuting and flashes ShowErr for 2 seconds, but ReadStatu still moves
					// to this step. Steps do not follow command order; for example 212 and 213
					// report step 4 while 214 and 215 report step 3.
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
					return;
				}
				break;
			}
			case 209:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Read replies are decoded even when num is nonzero; the error flash and the
					// field updates both happen.
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Layout for 209, 211, 213 and 215: an enable byte, three big-endian unsigned
					// values divided by 1000 and shown with three decimals, then a delay byte
					// times 100. Bytes 0D 48 give 3400 and then "3.400", and a delay byte of 5
					// gives "500". The payload must hold at least 8 bytes.
					BmsInstance.FormCfg1[0].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));
					byte delayValue = bytes[index++];
					BMSFormConfig1 formConfig = BmsInstance.FormCfg1[0];
					formConfig.SetProtectionDelayValue((delayValue * 100).ToString());
					return;
				}
				break;
			}
			case 210:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
					return;
				}
				break;
			}
			case 211:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Same layout as command 209, written to FormCfg1 slot 1.
					BmsInstance.FormCfg1[1].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));
					byte delayValue = bytes[index++];
					BMSFormConfig1 formConfig = BmsInstance.FormCfg1[1];
					formConfig.SetProtectionDelayValue((delayValue * 100).ToString());
					return;
				}
				break;
			}
			case 212:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
					return;
				}
				break;
			}
			case 213:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Same layout as command 209, written to FormCfg1 slot 2 although the step is
					// 4 of 15.
					BmsInstance.FormCfg1[2].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));
					byte delayValue = bytes[index++];
					BMSFormConfig1 formConfig = BmsInstance.FormCfg1[2];
					formConfig.SetProtectionDelayValue((delayValue * 100).ToString());
					return;
				}
				break;
			}
			case 214:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
					return;
				}
				break;
			}
			case 215:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Same layout as command 209, written to FormCfg1 slot 3 at step 3 of 15.
					BmsInstance.FormCfg1[3].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));
					byte delayValue = bytes[index++];
					BMSFormConfig1 formConfig = BmsInstance.FormCfg1[3];
					formConfig.SetProtectionDelayValue((delayValue * 100).ToString());
					return;
				}
				break;
			}
			case 216:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
					return;
				}
				break;
			}
			case 217:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Values for BmsCfgs[0] are stored unscaled, except the delay byte, which is
					// multiplied by 100.
					BmsInstance.BmsCfgs[0].IsEnable = (bytes[index++] != 0);
					ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
					ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
					byte delayValue = bytes[index++];
					BmsInstance.BmsCfgs[0].Configs[2].SetValue(delayValue * 100);
					return;
				}
				break;
			}
			case 218:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
					return;
				}
				break;
			}
			case 219:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					BmsInstance.BmsCfgs[2].IsEnable = (bytes[index++] != 0);
					// These two values are signed and stored as absolute values, so bytes FF 38
					// (-200) store 200. A raw -32768 has no positive short, and Math.Abs throws
					// OverflowException for it.
					short firstValue = (short)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
					short secondValue = (short)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
					byte delayValue = bytes[index++];
					BmsInstance.BmsCfgs[2].Configs[2].SetValue(delayValue * 100);
					return;
				}
				break;
			}
			case 220:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
					return;
				}
				break;
			}
			case 221:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// One enable byte is followed by two blocks of three unsigned values. Each
					// value is divided by 10, rounded to two decimals and reduced by 273: a raw
					// 2981 gives 298.1 and then "25.10". The single enable flag is copied to the
					// second block, FormCfg2[2].
					BmsInstance.FormCfg2[0].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					ushort secondWarnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					return;
				}
				break;
			}
			case 222:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
					return;
				}
				break;
			}
			case 223:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Same layout as command 221, filling FormCfg2[1] and then FormCfg2[3], both
					// of which share the first enable byte.
					BmsInstance.FormCfg2[1].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					ushort secondWarnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					return;
				}
				break;
			}
			case 226:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
					return;
				}
				break;
			}
			case 227:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// A signed current is stored as its absolute value, and the following delay
					// byte is scaled by 25, so a byte of 4 gives 100.
					short currentValue = (short)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(currentValue));
					byte delayValue = bytes[index++];
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(delayValue * 25);
					return;
				}
				break;
			}
			case 228:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
					return;
				}
				break;
			}
			case 229:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// The payload holds one byte, scaled by 25 into the sixth config entry of
					// BmsCfgs[2].
					byte delayValue = bytes[index];
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(delayValue * 25);
					return;
				}
				break;
			}
			case 168:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
					return;
				}
				break;
			}
			case 160:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// A voltage divided by 1000 and an unscaled value fill entries 2 and 3 of
					// BmsCfgs[3]; command 182 fills entries 0 and 1 of the same group.
					ushort voltageValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltageValue / 1000.0);
					ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondValue);
					return;
				}
				break;
			}
			case 181:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
					return;
				}
				break;
			}
			case 182:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Same two-value layout as command 160, written to entries 0 and 1 of
					// BmsCfgs[3].
					ushort voltageValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltageValue / 1000.0);
					ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondValue);
					return;
				}
				break;
			}
			case 174:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
					return;
				}
				break;
			}
			case 175:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// A voltage divided by 1000, an unscaled 16-bit value and an unscaled byte
					// fill the first three entries of BmsCfgs[1].
					ushort voltageValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[1].Configs[0].SetValue(voltageValue / 1000.0);
					ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondValue);
					byte thirdValue = bytes[index++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(thirdValue);
					return;
				}
				break;
			}
			case 224:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
					return;
				}
				break;
			}
			case 225:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Single-block temperature layout, with an enable byte and three values
					// converted as in command 221, written to FormCfg2[4].
					BmsInstance.FormCfg2[4].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					return;
				}
				break;
			}
			case 230:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Last write step: ShowExecuting is cleared at once instead of only on error,
					// and ReadStatu is emptied.
					BmsInstance.ShowExecuting = false;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = string.Empty;
					return;
				}
				break;
			}
			case 231:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					BmsInstance.ShowExecuting = false;
					if (_rpack.num != 0)
					{
						// ShowExecuting was already cleared above, so the error task only flashes
						// ShowErr.
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					// Last read step: ReadStatu is emptied before the payload is decoded.
					BmsInstance.ReadStatu = string.Empty;
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// Same two-block layout as command 221, but the first block goes to
					// FormCfg2[6] and the second to FormCfg2[5], which receives the shared enable
					// flag.
					BmsInstance.FormCfg2[6].IsEnable = (bytes[index++] != 0);
					ushort warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort recoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					ushort secondWarnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarnningValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtectValue / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecoveryValue / 10.0, 2) - 273.0).ToString("F2"));
					return;
				}
				break;
			}
			case 166:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					// Three big-endian unsigned values, each multiplied by 10, are assigned to the
					// SetValue property of the SystemCfgs[5] entries; a raw 0x01F4 (500) stores
					// 5000.
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
					ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
					ushort thirdValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			}
			case 237:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// One big-endian unsigned value is stored unscaled in the first SystemCfgs[3]
					// entry.
					ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			}
			case 235:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// Exactly three bytes give the CAN protocol, RS485 protocol and mode; any
					// other length stores -1 in all three.
					if (bytes.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
						BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
						BmsInstance.ProtocolSetting.Mode = bytes[index++];
						return;
					}
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -1;
					return;
				}
				break;
			}
			case 96:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// A CAN count byte with that many serial bytes is followed by an RS485 count
					// with its serials; each loop stops early if the payload runs out. Payload 02
					// 05 07 01 03 gives CAN serials 5 and 7 and RS485 serial 3.
					byte canCount = (index < bytes.Length) ? bytes[index++] : (byte)0;
					BmsInstance.CANProtocolNumber = canCount;
					for (int i = 0; i < canCount && index < bytes.Length; i++)
					{
						// Items are appended to the existing lists, which are not cleared here.
						BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
					}
					byte rs485Count = (index < bytes.Length) ? bytes[index++] : (byte)0;
					BmsInstance.RS485ProtocolNumber = rs485Count;
					for (int i = 0; i < rs485Count && index < bytes.Length; i++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
					}
					return;
				}
				break;
			}
			case 97:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					byte protocolCount = (index < bytes.Length) ? bytes[index++] : (byte)0;
					// PACKCOMMAND supplies the request context: element 0 equal to 0 selects ASCII
					// names, element 1 equal to 1 selects the RS485 list (otherwise the CAN list),
					// and element 2 must equal the returned count. On a mismatch the branch breaks
					// without renaming anything.
					bool isAscii = _rpack.PACKCOMMAND[0] == 0;
					if (protocolCount == _rpack.PACKCOMMAND[2])
					{
						ObservableCollection<ProtocolItem> protocolList = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
						for (int i = 0; i < protocolCount; i++)
						{
							if (index >= bytes.Length)
							{
								break;
							}
							// Each entry is a serial byte followed by a name ending in a zero byte
							// or at the end of the payload.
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
									byte nameByte = bytes[index++];
									if (nameByte == 0)
									{
										break;
									}
									nameBytes.Add(nameByte);
								}
								// A non-ASCII name is decoded as UTF-8 when its hex text starts
								// with "E", meaning the first byte is in 0xE0 to 0xEF; any other
								// first byte is decoded as GB2312.
								if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
								{
									protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
								}
								else
								{
									protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
								}
							}
							// Only an item already present with the same serial is renamed; a
							// serial that command 96 did not add is ignored.
							ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem item) => item.ProtocolSerial == protocolNumber);
							if (protocolItem != null)
							{
								protocolItem.ProtocolName = protocolName;
							}
						}
						return;
					}
				}
				break;
			}
			case 98:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// Exactly two bytes give the selected CAN and RS485 serials, which are turned
					// into list positions. A serial not found in its list leaves the previous
					// position in place. Both paths set Mode to -2 rather than to a value from the
					// device.
					if (bytes.Length == 2)
					{
						byte canSerial = bytes[index++];
						for (int i = 0; i < BmsInstance.CANProtocolList.Count<ProtocolItem>(); i++)
						{
							if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
							{
								BmsInstance.ProtocolSetting.CanProtocol = i;
								break;
							}
						}
						byte rs485Serial = bytes[index++];
						for (int i = 0; i < BmsInstance.RS485ProtocolList.Count<ProtocolItem>(); i++)
						{
							if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = i;
								break;
							}
						}
						BmsInstance.ProtocolSetting.Mode = -2;
						return;
					}
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -2;
					return;
				}
				break;
			}
			case 100:
			{
				if (_rpack.Bytes != null)
				{
					// Like commands 102, 103, 128 and 107, this branch clears the communication
					// counter and sets Analysed instead of calling RestoreStatus, and a nonzero
					// result only flashes the error.
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// The first byte is the state; an empty payload yields 255, which leads to the
					// error flash at the end of this branch.
					byte state = (bytes.Length > 0) ? bytes[index++] : byte.MaxValue;
					bool complete = true;
					// Before any field is read, the frame is checked for completeness. Four
					// length-prefixed text fields start at byte 8, after the state byte, the
					// status byte and six address bytes, and one plain byte sits before the third
					// field. Each length byte must exist and be followed by at least that many
					// bytes: a length of 3 at index 8 needs a payload of at least 12 bytes and
					// moves the check to index 12.
					int fieldIndex = index + 7;
					for (int field = 0; field < 4 && complete; field++)
					{
						if (field == 2)
						{
							fieldIndex++;
						}
						complete = fieldIndex < bytes.Length && bytes.Length - fieldIndex - 1 >= bytes[fieldIndex];
						if (complete)
						{
							fieldIndex += bytes[fieldIndex] + 1;
						}
					}
					// Fields are decoded only for state 1 with a complete frame, which keeps the
					// later Array.Copy and GetString calls within the payload.
					if (state == 1 && complete)
					{
						byte status = bytes[index++];
						// Status codes 0 to 4 map to localized texts, and any other code shows the
						// literal "Unknown".
						switch (status)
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
						byte[] macBytes = new byte[6];
						Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
						// BitConverter.ToString gives uppercase hex pairs joined by dashes;
						// removing the dashes turns bytes 0A 1B into "0A1B".
						string macText = BitConverter.ToString(macBytes).Replace("-", "");
						BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macText;
						index += 6;
						byte firstLength = bytes[index++];
						// The first three text fields are trimmed at the ends after NULs are
						// removed, while the fourth has all spaces removed.
						string firstText = (Encoding.ASCII.GetString(_rpack.Bytes, index, firstLength) ?? "").Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firstText;
						index += firstLength;
						byte secondLength = bytes[index++];
						string secondText = (Encoding.ASCII.GetString(_rpack.Bytes, index, secondLength) ?? "").Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = secondText;
						index += secondLength;
						byte numberValue = bytes[index++];
						BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = numberValue.ToString();
						byte thirdLength = bytes[index++];
						string thirdText = (Encoding.ASCII.GetString(_rpack.Bytes, index, thirdLength) ?? "").Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = thirdText;
						index += thirdLength;
						byte fourthLength = bytes[index++];
						string fourthText = (Encoding.ASCII.GetString(_rpack.Bytes, index, fourthLength) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = fourthText;
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					// State 0 means the board does not support the request and flashes ShowUnSup
					// for 2 seconds; any other state, or an incomplete frame, flashes the error.
					if (state == 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						return;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
					return;
				}
				break;
			}
			case 102:
			{
				if (_rpack.Bytes != null)
				{
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					byte state = (bytes.Length > 0) ? bytes[index++] : byte.MaxValue;
					// State 1 must be followed by a length byte and at least that many bytes; the
					// text then has its NULs and spaces removed.
					if (state == 1 && index < bytes.Length && bytes.Length - index - 1 >= bytes[index])
					{
						byte textLength = bytes[index++];
						string text = (Encoding.ASCII.GetString(_rpack.Bytes, index, textLength) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					if (state == 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						return;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
					return;
				}
				break;
			}
			case 103:
			{
				if (_rpack.Bytes != null)
				{
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					byte[] bytes = _rpack.Bytes;
					// Byte 5 is the result, 0 for success and 1 for unsupported; bytes 3 and 4
					// form a big-endian subcode, so 3843 is 0x0F03.
					if (bytes.Length > 5 && bytes[5] == 0)
					{
						switch ((bytes[3] << 8) + bytes[4])
						{
						case 3843:
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
							return;
						case 3844:
							// Byte 8 is shown as a magnitude with "dbm*(-1)" appended, so 65
							// becomes "65 dbm*(-1)". A zero or missing byte stores an error text
							// in the same field and flashes ShowErr.
							if (bytes.Length > 8 && bytes[8] > 0)
							{
								BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								return;
							}
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						case 3845:
							// Same rule as subcode 3844, written to SystemCfgs[11] with the SSID
							// error text.
							if (bytes.Length > 8 && bytes[8] > 0)
							{
								BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								return;
							}
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						// A successful reply with any other subcode counts as an error.
						default:
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						}
					}
					if (bytes.Length > 5 && bytes[5] == 1)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						return;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
					return;
				}
				break;
			}
			case 128:
			{
				if (_rpack.Bytes != null)
				{
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					byte[] bytes = _rpack.Bytes;
					int index = 0;
					// Byte 0 selects the external text when zero and internal otherwise, byte 1
					// normal when zero, and bytes 2-3 form an unsigned operating time shown
					// unscaled.
					BmsInstance.MCUFreqClockType = (bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
					BmsInstance.AbnormalStatusOfMCU = (bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
					ushort operatingTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
					BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			}
			case 107:
			{
				if (_rpack.Bytes != null)
				{
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					// Any nonzero first byte sets the flag to true.
					if (_rpack.Bytes[0] == 0)
					{
						BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
					}
					else
					{
						BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			}
			case 255:
			{
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						byte[] bytes = _rpack.Bytes;
						// Only a successful reply longer than 25 bytes whose first byte is 229 is
						// checked: its first 25 bytes must equal the fixed table for success, and
						// any difference flashes the error. Every other reply shape only calls
						// RestoreStatus, with no feedback.
						if (bytes.Length > 25 && bytes[0] == 229)
						{
							byte[] expectedPrefix = new byte[]
							{
								229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
								173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
								188, 230, 152, 175, 58
							};
							if (bytes.Take(25).SequenceEqual(expectedPrefix))
							{
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								return;
							}
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						}
					}
				}
				break;
			}
			default:
			{
				// Any command not listed above is treated as a plain acknowledgement: a nonzero
				// result flashes the error and zero flashes success, both after RestoreStatus. A
				// null payload does nothing.
				if (_rpack.Bytes != null)
				{
					if (_rpack.num != 0)
					{
						GlobalMaster.RestoreStatus();
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					GlobalMaster.RestoreStatus();
					Task.Factory.StartNew(delegate()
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
}
