/*
 * Decodes the payload of one RS-485 response from the battery management board and writes the
 * result into the shared BmsInstance state that the monitoring and settings views bind to.
 * AnalyseData switches on the command byte. Monitoring commands fill MonitoringData, the alarm and
 * protection strings and PackStates for the selected pack. Parameter commands fill FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs and step the ReadStatu progress label through a fifteen-step
 * read or write sequence. Decode failures raise TaskManager.errIndex, and brief success and error
 * flags are shown from background tasks that reset them after a fixed sleep.
 */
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
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_KY_V10 : RS485Protocal
	{
		/// <summary>
		/// Dispatches on _rpack.cmd. Most branches do nothing when Bytes is null. Multi-byte fields
		/// are read big-endian as (high &lt;&lt; 8) + low, with a local offset that each read
		/// advances. Work on observable collections is posted to the UI thread. Scalar properties
		/// are set directly on the calling thread.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte cmd = _rpack.cmd;
			switch (cmd)
			{
			// Whole-payload ASCII text is stored as OldProtocol with NULs and spaces removed.
			// Payloads under 20 bytes are ignored without any state change.
			case 0:
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
				}
				break;
			// Pack-count response: the first byte is the number of packs, and
			// BmsInstance.InitPACKS is called with it.
			case 144:
				if (_rpack.Bytes != null)
				{
					// A byte cannot be negative, so this returns only for a count of zero, leaving
					// the packs and the task counters untouched.
					if (_rpack.Bytes[0] <= 0)
					{
						return;
					}
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					// Both the communication counter and the timeout counter for the pack chosen
					// in the serial view are reset to zero, and Analysed is set, only after a
					// non-zero count has been applied.
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				}
				break;
			// Analog response: total voltage, current, SOC, SOH, cycles, capacities, cell voltages
			// and temperatures for the pack selected in BmsInstance. SelectPack is one-based, so
			// every MonitoringData index below subtracts one.
			case 66:
				if (_rpack.Bytes != null)
				{
					// The second argument is true when the first PACKCOMMAND byte is 255. Only
					// packs[0] of the parsed result is used.
					PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == byte.MaxValue, _rpack.adr, _rpack.InfoLen);
					if (packAnalog != null && packAnalog.packs[0] != null)
					{
						// Sanity check: the sum of the cell voltages must lie within ±20% of the
						// reported pack voltage, in the same raw units. For example, a pack value
						// of 52000 accepts cell sums from 41600 to 62400 and discards anything
						// outside that range.
						double cellVoltageSum = 0.0;
						foreach (double value in packAnalog.packs[0].SingleBatteryVoltages)
						{
							cellVoltageSum += value;
						}
						if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
							}
							// A rejected frame only logs, when logging is enabled, and counts an
							// error. MonitoringData keeps its previous values.
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
						else
						{
							// Raw values are scaled for display. Voltage is divided by 1000 and
							// current by 100, so 52000 becomes 52.0 and -250 becomes -2.5. SOH,
							// SOC, cycles and capacities are copied unscaled.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
							// The per-cell list and the max/min statistics are skipped when the
							// frame reports no cells.
							if (packAnalog.packs[0].BatteryNum > 0)
							{
								// The SingleBatteries collection is rebuilt on the UI thread.
								// CheckBeginInvokeOnUI runs inline on the UI thread and otherwise
								// queues the delegate, so the rebuild may complete after the
								// statements that follow it here.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// When the list already has entries, each cell's last Alarm
									// and IsBalanced state is captured before clearing. These
									// values usually come from a previous alarm (0x44) response,
									// and the capture keeps them from blinking back to defaults on
									// every analog refresh.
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
										for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
										{
											// Old states are reused by position only when the new
											// cell count is no larger than the old count. If the
											// pack grows, for example from 15 to 16 cells, every
											// cell restarts with AlarmEnum.正常 and not balanced.
											// Cell numbers are one-based.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j], (packAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[j] : PACKData.AlarmEnum.正常, (packAnalog.packs[0].BatteryNum <= oldBalanced.Count) ? oldBalanced[j] : false, false));
										}
									}
									else
									{
										// On first population, cells are created with the
										// constructor's default alarm and balance state.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
										}
									}
								});
								// Statistics come from the packet array, not from the collection
								// being rebuilt on the UI thread. IndexOf returns the first match,
								// so tied cells report the lowest position, made one-based by
								// adding one. VoltageDifference is max minus min in the same raw
								// units as the cell voltages.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = System.Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = System.Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							// Temperatures are laid out with the numbered probes first, then one
							// MOS reading, then one environment reading. With TemperatureNum 6 the
							// labels are probes 1–4, MOS and ENV.
							if (packAnalog.packs[0].TemperatureNum > 0)
							{
								// As with the cells, the temperature collection is replaced on the
								// UI thread.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// The previous alarms are captured so that a refresh does not
									// reset the alarm shown for a sensor.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											oldAlarms.Add(item.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
										{
											// Each alarm is kept by index whenever j is below the
											// old count. Unlike the cell branch, this applies even
											// when the sensor count changes. Positions beyond the
											// old list start with AlarmEnum.正常.
											if (j < packAnalog.packs[0].TemperatureNum - 2)
											{
												// Raw temperatures are in tenths of a kelvin offset
												// by 2730. For example, 2980 becomes (2980 - 2730) *
												// 0.1 = 25.0, rounded to one decimal. The probe
												// label is the TemperatureHeader resource plus a
												// one-based number.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.正常));
											}
											else if (j == packAnalog.packs[0].TemperatureNum - 2)
											{
												// The second-to-last reading is labelled with the
												// MOSTemperatureHeader resource.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.正常));
											}
											else if (j == packAnalog.packs[0].TemperatureNum - 1)
											{
												// The last reading is labelled with the
												// ENVTemperatureHeader resource.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730.0) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.正常));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
										{
											if (i < packAnalog.packs[0].TemperatureNum - 2)
											{
												// First-population path. It applies the same
												// conversion and labels and uses the constructor's
												// default alarm.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
											}
											else if (i == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
											}
											else if (i == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
											}
										}
									}
								});
							}
							// CurrentMonitoringData is pointed at the selected pack's entry, which
							// is the same object updated above. RestoreStatus is called only when
							// the frame passed the voltage check.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
					}
					else
					{
						// A missing packs[0] counts as a decode error, the same way a failed
						// voltage check does.
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
						{
							LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
						}
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			// Alarm/status response. It must follow an analog (0x42) response for the same cell
			// and sensor counts, because per-item alarms are applied only when the collection
			// sizes match. Any exception during decoding is caught, logged when enabled, and
			// counted in errIndex.
			case 68:
				if (_rpack.Bytes != null)
				{
					try
					{
						PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == byte.MaxValue, _rpack.adr, _rpack.InfoLen);
						if (packAlarms != null && packAlarms.packs[0] != null)
						{
							BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
							// The two equalisation bytes are expanded by BalancedStatus2Array into
							// one flag per cell. The flag is read by the same index as
							// SingleBatteryAlarms.
							bool[] balanced = BalancedStatus2Array(new byte[2] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
							// Alarms are applied only when the existing list has exactly as many
							// cells as the alarm array. A mismatch, for example before the first
							// analog frame fills the list, silently skips the per-cell update.
							if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
								}
							}
							// The temperature alarms use the same rule as the cells: they are
							// applied only when the counts match exactly.
							if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
								}
							}
							// Bit 7 of ProtectStates2 marks full charge. In InstructionsStates,
							// bit 1 is the charge MOS, bit 2 the discharge MOS, bit 7 the heater,
							// bit 5 ACin and bit 0 Limit.
							BmsInstance.PackStates.FullyCharge = ((packAlarms.packs[0].ProtectStates2 & 0x80) == 128);
							BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 128) == 128);
							BmsInstance.PackStates.ACin = ((packAlarms.packs[0].InstructionsStates & 0x20) == 32);
							BmsInstance.PackStates.Limit = ((packAlarms.packs[0].InstructionsStates & 1) == 1);
							// The charge and discharge direction comes from the sign of
							// SelectCurrent, the current stored by the last accepted analog frame,
							// not from this packet. Zero current sets both flags false.
							BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
							BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
							// The LED alarm and limit settings are active-low: ControlStates bit 5
							// and bit 4 being clear means enabled. The beep setting is active-high
							// on bit 0.
							BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20) != 32);
							BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
							// Fault, protection and warning text is built from the status bytes
							// and stored per pack (SelectPack - 1). It is then mirrored into the
							// Current* properties that the view shows.
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// One-shot step. The first successful alarm frame after DefaultStatus
							// is set copies the inverse of ControlStates bit 3 into system config
							// "0x99_0809". Later frames leave that config alone.
							if (DefaultStatus)
							{
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 8) == 8);
								DefaultStatus = false;
							}
							GlobalMaster.RestoreStatus();
						}
						else
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析44命令失败,丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					catch (Exception ex)
					{
						// The catch logs the exception text, when logging is enabled, and counts
						// one error. Changes already applied before the exception stay in place.
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
						{
							LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
						}
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			// Software version is taken from the first 20 bytes as ASCII, with NULs and spaces
			// removed. Shorter payloads are ignored.
			case 193:
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					string softWareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softWareVersion;
				}
				break;
			// Two fixed fields are read as ASCII. The first 20 characters form BMSInfo and the
			// rest form PACKInfo. The number of characters taken is half of InfoLen; an InfoLen of
			// 80, for example, gives 40 characters, split 20 and 20.
			case 194:
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
				{
					GlobalMaster.RestoreStatus();
					int byteCount = _rpack.InfoLen / 2;
					bool hasPackInfo = false;
					int packInfoLength = byteCount - 20;
					string bmsInfo = string.Empty;
					string packInfo = string.Empty;
					// The loop reads up to byteCount characters, so Bytes must hold at least that
					// many. The 40-byte guard covers the common case.
					for (int j = 0; j < byteCount; j++)
					{
						if (j <= 19)
						{
							string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
							bmsInfo += character;
						}
						else
						{
							// PACKInfo is updated only when the payload extends past the first 20
							// characters. Otherwise the previous PACKInfo value is kept.
							hasPackInfo = true;
							if (j - 20 < packInfoLength)
							{
								string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
								packInfo += character;
							}
						}
					}
					// NULs and spaces are stripped, so an all-padding field becomes an empty
					// string.
					bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
					if (hasPackInfo)
					{
						packInfo = packInfo.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = packInfo;
					}
					BmsInstance.BMSInfo = bmsInfo;
				}
				break;
			// Stored history record response. A null or empty payload ends the record read by
			// clearing IsReadBoardRecords, and each non-empty payload appends one row to
			// BoardData.
			case 161:
				if (_rpack.Bytes == null)
				{
					BmsInstance.IsReadBoardRecords = false;
				}
				else
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
					}
					else
					{
						try
						{
							// Any short or malformed payload throws inside this block. The
							// exception is caught below and stops reading, without adding a
							// partial row.
							SinglePackData record = new SinglePackData();
							record.PackNo = BmsInstance.SelectPack;
							int offset = 0;
							// The first six bytes are year offset from 2000, month, day, hour,
							// minute and second. The fields are not zero-padded, unlike in the
							// clock response.
							record.DataTime = string.Empty + (_rpack.Bytes[offset++] + 2000) + "-" + _rpack.Bytes[offset++] + "-" + _rpack.Bytes[offset++] + " " + _rpack.Bytes[offset++] + ":" + _rpack.Bytes[offset++] + ":" + _rpack.Bytes[offset++];
							// Row numbers are one-based and follow the current length of
							// BoardData. This count is taken before the queued UI add of the
							// previous row, if that add has not yet run.
							record.Index = BmsInstance.BoardData.Count() + 1;
							// A count byte is followed by that many two-byte cell voltages. The
							// same layout, a count byte then values, is used for the temperatures.
							int cellCount = _rpack.Bytes[offset++];
							for (int i = 0; i < cellCount; i++)
							{
								record.SingleBMSVoltages.Add(((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
							}
							int temperatureCount = _rpack.Bytes[offset++];
							for (int i = 0; i < temperatureCount; i++)
							{
								// Temperature conversion is the same as in the live data: (raw -
								// 2730) / 10, so 3030 becomes 30.0.
								double temperature = (((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730.0) / 10.0;
								record.Temperatures.Add(temperature);
							}
							// Current is a signed 16-bit value in hundredths. For example, 0xFF38
							// is -200, which gives -2.0.
							record.Current = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
							record.TotalVoltage = ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
							// Both capacities are scaled by 10. Raw 500 and 1000 become 5000 and
							// 10000, giving an SOC of round(5000 / 10000 * 100) = 50.
							record.RemainingCapacity = ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10.0;
							record.FullCapacity = ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10.0;
							double soc = Math.Round(record.RemainingCapacity / record.FullCapacity * 100.0, 0);
							// SOC is clamped to 0–100. A zero FullCapacity produces infinity or
							// NaN here. NaN fails both comparisons and is stored unchanged.
							if (soc > 100.0)
							{
								soc = 100.0;
							}
							if (soc < 0.0)
							{
								soc = 0.0;
							}
							record.SOC = soc;
							byte protectStates1 = _rpack.Bytes[offset++];
							byte protectStates2 = _rpack.Bytes[offset++];
							byte faultStates = _rpack.Bytes[offset++];
							byte alarmStates1 = _rpack.Bytes[offset++];
							byte alarmStates2 = _rpack.Bytes[offset++];
							byte instructionStates = 0;
							// The instruction-state byte is optional. It is read only when at
							// least one byte remains; otherwise 0 is passed to GetProtectStr.
							if (_rpack.Bytes.Count() >= offset + 1)
							{
								instructionStates = _rpack.Bytes[offset++];
							}
							// Max and Min throw on an empty voltage list. That exception is caught
							// below and ends the record read.
							record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
							record.SingleMinVoltage = record.SingleBMSVoltages.Min();
							record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
							record.ErrMsg = GetFaultStr(faultStates);
							record.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
							record.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
							// A column-layout message is sent, carrying the cell and temperature
							// counts, while isGenedSaveRecordsCloumn is false. The flag is not
							// changed in this method.
							if (!BmsInstance.isGenedSaveRecordsCloumn)
							{
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
							}
							// The row is added on the UI thread, followed by a message that
							// scrolls the grid to the last entry.
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								BmsInstance.BoardData.Add(record);
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
							});
						}
						catch (Exception)
						{
							BmsInstance.IsReadBoardRecords = false;
						}
					}
				}
				break;
			// Clock response. Bytes 0–5 are year offset from 2000, month, day, hour, minute and
			// second. All fields except the year are padded to two digits.
			case 177:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					BmsInstance.BMSTime = string.Empty + (_rpack.Bytes[0] + 2000) + "-" + _rpack.Bytes[1].ToString("D2") + "-" + _rpack.Bytes[2].ToString("D2") + " " + _rpack.Bytes[3].ToString("D2") + ":" + _rpack.Bytes[4].ToString("D2") + ":" + _rpack.Bytes[5].ToString("D2");
					// Shows the success flag for one second on a background task. The same pattern
					// recurs below, with one second for success and two seconds for errors.
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// Write acknowledgement for step 1 of the fifteen-step parameter sequence. A non-zero
			// num means the board rejected the command: the executing indicator is cleared and the
			// error flag is shown for two seconds.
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
					// The progress label is the localized Writing text plus the step number.
					// Odd-numbered read responses use the Reading text for the same step.
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
				}
				break;
			// Read response for step 1. The layout is an enable byte, three big-endian words and a
			// delay byte, stored in FormCfg1[0]. The fields are parsed even when num reports an
			// error.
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
					int offset = 0;
					BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
					// Warning, protect and recovery thresholds are divided by 1000 and formatted
					// with three decimals. For example, 3650 becomes "3.650".
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					int recovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					// The delay byte is in units of 100, so 5 is shown as "500".
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement for step 2.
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
			// Read response for step 2, with the same layout and scaling as step 1, stored in
			// FormCfg1[1].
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
					int offset = 0;
					BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					int recovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement; the label shows step 4.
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
			// Read response for step 4, with the same layout and scaling as step 1, stored in
			// FormCfg1[2].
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
					int offset = 0;
					BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					int recovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement; the label shows step 3.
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
			// Read response for step 3, with the same layout and scaling as step 1, stored in
			// FormCfg1[3].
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
					int offset = 0;
					BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					int recovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement for step 5.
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
			// Read response for step 5. The layout is an enable byte, warning and protect words
			// passed raw to BmsCfgs[0], and a delay byte multiplied by 100.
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
					int offset = 0;
					BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
				}
				break;
			// Write acknowledgement for step 6.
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
			// Read response for step 6, stored in BmsCfgs[2].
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
					int offset = 0;
					BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
					// These words are signed 16-bit values, and only their magnitude is stored.
					// For example, 0xFF9C is -100, which is stored as 100.
					short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
					short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
				}
				break;
			// Write acknowledgement for step 9.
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
			// Read response for step 9. One enable byte is followed by six words: charge warning,
			// protect and recovery go to FormCfg2[0], and discharge values go to FormCfg2[2].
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
					int offset = 0;
					BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
					int chargeWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					// Temperature thresholds are in tenths of a kelvin: divide by 10, subtract 273
					// and format with two decimals. For example, 3230 becomes "50.00".
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
					int chargeProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
					int chargeRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
					// The discharge entry has no enable byte of its own and copies the charge
					// entry's flag.
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					int dischargeWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
					int dischargeProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
					int dischargeRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Write acknowledgement for step 10.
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
			// Read response for step 10. It has the same layout as step 9, with charge values in
			// FormCfg2[1] and discharge values, sharing the same enable flag, in FormCfg2[3].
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
					int offset = 0;
					BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
					int chargeWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273.0).ToString("F2"));
					int chargeProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273.0).ToString("F2"));
					int chargeRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					int dischargeWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273.0).ToString("F2"));
					int dischargeProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273.0).ToString("F2"));
					int dischargeRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Write acknowledgement for step 7.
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
			// Read response for step 7. There is no enable byte: a signed word is followed by a
			// delay byte, and both go to BmsCfgs[2] after Configs[0..2] from step 6.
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
					int offset = 0;
					short protect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));
					byte delay2 = _rpack.Bytes[offset++];
					// This delay is scaled by 25, not 100, so a byte value of 4 is stored as 100.
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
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
			// Write acknowledgement for step 11.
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
					int offset = 0;
					// Only the first byte is used, and offset is not advanced.
					byte shortCircuitDelay = _rpack.Bytes[offset];
					// The short-circuit delay uses the same ×25 scaling, so a byte value of 8
					// gives 200.
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
				}
				break;
			// Write acknowledgement for step 13.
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
			// Read response for step 13. The sleep voltage is divided by 1000, and the sleep delay
			// word is stored raw, both in BmsCfgs[3] after the balance settings from step 12.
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
					int offset = 0;
					int sleepVoltage = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
					int sleepDelay = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
				}
				break;
			// Write acknowledgement for step 12.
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
			// Read response for step 12. The balance start voltage is divided by 1000 into
			// BmsCfgs[3].Configs[0], and the balance voltage difference is stored raw.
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
					int offset = 0;
					int balanceVoltage = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
					int balanceVoltageDiff = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
				}
				break;
			// Write acknowledgement for step 8.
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
			// Read response for step 8, stored in BmsCfgs[1]. The cut-off voltage is divided by
			// 1000. The cut-off current word and the single low-warning byte are stored raw.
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
					int offset = 0;
					int cutOffVoltage = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
					int cutOffCurrent = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
					byte lowWarning = _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
				}
				break;
			// Write acknowledgement for step 14.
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
			// Read response for step 14. It has one enable byte and three temperature words,
			// stored in FormCfg2[4] with the same kelvin conversion as step 9.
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
					int offset = 0;
					BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
					int warning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
					int protect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					int recovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Write acknowledgement for the last step. Unlike the earlier steps, it always clears
			// the executing indicator and empties the progress label, ending the sequence.
			case 230:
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
				}
				break;
			// Read response for the last step. It also clears the executing indicator and the
			// label, whatever the value of num.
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
					int offset = 0;
					// The high-temperature group is read first into FormCfg2[6]. The
					// low-temperature group follows into FormCfg2[5] and shares the same enable
					// byte.
					BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
					int highWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273.0).ToString("F2"));
					int highProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273.0).ToString("F2"));
					int highRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					int lowWarning = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273.0).ToString("F2"));
					int lowProtect = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273.0).ToString("F2"));
					int lowRecovery = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Capacity response. The three words are remaining, full and design capacity, each
			// multiplied by 10, so raw 1000 becomes 10000. They are stored through the SetValue
			// property of SystemCfgs[5], followed by the success flag.
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					int remainingCapacity = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
					int fullCapacity = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
					int designCapacity = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// Start-up current response. One raw word is stored in SystemCfgs[3].Configs[0],
			// followed by the success flag.
			case 237:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					int startUpCurrent = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// Protocol setting response. Exactly three bytes are expected: CAN protocol, RS-485
			// protocol and mode.
			case 235:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					if (_rpack.Bytes.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
						BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
						BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset];
					}
					else
					{
						// Any other length sets all three fields to -1, which marks the setting as
						// unknown instead of keeping stale values.
						BmsInstance.ProtocolSetting.CanProtocol = -1;
						BmsInstance.ProtocolSetting.RS485Protocol = -1;
						BmsInstance.ProtocolSetting.Mode = -1;
					}
				}
				break;
			// The first payload byte is stored in SystemCfgs[7].Configs[2]. An empty payload
			// changes nothing.
			case 113:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.Bytes.Length != 0)
					{
						BmsInstance.SystemCfgs[7].Configs[2].SetValue = _rpack.Bytes[0];
					}
				}
				break;
			// Text reply to a command with code 255. It is judged only when num is 0, the payload
			// is longer than 25 bytes and the first byte is 229. In every other case RestoreStatus
			// runs and no flag is shown.
			case byte.MaxValue:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
						{
							byte[] successPrefix = new byte[25]
							{
								229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
								173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
								188, 230, 152, 175, 58
							};
							// Success is shown only when the first 25 bytes equal the expected
							// prefix exactly. Any difference in those bytes shows the error flag
							// for two seconds.
							if (_rpack.Bytes.Take(25).SequenceEqual(successPrefix))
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
						}
					}
				}
				break;
			// Any command code without its own case is treated as a plain acknowledgement. A
			// non-zero num flashes the error flag and zero flashes success. A null payload does
			// nothing.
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
}
