/*
 * Decodes replies from a battery management system received over the RS485 link and writes the
 * results into the shared BmsInstance model, choosing a decoder by the reply's command byte. Live
 * readings such as cell voltages, temperatures, currents and alarm and protection bits update the
 * selected pack's MonitoringData entry, and its observable collections are rebuilt on the UI
 * thread through DispatcherHelper. Configuration replies come in write-acknowledge and read-back
 * pairs: the acknowledgement advances a numbered progress text, and the read-back fills FormCfg,
 * BmsCfgs and SystemCfgs entries from big-endian fields. Most branches call
 * GlobalMaster.RestoreStatus and flash ShowSuccess or ShowErr from a background task. The alarm
 * reply applies per-cell data only to the collections the analog reply has already built.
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
	/// <summary>
	/// 485V1.2协议
	/// </summary>
	public partial class BS_PACE_RS485_LS_V12 : RS485Protocal
	{
		/// <summary>
		/// Handles one parsed reply. Branches that read payload fields index _rpack.Bytes directly,
		/// so a payload shorter than the layout a branch expects throws IndexOutOfRangeException.
		/// Only the 68 and 161 branches catch exceptions themselves.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte cmd = _rpack.cmd;
			// Used only by the 66 branch, which sums the cell voltages into it for the
			// plausibility check against the reported pack voltage.
			double cellVoltageSum;
			switch (cmd)
			{
				case 0:
					{
						// Needs at least 20 payload bytes. The whole payload is read as ASCII and
						// NUL and space characters are removed, so a padded field such as "AB
						// 12\0\0" is stored as "AB12".
						if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
						{
							// RestoreStatus runs only after the length check passes, so a null or
							// short reply leaves the status as it was.
							GlobalMaster.RestoreStatus();
							this.BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
						}
						return;
					}
				case 144:
					{
						if (_rpack.Bytes != null && _rpack.Bytes.Length != 0)
						{
							// The first payload byte is passed to InitPACKS. The following lines
							// set the communication and TimeOutTimes entries to 0 for the pack
							// selected in SerialConnectViewModel and set Analysed.
							this.BmsInstance.InitPACKS(_rpack.Bytes[0]);
							BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
							BootStrapper.Resolve<TaskManager>().Analysed = true;
							BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						}
						return;
					}
				case 66:
					{
						if (_rpack.Bytes != null)
						{
							// The second argument is true when the first PACKCOMMAND byte is 255.
							// If packs[0] comes back null, control goes to the else branch below,
							// which logs the reply and counts an error.
							PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 255, _rpack.adr, _rpack.InfoLen);
							if (analog != null && analog.packs[0] != null)
							{
								cellVoltageSum = 0.0;
								// CurrentAdr is updated before the plausibility check, so it
								// changes even when this reply is discarded below.
								this.BmsInstance.CurrentAdr = _rpack.adr;
								foreach (double cellVoltage in analog.packs[0].SingleBatteryVoltages)
								{
									cellVoltageSum += cellVoltage;
								}
								// Rejects the reply when the sum of cell voltages falls outside
								// 80% to 120% of the reported pack voltage. For a PackAllVoltage
								// of 52000, the sum must lie between 41600 and 62400. A rejected
								// reply leaves MonitoringData untouched and increments errIndex.
								if (cellVoltageSum < analog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > analog.packs[0].PackAllVoltage * 1.2)
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
									{
										LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
									}
									// errIndex counts discarded replies. The return skips both the
									// CurrentMonitoringData update and RestoreStatus at the end of
									// this branch.
									BootStrapper.Resolve<TaskManager>().errIndex++;
									return;
								}
								// MonitoringData is indexed by SelectPack - 1, so SelectPack
								// counts from 1. Pack and independent voltages are divided by 1000
								// (52000 gives 52.0) and currents by 100 (-1250 gives -12.5). SOH
								// and SOC are truncated to int.
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectSOH = (int)analog.packs[0].SOH;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectSOC = (int)analog.packs[0].SOC;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
								this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
								if (analog.packs[0].BatteryNum > 0)
								{
									// The cell list is bound to the UI, so it is rebuilt inside
									// CheckBeginInvokeOnUI. That call runs the delegate at once on
									// the UI thread and queues it otherwise, so the rebuild can
									// finish after the Max/Min fields below are set and after this
									// method returns.
									DispatcherHelper.CheckBeginInvokeOnUI(delegate
									{
										// When cells already exist, their Alarm and IsBalanced
										// values are copied out first and re-applied by position.
										// This lets alarm data written by the 68 reply survive the
										// rebuild.
										if (this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
										{
											ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
											ObservableCollection<bool> balancedStates = new ObservableCollection<bool>();
											foreach (SingleBatteryVoltage singleBattery in this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries)
											{
												alarms.Add(singleBattery.Alarm);
												balancedStates.Add(singleBattery.IsBalanced);
											}
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
											for (int j = 0; j < analog.packs[0].BatteryNum; j++)
											{
												// Old values are reused only when the new cell count
												// is not larger than the old one. With 16 old cells
												// and 16 new ones they are kept. With 16 old and 20
												// new, every alarm resets to 0 and every balance
												// flag to false.
												this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, analog.packs[0].SingleBatteryVoltages[j], (PACKData.AlarmEnum)((analog.packs[0].BatteryNum <= alarms.Count) ? ((int)alarms[j]) : 0), analog.packs[0].BatteryNum <= balancedStates.Count && balancedStates[j], false));
											}
										}
										else
										{
											// On the first fill, cells are numbered from 1 and
											// take the constructor's default alarm and balance
											// state.
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Clear();
											for (int i = 0; i < analog.packs[0].BatteryNum; i++)
											{
												this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
											}
										}
									});
									// Max and Min come from the raw voltage array of this reply,
									// not from the collection being rebuilt on the UI thread.
									this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
									this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
									// Array.IndexOf returns the first match, so on a tie the
									// lowest cell wins. For voltages {3300, 3310, 3310},
									// MaxSingleIndex is 2 (array index 1 plus one).
									this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleIndex = System.Array.IndexOf(analog.packs[0].SingleBatteryVoltages, this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
									this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleIndex = System.Array.IndexOf(analog.packs[0].SingleBatteryVoltages, this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
									// For a max of 3310 and a min of 3300 this gives 10, in the
									// same raw units as SingleBatteryVoltages.
									this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].VoltageDifference = this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
								}
								if (analog.packs[0].TemperatureNum > 0)
								{
									// Temperatures are rebuilt on the UI thread the same way as
									// cells. Each old alarm is kept by position if an entry
									// existed at that index before.
									DispatcherHelper.CheckBeginInvokeOnUI(delegate
									{
										if (this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Count > 0)
										{
											ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
											foreach (TemperatureInfo temperature in this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures)
											{
												alarms.Add(temperature.Alarm);
											}
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Clear();
											for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
											{
												// All but the last two readings get a numbered
												// TemperatureHeader label. The second-to-last uses
												// MOSTemperatureHeader and the last uses
												// ENVTemperatureHeader. With TemperatureNum 6 this
												// gives four numbered sensors, then MOS, then ENV.
												// With TemperatureNum 1, only the ENV label is
												// produced.
												if (j < analog.packs[0].TemperatureNum - 2)
												{
													// Each raw value becomes (raw - 2730) * 0.1, rounded
													// to one decimal, so 2980 gives 25.0 and 2700 gives
													// -3.0. An index beyond the old list starts with
													// alarm 0.
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((analog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((j < alarms.Count()) ? ((int)alarms[j]) : 0)));
												}
												else if (j == analog.packs[0].TemperatureNum - 2)
												{
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((j < alarms.Count()) ? ((int)alarms[j]) : 0)));
												}
												else if (j == analog.packs[0].TemperatureNum - 1)
												{
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((j < alarms.Count()) ? ((int)alarms[j]) : 0)));
												}
											}
										}
										else
										{
											// The first fill uses the same labels and conversion
											// but passes no alarm argument.
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Clear();
											for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
											{
												if (i < analog.packs[0].TemperatureNum - 2)
												{
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
												}
												else if (i == analog.packs[0].TemperatureNum - 2)
												{
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
												}
												else if (i == analog.packs[0].TemperatureNum - 1)
												{
													this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
												}
											}
										}
									});
								}
								// CurrentMonitoringData is pointed at the selected pack's entry
								// only after the reply passes the voltage check.
								this.BmsInstance.CurrentMonitoringData = this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1];
								// RestoreStatus is reached only for accepted analog replies. The
								// rejection paths above return without calling it.
								GlobalMaster.RestoreStatus();
							}
							else
							{
								// Reached when packs[0] is null. The reply is logged only when
								// SysConfig.Log is set, and is always counted in errIndex.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
						return;
					}
				case 68:
					{
						if (_rpack.Bytes != null)
						{
							try
							{
								// Decoding and every update below run inside try. Any exception
								// while applying alarm data is therefore logged (if enabled) and
								// counted in errIndex instead of propagating to the caller.
								PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
								if (alarms == null || alarms.packs[0] == null)
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
									{
										LogHelper.WriteLog("解析44命令失败,丢弃");
									}
									BootStrapper.Resolve<TaskManager>().errIndex++;
								}
								else
								{
									// VAlarm takes the pack-voltage alarm value decoded by
									// PACKAlarms without conversion.
									this.BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
									// The two equalisation bytes are expanded by
									// BalancedStatus2Array into one bool per cell, which is read
									// by the same position as SingleBatteries.
									bool[] balancedStates = base.BalancedStatus2Array(new byte[2]
									{
									alarms.packs[0].EqualisationStates1,
									alarms.packs[0].EqualisationStates2
									});
									// Per-cell alarms are applied only when the cell list holds
									// exactly as many entries as the alarm array. They are skipped
									// when no analog reply has built the list yet, or when the
									// cell count changed and the queued UI-thread rebuild has not
									// run.
									if (alarms.packs[0].SingleBatteryAlarms != null && this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
									{
										for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
										{
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStates[i];
										}
									}
									// Temperature alarms follow the same count-match rule against
									// the Temperatures list.
									if (alarms.packs[0].TemperatureAlarms != null && this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
									{
										for (int j = 0; j < alarms.packs[0].TemperatureAlarms.Length; j++)
										{
											this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarms.packs[0].TemperatureAlarms[j];
										}
									}
									// ProtectStates2 bit 7 (128) sets FullyCharge.
									// InstructionsStates bits are: 0 (1) Limit, 1 (2) charge MOS,
									// 2 (4) discharge MOS, 5 (32) ACin, 7 (128) heater. For
									// InstructionsStates 0x86, charge MOS, discharge MOS and
									// heater are on, and Limit and ACin are off.
									this.BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 128) == 128);
									this.BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
									this.BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
									this.BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 128) == 128);
									this.BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 32) == 32);
									this.BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 1) == 1);
									// Charge and discharge direction come from the sign of
									// SelectCurrent stored by the last accepted analog reply, not
									// from this payload. A current of exactly zero clears both
									// flags.
									this.BmsInstance.PackStates.NomalChargeCurrent = (this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
									this.BmsInstance.PackStates.NomalDisChargeCurrent = (this.BmsInstance.MonitoringData[this.BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
									// ControlStates bits have mixed polarity. LED alarm and limit
									// are enabled when bits 5 (32) and 4 (16) are clear, while
									// beep is enabled when bit 0 (1) is set.
									this.BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 32) != 32);
									this.BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 16) != 16);
									this.BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
									// The base-class helpers build the fault, protection and
									// warning texts. They are stored per pack at SelectPack - 1
									// and then mirrored into the Current* properties.
									this.BmsInstance.MalfunctionState[this.BmsInstance.SelectPack - 1] = base.GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
									this.BmsInstance.ProtectionState[this.BmsInstance.SelectPack - 1] = base.GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
									this.BmsInstance.WarnningState[this.BmsInstance.SelectPack - 1] = base.GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
									this.BmsInstance.CurrentMalfunctionState = this.BmsInstance.MalfunctionState[this.BmsInstance.SelectPack - 1];
									this.BmsInstance.CurrentProtectionState = this.BmsInstance.ProtectionState[this.BmsInstance.SelectPack - 1];
									this.BmsInstance.CurrentWarnningState = this.BmsInstance.WarnningState[this.BmsInstance.SelectPack - 1];
									// DefaultStatus works as a one-shot. The first applied alarm
									// reply copies ControlStates bit 3 (8), inverted, into the
									// 0x99_0809 system config and clears the flag, so later
									// replies leave that config alone until DefaultStatus is set
									// again.
									if (this.DefaultStatus)
									{
										GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 8) == 8);
										this.DefaultStatus = false;
									}
									// The counters are cleared and Analysed is set only when the
									// alarm reply was applied. The null-pack and exception paths
									// leave them unchanged.
									BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
									BootStrapper.Resolve<TaskManager>().Analysed = true;
									BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
								}
							}
							catch (Exception ex)
							{
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
						return;
					}
				case 193:
					{
						if (_rpack.Bytes != null)
						{
							// Exactly the first 20 bytes are read as ASCII, so Bytes must hold at
							// least 20. NUL and space characters are removed before the version
							// string is stored.
							GlobalMaster.RestoreStatus();
							string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
							this.BmsInstance.SoftWareVersion = softWareVersion;
						}
						return;
					}
				case 194:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							// The character count is half of InfoLen. The first 20 characters form
							// the BMS text and any later ones form the pack text. With InfoLen 80
							// there are 40 characters: 0 to 19 go to BMSInfo and 20 to 39 to
							// PACKInfo. With InfoLen 40 or less, PACKInfo is left unchanged.
							int charCount = _rpack.InfoLen / 2;
							bool hasPackInfo = false;
							int packInfoLength = charCount - 20;
							string bmsInfo = string.Empty;
							string packInfo = string.Empty;
							for (int j = 0; j < charCount; j++)
							{
								if (j <= 19)
								{
									// Substring(j, 1) needs the decoded payload to hold at least
									// charCount characters, otherwise it throws
									// ArgumentOutOfRangeException.
									string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
									bmsInfo += character;
									continue;
								}
								hasPackInfo = true;
								if (j - 20 < packInfoLength)
								{
									string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
									packInfo += character;
								}
							}
							// Removing NUL and spaces after assembly turns a padded text such as
							// "V1.0 \0\0" into "V1.0".
							bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
							if (hasPackInfo)
							{
								packInfo = packInfo.Replace("\0", "").Replace(" ", "");
								this.BmsInstance.PACKInfo = packInfo;
							}
							// BMSInfo is overwritten on every reply of this kind, but PACKInfo
							// only when characters past the twentieth were present.
							this.BmsInstance.BMSInfo = bmsInfo;
						}
						return;
					}
				case 161:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							// An empty payload ends a board-record read. IsReadBoardRecords is
							// cleared and the break leaves the switch, which ends the method.
							if (_rpack.Bytes.Length == 0)
							{
								this.BmsInstance.IsReadBoardRecords = false;
								break;
							}
							try
							{
								// Record layout, read in order: six date and time bytes, a cell
								// count, two bytes per cell voltage, a temperature count, two
								// bytes per temperature, then signed current, total voltage,
								// remaining capacity and full capacity (two bytes each), five
								// status bytes and an optional instruction byte. A missing byte
								// before the optional one throws, and the catch below then stops
								// the record read.
								SinglePackData singlePackData = new SinglePackData();
								singlePackData.PackNo = this.BmsInstance.SelectPack;
								int index = 0;
								string timeText = string.Empty;
								// The year byte is offset by 2000. Unlike in the 177 branch, the
								// other fields are not zero-padded, so a month byte of 3 appears
								// as 3.
								int year = _rpack.Bytes[index++] + 2000;
								timeText += year.ToString();
								timeText += "-";
								timeText += _rpack.Bytes[index++];
								timeText += "-";
								timeText += _rpack.Bytes[index++];
								timeText += " ";
								timeText += _rpack.Bytes[index++];
								timeText += ":";
								timeText += _rpack.Bytes[index++];
								timeText += ":";
								timeText += _rpack.Bytes[index++];
								singlePackData.DataTime = timeText;
								// Index is one more than the number of records already in
								// BoardData, counted before this record is queued for adding on
								// the UI thread.
								singlePackData.Index = this.BmsInstance.BoardData.Count() + 1;
								int cellCount = _rpack.Bytes[index++];
								for (int i = 0; i < cellCount; i++)
								{
									// Words are big-endian: the high byte is shifted left 8 and
									// the low byte added, so 0x0C, 0xE4 gives 3300. C# evaluates
									// the two index++ operands left to right, which keeps the high
									// byte first.
									singlePackData.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]));
								}
								int temperatureCount = _rpack.Bytes[index++];
								for (int i = 0; i < temperatureCount; i++)
								{
									double temperature = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
									// Uses the same offset as the live readings but without
									// rounding, so 2985 gives 25.5.
									temperature = (temperature - 2730.0) / 10.0;
									singlePackData.Temperatures.Add(temperature);
								}
								// Current is read as a signed 16-bit value: 0xFB, 0x1E is -1250,
								// which becomes -12.5 after dividing by 100. Total voltage is read
								// unsigned and divided by 1000.
								singlePackData.Current = (double)(short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 100.0;
								singlePackData.TotalVoltage = (double)(ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000.0;
								// Both capacities are multiplied by 10 after the unsigned read, so
								// a raw 500 is stored as 5000.
								singlePackData.RemainingCapacity = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
								singlePackData.FullCapacity = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
								// SOC is the ratio of the two capacity properties times 100,
								// rounded to a whole number and then clamped to the range 0 to
								// 100.
								double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0, 0);
								if (soc > 100.0)
								{
									soc = 100.0;
								}
								if (soc < 0.0)
								{
									soc = 0.0;
								}
								singlePackData.SOC = soc;
								// The five status bytes follow the capacities in this order:
								// protection 1, protection 2, error, alarm 1, alarm 2.
								byte protectStates1 = _rpack.Bytes[index++];
								byte protectStates2 = _rpack.Bytes[index++];
								byte errStates = _rpack.Bytes[index++];
								byte alarmStates1 = _rpack.Bytes[index++];
								byte alarmStates2 = _rpack.Bytes[index++];
								byte instructionsStates = 0;
								// The instruction byte is read only if the payload has one more
								// byte. Otherwise it stays 0 and GetProtectStr receives 0.
								if (_rpack.Bytes.Count() >= index + 1)
								{
									instructionsStates = _rpack.Bytes[index++];
								}
								singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
								singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
								singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
								// A record carries a single error byte, so the second fault
								// argument is 0.
								singlePackData.ErrMsg = base.GetFaultStr(errStates, 0);
								singlePackData.ProtectMsg = base.GetProtectStr(protectStates1, protectStates2, instructionsStates);
								singlePackData.WarnningMsg = base.GetAlarmStr(alarmStates1, alarmStates2);
								// While isGenedSaveRecordsCloumn is false, a GenBoardColumn
								// message carries this record's cell and temperature counts to
								// whoever builds the record columns. This branch does not set the
								// flag.
								if (!this.BmsInstance.isGenedSaveRecordsCloumn)
								{
									Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
								}
								// BoardData is bound to the UI, so the record is added on the UI
								// thread and ScrollLast1 is sent right after the add.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									this.BmsInstance.BoardData.Add(singlePackData);
									Messenger.Default.Send(new object(), "ScrollLast1");
								});
							}
							catch (Exception)
							{
								// A decode failure ends the record read the same way an empty
								// payload does.
								this.BmsInstance.IsReadBoardRecords = false;
							}
						}
						else
						{
							this.BmsInstance.IsReadBoardRecords = false;
						}
						return;
					}
				case 177:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							string timeText = string.Empty;
							// Six bytes give year (offset by 2000), month, day, hour, minute and
							// second. Every field except the year is padded to two digits, so a
							// month byte of 3 appears as 03.
							int year = _rpack.Bytes[0] + 2000;
							timeText += year.ToString();
							timeText += "-";
							timeText += _rpack.Bytes[1].ToString("D2");
							timeText += "-";
							timeText += _rpack.Bytes[2].ToString("D2");
							timeText += " ";
							timeText += _rpack.Bytes[3].ToString("D2");
							timeText += ":";
							timeText += _rpack.Bytes[4].ToString("D2");
							timeText += ":";
							timeText += _rpack.Bytes[5].ToString("D2");
							this.BmsInstance.BMSTime = timeText;
							// ShowSuccess is raised for one second on a thread-pool task, so the
							// Thread.Sleep does not block the caller.
							Task.Factory.StartNew(delegate
							{
								this.BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								this.BmsInstance.ShowSuccess = false;
							});
						}
						return;
					}
				case 208:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							// Write acknowledgements: a nonzero num clears ShowExecuting and
							// raises ShowErr for two seconds. The progress text advances either
							// way. Step numbers do not follow command order; for instance, 212/213
							// are step 4 and 214/215 are step 3.
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// A write acknowledgement has no payload fields to decode, so only the
							// status and progress text change.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
						}
						return;
					}
				case 209:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Read-backs fill one configuration entry. Layout: an enable byte,
							// then warning, protection and recovery words, each divided by 1000
							// and formatted with three decimals (3650 gives 3.650), then a delay
							// byte multiplied by 100 (30 gives 3000).
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
							int index = 0;
							// Any nonzero byte enables the entry.
							this.BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warningValue / 1000.0, 3).ToString("F3"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protectValue / 1000.0, 3).ToString("F3"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000.0, 3).ToString("F3"));
							byte delay = _rpack.Bytes[index++];
							int protectionDelayValue = delay * 100;
							this.BmsInstance.FormCfg1[0].SetProtectionDelayValue(protectionDelayValue.ToString());
						}
						return;
					}
				case 210:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Step 2 acknowledgement. The 211 reply that follows fills
							// FormCfg1[1].
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
						}
						return;
					}
				case 211:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Same layout as the 209 reply, filling FormCfg1[1].
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
							int index = 0;
							this.BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warningValue / 1000.0, 3).ToString("F3"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protectValue / 1000.0, 3).ToString("F3"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000.0, 3).ToString("F3"));
							byte delay = _rpack.Bytes[index++];
							int protectionDelayValue = delay * 100;
							this.BmsInstance.FormCfg1[1].SetProtectionDelayValue(protectionDelayValue.ToString());
						}
						return;
					}
				case 212:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
						}
						return;
					}
				case 213:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Same layout, filling FormCfg1[2], shown as step 4.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
							int index = 0;
							this.BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warningValue / 1000.0, 3).ToString("F3"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protectValue / 1000.0, 3).ToString("F3"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000.0, 3).ToString("F3"));
							byte delay = _rpack.Bytes[index++];
							int protectionDelayValue = delay * 100;
							this.BmsInstance.FormCfg1[2].SetProtectionDelayValue(protectionDelayValue.ToString());
						}
						return;
					}
				case 214:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
						}
						return;
					}
				case 215:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Same layout, filling FormCfg1[3], shown as step 3.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
							int index = 0;
							this.BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warningValue / 1000.0, 3).ToString("F3"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protectValue / 1000.0, 3).ToString("F3"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000.0, 3).ToString("F3"));
							byte delay = _rpack.Bytes[index++];
							int protectionDelayValue = delay * 100;
							this.BmsInstance.FormCfg1[3].SetProtectionDelayValue(protectionDelayValue.ToString());
						}
						return;
					}
				case 216:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
						}
						return;
					}
				case 217:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Fills BmsCfgs[0]. The two unsigned words go to SetValue without
							// scaling, and the delay byte is multiplied by 100.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
							int index = 0;
							this.BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
							ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
							byte delay = _rpack.Bytes[index++];
							this.BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
						}
						return;
					}
				case 218:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
						}
						return;
					}
				case 219:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Fills Configs 0 to 2 of BmsCfgs[2]; Configs 3 to 5 come from the 227
							// and 229 replies. The words are signed and stored as magnitudes, so
							// 0xFF, 0x38 is -200 and is stored as 200.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
							int index = 0;
							this.BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[index++] != 0);
							short firstValue = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
							short secondValue = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
							byte delay = _rpack.Bytes[index++];
							this.BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
						}
						return;
					}
				case 220:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
						}
						return;
					}
				case 221:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Temperature thresholds: each word is divided by 10, rounded to two
							// decimals and reduced by 273, so 3230 gives 50.00. One enable byte
							// serves FormCfg2[0] and FormCfg2[2], and two sets of three words
							// follow it.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
							int index = 0;
							this.BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warningValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protectValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
							// FormCfg2[2] has no enable byte of its own and copies the state of
							// FormCfg2[0].
							this.BmsInstance.FormCfg2[2].IsEnable = this.BmsInstance.FormCfg2[0].IsEnable;
							ushort warningValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)warningValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
						}
						return;
					}
				case 222:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
						}
						return;
					}
				case 223:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Same layout as the 221 reply, for the pair FormCfg2[1] and
							// FormCfg2[3].
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
							int index = 0;
							this.BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warningValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protectValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
							this.BmsInstance.FormCfg2[3].IsEnable = this.BmsInstance.FormCfg2[1].IsEnable;
							ushort warningValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)warningValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
						}
						return;
					}
				case 226:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
						}
						return;
					}
				case 227:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// No enable byte here. A signed current word is stored as its
							// magnitude in Configs[3], and a delay byte multiplied by 25 (4 gives
							// 100) goes to Configs[4] of BmsCfgs[2].
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
							int index = 0;
							short currentValue = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(currentValue));
							byte delay = _rpack.Bytes[index++];
							this.BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
						}
						return;
					}
				case 228:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
						}
						return;
					}
				case 229:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
							int index = 0;
							// A single delay byte, multiplied by 25, fills Configs[5] of
							// BmsCfgs[2].
							byte delay = _rpack.Bytes[index];
							this.BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
						}
						return;
					}
				case 168:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Step 13 is written with code 168 and read back with code 160.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
						}
						return;
					}
				case 160:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// The first word, divided by 1000, goes to Configs[2]. The second word
							// goes unscaled to Configs[3]. The 182 reply fills Configs 0 and 1 of
							// the same BmsCfgs[3] entry with the same layout.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
							int index = 0;
							ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)firstValue / 1000.0);
							ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondValue);
						}
						return;
					}
				case 181:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
						}
						return;
					}
				case 182:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
							int index = 0;
							ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)firstValue / 1000.0);
							ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondValue);
						}
						return;
					}
				case 174:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
						}
						return;
					}
				case 175:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Fills BmsCfgs[1] from a word divided by 1000, then an unscaled word
							// and an unscaled byte.
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
							int index = 0;
							ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)firstValue / 1000.0);
							ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondValue);
							byte thirdValue = _rpack.Bytes[index++];
							this.BmsInstance.BmsCfgs[1].Configs[2].SetValue(thirdValue);
						}
						return;
					}
				case 224:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
						}
						return;
					}
				case 225:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowExecuting = false;
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Same temperature conversion as 221, but with one set of three words
							// for FormCfg2[4].
							this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
							int index = 0;
							this.BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warningValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protectValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
						}
						return;
					}
				case 230:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							// The final step clears ShowExecuting whatever num is, unlike the
							// earlier steps, which clear it only on error.
							this.BmsInstance.ShowExecuting = false;
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							// Emptying ReadStatu removes the n/15 progress text left by the
							// earlier steps.
							this.BmsInstance.ReadStatu = string.Empty;
						}
						return;
					}
				case 231:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							this.BmsInstance.ShowExecuting = false;
							if (_rpack.num != 0)
							{
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							this.BmsInstance.ReadStatu = string.Empty;
							int index = 0;
							// The enable byte and first set go to FormCfg2[6], and the second set
							// to FormCfg2[5], which shares its enable state. The order is the
							// reverse of the 221 and 223 pairs.
							this.BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[index++] != 0);
							ushort warningValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warningValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protectValue / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recoveryValue / 10.0, 2) - 273.0).ToString("F2"));
							this.BmsInstance.FormCfg2[5].IsEnable = this.BmsInstance.FormCfg2[6].IsEnable;
							ushort warningValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)warningValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort protectValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)protectValue2 / 10.0, 2) - 273.0).ToString("F2"));
							ushort recoveryValue2 = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)recoveryValue2 / 10.0, 2) - 273.0).ToString("F2"));
						}
						return;
					}
				case 166:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							int index = 0;
							ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							// Each of the three unsigned words is multiplied by 10 before
							// assignment, so a raw 500 becomes 5000.
							this.BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
							ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
							ushort thirdValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
							Task.Factory.StartNew(delegate
							{
								this.BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								this.BmsInstance.ShowSuccess = false;
							});
						}
						return;
					}
				case 237:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							int index = 0;
							ushort value = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							// A single unsigned word, stored without scaling.
							this.BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
							Task.Factory.StartNew(delegate
							{
								this.BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								this.BmsInstance.ShowSuccess = false;
							});
						}
						return;
					}
				case 243:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							int index = 0;
							// Network layout, 30 bytes in all: four decimal octets for the local
							// address, then six bytes printed as two-digit uppercase hex joined by
							// colons. Four octets each follow for mask, gateway and DNS, then a
							// big-endian local port, four octets for the remote address and a
							// big-endian remote port.
							string localIp = _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString();
							this.BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = localIp;
							string macAddress = _rpack.Bytes[index++].ToString("X2") + ":" + _rpack.Bytes[index++].ToString("X2") + ":" + _rpack.Bytes[index++].ToString("X2") + ":" + _rpack.Bytes[index++].ToString("X2") + ":" + _rpack.Bytes[index++].ToString("X2") + ":" + _rpack.Bytes[index++].ToString("X2");
							this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
							string subnetMask = _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString();
							this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = subnetMask;
							string gateway = _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString();
							this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = gateway;
							string dns = _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString();
							this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = dns;
							// Ports are big-endian words, so 0x00, 0x50 gives 80.
							ushort localPort = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = localPort.ToString();
							string remoteIp = _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString() + "." + _rpack.Bytes[index++].ToString();
							this.BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = remoteIp;
							ushort remotePort = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
							this.BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = remotePort.ToString();
							Task.Factory.StartNew(delegate
							{
								this.BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								this.BmsInstance.ShowSuccess = false;
							});
						}
						return;
					}
				case byte.MaxValue:
					{
						if (_rpack.Bytes != null)
						{
							GlobalMaster.RestoreStatus();
							if (_rpack.num == 0)
							{
								// The fixed table is compared only when num is 0, the payload is
								// longer than 25 bytes and its first byte matches. A match flashes
								// success for one second and any difference flashes error for two
								// seconds.
								if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
								{
									byte[] expectedPrefix = new byte[25]
									{
									229,
									164,
									141,
									228,
									189,
									141,
									229,
									175,
									132,
									229,
									173,
									152,
									229,
									153,
									168,
									231,
									154,
									132,
									229,
									128,
									188,
									230,
									152,
									175,
									58
									};
									// SequenceEqual compares count and order. Take(25) yields 25
									// bytes here because the length was checked above.
									if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
									{
										Task.Factory.StartNew(delegate
										{
											this.BmsInstance.ShowSuccess = true;
											Thread.Sleep(1000);
											this.BmsInstance.ShowSuccess = false;
										});
										// break leaves the switch, which ends the method, so the
										// error flash below is skipped.
										break;
									}
									Task.Factory.StartNew(delegate
									{
										this.BmsInstance.ShowErr = true;
										Thread.Sleep(2000);
										this.BmsInstance.ShowErr = false;
									});
								}
							}
						}
						// Returns without any flash when num is nonzero or the payload fails the
						// length and first-byte test; RestoreStatus has still been called.
						return;
					}
				default:
					{
						// Any other command is treated as a bare acknowledgement: a nonzero num
						// flashes ShowErr for two seconds and zero flashes ShowSuccess for one
						// second. A null payload does nothing, not even RestoreStatus.
						if (_rpack.Bytes != null)
						{
							if (_rpack.num != 0)
							{
								GlobalMaster.RestoreStatus();
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									this.BmsInstance.ShowErr = false;
								});
							}
							else
							{
								GlobalMaster.RestoreStatus();
								Task.Factory.StartNew(delegate
								{
									this.BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									this.BmsInstance.ShowSuccess = false;
								});
							}
						}
						break;
					}
			}
		}
	}
}
