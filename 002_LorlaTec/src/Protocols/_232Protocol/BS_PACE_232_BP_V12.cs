/*
 * Decodes each reply from a battery management unit on the serial link, chosen by its command
 * code, and writes the results into the shared BmsInstance model, the task manager and global
 * settings. Live readings and status bits go into the MonitoringData entry picked by SelectPack;
 * collection changes are queued to the UI thread, while scalar fields are set at once. A run of
 * paired commands reads or writes protection parameters in fifteen labelled steps, and each reply
 * advances ReadStatu and fills FormCfg1, FormCfg2 or BmsCfgs. Most handled replies call
 * GlobalMaster.RestoreStatus, and a non-zero num raises ShowErr for two seconds on a background
 * task. Multi-byte values are read high byte first.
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
using LorlaTec.View;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class BS_PACE_232_BP_V12 : RS232Protocal
	{
		/// <summary>
		/// Every branch first checks that Bytes is not null. A null payload falls through to break
		/// and changes nothing, except code 161, which also ends board-record reading. Nothing
		/// follows the switch, so break and return both end the method.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			// Case values are decimal. 66 and 68 carry live data and status, 144 initialises the
			// pack list, 161 carries stored records, 177 the unit clock, 193 and 194 identity
			// strings, and most codes from 160 to 231 drive the stepwise parameter read and write.
			switch (_rpack.cmd)
			{
				case 0:
					// The identity string needs at least 20 bytes; a shorter payload is ignored
					// and status is not restored.
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
					{
						GlobalMaster.RestoreStatus();
						// The whole payload is decoded as ASCII and every NUL and space is
						// removed, not only trailing padding, so "AB 12\0\0" becomes "AB12".
						BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
						return;
					}
					break;
				case 66:
					{
						if (_rpack.Bytes != null)
						{
							// The parser receives the raw bytes, a flag that is true when the
							// first PACKCOMMAND byte equals 0xFF, the source address and the info
							// length.
							PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0]== 0xFF, _rpack.adr, _rpack.InfoLen);
							// Only the first pack in the reply is used.
							if (packAnalog == null || packAnalog.packs == null || packAnalog.packs.Length <= 0 || packAnalog.packs[0] == null)
							{
								// A reply with no usable first pack is logged only when
								// SysConfig.Log is on, counted in errIndex and dropped before any
								// model field changes.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
								return;
							}
							// The address is recorded after the structural check but before the
							// voltage check, so a reply rejected by the voltage check has still
							// updated CurrentAdr.
							BmsInstance.CurrentAdr = _rpack.adr;
							// This plausibility check sums the raw cell voltages so they can be
							// compared with the reported pack total in the same units.
							double cellVoltageSum = 0;
							foreach (var voltage in packAnalog.packs[0].SingleBatteryVoltages)
							{
                                cellVoltageSum += voltage;
							}

							// The sum must lie between 80% and 120% of PackAllVoltage, bounds
							// included, so a total of 52000 accepts 41600 to 62400. A failing
							// reply is logged, counted in errIndex and dropped before any display
							// field is written. With no cells the sum is 0, which passes only when
							// the total is also 0.
							if(cellVoltageSum< packAnalog.packs[0].PackAllVoltage * 0.8
                                || cellVoltageSum > packAnalog.packs[0].PackAllVoltage*1.2)
							{
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
								return;
							}

							// SelectPack is one-based, so entry SelectPack - 1 receives every
							// value. The raw pack voltage is divided by 1000 and the current by
							// 100, so 52000 becomes 52.0 and 1500 becomes 15.0. SOH, SOC, cycles
							// and capacities are copied unscaled.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
							// The independent voltage and current use the same divisors as the
							// pack total and current above.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
							// Cell data is touched only when the reply lists at least one cell, so
							// a zero count leaves the previous list and extremes in place.
							if (packAnalog.packs[0].BatteryNum > 0)
							{
								// CheckBeginInvokeOnUI runs the delegate at once when already on
								// the UI thread and queues it otherwise. The bound collection
								// therefore changes on the UI thread, and this method may return
								// before the list is rebuilt.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// When a list already exists, each cell's alarm and balance
									// flag are captured first. The code 68 handler writes these
									// flags into the list, and copying them keeps a new voltage
									// reading from wiping them between polls.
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
										for (int l = 0; l < packAnalog.packs[0].BatteryNum; l++)
										{
											// Old flags are reused by position only when the new
											// cell count does not exceed the old one. If the count
											// grows, every cell restarts with no alarm and not
											// balanced: 16 old and 16 new cells keep their flags,
											// but 17 new cells reset all of them. Cells are
											// labelled from 1, and the voltage array must hold at
											// least BatteryNum entries.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(l + 1, packAnalog.packs[0].SingleBatteryVoltages[l], (packAnalog.packs[0].BatteryNum > oldAlarms.Count) ? PACKData.AlarmEnum.None : oldAlarms[l], (packAnalog.packs[0].BatteryNum > oldBalanced.Count) ? false : oldBalanced[l]));
										}
									}
									else
									{
										// The first fill numbers cells from 1 with default alarm
										// and balance values.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
										}
									}
								});
								// The extremes come from the packet array, not the UI collection,
								// so they are set right away while the rebuild may still be
								// pending.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
								// IndexOf returns the first matching cell, so a tie reports the
								// lowest position. The result is one-based, so a maximum at array
								// index 3 gives MaxSingleIndex 4.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								// The difference stays in raw cell units, so 3350 and 3310 give
								// 40.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							// Temperatures follow the same capture-and-rebuild pattern as the
							// cells, also queued to the UI thread.
							if (packAnalog.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// Unlike the cells, alarms are kept per position: index j
									// reuses its old alarm whenever j is below the old count. When
									// the count grows, only the new trailing sensors start with no
									// alarm.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											oldAlarms.Add(temperature.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
										{
											// The last two readings get the MOS and ambient labels
											// and all earlier ones get the numbered
											// TemperatureHeader label. With six readings, indexes
											// 0 to 3 are numbered 1 to 4, index 4 is MOS and index
											// 5 is ENV. With two readings only MOS and ENV appear.
											if (j < packAnalog.packs[0].TemperatureNum - 2)
											{
												// Conversion is (raw − 2730) × 0.1 rounded to one
												// decimal, so 2980 gives 25.0.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.None));
											}
											else if (j == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.None));
											}
											else if (j == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count()) ? oldAlarms[j] : PACKData.AlarmEnum.None));
											}
										}
									}
									else
									{
										// The first fill uses the same labels and conversion, with
										// default alarms.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int k = 0; k < packAnalog.packs[0].TemperatureNum; k++)
										{
											if (k < packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730) * 0.1, 1)));
											}
											else if (k == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730) * 0.1, 1)));
											}
											else if (k == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[k] - 2730) * 0.1, 1)));
											}
										}
									}
								});
							}
							// Once both rebuilds are queued, CurrentMonitoringData is pointed at
							// the same selected entry the queued delegates write to, and status is
							// restored.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
							return;
						}
						break;
					}
				case 68:
					{
						// The whole status decode is wrapped in a try, so an exception is logged,
						// counted and dropped like a parse failure.
						if (_rpack.Bytes != null)
						{
							try
							{
								// As for code 66, only the first pack in the reply is used.
								PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
								if (packAlarms == null || packAlarms.packs[0] == null)
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
									{
										LogHelper.WriteLog("解析44命令失败,丢弃");
									}
									BootStrapper.Resolve<TaskManager>().errIndex++;
									break;
								}
								// VAlarm takes the pack-voltage alarm field directly, without
								// scaling.
								BmsInstance.CurrentAdr = _rpack.adr;
								BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
								// The two equalisation bytes become one flag per cell, read below
								// by the same index as SingleBatteries.
								bool[] balanceFlags = BalancedStatus2Array(new byte[2]
								{
									packAlarms.packs[0].EqualisationStates1,
									packAlarms.packs[0].EqualisationStates2
								});
								// Per-cell alarms and balance flags are applied only when the
								// alarm array length equals the cell list built by code 66, so
								// index i refers to the same cell. On a mismatch, as before the
								// first 66 reply fills the list, they are skipped silently.
								if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
									}
								}
								// Temperature alarms follow the same length-match rule against the
								// Temperatures list.
								if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
								{
									for (int j = 0; j < packAlarms.packs[0].TemperatureAlarms.Length; j++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = packAlarms.packs[0].TemperatureAlarms[j];
									}
								}
								// FullyCharge is bit 0x80 of ProtectStates2. In
								// InstructionsStates, 0x02 is charge MOS, 0x04 discharge MOS, 0x80
								// heater, 0x20 ACin and 0x01 Limit.
								BmsInstance.PackStates.FullyCharge = ((packAlarms.packs[0].ProtectStates2 & 0x80) == 128);
								BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
								BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
								BmsInstance.PackStates.Heater = ((packAlarms.packs[0].InstructionsStates & 0x80) == 128);
								// Bit 0x40 set in ControlStates means system lock is enabled.
								BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 64);
								BmsInstance.PackStates.ACin = ((byte)(packAlarms.packs[0].InstructionsStates & 0x20) == 32);
								BmsInstance.PackStates.Limit = ((byte)(packAlarms.packs[0].InstructionsStates & 1) == 1);
								// Current direction comes from the SelectCurrent stored by the
								// last code 66 reply, not from this packet. Positive means
								// charging, negative discharging, and zero sets neither flag.
								BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
								BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
								// These two enables are inverted: a cleared 0x20 bit means LED
								// alarm is enabled and a cleared 0x10 bit means limit is enabled.
								// The beep enable at 0x01 is on when the bit is set.
								BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20) != 32);
								BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10) != 16);
								BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
								// Fault, protection and warning texts are stored per pack at
								// SelectPack - 1 and then copied into the Current properties.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
								// Only the first status reply while DefaultStatus is true copies
								// ControlStates bit 0x08, inverted, into system config 0x99_0809.
								// Clearing the flag stops later replies from writing it again.
								if (DefaultStatus)
								{
									GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((packAlarms.packs[0].ControlStates & 8) != 8);
									DefaultStatus = false;
								}
								// Only a successful decode restores status; discarded replies and
								// exceptions do not.
								GlobalMaster.RestoreStatus();
								break;
							}
							catch (Exception ex)
							{
								// The exception text is appended to the log line when logging is
								// enabled.
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
								break;
							}
						}
						break;
					}
				case 144:
					if (_rpack.Bytes != null)
					{
						// This branch needs at least one byte, which goes to InitPACKS. The
						// communication counter and timeout count of the pack selected in
						// SerialConnectViewModel are then zeroed.
						BmsInstance.InitPACKS(_rpack.Bytes[0]);
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						// Analysed is set true here, and unlike most branches this one does not
						// call RestoreStatus.
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						return;
					}
					break;
				case 161:
					if (_rpack.Bytes != null)
					{
						// One stored record arrives per packet. An empty payload marks the end and
						// clears IsReadBoardRecords, and a null payload does the same through the
						// else branch below.
						GlobalMaster.RestoreStatus();
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;
                            return;
						}
                        try
                        {
                            // Record layout, high byte first: six time bytes, a cell count with
                            // two bytes per cell, a temperature count with two bytes each,
                            // current, total voltage, remaining and full capacity, five status
                            // bytes, and an optional operate-status byte. Reading past the end
                            // throws, and the catch then ends record reading.
                            SinglePackData item = new SinglePackData();
                            // Every record decoded here is filed under pack number 1.
                            item.PackNo = 1;
                            int dataStartIndex = 0;
                            string timeString = string.Empty;
                            // The first time byte is added to 2000, and the other fields are
                            // written without zero padding, unlike the code 177 clock, so a byte 7
                            // appears as 7 rather than 07.
                            timeString += (_rpack.Bytes[dataStartIndex++] + 2000);
                            timeString += "-";
                            timeString += _rpack.Bytes[dataStartIndex++];
                            timeString += "-";
                            timeString += _rpack.Bytes[dataStartIndex++];
                            timeString += " ";
                            timeString += _rpack.Bytes[dataStartIndex++];
                            timeString += ":";
                            timeString += _rpack.Bytes[dataStartIndex++];
                            timeString += ":";
                            timeString += _rpack.Bytes[dataStartIndex++];
                            item.DataTime = timeString;
                            // The index is the current record count plus one, read here while the
                            // add itself is queued to the UI thread.
                            item.Index = BmsInstance.BoardData.Count() + 1;
                            int cellNum = _rpack.Bytes[dataStartIndex++];
                            for (int i = 0; i < cellNum; i++)
                            {
                                // Cell values are kept raw from two bytes each, so 0x0D, 0x0C
                                // gives 3340.
                                item.SingleBMSVoltages.Add(((_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++]) * 1.0);
                            }
                            int tempNum = _rpack.Bytes[dataStartIndex++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                // Temperature is (raw − 2730) / 10, so 0x0B, 0xA4 (2980) gives
                                // 25.0.
                                double tempValue = ((_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++] - 2730) / 10.0;
                                item.Temperatures.Add(tempValue);
                            }
                            // Only the high part is cast to short, which makes the value signed.
                            // With 0xFF, 0x9C, (short)0xFF00 is −256, plus 156 gives −100, and
                            // dividing by 100 gives −1.00.
                            item.Current = ((short)(_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++]) / 100.0;
                            // Total voltage is the raw word divided by 1000, and both capacities
                            // are their raw words times 10.
                            item.TotalVoltage = ((_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++]) / 1000.0;
                            item.RemainingCapacity = ((_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++]) * 10;
                            item.FullCapacity = ((_rpack.Bytes[dataStartIndex++] << 8) + _rpack.Bytes[dataStartIndex++]) * 10;
                            // SOC is remaining over full times 100, rounded to a whole number and
                            // then clamped to the range 0 to 100.
                            double soc = Math.Round(item.RemainingCapacity / item.FullCapacity * 100.0, 0);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            item.SOC = soc;
                            // The five status bytes follow in fixed order: protect 1, protect 2,
                            // fault, alarm 1, alarm 2.
                            byte protectStatus1 = _rpack.Bytes[dataStartIndex++];
                            byte protectStatus2 = _rpack.Bytes[dataStartIndex++];
                            byte fault = _rpack.Bytes[dataStartIndex++];
                            byte alarmStatus1 = _rpack.Bytes[dataStartIndex++];
                            byte alarmStatus2 = _rpack.Bytes[dataStartIndex++];
                            byte operateStatus = 0;
                            // The operate-status byte is read only when at least one more byte
                            // remains, so shorter records default it to 0.
                            if (_rpack.Bytes.Count() >= (dataStartIndex + 1))
                            {
                                operateStatus = _rpack.Bytes[dataStartIndex++];
                            }

                            // Max and Min throw on an empty sequence, so a record with zero cells
                            // lands in the catch and ends reading.
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;
                            // The single fault byte is passed with 0 as the second fault byte.
                            item.ErrMsg = GetFaultStr(fault, 0);
                            item.ProtectMsg = GetProtectStr(protectStatus1, protectStatus2, operateStatus);
                            item.WarnningMsg = GetAlarmStr(alarmStatus1, alarmStatus2);

                            // While isGenedSaveRecordsCloumn is false, a column request sized to
                            // this record's cell and temperature counts is sent with every record.
                            // The flag is not changed here.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added and ScrollLast1 is sent afterwards, both on the
                            // UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(item);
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
				case 193:
					// The version reply must be exactly 20 bytes. Any other length is ignored and
					// status is not restored.
					if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
					{
						GlobalMaster.RestoreStatus();
						// NULs and spaces are stripped anywhere in the string, as in code 0.
						string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = softWareVersion;
						BmsInstance.CurrentAdr = _rpack.adr;
						return;
					}
					break;
				case 194:
					if (_rpack.Bytes != null)
					{
						BmsInstance.CurrentAdr = _rpack.adr;
						GlobalMaster.RestoreStatus();
						// InfoLen is halved to get the character count. The first 20 characters
						// form bmsInfo and the rest packInfo, so InfoLen 80 gives 40 characters,
						// 20 for each.
						int infoLength = _rpack.InfoLen / 2;
						bool hasPackInfo = false;
						int packInfoLength = infoLength - 20;
						string bmsInfo = string.Empty;
						string packInfo = string.Empty;
						for (int i = 0; i < infoLength; i++)
						{
							if (i <= 19)
							{
								// Each character is cut from an ASCII decoding of the whole
								// payload, so the payload must hold at least infoLength bytes or
								// Substring throws.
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
						bmsInfo = (bmsInfo ?? "").Replace("\0", "").Replace(" ", "");
						// PACKInfo is replaced only when more than 20 characters arrived;
						// otherwise it keeps its earlier value.
						if (hasPackInfo)
						{
							packInfo = (packInfo ?? "").Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = packInfo;
						}
						BmsInstance.BMSInfo = bmsInfo;
						return;
					}
					break;
				case 177:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						string bmsTime = string.Empty;
                        // The clock reply uses six bytes. The year byte is added to 2000 and the
                        // other fields are zero-padded to two digits, so a byte 3 becomes 03.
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
						// The success flag is raised for one second on a pool thread, so this
						// method does not wait out the sleep.
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					break;
				// This step 1 write acknowledgement carries nothing to parse. A non-zero num
				// clears ShowExecuting and shows ShowErr for two seconds on a background task, yet
				// the step label still advances.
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
						return;
					}
					break;
				// The step 1 read is parsed even when num reports an error, because the error only
				// starts the flag task.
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
						// FormCfg1[0] is filled from an enable byte, three high-first words for
						// warning, protect and recovery, and a delay byte, eight bytes in all.
						int offset = 0;
						BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[offset++] != 0);
						// Words are divided by 1000 and shown with three decimals, so 0x0E, 0x10
						// (3600) gives 3.600.
						ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)warning / 1000.0, 3)).ToString("F3"));
						int protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)protect / 1000.0, 3)).ToString("F3"));
						int recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)recovery / 1000.0, 3)).ToString("F3"));
						// The delay byte is multiplied by 100, so 5 becomes "500".
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
						return;
					}
					break;
				// Step 2 write acknowledgement, handled like step 1.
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
						return;
					}
					break;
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
						// The step 2 read fills FormCfg1[1] with the same eight-byte layout and
						// scaling.
						BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)warning / 1000.0, 3)).ToString("F3"));
						int protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)protect / 1000.0, 3)).ToString("F3"));
						int recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)recovery / 1000.0, 3)).ToString("F3"));
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
						return;
					}
					break;
				// This write acknowledgement is labelled step 4, although its command code comes
				// before the step 3 pair.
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
						return;
					}
					break;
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
						// The step 4 read fills FormCfg1[2] with the same eight-byte layout.
						BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)warning / 1000.0, 3)).ToString("F3"));
						int protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)protect / 1000.0, 3)).ToString("F3"));
						int recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)recovery / 1000.0, 3)).ToString("F3"));
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
						return;
					}
					break;
				// Step 3 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 3 read fills FormCfg1[3] with the same eight-byte layout.
						BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)warning / 1000.0, 3)).ToString("F3"));
						int protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)protect / 1000.0, 3)).ToString("F3"));
						int recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)recovery / 1000.0, 3)).ToString("F3"));
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
						return;
					}
					break;
				// Step 5 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 5 read fills BmsCfgs[0]: the enable byte, then warning and
						// protect words stored raw without scaling, then the delay byte times 100,
						// six bytes in all.
						BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
						ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
						return;
					}
					break;
				// Step 6 write acknowledgement.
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
						return;
					}
					break;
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
						BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[offset++] != 0);
						// The step 6 words are read as signed and stored as magnitudes, so 0xFF,
						// 0x38 (−200) is stored as 200. The delay is multiplied by 100 as before.
						short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
						short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
						byte delay = _rpack.Bytes[offset++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
						return;
					}
					break;
				// Step 9 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 9 read uses one enable byte followed by six words: the first
						// three fill FormCfg2[0] and the last three fill FormCfg2[2]. Thirteen
						// bytes are read.
						BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort chargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						// Temperature thresholds are raw / 10 rounded to two decimals, minus 273,
						// shown with two decimals, so 3230 gives 323.0 − 273 = 50.00.
						BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)chargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
						int chargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)chargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
						int chargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)chargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
						// FormCfg2[2] has no enable byte of its own and copies the flag just read
						// for FormCfg2[0].
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
						int dischargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)dischargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
						int dischargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)dischargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
						int dischargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)dischargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				// Step 10 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 10 read uses the same 13-byte layout: FormCfg2[1] first, then
						// FormCfg2[3], which shares its enable flag.
						BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort chargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)chargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
						int chargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)chargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
						int chargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)chargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
						int dischargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)dischargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
						int dischargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)dischargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
						int dischargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)dischargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				// Step 7 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 7 read has no enable byte: a signed word goes into
						// BmsCfgs[2].Configs[3] as its magnitude, and a delay byte is multiplied
						// by 25, so 4 becomes 100.
						short dischargeCurrentProtect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
						byte dischargeCurrentDelay2 = _rpack.Bytes[offset++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
						return;
					}
					break;
				// Step 11 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 11 read is a single delay byte, also multiplied by 25, stored
						// in BmsCfgs[2].Configs[5].
						byte shortCircuitDelay = _rpack.Bytes[0];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
						return;
					}
					break;
				// Step 13 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 13 read puts a voltage word divided by 1000 into
						// BmsCfgs[3].Configs[2], so 3000 becomes 3.0, and a raw delay word into
						// Configs[3].
						ushort sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)sleepVoltage / 1000.0);
						ushort sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
						return;
					}
					break;
				// Step 12 write acknowledgement.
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
						return;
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
						int offset = 0;
						// The step 12 read puts a voltage word divided by 1000 into
						// BmsCfgs[3].Configs[0] and a raw difference word into Configs[1].
						ushort balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceVoltage / 1000.0);
						ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
						return;
					}
					break;
				// Step 8 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 8 read fills BmsCfgs[1] from five bytes: a voltage word divided
						// by 1000, a raw current word and a raw single byte.
						ushort cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)cutOffVoltage / 1000.0);
						ushort cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
						byte lowWarning = _rpack.Bytes[offset++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
						return;
					}
					break;
				// Step 14 write acknowledgement.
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
						return;
					}
					break;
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
						// The step 14 read is seven bytes: an enable byte and three temperature
						// words for FormCfg2[4], scaled as in step 9.
						BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort mosHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)mosHighWarning / 10.0, 2) - 273.0).ToString("F2"));
						int mosHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)mosHighProtect / 10.0, 2) - 273.0).ToString("F2"));
						int mosHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)mosHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				case 230:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// This final write reply clears ShowExecuting whatever num holds, and
						// ReadStatu is emptied instead of showing a step, which ends the progress
						// text.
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
						return;
					}
					break;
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
						// The final read reply clears progress the same way, then fills
						// FormCfg2[6] and FormCfg2[5] from one enable byte and six temperature
						// words, the [6] words first.
						BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[offset++] != 0);
						ushort ambientHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)ambientHighWarning / 10.0, 2) - 273.0).ToString("F2"));
						int ambientHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)ambientHighProtect / 10.0, 2) - 273.0).ToString("F2"));
						int ambientHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)ambientHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
						// FormCfg2[5] shares the enable flag read for FormCfg2[6].
						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						int ambientLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)ambientLowWarning / 10.0, 2) - 273.0).ToString("F2"));
						int ambientLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)ambientLowProtect / 10.0, 2) - 273.0).ToString("F2"));
						int ambientLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)ambientLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				case 166:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						int offset = 0;
						ushort remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						// Each of the three capacity words is multiplied by 10, so 1000 becomes
						// 10000. Here SetValue is a property that is assigned, not a method called
						// as in BmsCfgs.
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
						ushort fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
						ushort designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					break;
				case 237:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						int offset = 0;
						// The start-up current word is stored raw, then success is shown for one
						// second.
						ushort startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					break;
				case 235:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						int offset = 0;
						// Only a reply of exactly three bytes is decoded, in the order CAN code,
						// RS485 code, mode.
						if (_rpack.Bytes.Length == 3)
						{
							byte canProtocol = _rpack.Bytes[offset++];
							byte rs485Protocol = _rpack.Bytes[offset++];
							BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
							// Each code is mapped to its position in the code list by scanning the
							// whole list. A repeated code ends at its last position, and an
							// unknown code leaves the previous selection unchanged.
							for (int i = 0; i < CANProtocolCodes.Count(); i++)
							{
								if (CANProtocolCodes[i].Code == canProtocol)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
								}
							}
							for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
							{
								if (RS485ProtocolCodes[j].Code == rs485Protocol)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = j;
								}
							}
							// A decoded reply leaves by break and a wrong length by return; both
							// end the method.
							break;
						}
						// Any length other than three marks all three settings as −1.
						BmsInstance.ProtocolSetting.CanProtocol = -1;
						BmsInstance.ProtocolSetting.RS485Protocol = -1;
						BmsInstance.ProtocolSetting.Mode = -1;
						return;
					}
					break;
				case 255:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num == 0)
						{
							// Only a reply with num 0, more than 25 bytes and a first byte of 229
							// is examined. Anything else just restores status.
							if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
							{
								byte[] second = new byte[25]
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
								// Success is shown for one second only when the first 25 bytes
								// equal the fixed sequence above exactly; any other content shows
								// ShowErr for two seconds.
								if (_rpack.Bytes.Take(25).SequenceEqual(second))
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
								break;
							}
						}
					}
					break;
				default:
					// Any other command with a payload is treated as a plain acknowledgement: num
					// 0 shows success for one second and any other value shows ShowErr for two
					// seconds. A null payload changes nothing, not even the status.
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
