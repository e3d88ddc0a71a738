/*
 * Decodes each reply frame received from a battery management system over a serial link and routes
 * its payload into the shared BmsInstance state that the monitoring and settings screens bind to.
 * A single switch on the reply's command code picks the decoding. Live analog replies fill
 * per-pack readings and cell and temperature lists, and alarm replies then overlay states onto
 * those same lists. Configuration replies walk a numbered sequence of read and write steps and
 * report progress through ReadStatu. Most handled branches call GlobalMaster.RestoreStatus, and
 * many start a short background task that raises a success or error flag for one or two seconds.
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
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class YW_PACE_232_BP_V10 : RS232Protocal
	{
		/// <summary>
		/// Handles one received pack. The branch is chosen by _rpack.cmd, and _rpack.num acts as a
		/// reply status in most branches, where any nonzero value raises the error flag. Multi-byte
		/// fields are big-endian: the high byte is shifted left by 8 and added to the low byte, so
		/// bytes 0x0E, 0x10 give 3600. UI collections are touched only through DispatcherHelper.
		/// Scalar properties are set on the calling thread. Failures in the analog and alarm
		/// branches increment TaskManager.errIndex instead of throwing.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			// Declared outside the switch but only assigned and read in the alarm branch for
			// command 68.
			PACKAlarms packAlarms = null;
			switch (_rpack.cmd)
			{
			// A num of 9 is the only status treated as failure here. It shows a fault notice on
			// the UI thread. Any other num flashes the success flag for one second.
			case 99:
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
					// Notice.Show builds UI elements, so it is queued onto the dispatcher rather
					// than run on the receiving thread.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
					});
				}
				else
				{
					GlobalMaster.RestoreStatus();
					// The flag is raised, held for a second on a thread-pool thread, then lowered,
					// so the receive path is not blocked by the sleep.
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 0:
				// Replies shorter than 20 bytes are ignored entirely, including the status
				// restore.
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					// The whole payload is decoded as ASCII, and both NUL padding and spaces are
					// removed, so a padded fixed-width field becomes a compact string.
					BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				}
				break;
			case 144:
				if (_rpack.Bytes != null)
				{
					// The first payload byte is handed to InitPACKS. This resets the communication
					// counter for the pack currently selected in the connection view and marks the
					// task manager as analysed. RestoreStatus is not called in this branch.
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
				}
				break;
			case 66:
				if (_rpack.Bytes != null)
				{
					// PACKAnalog parses the payload for the reply's address. Only the first entry
					// of its packs array is used below.
					PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (packAnalog != null && packAnalog.packs[0] != null)
					{
						// Holds the sum of all cell voltages. It is used only as a plausibility
						// check against the reported pack total.
						double cellVoltageSum = 0.0;
						BmsInstance.CurrentAdr = _rpack.adr;
						foreach (double voltage in packAnalog.packs[0].SingleBatteryVoltages)
						{
							cellVoltageSum += voltage;
						}
						// The reading is accepted only when the cell sum lies within 80% to 120%
						// of the reported total. For a total of 52000 the accepted range is 41600
						// to 62400, so a cell sum of 40000 would be discarded and counted as an
						// error.
						if (!(cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8) && !(cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2))
						{
							// SelectPack is 1-based, so SelectPack - 1 is the slot in
							// MonitoringData. Voltages are divided by 1000 and currents by 100, so
							// a raw total of 52000 is stored as 52.0 and a raw current of -1500 as
							// -15.0.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
							// The cell list is rebuilt only when the reply reports at least one
							// cell. With zero cells the previous list and the min/max figures are
							// left as they were.
							if (packAnalog.packs[0].BatteryNum > 0)
							{
								// SingleBatteries is an ObservableCollection bound to the view, so
								// it is rebuilt on the UI thread. The min/max values below are
								// computed immediately on this thread, so they can be set before
								// the list is refreshed.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// Existing alarm and balance states come from the alarm reply
									// (command 68). They are copied out before clearing so that a
									// fresh voltage reading does not wipe them until the next
									// alarm reply arrives.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
										ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
										foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
										{
											oldAlarms.Add(singleBattery.Alarm);
											oldBalanced.Add(singleBattery.IsBalanced);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
										{
											// States are kept only when the new cell count is not
											// larger than the old one. With 16 old entries and 16
											// new cells, each cell keeps its state. If the count
											// grows to 20, every cell starts at NoAlarm and not
											// balanced.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : PACKData.AlarmEnum.NoAlarm, packAnalog.packs[0].BatteryNum <= oldBalanced.Count && oldBalanced[i], false));
										}
									}
									else
									{
										// First fill: there are no previous states, so the
										// constructor defaults apply.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j]));
										}
									}
								});
								// Max and Min run over the whole SingleBatteryVoltages array.
								// Array.IndexOf returns the first matching position, so when two
								// cells tie the lower index is reported. The +1 converts it to the
								// 1-based cell number shown to the user.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							// The temperature list follows the same keep-the-old-alarms pattern as
							// the cells. The last two sensor slots are labelled as MOS and
							// environment readings, and every earlier slot is numbered.
							if (packAnalog.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											oldAlarms.Add(temperature.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int k = 0; k < packAnalog.packs[0].TemperatureNum; k++)
										{
											// With TemperatureNum 6, indexes 0 to 3 become
											// numbered sensors 1 to 4, index 4 is the MOS reading
											// and index 5 the environment reading. With
											// TemperatureNum 1, only the environment branch
											// matches.
											if (k < packAnalog.packs[0].TemperatureNum - 2)
											{
												// Raw values are offset by 2730 and scaled by 0.1,
												// then rounded to one decimal. A raw 2980 gives
												// (2980 - 2730) * 0.1 = 25.0. Old alarms are kept
												// per index whenever that index existed before.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < oldAlarms.Count()) ? oldAlarms[k] : PACKData.AlarmEnum.NoAlarm));
											}
											else if (k == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < oldAlarms.Count()) ? oldAlarms[k] : PACKData.AlarmEnum.NoAlarm));
											}
											else if (k == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < oldAlarms.Count()) ? oldAlarms[k] : PACKData.AlarmEnum.NoAlarm));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int l = 0; l < packAnalog.packs[0].TemperatureNum; l++)
										{
											if (l < packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (l + 1), Math.Round((packAnalog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
											else if (l == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
											else if (l == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
										}
									}
								});
							}
							// Points the current-view object at the selected pack's entry. The
							// same object is shared, not a copy, so later updates through
							// MonitoringData also appear in the current view.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
						else
						{
							// Only the discard path logs, and only when logging is enabled in the
							// system config. The pack total and the cell sum are written so the
							// rejected pair can be inspected.
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析42命令失败，总电压:" + packAnalog.packs[0].PackAllVoltage.ToString() + "单体电压:" + cellVoltageSum.ToString() + ",丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					else
					{
						// Reached when PACKAnalog produced no first pack entry.
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
						{
							LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
						}
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			case 68:
				if (_rpack.Bytes != null)
				{
					try
					{
						// Everything that parses or indexes the alarm payload sits inside the try,
						// so a malformed reply is logged and counted instead of escaping to the
						// receive loop.
						packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (packAlarms != null && packAlarms.packs[0] != null)
						{
							// Stores the pack-total-voltage alarm field as-is.
							BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
							// The two equalisation bytes are expanded into one flag per cell by
							// BalancedStatus2Array. The result is indexed by cell number below.
							bool[] balanceFlags = BalancedStatus2Array(new byte[2]
							{
								packAlarms.packs[0].EqualisationStates1,
								packAlarms.packs[0].EqualisationStates2
							});
							// Per-cell alarms are applied only when their count equals the current
							// cell list length. The list is built from the analog reply, so alarms
							// arriving before any analog reply are skipped.
							if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int m = 0; m < packAlarms.packs[0].SingleBatteryAlarms.Length; m++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[m].Alarm = packAlarms.packs[0].SingleBatteryAlarms[m];
									// The balance flag for cell m is read from the expanded
									// equalisation bits at the same index.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[m].IsBalanced = balanceFlags[m];
								}
							}
							// Temperature alarms follow the same rule: they are applied only when
							// the alarm count matches the temperature list built from the analog
							// reply.
							if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int n = 0; n < packAlarms.packs[0].TemperatureAlarms.Length; n++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[n].Alarm = packAlarms.packs[0].TemperatureAlarms[n];
								}
							}
							// Each pack state is one bit test on a status byte. For example,
							// InstructionsStates 0x06 sets both the charge and the discharge MOS
							// states and leaves heater, AC input and limit off.
							BmsInstance.PackStates.FullyCharge = ((packAlarms.packs[0].ProtectStates2 & 0x80) == 128);
							BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 128);
							BmsInstance.PackStates.ACin = ((packAlarms.packs[0].InstructionsStates & 0x20) == 32);
							BmsInstance.PackStates.Limit = ((packAlarms.packs[0].InstructionsStates & 1) == 1);
							BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ErrStates2 & 0x40) == 64);
							// Charge and discharge are not taken from status bits but from the
							// sign of the current stored by the last analog reply. Zero current
							// sets neither.
							BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
							BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
							// These two enables are inverted. The LED alarm and the limit are
							// reported as enabled when their bit is clear, so ControlStates 0x20
							// turns the LED alarm off. The beep bit is read directly.
							BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20) != 32);
							BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
							// The fault, protection and warning texts are stored per pack slot.
							// They are then copied to the Current* properties the status display
							// reads.
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// One-shot: only the first successful alarm reply after DefaultStatus
							// is set copies bit 0x08 of ControlStates, inverted, into the system
							// config entry keyed "0x99_0809". DefaultStatus is then cleared, so
							// later replies leave that setting alone.
							if (DefaultStatus)
							{
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((packAlarms.packs[0].ControlStates & 8) != 8);
								DefaultStatus = false;
							}
							GlobalMaster.RestoreStatus();
						}
						else
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
							{
								LogHelper.WriteLog("解析44命令失败,丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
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
				break;
			case 193:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Exactly the first 20 bytes are taken as the software version, whatever the
					// payload length. Padding NULs and spaces are removed.
					string softwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softwareVersion;
				}
				break;
			case 198:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The last 10 bytes form the hardware version and everything before them the
					// software version. A 30-byte payload gives 20 software bytes at 0–19 and 10
					// hardware bytes at 20–29.
					int softwareLength = _rpack.Bytes.Length - 10;
					string paceSoftWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
					string hardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, softwareLength, 10).Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
				}
				break;
			case 194:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The character count is half of InfoLen. The first 20 characters are BMS info
					// and any characters after that are pack info. With InfoLen 80 there are 40
					// characters: 0–19 go to bmsInfo and 20–39 to packInfo.
					int charCount = _rpack.InfoLen / 2;
					bool hasPackInfo = false;
					int packInfoLength = charCount - 20;
					byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
					string bmsInfo = string.Empty;
					string packInfo = string.Empty;
					// Each iteration decodes the whole payload again and takes one character. The
					// result equals slicing the decoded string by index.
					for (int i = 0; i < charCount; i++)
					{
						if (i <= 19)
						{
							bmsInfo += System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
						}
						else
						{
							hasPackInfo = true;
							if (i - 20 < packInfoLength)
							{
								packInfo += System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
							}
						}
					}
					bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
					// PACKInfo is updated only when the reply ran past 20 characters. A short
					// reply leaves the previous pack info in place and still replaces BMSInfo.
					if (hasPackInfo)
					{
						packInfo = packInfo.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = packInfo;
					}
					BmsInstance.BMSInfo = bmsInfo;
				}
				break;
			case 161:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// An empty payload ends the board-record read without adding a row.
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					try
					{
						// Parses one stored history record in fixed order: six date-time bytes, a
						// cell count and that many 2-byte voltages, a temperature count and that
						// many 2-byte temperatures, then current, total voltage, remaining and
						// full capacity, five status bytes, an optional byte, cycles and a fault
						// byte. Running past the end of the payload throws and is caught below.
						SinglePackData singlePackData = new SinglePackData();
						singlePackData.PackNo = 1;
						int offset = 0;
						string dataTime = string.Empty;
						// The year byte is added to 2000. Month, day and time fields are appended
						// without zero padding, unlike the BMS clock reply below, which pads each
						// to two digits.
						dataTime += (_rpack.Bytes[offset++] + 2000);
						dataTime += "-";
						dataTime += _rpack.Bytes[offset++];
						dataTime += "-";
						dataTime += _rpack.Bytes[offset++];
						dataTime += " ";
						dataTime += _rpack.Bytes[offset++];
						dataTime += ":";
						dataTime += _rpack.Bytes[offset++];
						dataTime += ":";
						dataTime += _rpack.Bytes[offset++];
						singlePackData.DataTime = dataTime;
						// Rows are numbered from 1 in the order they are added to BoardData.
						singlePackData.Index = BmsInstance.BoardData.Count() + 1;
						int cellCount = _rpack.Bytes[offset++];
						for (int i = 0; i < cellCount; i++)
						{
							// Each cell voltage is one big-endian 16-bit value stored raw. Bytes
							// 0x0C, 0xE4 give 3300.
							singlePackData.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
						}
						int temperatureCount = _rpack.Bytes[offset++];
						for (int i = 0; i < temperatureCount; i++)
						{
							// Same temperature conversion as the live view. A raw 2980 gives (2980
							// - 2730) / 10.0 = 25.0.
							double temperature = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10.0;
							singlePackData.Temperatures.Add(temperature);
						}
						// Current is read as a signed 16-bit value before scaling, so bytes 0xFA,
						// 0x24 give -1500 and then -15.0. Total voltage is unsigned and divided by
						// 1000.
						singlePackData.Current = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
						singlePackData.TotalVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
						// Both capacities are multiplied by 10 after reading, so a raw 1000 is
						// stored as 10000.
						singlePackData.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
						singlePackData.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
						// SOC is the remaining-to-full ratio as a percentage, rounded and then
						// clamped to 0–100. Remaining 9000 over full 10000 gives 90.
						double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0);
						if (soc > 100.0)
						{
							soc = 100.0;
						}
						if (soc < 0.0)
						{
							soc = 0.0;
						}
						singlePackData.SOC = soc;
						byte protectStates1 = _rpack.Bytes[offset++];
						byte protectStates2 = _rpack.Bytes[offset++];
						byte failureStates = _rpack.Bytes[offset++];
						byte alarmStates1 = _rpack.Bytes[offset++];
						byte alarmStates2 = _rpack.Bytes[offset++];
						byte instructionStates = 0;
						// The byte read into instructionStates is taken only when at least four bytes remain, so
						// shorter records use 0 for it. The cycle count and the fault byte are
						// read after it either way.
						if (_rpack.Bytes.Count() >= offset + 4)
						{
							instructionStates = _rpack.Bytes[offset++];
						}
						// Cycles are read as an unsigned big-endian pair. Bytes 0x01, 0x2C give
						// 300.
						singlePackData.Cycles = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
						byte faultStates = _rpack.Bytes[offset++];
						// Max and Min require at least one cell voltage. A record with a cell
						// count of zero throws here and ends the read through the catch.
						singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
						singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
						singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
						// The record's failure byte and trailing fault byte go to GetFaultStr with
						// 0 in the middle slot. The live alarm branch passes its two error bytes
						// instead.
						singlePackData.ErrMsg = GetFaultStr(failureStates, 0, faultStates);
						singlePackData.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
						singlePackData.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
						// Until the board-record columns have been generated, each record asks the
						// view to build columns for its cell and temperature counts. The column
						// flag is not set in this method.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
						}
						// BoardData is bound to a grid, so the row is added on the UI thread. The
						// scroll message is sent after the add so the view can move to the new
						// last row.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							BmsInstance.BoardData.Add(singlePackData);
							Messenger.Default.Send(new object(), "ScrollLast1");
						});
					}
					catch (Exception)
					{
						// Any parse failure stops the board-record read.
						BmsInstance.IsReadBoardRecords = false;
					}
				}
				else
				{
					BmsInstance.IsReadBoardRecords = false;
				}
				break;
			case 177:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					string bmsTime = string.Empty;
					// The BMS clock is six bytes. The year is offset by 2000 and every other field
					// is formatted with "D2", so a minute byte of 5 becomes "05".
					bmsTime += (_rpack.Bytes[0] + 2000);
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
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// The even codes in this run acknowledge one write step of the 15-step parameter
			// transfer. Each acknowledgment only updates the progress text, and each one raises
			// the error flag for two seconds when num is nonzero. The text is set on error too.
			case 208:
				{
					if (_rpack.Bytes == null)
					{
						break;
					}
					GlobalMaster.RestoreStatus();
					// The error task also clears ShowExecuting, so a failed step hides the busy
					// indicator.
					if (_rpack.num != 0)
					{
						_ = Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							System.Threading.Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					// The step number in the text is fixed per command code, not sequential by
					// code value. 208/209 report step 1, 214/215 step 3 and 212/213 step 4.
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
					break;
				}
			// Read step 1. It shares the layout used by 211, 213 and 215: an enable byte, then
			// warning, protect and recovery values as unsigned big-endian pairs, then a delay
			// byte. Here they fill FormCfg1 slot 0.
			case 209:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
				int offset = 0;
				BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] > 0;
				// Thresholds are divided by 1000 and shown with three decimals. A raw 3600 becomes
				// "3.600".
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				// The delay byte is multiplied by 100, so 10 becomes "1000".
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
				break;
			}
			case 210:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
				break;
			}
			// Read step 2, filling FormCfg1 slot 1 with the same layout and scaling as step 1.
			case 211:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
				int offset = 0;
				BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
				break;
			}
			case 212:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
				break;
			}
			// Reported as step 4 although its code follows step 2. It fills FormCfg1 slot 2.
			case 213:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
				int offset = 0;
				BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
				break;
			}
			case 214:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
				break;
			}
			// Reported as step 3. It fills FormCfg1 slot 3 with the same layout.
			case 215:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
				int offset = 0;
				BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
				break;
			}
			case 216:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
				break;
			}
			// Read step 5. Enable byte, warning and protect pairs, then a delay byte. The values
			// go to BmsCfgs group 0 unscaled, except the delay, which is multiplied by 100.
			case 217:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
				int offset = 0;
				BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
				break;
			}
			case 218:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
				break;
			}
			// Read step 6. Thresholds are read as signed 16-bit values and stored as absolute
			// values. Bytes 0xFF, 0x38 are -200 and stored as 200. Delay bytes are multiplied by
			// 100.
			case 219:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
				int offset = 0;
				BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] > 0;
				short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
				short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
				byte delay = _rpack.Bytes[offset++];
				BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
				break;
			}
			case 220:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
				break;
			}
			// Read step 9. It carries one enable byte followed by two threshold triples. The first
			// triple fills FormCfg2 slot 0, and the second fills slot 2, which takes the same
			// enable flag.
			case 221:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
				int offset = 0;
				BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				// Temperature thresholds are divided by 10, rounded to two decimals, then reduced
				// by 273 and shown with two decimals. A raw 3131 gives 313.1 - 273 = "40.10".
				BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
				ushort dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			case 222:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
				break;
			}
			// Read step 10. Same layout as step 9, with FormCfg2 slots 1 and 3 sharing one enable
			// byte.
			case 223:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
				int offset = 0;
				BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
				ushort dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			case 226:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
				break;
			}
			// Read step 7. There is no enable byte. A signed threshold is stored as its absolute
			// value, and a delay byte is multiplied by 25, so 4 becomes 100. Both fill later
			// entries of BmsCfgs group 2.
			case 227:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
				int offset = 0;
				short protect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));
				byte delay2 = _rpack.Bytes[offset++];
				BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
				break;
			}
			case 228:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
				break;
			}
			// Read step 11 carries a single delay byte, multiplied by 25, for BmsCfgs group 2
			// entry 5.
			case 229:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
				byte shortCircuitDelay = _rpack.Bytes[0];
				BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
				break;
			}
			case 168:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
				break;
			}
			// Read step 13, answered under this code while its write step is 168. The first pair
			// is a voltage divided by 1000 and the second a delay stored raw, both in BmsCfgs
			// group 3.
			case 160:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
				int offset = 0;
				ushort sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
				ushort sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
				break;
			}
			case 181:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
				break;
			}
			// Read step 12. The first pair is a voltage divided by 1000 and the second a
			// difference stored raw, filling the first two entries of BmsCfgs group 3.
			case 182:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
				int offset = 0;
				ushort balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
				ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
				break;
			}
			case 174:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
				break;
			}
			// Read step 8. Voltage divided by 1000, current stored raw, and a single-byte warning
			// level, all in BmsCfgs group 1.
			case 175:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
				int offset = 0;
				ushort cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
				ushort cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
				byte lowWarning = _rpack.Bytes[offset++];
				BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
				break;
			}
			case 224:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
				break;
			}
			// Read step 14. A single threshold triple for FormCfg2 slot 4, using the same
			// temperature conversion as steps 9 and 10.
			case 225:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
				int offset = 0;
				BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
				ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
				ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			// Final write acknowledgment. Unlike the earlier steps, it always clears the busy
			// indicator and empties the progress text, ending the transfer.
			case 230:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				BmsInstance.ShowExecuting = false;
				if (_rpack.num != 0)
				{
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowExecuting = false;
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = string.Empty;
				break;
			}
			// Final read step. It ends the transfer the same way, then fills FormCfg2 slot 6 from
			// the first triple and slot 5 from the second, and the two share one enable byte. The
			// error task does not touch ShowExecuting, because it is already cleared above.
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
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						System.Threading.Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				BmsInstance.ReadStatu = string.Empty;
				int offset = 0;
				BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] > 0;
				ushort highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
				ushort lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
				BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					ushort remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					// Three capacity pairs, each multiplied by 10 before storing. A raw 10000
					// becomes 100000. These entries are assigned through a SetValue property,
					// unlike the method calls used for BmsCfgs.
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
					ushort fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
					ushort designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 237:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					ushort startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					// The start-up current pair is stored raw, and the success flag flashes for
					// one second.
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 235:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					// Only an exact 3-byte payload is read as CAN protocol, RS485 protocol and
					// mode, one byte each. Any other length stores -1 in all three.
					if (_rpack.Bytes.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
						BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
						BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
					}
					else
					{
						BmsInstance.ProtocolSetting.CanProtocol = -1;
						BmsInstance.ProtocolSetting.RS485Protocol = -1;
						BmsInstance.ProtocolSetting.Mode = -1;
					}
				}
				break;
			case 96:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					// The payload is a CAN count byte followed by that many serial bytes, then an
					// RS485 count byte and its serials. Each serial becomes a new item added to
					// the matching list.
					byte canCount = _rpack.Bytes[offset++];
					BmsInstance.CANProtocolNumber = canCount;
					for (int i = 0; i < canCount; i++)
					{
						BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
					}
					byte rs485Count = _rpack.Bytes[offset++];
					BmsInstance.RS485ProtocolNumber = rs485Count;
					for (int i = 0; i < rs485Count; i++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
					}
				}
				break;
			case 97:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					byte nameCount = _rpack.Bytes[offset++];
					// The request bytes saved in PACKCOMMAND decide the decoding. Byte 0 equal to
					// 0 means ASCII names. Byte 1 equal to 1 selects the RS485 list, otherwise the
					// CAN list. Byte 2 must match the reply's name count, or the reply is ignored.
					bool isAscii = _rpack.PACKCOMMAND[0] == 0;
					if (nameCount != _rpack.PACKCOMMAND[2])
					{
						break;
					}
					ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
					for (int i = 0; i < nameCount; i++)
					{
						// Each entry is a serial byte followed by a NUL-terminated name. The last
						// name may also end at the end of the payload.
						byte protocolNumber = _rpack.Bytes[offset++];
						string name = "";
						if (isAscii)
						{
							while (offset < _rpack.Bytes.Length)
							{
								string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
								if (character == "\0")
								{
									break;
								}
								name += character;
							}
						}
						else
						{
							List<byte> nameBytes = new List<byte>();
							while (offset < _rpack.Bytes.Length)
							{
								byte nameByte = _rpack.Bytes[offset++];
								if (nameByte == 0)
								{
									break;
								}
								nameBytes.Add(nameByte);
							}
							// The hex text starts with "E" only when the first name byte is
							// 0xE0–0xEF, for example 0xE5. Such names are decoded as UTF-8 and all
							// others as GB2312. An empty name yields an empty hex string and
							// therefore goes to GB2312.
							if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
							{
								name = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
							}
							else
							{
								name = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
							}
						}
						// Names attach to existing items by serial number. Serials not already in
						// the list from the count reply are dropped.
						ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
						if (protocolItem != null)
						{
							protocolItem.ProtocolName = name;
						}
					}
				}
				break;
			case 98:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					// A 2-byte payload carries the active CAN serial and RS485 serial. Each is
					// turned into the position of the matching item in its list. If no item
					// matches, that setting keeps its previous value.
					if (_rpack.Bytes.Length == 2)
					{
						byte canSerial = _rpack.Bytes[offset++];
						for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
						{
							if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
							{
								BmsInstance.ProtocolSetting.CanProtocol = i;
								break;
							}
						}
						byte rs485Serial = _rpack.Bytes[offset++];
						for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
						{
							if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = j;
								break;
							}
						}
						// Mode is set to -2 on both paths. Only the length check decides whether
						// the two protocol positions are updated or reset to -1.
						BmsInstance.ProtocolSetting.Mode = -2;
					}
					else
					{
						BmsInstance.ProtocolSetting.CanProtocol = -1;
						BmsInstance.ProtocolSetting.RS485Protocol = -1;
						BmsInstance.ProtocolSetting.Mode = -2;
					}
				}
				break;
			case 255:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						// Checked only when num is 0 and more than 25 bytes arrived. The
						// first-byte test is a quick reject before comparing the full 25-byte
						// prefix.
						if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
						{
							byte[] expectedStart = new byte[25]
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
							// A matching prefix flashes success for one second and a mismatch
							// flashes the error for two seconds. Payloads that fail the length or
							// first-byte test show neither.
							if (_rpack.Bytes.Take(25).SequenceEqual(expectedStart))
							{
								_ = Task.Factory.StartNew(delegate
								{
									BmsInstance.ShowSuccess = true;
									System.Threading.Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
							}
							else
							{
								_ = Task.Factory.StartNew(delegate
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
				// Any other command with a payload is treated as a plain acknowledgment: num 0
				// flashes success for one second, and any other value flashes the error for two
				// seconds. A null payload is ignored.
				if (_rpack.Bytes != null)
				{
					if (_rpack.num != 0)
					{
						GlobalMaster.RestoreStatus();
						_ = Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							System.Threading.Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					else
					{
						GlobalMaster.RestoreStatus();
						_ = Task.Factory.StartNew(delegate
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
