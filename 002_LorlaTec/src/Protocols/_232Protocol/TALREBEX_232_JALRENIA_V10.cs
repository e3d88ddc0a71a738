/*
 * Decodes reply packets from a battery management system that arrive over an RS-232 link, and
 * writes the decoded values into shared application state. AnalyseData switches on the packet's
 * command code. Each branch checks the payload, reads big-endian fields with a running offset,
 * scales them and stores them on BmsInstance configuration, monitoring or status objects, and most
 * branches also call GlobalMaster.RestoreStatus. Feedback is given by turning ShowSuccess, ShowErr
 * or ShowUnSup on for a fixed time on a background task, and changes to bound collections are sent
 * to the UI thread. The parameter read and write replies also move a progress text counted out of
 * 15 steps. ReadLengthPrefixedAscii decodes the length-prefixed text fields in the network and
 * module replies.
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
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
namespace LorlaTec.Protocols._232Protocol
{
	public partial class TALREBEX_232_JALRENIA_V10 : RS232Protocal
	{
		/// <summary>
		/// Handles one received packet. _rpack.cmd picks the branch, _rpack.Bytes holds the payload
		/// read from index 0, and _rpack.num is a status code; in the branches that check it, zero
		/// counts as success. Fixed-layout branches read the payload by index without checking its
		/// length first, so each expects every field it reads to be present. Only the 68 and 161
		/// branches catch exceptions; any other short payload raises an exception out of this
		/// method.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			// Any command value without its own case falls into default, which treats the reply as
			// a bare acknowledgement.
			switch (_rpack.cmd)
			{
			// Plain acknowledgement. A null payload is ignored. Otherwise RestoreStatus runs
			// first, then a nonzero num shows the error flag for two seconds and zero shows the
			// success flag for one second.
			default:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
					if (_rpack.num != 0)
					{
						GlobalMaster.RestoreStatus();
						// The flag is set, held with Thread.Sleep on a thread-pool task so the
						// receive path is not blocked, and then cleared. If a second reply arrives
						// within that time it starts its own task, and the earlier task can clear
						// the flag while the later one is still sleeping.
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						return;
					}
					GlobalMaster.RestoreStatus();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
			// A num of 9 is reported as a failed toggle through a notice built from the "Toggle"
			// and "Fault" resource strings, with a duration argument of 3.0. Any other num counts
			// as success. The payload is never read here, so a null Bytes still reaches both
			// paths.
			case 99:
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
					// Notice.Show creates UI content, so it is queued to the dispatcher instead of
					// being called on the receiving thread.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[2] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
					});
					return;
				}
				GlobalMaster.RestoreStatus();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				return;
			// Reads one big-endian 16-bit value into the first entry of SystemCfgs[3]. Example:
			// bytes 0x01 0xF4 give (1 << 8) + 244 = 500.
			case 237:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					// C# evaluates operands left to right, so the first offset++ read is the high
					// byte and the second is the low byte. This pattern is used for every 16-bit
					// field in this method.
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			// The whole payload is decoded as ASCII and NUL characters and spaces are removed, so
			// "V1.0 " padded with NULs becomes "V1.0". This only happens when at least 20 bytes
			// arrived. A shorter payload leaves OldProtocol unchanged and skips RestoreStatus.
			case 0:
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				}
				break;
			// Live analog reply. The cell voltages are summed and the sum is checked against the
			// reported pack voltage before anything is stored. A packet that fails the check, or
			// has no first pack, is logged and counted in TaskManager.errIndex instead of being
			// shown.
			case 66:
				if (_rpack.Bytes != null)
				{
					// Only packs[0] of the parsed result is used. Every value is written to
					// MonitoringData[SelectPack - 1], so SelectPack is treated as 1-based, and a
					// SelectPack of 0 would index -1.
					PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (packAnalog != null && packAnalog.packs[0] != null)
					{
						double cellVoltageSum = 0.0;
						// CurrentAdr is updated before the plausibility check, so a packet that is
						// rejected later still changes it.
						BmsInstance.CurrentAdr = _rpack.adr;
						foreach (double voltage in packAnalog.packs[0].SingleBatteryVoltages)
						{
							cellVoltageSum += voltage;
						}
						// The sum must lie between 80% and 120% of PackAllVoltage, and both are
						// compared in the same raw unit. Example: PackAllVoltage 52000 allows
						// 41600 to 62400. Sixteen cells summing to 51980 pass, but a sum of 30000
						// is discarded.
						if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
						{
							// The log entry is written only when SysConfig.Log is true. The
							// errIndex increment happens either way.
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃"); }
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
						else
						{
							// Raw pack fields are scaled when stored: voltage is divided by 1000
							// and current by 100. Example: 52340 becomes 52.34 and -1250 becomes
							// -12.5. The capacities, SOC, SOH and cycle count are copied unscaled.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
							// The cell rows, the min/max figures and the voltage difference are
							// refreshed only when the packet reports at least one cell. With zero
							// cells the previous values stay in place.
							if (packAnalog.packs[0].BatteryNum > 0)
							{
								// SingleBatteries is rebuilt on the dispatcher because it is an
								// observable collection that the UI may be showing. The lambda
								// reads SelectPack when it runs, so it uses the pack selected at
								// that moment.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// Existing rows hold alarm and balance flags set by the 68
									// reply. These flags are copied out before the list is
									// cleared, so a voltage refresh does not wipe them before the
									// next alarm reply arrives.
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
										for (int index = 0; index < packAnalog.packs[0].BatteryNum; index++)
										{
											// Old flags are reused by index only when the new cell
											// count is not larger than the old one. Example: 16
											// old rows and 15 new cells reuse flags 0 to 14, while
											// 16 old rows and 17 new cells give every row the
											// default alarm and false balance. The final argument
											// is false for every row.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index], (packAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[index] : default(PACKData.AlarmEnum), packAnalog.packs[0].BatteryNum <= oldBalanced.Count && oldBalanced[index], false));
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										// With no prior rows there is nothing to carry over, so
										// every row is built from its index and voltage alone.
										for (int index = 0; index < packAnalog.packs[0].BatteryNum; index++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index]));
										}
									}
								});
								// These statistics come straight from the parsed array on this
								// thread, not from the rows being rebuilt on the dispatcher.
								// Array.IndexOf returns the first match, so equal extremes pick
								// the lowest cell, and +1 makes it 1-based. Example: [3300, 3350,
								// 3350] gives max 3350 at cell 2.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								// The difference stays in the same raw unit as the cell voltages,
								// because no scaling is applied here.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							// The temperature rows are rebuilt the same way. The last two sensors
							// get the MOS and environment labels, and all earlier sensors get a
							// numbered header.
							if (packAnalog.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										// Only alarm flags are carried over for temperatures;
										// there is no balance state to keep.
										ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											oldAlarms.Add(temperature.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int index = 0; index < packAnalog.packs[0].TemperatureNum; index++)
										{
											// The label depends on the index. Example with
											// TemperatureNum 6: indices 0 to 3 get header 1 to 4,
											// index 4 gets MOS and index 5 gets ENV. With
											// TemperatureNum 1, index 0 equals TemperatureNum - 1
											// and is labelled ENV.
											if (index < packAnalog.packs[0].TemperatureNum - 2)
											{
												// A raw reading is converted by subtracting 2730,
												// multiplying by 0.1 and rounding to one decimal, so
												// 2980 becomes 25.0. Unlike the cell rows, an old
												// alarm is reused whenever its index exists, even if
												// the number of sensors grew.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < oldAlarms.Count()) ? oldAlarms[index] : default(PACKData.AlarmEnum)));
											}
											else if (index == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < oldAlarms.Count()) ? oldAlarms[index] : default(PACKData.AlarmEnum)));
											}
											else if (index == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1), (index < oldAlarms.Count()) ? oldAlarms[index] : default(PACKData.AlarmEnum)));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int index = 0; index < packAnalog.packs[0].TemperatureNum; index++)
										{
											if (index < packAnalog.packs[0].TemperatureNum - 2)
											{
												// This is the same label split and conversion as
												// above, used when there are no old rows to take
												// alarms from.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
											}
											else if (index == packAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
											}
											else if (index == packAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1, 1)));
											}
										}
									}
								});
							}
							// CurrentMonitoringData points at the same slot object, so later
							// changes to that slot are seen through it. RestoreStatus runs only
							// for an accepted packet.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
					}
					else
					{
						// This branch is reached when packs[0] is null.
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃"); }
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			// Alarm and status reply. The whole decode runs inside try, so a bad packet is logged
			// and counted in errIndex instead of raising an exception.
			case 68:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
					try
					{
						PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (packAlarms != null && packAlarms.packs[0] != null)
						{
							BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
							// The two equalisation bytes are turned into one flag per cell,
							// indexed the same way as the alarm array below.
							bool[] balanceFlags = BalancedStatus2Array(new byte[2] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
							// Alarms and balance flags are applied only when the alarm count
							// equals the number of rows built by the 66 reply. They are skipped
							// when 66 has not produced rows yet or the cell count changed. The
							// rows are updated in place, not rebuilt.
							if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
								}
							}
							// Temperature alarms are applied only when the count matches the
							// existing rows.
							if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int j = 0; j < packAlarms.packs[0].TemperatureAlarms.Length; j++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = packAlarms.packs[0].TemperatureAlarms[j];
								}
							}
							// Each status is one bit test. Example: InstructionsStates 0x26 sets
							// bits 1, 2 and 5, so charge MOS is on, discharge MOS is on and ACin
							// is true, while Limit (bit 0) and the heater (bit 7) are off.
							BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80L) == 128;
							BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 1) == 1;
							BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 2) == 2;
							BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80L) == 128);
							BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20L) == 32;
							BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 1) == 1;
							BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40L) == 64);
							// Charge and discharge direction come from the sign of the current
							// stored by the last 66 reply, so a current of exactly zero sets both
							// to false.
							BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
							BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
							// These two control bits are inverted: a set bit disables the LED
							// alarm or the limit. The beep bit on the next line is not inverted.
							BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 0x20L) != 32);
							BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 0x10L) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
							// The fault, protection and warning texts are stored per pack slot and
							// then mirrored into the Current* properties that describe the
							// selected pack.
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// This runs once: the first accepted 68 reply while DefaultStatus is
							// true writes the inverted control bit 3 into the "0x99_0809" system
							// config and clears the flag. Later replies leave that value alone
							// until DefaultStatus is set again.
							if (DefaultStatus)
							{
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
								DefaultStatus = false;
							}
							GlobalMaster.RestoreStatus();
						}
						else
						{
							// This branch is reached when the parse yields no first pack.
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析44命令失败,丢弃"); }
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					catch (Exception ex)
					{
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) { LogHelper.WriteLog("解析44命令失败,丢弃，" + ex); }
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			// Exactly three bytes give the CAN protocol, RS485 protocol and mode in that order.
			// Any other length sets all three to -1.
			case 235:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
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
			// Protocol list reply. The layout is a CAN count followed by that many serial bytes,
			// then an RS485 count and its serials. Example: [2, 5, 7, 1, 3] gives CAN serials 5
			// and 7 and RS485 serial 3.
			case 96:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					// A missing count byte reads as 0. The stored count is the declared value,
					// even when the payload ends before that many serials.
					byte canCount = (offset < _rpack.Bytes.Length) ? _rpack.Bytes[offset++] : (byte)0;
					BmsInstance.CANProtocolNumber = canCount;
					for (int j = 0; j < canCount && offset < _rpack.Bytes.Length; j++)
					{
						// Items are appended to the existing lists; nothing in this branch clears
						// them first. Each loop stops early if the payload runs out.
						BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
					}
					byte rs485Count = (offset < _rpack.Bytes.Length) ? _rpack.Bytes[offset++] : (byte)0;
					BmsInstance.RS485ProtocolNumber = rs485Count;
					for (int k = 0; k < rs485Count && offset < _rpack.Bytes.Length; k++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
					}
					break;
				}
				break;
			// Protocol names reply. PACKCOMMAND[0] of 0 selects ASCII names, PACKCOMMAND[1] of 1
			// selects the RS485 list (any other value selects CAN), and PACKCOMMAND[2] must equal
			// the count in the first payload byte. If the counts differ, nothing is updated.
			case 97:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					int nameCount = (_rpack.Bytes.Length > 0) ? _rpack.Bytes[offset++] : 0;
					bool isAscii = _rpack.PACKCOMMAND[0] == 0;
					if (nameCount == _rpack.PACKCOMMAND[2])
					{
						ObservableCollection<ProtocolItem> protocolList = ((_rpack.PACKCOMMAND[1] != 1) ? BmsInstance.CANProtocolList : BmsInstance.RS485ProtocolList);
						for (int l = 0; l < nameCount && offset < _rpack.Bytes.Length; l++)
						{
							// Each entry is a serial byte followed by a NUL-terminated name. The
							// last name may end at the end of the payload without a terminator.
							byte protocolNumber = _rpack.Bytes[offset++];
							string name = "";
							if (isAscii)
							{
								while (offset < _rpack.Bytes.Length)
								{
									// The name is decoded one byte at a time until a NUL byte or
									// the end of the payload. Any byte above 0x7F becomes '?' in
									// ASCII decoding.
									string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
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
								// The hex text starts with "E" only when the first byte is 0xE0 to
								// 0xEF, which is the lead byte of a three-byte UTF-8 sequence.
								// Example: a first byte of 0xE5 decodes as UTF-8, while 0xC4
								// decodes as GB2312. An empty name gives an empty hex string and
								// takes the GB2312 path.
								if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
								{
									name = Encoding.UTF8.GetString(nameBytes.ToArray());
								}
								else
								{
									name = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
								}
							}
							// The name is written to the first item with a matching serial. A
							// serial that is not in the list is ignored.
							ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
							if (protocolItem != null)
							{
								protocolItem.ProtocolName = name;
							}
						}
					}
				}
				break;
			// Current protocol reply. Two bytes give the CAN and RS485 serials, and each is turned
			// into its position in the loaded list. Example: CAN serials [5, 7] with byte 7 give
			// CanProtocol 1. A serial that is not found leaves the previous index. Mode is set to
			// -2 in both outcomes.
			case 98:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					if (_rpack.Bytes.Length == 2)
					{
						byte canProtocol = _rpack.Bytes[offset++];
						for (int m = 0; m < BmsInstance.CANProtocolList.Count(); m++)
						{
							if (BmsInstance.CANProtocolList[m].ProtocolSerial == canProtocol)
							{
								BmsInstance.ProtocolSetting.CanProtocol = m;
								break;
							}
						}
						byte rs485Protocol = _rpack.Bytes[offset++];
						for (int n = 0; n < BmsInstance.RS485ProtocolList.Count(); n++)
						{
							if (BmsInstance.RS485ProtocolList[n].ProtocolSerial == rs485Protocol)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = n;
								break;
							}
						}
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
			// Network module reply. The communication counter for the selected pack is cleared and
			// Analysed is set before num is checked, so even an error reply counts as answered.
			// The pack index comes from SerialConnectViewModel.SelectPack, not from BmsInstance.
			// This branch does not call RestoreStatus.
			case 100:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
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
						return;
					}
					int offset = 0;
					// At least the flag byte and the connection-state byte are needed before any
					// field is read.
					if (_rpack.Bytes.Length < 2)
					{
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					// First byte 1 means data follows. Otherwise the same byte decides: 0 is
					// unsupported, anything else is an error.
					if (_rpack.Bytes[offset++] == 1)
					{
						// Connection states 0 to 4 map to localized resource strings. Any other
						// value shows the literal "Unknown", which is not localized.
						switch (_rpack.Bytes[offset++])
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
						// Six bytes are needed for the MAC. The connection state is already stored
						// by this point, so a packet that stops here updates the state but leaves
						// the other fields unchanged.
						if (_rpack.Bytes.Length < offset + 6)
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							break;
						}
						byte[] macBytes = new byte[6];
						Array.Copy(_rpack.Bytes, offset, macBytes, 0, 6);
						// The MAC is shown as twelve uppercase hex digits with the dashes from
						// BitConverter removed.
						string macAddress = BitConverter.ToString(macBytes).Replace("-", "");
						BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
						offset += 6;
						// After the MAC the fields come in this order: firmware version, license,
						// one RSSI byte, SSID and password. Each text field has a length prefix,
						// and each read moves offset forward. A field past the end of the payload
						// becomes an empty string, and a missing RSSI byte becomes 0.
						string firmwareVersion = ReadLengthPrefixedAscii(_rpack.Bytes, ref offset).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion;
						string license = ReadLengthPrefixedAscii(_rpack.Bytes, ref offset).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license;
						byte rssi = (offset < _rpack.Bytes.Length) ? _rpack.Bytes[offset++] : (byte)0;
						BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
						string ssid = ReadLengthPrefixedAscii(_rpack.Bytes, ref offset).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
						// The password has its spaces removed, including inner ones, instead of
						// being trimmed like the other fields.
						string password = ReadLengthPrefixedAscii(_rpack.Bytes, ref offset).Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					else
					{
						// offset was 0 when the flag byte was tested, so Bytes[0] is the same
						// byte. A value of 0 means the feature is unsupported and shows ShowUnSup
						// for two seconds; any other value other than 1 shows the error flag.
						if (_rpack.Bytes[0] == 0)
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowUnSup = true;
								Thread.Sleep(2000);
								BmsInstance.ShowUnSup = false;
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
					break;
				}
			// Module serial number reply. It uses the same counter handling, num check and flag
			// byte as the 100 branch, followed by one length-prefixed text field.
			case 102:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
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
						return;
					}
					int offset = 0;
					if (_rpack.Bytes.Length < 2)
					{
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					if (_rpack.Bytes[offset++] == 1)
					{
						// The length check above guarantees that a length byte follows the flag.
						// The serial text is cut to the bytes actually present.
						string moduleSn = ReadLengthPrefixedAscii(_rpack.Bytes, ref offset).Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = moduleSn;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					else
					{
						if (_rpack.Bytes[0] == 0)
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowUnSup = true;
								Thread.Sleep(2000);
								BmsInstance.ShowUnSup = false;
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
					break;
				}
			// Signal query reply read at fixed positions. Bytes[5] is the result: 0 is success, 1
			// is unsupported and anything else is an error. Bytes 3 and 4 form a big-endian query
			// code, and 3844 (0x0F04) and 3845 (0x0F05) are the two that are handled. The success
			// path reads up to Bytes[8], so it needs at least nine bytes.
			case 103:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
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
						return;
					}
					if (_rpack.Bytes[5] == 0)
					{
						switch ((_rpack.Bytes[3] << 8) + _rpack.Bytes[4])
						{
						case 3844:
							if (_rpack.Bytes[8] > 0)
							{
								// A non-zero byte is shown as its value with a fixed suffix, so 65
								// becomes "65 dbm*(-1)". A zero byte is shown as an error text
								// instead.
								BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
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
							if (_rpack.Bytes[8] > 0)
							{
								// This code fills SystemCfgs[11], where 3844 filled
								// SystemCfgs[10].
								BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8] + " dbm*(-1)";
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
						// Any other query code counts as an error.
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
					else if (_rpack.Bytes[5] == 1)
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
					break;
				}
			// MCU status reply. Byte 0 non-zero means internal clock, byte 1 non-zero means
			// abnormal, and bytes 2 and 3 give the operating time. Example: 0x01 0x2C shows as
			// "300".
			case 128:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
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
						return;
					}
					int offset = 0;
					BmsInstance.MCUFreqClockType = ((_rpack.Bytes[offset++] != 0) ? ResourceManager.Current.GetStringResourceByKey("internal") : ResourceManager.Current.GetStringResourceByKey("external"));
					BmsInstance.AbnormalStatusOfMCU = ((_rpack.Bytes[offset++] != 0) ? ResourceManager.Current.GetStringResourceByKey("abnormal") : ResourceManager.Current.GetStringResourceByKey("normal"));
					ushort operatingTime = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
			// Pack count reply. The first byte goes to InitPACKS, and the communication and
			// timeout counters for the selected pack are reset. An empty payload raises an
			// exception here, and RestoreStatus is not called.
			case 144:
				if (_rpack.Bytes != null)
				{
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				}
				break;
			// History reply that carries one stored record per packet. An empty payload, a null
			// payload or any parse exception sets IsReadBoardRecords to false, and that flag is
			// what ends the reading.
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
						int offset = 0;
						SinglePackData data = new SinglePackData();
						data.PackNo = 1;
						string dataTime = string.Empty;
						// The year is the byte plus 2000. Month, day, hour, minute and second are
						// written without zero padding, unlike the 177 reply, so a month byte of 3
						// appears as "3".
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
						data.DataTime = dataTime;
						// Index is one more than the number of rows already in BoardData. Rows are
						// added later on the dispatcher, so the count only includes records the UI
						// has already added.
						data.Index = BmsInstance.BoardData.Count() + 1;
						// The layout is a cell count followed by two bytes per cell, then a sensor
						// count followed by two bytes per sensor.
						int cellCount = _rpack.Bytes[offset++];
						for (int i = 0; i < cellCount; i++)
						{
							data.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
						}
						int temperatureCount = _rpack.Bytes[offset++];
						for (int j = 0; j < temperatureCount; j++)
						{
							// Example: 0x0B 0xA4 is 2980, and (2980 - 2730) / 10 gives 25.0.
							double temperature = (double)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++] - 2730) / 10.0;
							data.Temperatures.Add(temperature);
						}
						// The cast to short keeps the sign. Example: 0xFF 0x38 is -200, which
						// becomes -2.0. Voltage is divided by 1000, and both capacities are
						// multiplied by 10, so 0x01 0xF4 gives 5000.
						data.Current = (double)(short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
						data.TotalVoltage = (double)(ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
						data.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10u;
						data.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10u;
						// SOC is the remaining-to-full ratio times 100, rounded to a whole number
						// and clamped to the range 0 to 100.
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
						// These five trailing bytes feed the fault, protection and alarm texts in
						// the order used below.
						byte protect1 = _rpack.Bytes[offset++];
						byte protect2 = _rpack.Bytes[offset++];
						byte fault = _rpack.Bytes[offset++];
						byte alarm1 = _rpack.Bytes[offset++];
						byte alarm2 = _rpack.Bytes[offset++];
						// The instruction byte is optional: it is read only when a byte remains
						// after the alarm bytes, and otherwise stays 0.
						byte instruction = 0;
						if (_rpack.Bytes.Count() >= offset + 1)
						{
							instruction = _rpack.Bytes[offset++];
						}
						// A record with zero cells makes Max throw on the empty sequence. The
						// catch below then ends the reading.
						data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
						data.SingleMinVoltage = data.SingleBMSVoltages.Min();
						data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
						// The record passes 0 as the second fault byte and null as the fourth
						// protection argument, where the 68 reply passes real status bytes.
						data.ErrMsg = GetFaultStr(fault, 0);
						data.ProtectMsg = GetProtectStr(protect1, protect2, instruction, null);
						data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
						// The column layout request carries the cell and sensor counts. The flag
						// is not set in this method, so this request is sent for every record
						// until other code sets it.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
						}
						// Adding the row and the scroll request run together on the UI thread,
						// because BoardData is bound to the view.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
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
					BmsInstance.IsReadBoardRecords = false;
				}
				break;
			// BMS clock reply. The year is the byte plus 2000 and the other five parts are
			// zero-padded with D2, so 5 becomes "05".
			case 177:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					string bmsTime = string.Empty;
					bmsTime += (_rpack.Bytes[0] + 2000);
					bmsTime += "-";
					bmsTime += ((int)_rpack.Bytes[1]).ToString("D2");
					bmsTime += "-";
					bmsTime += ((int)_rpack.Bytes[2]).ToString("D2");
					bmsTime += " ";
					bmsTime += ((int)_rpack.Bytes[3]).ToString("D2");
					bmsTime += ":";
					bmsTime += ((int)_rpack.Bytes[4]).ToString("D2");
					bmsTime += ":";
					bmsTime += ((int)_rpack.Bytes[5]).ToString("D2");
					BmsInstance.BMSTime = bmsTime;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// Three 16-bit values are each multiplied by 10 into SystemCfgs[5]. Example: 0x00 0x64
			// becomes 1000.
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// From here on, each parameter step has a write acknowledgement and a read reply. A
			// write acknowledgement carries no data. It moves the progress text, and when num is
			// nonzero it also hides the executing indicator and shows the error flag. The progress
			// text moves even when num signals an error.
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
			// Read step 13 of 15. The first value is divided by 1000 and the second is stored raw.
			// Example: 0x0C 0x80 is 3200, which becomes 3.2.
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
					ushort sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)sleepVoltage / 1000.0);
					ushort sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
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
			// Read step 8 of 15: a 16-bit value divided by 1000, a 16-bit value stored raw, and
			// one byte stored raw, all into BmsCfgs[1].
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
					ushort cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)cutOffVoltage / 1000.0);
					ushort cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
					byte lowWarning = _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
				}
				break;
			// Read step 12 of 15: a 16-bit value divided by 1000 and a 16-bit value stored raw,
			// into the first two entries of BmsCfgs[3].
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
					ushort balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceVoltage / 1000.0);
					ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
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
			// Only the first 20 bytes are decoded, so the payload must hold at least 20 bytes. NUL
			// characters and spaces are removed.
			case 193:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softWareVersion;
				}
				break;
			// InfoLen / 2 is used as a byte count, capped at the payload length. The first 20
			// characters form the BMS info and the rest form the pack info. Example: InfoLen 60
			// with 30 bytes gives 20 characters of BMS info and 10 of pack info. PACKInfo is
			// updated only when more than 20 characters exist.
			case 194:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
					bool hasPackInfo = false;
					int packInfoLength = infoLength - 20;
					string bmsInfo = string.Empty;
					string packInfo = string.Empty;
					for (int i = 0; i < infoLength; i++)
					{
						if (i <= 19)
						{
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
					if (hasPackInfo)
					{
						packInfo = packInfo.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = packInfo;
					}
					BmsInstance.BMSInfo = bmsInfo;
				}
				break;
			// The last 10 bytes are the hardware version and everything before them is the
			// software version. Example: 30 bytes split into 20 and 10. The payload must hold at
			// least 10 bytes.
			case 198:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int softwareLength = _rpack.Bytes.Length - 10;
					string paceSoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareLength).Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
					string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softwareLength, 10).Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
				}
				break;
			// Six 16-bit values go into SystemCfgs[12]. The first two are raw, the third and sixth
			// are divided by 10, and the fourth and fifth are divided by 10 and have 273
			// subtracted. Example: 2981 becomes 298.1 - 273 = 25.1.
			case 199:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int offset = 0;
					BmsInstance.SystemCfgs[12].Configs[0].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.SystemCfgs[12].Configs[1].SetValue = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.SystemCfgs[12].Configs[2].SetValue = (double)(ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 10.0;
					BmsInstance.SystemCfgs[12].Configs[3].SetValue = Math.Round((double)(ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 10.0, 2) - 273.0;
					BmsInstance.SystemCfgs[12].Configs[4].SetValue = Math.Round((double)(ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 10.0, 2) - 273.0;
					BmsInstance.SystemCfgs[12].Configs[5].SetValue = (double)(ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 10.0;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			// This is write step 1 of 15. The steps that follow are not in numeric order of
			// command codes: each read or write pairs with the step number in its progress text.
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
			// Read step 1 of 15. The layout is one enable byte, three 16-bit values (warning,
			// protect and recovery) each divided by 1000 and shown with three decimals, and one
			// delay byte times 100. Example: 0x0E 0x10 is 3600, shown as "3.600", and a delay byte
			// of 10 becomes "1000".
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
					ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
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
			// This reply has the same layout as the step 1 reply and fills FormCfg1[1] as read
			// step 2.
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
					ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
					BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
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
			// This reply has the same layout and fills FormCfg1[2] as read step 4.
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
					ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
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
			// This reply has the same layout and fills FormCfg1[3] as read step 3.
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
					ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[offset++];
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
			// Read step 5 of 15. The warning and protect values go raw into BmsCfgs[0], and the
			// delay byte is multiplied by 100.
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
					ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
					ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
					byte delay = _rpack.Bytes[offset++];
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
			// Read step 6 of 15. The values are read as signed 16-bit numbers and stored as
			// absolute values. Example: 0xFF 0x9C is -100, stored as 100. A raw -32768 would make
			// Math.Abs throw OverflowException.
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
					short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
					short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
					byte delay = _rpack.Bytes[offset++];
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
			// Read step 9 of 15. Three charge values fill FormCfg2[0], then three discharge values
			// fill FormCfg2[2], and one enable byte is shared by both. Each value is divided by
			// 10, rounded, has 273 subtracted and is shown with two decimals. Example: 3231
			// becomes "50.10".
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
					ushort chargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)chargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort chargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)chargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort chargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)chargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
					// There is no separate enable byte for the discharge entry, so it copies the
					// charge entry's flag.
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					ushort dischargeHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)dischargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort dischargeHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)dischargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort dischargeHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)dischargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
			// Read step 10 of 15. This is the same pattern as step 9 for FormCfg2[1] and
			// FormCfg2[3], and FormCfg2[3] copies the enable flag of FormCfg2[1].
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
					ushort chargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)chargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort chargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)chargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort chargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)chargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					ushort dischargeLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)dischargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort dischargeLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)dischargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort dischargeLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)dischargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
			// Read step 14 of 15: one enable byte and three temperature values into FormCfg2[4],
			// converted as in step 9.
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
					ushort mosHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)mosHighWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort mosHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)mosHighProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort mosHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)mosHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
			// Read step 7 of 15. This is a signed 16-bit value stored as its absolute value, and a
			// delay byte multiplied by 25, not 100. Example: a delay byte of 8 becomes 200.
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
					short dischargeCurrentProtect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
					byte dischargeCurrentDelay2 = _rpack.Bytes[offset++];
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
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
			// Read step 11 of 15. A single byte is multiplied by 25 into BmsCfgs[2].Configs[5].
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
					byte shortCircuitDelay = _rpack.Bytes[0];
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
				}
				break;
			// Final write acknowledgement. The executing indicator is hidden at once whatever num
			// is, and the progress text is cleared.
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
			// Final read reply. Ambient high values fill FormCfg2[6] and low values fill
			// FormCfg2[5], with the same conversion as step 9 and one shared enable byte. The
			// progress text is cleared before parsing.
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
					BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
					ushort ambientHighWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)ambientHighWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort ambientHighProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)ambientHighProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort ambientHighRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)ambientHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					ushort ambientLowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)ambientLowWarning / 10.0, 2) - 273.0).ToString("F2"));
					ushort ambientLowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)ambientLowProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort ambientLowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)ambientLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Reset reply. Feedback is shown only when num is 0, there are more than 25 bytes and
			// the first byte is 229. A nonzero num, or a reply that fails those tests, gives no
			// feedback.
			case 255:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
						{
							byte[] resetReply = new byte[25] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
							// The first 25 bytes are compared byte for byte with the fixed table.
							// A match shows success and a mismatch shows the error flag.
							if (_rpack.Bytes.Take(25).SequenceEqual(resetReply))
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
			}
		}

		/// <summary>
		/// Reads one length byte at offset and then that many bytes as ASCII, leaving offset just
		/// past the string. The length is capped at the bytes left. Example: with 2 bytes after a
		/// length byte of 3, only those 2 are read and offset ends at the array length. At the end
		/// of the array it returns an empty string without moving offset.
		/// </summary>
		private static string ReadLengthPrefixedAscii(byte[] bytes, ref int offset)
		{
			if (offset >= bytes.Length)
			{
				return string.Empty;
			}
			int length = Math.Min(bytes[offset++], bytes.Length - offset);
			string value = Encoding.ASCII.GetString(bytes, offset, length);
			offset += length;
			return value;
		}
	}
}
