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
		/// Dispatches one decoded reply by its command byte. Each case reads the payload as
		/// big-endian fields at fixed offsets, so a payload shorter than a case expects throws
		/// IndexOutOfRangeException. Only cases 68 and 161 catch that exception. Most cases call
		/// GlobalMaster.RestoreStatus before they parse, so the busy state is cleared even if
		/// parsing then fails.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte command = _rpack.cmd;
			switch (command)
			{
			default:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
					// In the default case, a nonzero num is the device's failure code. The notice
					// stays 2 seconds for errors and 1 second for success.
					if (_rpack.num != 0)
					{
						GlobalMaster.RestoreStatus();
						// The flag is held on a pool thread that sleeps, so the UI thread is not
						// blocked. Overlapping replies can clear a flag that another reply set.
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
			case 99:
				// num 9 is reported as a toggle fault through a notice on the UI thread. Any other
				// num counts as success.
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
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
			case 237:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes11 = _rpack.Bytes;
					int num11 = 0;
					// Big-endian 16-bit value stored as-is in the first field of config group 3.
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = (ushort)((bytes11[num11++] << 8) + bytes11[num11++]);
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					return;
				}
				break;
			case 0:
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					// Only a payload of at least 20 bytes is used. Nulls and spaces are removed
					// from the whole buffer.
					BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				}
				break;
			case 66:
				if (_rpack.Bytes != null)
				{
					// The analog frame is parsed by its constructor. Only the first pack is used,
					// and it is written into the slot of the pack selected in the UI, not the slot
					// of the reply address.
					PACKAnalog pACKAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (pACKAnalog != null && pACKAnalog.packs[0] != null)
					{
						// Running sum of cell voltages, used only for the plausibility check
						// below.
						double num4 = 0.0;
						// CurrentAdr is updated before the plausibility check, so it follows even
						// a frame that is later rejected.
						BmsInstance.CurrentAdr = _rpack.adr;
						double[] singleBatteryVoltages = pACKAnalog.packs[0].SingleBatteryVoltages;
						foreach (double num5 in singleBatteryVoltages)
						{
							num4 += num5;
						}
						// Sanity check: the cell voltages must add up to within 80%..120% of the
						// reported pack total, otherwise the whole frame is dropped and counted as
						// an error. Example: PackAllVoltage 52000 accepts a cell sum from 41600 to
						// 62400 in the same units.
						if (num4 < pACKAnalog.packs[0].PackAllVoltage * 0.8 || num4 > pACKAnalog.packs[0].PackAllVoltage * 1.2)
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃"); }
							// A rejected frame only increments the error counter. The previous
							// readings stay on screen.
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
						else
						{
							// The pack total arrives in thousandths and is shown divided by 1000.
							// Example: 52000 becomes 52.0.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[0].PackAllVoltage / 1000.0;
							// Current arrives in hundredths and keeps its sign. Example: -1550
							// becomes -15.5, which the alarm case below reads as discharging.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKAnalog.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKAnalog.packs[0].IndependentCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pACKAnalog.packs[0].AllFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pACKAnalog.packs[0].AllRemainingCapacity;
							if (pACKAnalog.packs[0].BatteryNum > 0)
							{
								// The cell list is rebuilt on the UI thread because the
								// ObservableCollection is bound to the view. Alarm and balance
								// flags from the old list are copied first so they survive the
								// rebuild until the next alarm frame.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> observableCollection = new ObservableCollection<PACKData.AlarmEnum>();
										ObservableCollection<bool> observableCollection2 = new ObservableCollection<bool>();
										foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
										{
											observableCollection.Add(singleBattery.Alarm);
											observableCollection2.Add(singleBattery.IsBalanced);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int num17 = 0; num17 < pACKAnalog.packs[0].BatteryNum; num17++)
										{
											// Old flags are reused only when the old list had at
											// least as many cells as the new one. A shorter old
											// list resets every cell to the default alarm and not
											// balanced, which also keeps the index inside the
											// saved collections.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(num17 + 1, pACKAnalog.packs[0].SingleBatteryVoltages[num17], ((int)pACKAnalog.packs[0].BatteryNum <= observableCollection.Count) ? observableCollection[num17] : default(PACKData.AlarmEnum), (int)pACKAnalog.packs[0].BatteryNum <= observableCollection2.Count && observableCollection2[num17], false));
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int num18 = 0; num18 < pACKAnalog.packs[0].BatteryNum; num18++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(num18 + 1, pACKAnalog.packs[0].SingleBatteryVoltages[num18]));
										}
									}
								});
								// Max, min and spread are taken from the parsed array, not from
								// the bound collection, because the collection is only rebuilt
								// later on the UI thread.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Min();
								// IndexOf returns the first cell holding the extreme value,
								// shifted by one to the 1-based cell numbers shown in the list.
								// With equal voltages the lowest-numbered cell is reported.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							// Temperatures are rebuilt on the UI thread in the same way as cells,
							// and old alarm flags are kept by position.
							if (pACKAnalog.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> observableCollection = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											observableCollection.Add(temperature.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int num16 = 0; num16 < pACKAnalog.packs[0].TemperatureNum; num16++)
										{
											// By layout, the last two sensors are the MOS and
											// ambient readings. All sensors before them are
											// numbered cell temperatures.
											if (num16 < pACKAnalog.packs[0].TemperatureNum - 2)
											{
												// Raw values are in tenths of a kelvin offset by
												// 2730. Example: 2980 gives (2980-2730)*0.1 = 25.0
												// degrees.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (num16 + 1), Math.Round((pACKAnalog.packs[0].Temperatures[num16] - 2730) * 0.1, 1), (num16 < observableCollection.Count()) ? observableCollection[num16] : default(PACKData.AlarmEnum)));
											}
											else if (num16 == pACKAnalog.packs[0].TemperatureNum - 2)
											{
												// Unlike the cell case, an old alarm is reused
												// whenever its index still exists, regardless of how
												// the list length changed.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[num16] - 2730) * 0.1, 1), (num16 < observableCollection.Count()) ? observableCollection[num16] : default(PACKData.AlarmEnum)));
											}
											else if (num16 == pACKAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[num16] - 2730) * 0.1, 1), (num16 < observableCollection.Count()) ? observableCollection[num16] : default(PACKData.AlarmEnum)));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int num17 = 0; num17 < pACKAnalog.packs[0].TemperatureNum; num17++)
										{
											if (num17 < pACKAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (num17 + 1), Math.Round((pACKAnalog.packs[0].Temperatures[num17] - 2730) * 0.1, 1)));
											}
											else if (num17 == pACKAnalog.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[num17] - 2730) * 0.1, 1)));
											}
											else if (num17 == pACKAnalog.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[num17] - 2730) * 0.1, 1)));
											}
										}
									}
								});
							}
							// Publishes the selected pack's data as current only after every field
							// has been written.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
					}
					else
					{
						// Reached when the parsed pack is null, which is treated as a length
						// mismatch and counted as an error.
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) { LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃"); }
						BootStrapper.Resolve<TaskManager>().errIndex++;
					}
				}
				break;
			case 68:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
					try
					{
						// The constructor receives the payload, the address and the declared info
						// length. Any exception it or the code below raises is logged and counted,
						// not rethrown.
						PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (pACKAlarms != null && pACKAlarms.packs[0] != null)
						{
							BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
							// The two equalisation bytes are expanded into one flag per cell. They
							// are indexed by cell number in the loop below.
							bool[] array2 = BalancedStatus2Array(new byte[2] { pACKAlarms.packs[0].EqualisationStates1, pACKAlarms.packs[0].EqualisationStates2 });
							// Per-cell alarms are applied only when their count equals the cells
							// already shown. A frame for a different cell count is ignored here
							// until case 66 has rebuilt the list.
							if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int i = 0; i < pACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[i];
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = array2[i];
								}
							}
							// Temperature alarms use the same rule: they are applied only when the
							// sensor count matches the list already shown.
							if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int j = 0; j < pACKAlarms.packs[0].TemperatureAlarms.Length; j++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = pACKAlarms.packs[0].TemperatureAlarms[j];
								}
							}
							// Each flag is a single bit test on a status word. Example:
							// ProtectStates2 0x80 sets FullyCharge.
							BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[0].ProtectStates2 & 0x80L) == 128;
							BmsInstance.PackStates.BTStatus = (pACKAlarms.packs[0].ProtectStates3 & 1) == 1;
							BmsInstance.PackStates.WIFIStatus = (pACKAlarms.packs[0].ProtectStates3 & 2) == 2;
							BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0x80L) == 128);
							BmsInstance.PackStates.ACin = (pACKAlarms.packs[0].InstructionsStates & 0x20L) == 32;
							BmsInstance.PackStates.Limit = (pACKAlarms.packs[0].InstructionsStates & 1) == 1;
							BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ControlStates & 0x40L) == 64);
							// The charge and discharge indicators come from the sign of the
							// current stored by case 66, not from this frame. Exactly zero sets
							// neither.
							BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
							BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
							// Inverted bit: LED alarm is enabled when bit 0x20 is clear.
							BmsInstance.PackStates.UpdateLEDAlarmEnable((pACKAlarms.packs[0].ControlStates & 0x20L) != 32);
							// Inverted bit: limit is enabled when bit 0x10 is clear.
							BmsInstance.PackStates.UpdateLimitEnable((pACKAlarms.packs[0].ControlStates & 0x10L) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 1) == 1);
							// Status texts are stored per pack and then copied to the Current
							// properties that the view shows.
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates, pACKAlarms.packs[0].ProtectStates3);
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// DefaultStatus lets the 0x99_0809 setting be seeded from the device
							// only once. Later frames leave the user's value untouched.
							if (DefaultStatus)
							{
								// Inverted: the setting is true when bit 0x08 of ControlStates is
								// clear.
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pACKAlarms.packs[0].ControlStates & 8) != 8;
								DefaultStatus = false;
							}
							GlobalMaster.RestoreStatus();
						}
						else
						{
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
			case 235:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes10 = _rpack.Bytes;
					int num10 = 0;
					// Only a payload of exactly three bytes is parsed. Any other length sets all
					// three selections to -1.
					if (bytes10.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = bytes10[num10++];
						BmsInstance.ProtocolSetting.RS485Protocol = bytes10[num10++];
						BmsInstance.ProtocolSetting.Mode = bytes10[num10++];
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
					byte[] bytes6 = _rpack.Bytes;
					int num6 = 0;
					// Layout is a count byte followed by that many protocol ids, then the same
					// again for RS485. A missing count byte reads as 0, and each loop also stops
					// at the end of the buffer.
					byte b2 = (num6 < bytes6.Length) ? bytes6[num6++] : (byte)0;
					BmsInstance.CANProtocolNumber = b2;
					for (int j = 0; j < b2 && num6 < bytes6.Length; j++)
					{
						// Items are appended. The lists are not cleared in this case.
						BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes6[num6++]));
					}
					byte b3 = (num6 < bytes6.Length) ? bytes6[num6++] : (byte)0;
					BmsInstance.RS485ProtocolNumber = b3;
					for (int k = 0; k < b3 && num6 < bytes6.Length; k++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes6[num6++]));
					}
					break;
				}
				break;
			case 97:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes7 = _rpack.Bytes;
					int num7 = 0;
					int num8 = (bytes7.Length > 0) ? bytes7[num7++] : 0;
					// PACKCOMMAND echoes the request. Element 0 set to 0 means plain ASCII names,
					// element 1 set to 1 selects the RS485 list, and element 2 is the expected
					// name count.
					bool flag = _rpack.PACKCOMMAND[0] == 0;
					// The reply is used only when its count byte equals the requested count.
					// Otherwise it is silently ignored.
					if (num8 == _rpack.PACKCOMMAND[2])
					{
						ObservableCollection<ProtocolItem> observableCollection = ((_rpack.PACKCOMMAND[1] != 1) ? BmsInstance.CANProtocolList : BmsInstance.RS485ProtocolList);
						for (int l = 0; l < num8 && num7 < bytes7.Length; l++)
						{
							// Each entry is a protocol id followed by a zero-terminated name. A
							// name that runs to the end of the buffer ends there.
							byte protocolNumber = bytes7[num7++];
							string text2 = "";
							if (flag)
							{
								while (num7 < bytes7.Length)
								{
									string text3 = Encoding.ASCII.GetString(bytes7, num7++, 1);
									if (text3 == "\0")
									{
										break;
									}
									text2 += text3;
								}
							}
							else
							{
								List<byte> list = new List<byte>();
								while (num7 < bytes7.Length)
								{
									byte b4 = bytes7[num7++];
									if (b4 == 0)
									{
										break;
									}
									list.Add(b4);
								}
								// A first byte in 0xE0..0xEF (first hex digit E) is taken as the
								// start of a three-byte UTF-8 sequence. Any other name is decoded
								// as GB2312. An empty name gives an empty hex string and goes the
								// GB2312 way.
								if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
								{
									text2 = Encoding.UTF8.GetString(list.ToArray());
								}
								else
								{
									// Encoding.GetEncoding("GB2312") is available in .NET
									// Framework without registering a provider.
									text2 = System.Text.Encoding.GetEncoding("GB2312").GetString(list.ToArray());
								}
							}
							// Names are matched to existing items by serial. Names for serials not
							// in the list are dropped.
							ProtocolItem protocolItem = observableCollection.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
							if (protocolItem != null)
							{
								protocolItem.ProtocolName = text2;
							}
						}
					}
				}
				break;
			case 98:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes8 = _rpack.Bytes;
					int num9 = 0;
					// Two bytes are expected: the current CAN serial and the current RS485 serial.
					if (bytes8.Length == 2)
					{
						byte b5 = bytes8[num9++];
						for (int m = 0; m < BmsInstance.CANProtocolList.Count(); m++)
						{
							if (BmsInstance.CANProtocolList[m].ProtocolSerial == b5)
							{
								// The list index is stored, not the serial. If no item matches,
								// the previous selection stays unchanged.
								BmsInstance.ProtocolSetting.CanProtocol = m;
								break;
							}
						}
						byte b6 = bytes8[num9++];
						for (int n = 0; n < BmsInstance.RS485ProtocolList.Count(); n++)
						{
							if (BmsInstance.RS485ProtocolList[n].ProtocolSerial == b6)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = n;
								break;
							}
						}
						// Mode -2 marks a reply from this command, as opposed to -1 for a rejected
						// case 235 reply.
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
			case 100:
				{
					if (_rpack.Bytes == null)
					{
						return;
					}
					// Any reply for this command clears the communication counter for the selected
					// pack and marks it analysed, even one that is then reported as failed.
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
					byte[] bytes9 = _rpack.Bytes;
					int num15 = 0;
					// At least two bytes are needed: the support flag and either the state or the
					// reason.
					if (bytes9.Length < 2)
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
					if (bytes9[num15++] == 1)
					{
						// Connection state codes 0..4 map to localised texts. Other values show
						// the literal "Unknown".
						switch (bytes9[num15++])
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
						// Six raw bytes must follow the state. They are shown as 12 uppercase hex
						// digits without separators.
						if (bytes9.Length < num15 + 6)
						{
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							break;
						}
						byte[] array5 = new byte[6];
						Array.Copy(_rpack.Bytes, num15, array5, 0, 6);
						string setStrValue = BitConverter.ToString(array5).Replace("-", "");
						BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = setStrValue;
						num15 += 6;
						// After the six bytes come length-prefixed strings in order: two of them,
						// one plain byte shown as a number, then two more. The last string has all
						// spaces removed, while the others are only trimmed.
						string setStrValue2 = ReadLengthPrefixedAscii(bytes9, ref num15).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = setStrValue2;
						string setStrValue3 = ReadLengthPrefixedAscii(bytes9, ref num15).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = setStrValue3;
						// A missing byte reads as 0 instead of throwing.
						byte b7 = (num15 < bytes9.Length) ? bytes9[num15++] : (byte)0;
						BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = b7.ToString();
						string setStrValue4 = ReadLengthPrefixedAscii(bytes9, ref num15).Replace("\0", "").Trim();
						BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = setStrValue4;
						string setStrValue5 = ReadLengthPrefixedAscii(bytes9, ref num15).Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = setStrValue5;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					else
					{
						if (bytes9[0] == 0)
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
					byte[] bytes5 = _rpack.Bytes;
					int num13 = 0;
					if (bytes5.Length < 2)
					{
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					// Same leading-flag layout as command 100, with a single length-prefixed
					// string.
					if (bytes5[num13++] == 1)
					{
						string setStrValue7 = ReadLengthPrefixedAscii(bytes5, ref num13).Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = setStrValue7;
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					else
					{
						if (bytes5[0] == 0)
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
					byte[] bytes4 = _rpack.Bytes;
					// Byte 5 is the result code. 0 means the item at bytes 3..4 was read, 1 means
					// unsupported, and anything else is an error. Bytes 0..8 are indexed directly,
					// so shorter payloads throw.
					if (bytes4[5] == 0)
					{
						// Item id is big-endian. 3844 is 0x0F04 and 3845 is 0x0F05.
						switch ((bytes4[3] << 8) + bytes4[4])
						{
						case 3844:
							if (bytes4[8] > 0)
							{
								// Byte 8 is shown as a magnitude with the text " dbm*(-1)". A
								// value of 0 is treated as a read failure.
								BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes4[8] + " dbm*(-1)";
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
							if (bytes4[8] > 0)
							{
								BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes4[8] + " dbm*(-1)";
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
					else if (bytes4[5] == 1)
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
					byte[] bytes3 = _rpack.Bytes;
					int num11 = 0;
					// Nonzero means internal clock, zero means external.
					BmsInstance.MCUFreqClockType = ((bytes3[num11++] != 0) ? ResourceManager.Current.GetStringResourceByKey("internal") : ResourceManager.Current.GetStringResourceByKey("external"));
					BmsInstance.AbnormalStatusOfMCU = ((bytes3[num11++] != 0) ? ResourceManager.Current.GetStringResourceByKey("abnormal") : ResourceManager.Current.GetStringResourceByKey("normal"));
					// Operating time is a big-endian 16-bit count shown as a plain number.
					ushort num12 = (ushort)((bytes3[num11++] << 8) + bytes3[num11++]);
					BmsInstance.InternalMCUOperatingTime = num12.ToString();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
			case 144:
				if (_rpack.Bytes != null)
				{
					// Only the first byte is used. It is passed to InitPACKS, and then both the
					// timeout and communication counters for the selected pack are cleared.
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				}
				break;
			case 161:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// An empty body ends a history-read session.
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					try
					{
						byte[] hex = _rpack.Bytes;
						int num = 0;
						SinglePackData data = new SinglePackData();
						data.PackNo = 1;
						string dataTime = string.Empty;
						// One history record: six date bytes with the year stored minus 2000. The
						// parts are not zero-padded, unlike in case 177. Example: 24,3,5,9,7,0
						// gives "2024-3-5 9:7:0".
						dataTime += (hex[num++] + 2000);
						dataTime += "-";
						dataTime += hex[num++];
						dataTime += "-";
						dataTime += hex[num++];
						dataTime += " ";
						dataTime += hex[num++];
						dataTime += ":";
						dataTime += hex[num++];
						dataTime += ":";
						dataTime += hex[num++];
						data.DataTime = dataTime;
						// Record numbers are 1-based and follow the count already listed. Records
						// are assumed to arrive in order.
						data.Index = BmsInstance.BoardData.Count() + 1;
						// A count byte precedes the cell voltages, each kept as the raw 16-bit
						// value.
						int num3 = hex[num++];
						for (int i = 0; i < num3; i++)
						{
							data.SingleBMSVoltages.Add((double)(ushort)((hex[num++] << 8) + hex[num++]));
						}
						int num4 = hex[num++];
						for (int j = 0; j < num4; j++)
						{
							// Temperatures are in tenths of a kelvin offset by 2730. Example: 2980
							// gives 25.0.
							double num5 = (double)((long)((hex[num++] << 8) + hex[num++]) - 2730L) / 10.0;
							data.Temperatures.Add(num5);
						}
						// Current is signed. Example: 0xFF9C is -100, which gives -1.00.
						data.Current = (double)(short)((hex[num++] << 8) + hex[num++]) / 100.0;
						data.TotalVoltage = (double)(ushort)((hex[num++] << 8) + hex[num++]) / 1000.0;
						// Capacities are scaled by 10. Example: raw 500 gives 5000.
						data.RemainingCapacity = (ushort)((hex[num++] << 8) + hex[num++]) * 10u;
						data.FullCapacity = (ushort)((hex[num++] << 8) + hex[num++]) * 10u;
						// SOC is derived, not read: remaining / full * 100, rounded and then
						// clamped to 0..100. Example: 4200/5000 gives 84. A full capacity of 0
						// gives NaN or Infinity before the clamp, and NaN passes through it
						// unchanged.
						double num6 = Math.Round((double)data.RemainingCapacity / data.FullCapacity * 100.0, 0);
						if (num6 > 100.0)
						{
							num6 = 100.0;
						}
						if (num6 < 0.0)
						{
							num6 = 0.0;
						}
						data.SOC = num6;
						// These five trailing bytes feed the fault, protection and alarm texts in
						// the order used below. The names they are read into do not describe their
						// role.
						byte adr = hex[num++];
						byte b = hex[num++];
						byte bms = hex[num++];
						byte can = hex[num++];
						byte chk = hex[num++];
						byte cmd = 0;
						// The last status byte is optional. It stays 0 when the record ends before
						// it.
						if (hex.Count() >= num + 1)
						{
							cmd = hex[num++];
						}
						// Max throws on a record with no cells. The catch below then ends the read
						// session, as it does for any short record.
						data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
						data.SingleMinVoltage = data.SingleBMSVoltages.Min();
						data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
						data.ErrMsg = GetFaultStr(bms, 0);
						data.ProtectMsg = GetProtectStr(adr, b, cmd, null);
						data.WarnningMsg = GetAlarmStr(can, chk);
						// Grid columns are generated from the first record's cell and sensor
						// counts. Later records are assumed to have the same counts.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
						}
						// Rows are added on the UI thread because BoardData is bound. Scrolling is
						// requested after each add.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							BmsInstance.BoardData.Add(data);
							Messenger.Default.Send(new object(), "ScrollLast1");
						});
					}
					catch (Exception)
					{
						// Any parse failure stops the whole history read, not only this record.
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
					byte[] hex2 = _rpack.Bytes;
					string bMSTime = string.Empty;
					// The device clock is shown with the year offset by 2000 and two-digit fields.
					// Example: 24,1,2,3,4,5 gives "2024-01-02 03:04:05".
					bMSTime += (hex2[0] + 2000);
					bMSTime += "-";
					bMSTime += ((int)hex2[1]).ToString("D2");
					bMSTime += "-";
					bMSTime += ((int)hex2[2]).ToString("D2");
					bMSTime += " ";
					bMSTime += ((int)hex2[3]).ToString("D2");
					bMSTime += ":";
					bMSTime += ((int)hex2[4]).ToString("D2");
					bMSTime += ":";
					bMSTime += ((int)hex2[5]).ToString("D2");
					BmsInstance.BMSTime = bMSTime;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes2 = _rpack.Bytes;
					int num2 = 0;
					// Each of the three values is a big-endian 16-bit number times 10. Example:
					// 0x01F4 (500) gives 5000.
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = (ushort)((bytes2[num2++] << 8) + bytes2[num2++]) * 10;
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = (ushort)((bytes2[num2++] << 8) + bytes2[num2++]) * 10;
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = (ushort)((bytes2[num2++] << 8) + bytes2[num2++]) * 10;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 168:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						// On a failed step the executing indicator is cleared and the error shown.
						// The label is still advanced below.
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					// Write and read acknowledgements advance a "(n/15)" progress label. The step
					// numbers come from fixed case numbers, not from the order replies arrive.
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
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
					byte[] bytes6 = _rpack.Bytes;
					int num6 = 0;
					ushort num7 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					// First value in thousandths. Example: 3650 gives 3.65. The second value is
					// passed through raw.
					BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)num7 / 1000.0);
					ushort num8 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(num8);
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
					byte[] bytes6 = _rpack.Bytes;
					int num6 = 0;
					ushort num7 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					// Same layout with an extra trailing byte passed through unscaled.
					BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)num7 / 1000.0);
					ushort num8 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(num8);
					byte num9 = bytes6[num6++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(num9);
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
					byte[] bytes6 = _rpack.Bytes;
					int num6 = 0;
					ushort num7 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)num7 / 1000.0);
					ushort num8 = (ushort)((bytes6[num6++] << 8) + bytes6[num6++]);
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(num8);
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
			case 193:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Exactly the first 20 bytes are decoded. A shorter payload throws.
					string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softWareVersion;
				}
				break;
			case 194:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The character count is half of InfoLen, capped at the buffer length. The
					// first 20 characters are BMS info and any remainder is PACK info.
					int num = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
					bool flag2 = false;
					int num2 = num - 20;
					string text = string.Empty;
					string text2 = string.Empty;
					for (int i = 0; i < num; i++)
					{
						if (i <= 19)
						{
							// Decodes the whole buffer on every iteration to take one character.
							string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
							text += str;
						}
						else
						{
							flag2 = true;
							if (i - 20 < num2)
							{
								string str2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								text2 += str2;
							}
						}
					}
					text = text.Replace("\0", "").Replace(" ", "");
					// PACKInfo is replaced only when more than 20 characters arrived. Otherwise it
					// keeps its previous value.
					if (flag2)
					{
						text2 = text2.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = text2;
					}
					BmsInstance.BMSInfo = text;
				}
				break;
			case 198:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The last 10 bytes are the hardware version and the rest is software. A
					// payload shorter than 10 bytes gives a negative count and throws.
					int num17 = _rpack.Bytes.Length - 10;
					string pACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, num17).Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = pACESoftWareVersion;
					string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, num17, 10).Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
				}
				break;
			case 199:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int num = 0;
					// Six big-endian values: two raw, two in tenths, and two temperatures in
					// tenths of a kelvin.
					BmsInstance.SystemCfgs[12].Configs[0].SetValue = (ushort)((bytes[num++] << 8) + bytes[num++]);
					BmsInstance.SystemCfgs[12].Configs[1].SetValue = (ushort)((bytes[num++] << 8) + bytes[num++]);
					BmsInstance.SystemCfgs[12].Configs[2].SetValue = (double)(ushort)((bytes[num++] << 8) + bytes[num++]) / 10.0;
					// Kelvin offset is 273 here, not the 273.0 derived from 2730 tenths used in
					// live data. Example: 2981 gives 298.1 - 273 = 25.1.
					BmsInstance.SystemCfgs[12].Configs[3].SetValue = Math.Round((double)(ushort)((bytes[num++] << 8) + bytes[num++]) / 10.0, 2) - 273.0;
					BmsInstance.SystemCfgs[12].Configs[4].SetValue = Math.Round((double)(ushort)((bytes[num++] << 8) + bytes[num++]) / 10.0, 2) - 273.0;
					BmsInstance.SystemCfgs[12].Configs[5].SetValue = (double)(ushort)((bytes[num++] << 8) + bytes[num++]) / 10.0;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					// Threshold layout: enable byte, then warning, protect and recovery as 16-bit
					// values in thousandths, then a delay byte in steps of 100. Example: 3650
					// gives "3.650" and delay byte 5 gives "500".
					BmsInstance.FormCfg1[0].IsEnable = array[num++] != 0;
					ushort num18 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)num18 / 1000.0, 3).ToString("F3"));
					ushort num19 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)num19 / 1000.0, 3).ToString("F3"));
					ushort num20 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)num20 / 1000.0, 3).ToString("F3"));
					byte b = array[num++];
					BmsInstance.FormCfg1[0].SetProtectionDelayValue((b * 100).ToString());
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg1[1].IsEnable = array[num++] != 0;
					ushort num18 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)num18 / 1000.0, 3).ToString("F3"));
					ushort num19 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)num19 / 1000.0, 3).ToString("F3"));
					ushort num20 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)num20 / 1000.0, 3).ToString("F3"));
					byte b = array[num++];
					BmsInstance.FormCfg1[1].SetProtectionDelayValue((b * 100).ToString());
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg1[2].IsEnable = array[num++] != 0;
					ushort num18 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)num18 / 1000.0, 3).ToString("F3"));
					ushort num19 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)num19 / 1000.0, 3).ToString("F3"));
					ushort num20 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)num20 / 1000.0, 3).ToString("F3"));
					byte b = array[num++];
					BmsInstance.FormCfg1[2].SetProtectionDelayValue((b * 100).ToString());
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg1[3].IsEnable = array[num++] != 0;
					ushort num18 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)num18 / 1000.0, 3).ToString("F3"));
					ushort num19 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)num19 / 1000.0, 3).ToString("F3"));
					ushort num20 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)num20 / 1000.0, 3).ToString("F3"));
					byte b = array[num++];
					BmsInstance.FormCfg1[3].SetProtectionDelayValue((b * 100).ToString());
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					// Here the enable flag is stored on the group. The two 16-bit values are raw
					// and the delay byte is times 100.
					BmsInstance.BmsCfgs[0].IsEnable = array[num++] != 0;
					ushort num21 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(num21);
					ushort num22 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(num22);
					byte num23 = array[num++];
					BmsInstance.BmsCfgs[0].Configs[2].SetValue(num23 * 100);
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.BmsCfgs[2].IsEnable = array[num++] != 0;
					// Read as signed 16-bit and shown as a magnitude. Example: 0xFF38 is -200,
					// which gives 200.
					short num18 = (short)((array[num++] << 8) + array[num++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(num18));
					short num19 = (short)((array[num++] << 8) + array[num++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(num19));
					byte num20 = array[num++];
					BmsInstance.BmsCfgs[2].Configs[2].SetValue(num20 * 100);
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg2[0].IsEnable = array[num++] != 0;
					ushort num24 = (ushort)((array[num++] << 8) + array[num++]);
					// Temperature thresholds are in tenths of a kelvin minus 273, with two
					// decimals. Example: 3230 gives "50.00".
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)(int)num24 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num25 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)(int)num25 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num26 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)(int)num26 / 10.0, 2) - 273.0).ToString("F2"));
					// One enable byte covers both threshold groups in this frame. The second group
					// copies the first group's flag.
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					ushort num27 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)(int)num27 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num28 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)(int)num28 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num29 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)(int)num29 / 10.0, 2) - 273.0).ToString("F2"));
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg2[1].IsEnable = array[num++] != 0;
					ushort num24 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)(int)num24 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num25 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)(int)num25 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num26 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)(int)num26 / 10.0, 2) - 273.0).ToString("F2"));
					// The shared enable flag is copied to the partner group in the same way as
					// case 221.
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					ushort num27 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)(int)num27 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num28 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)(int)num28 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num29 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)(int)num29 / 10.0, 2) - 273.0).ToString("F2"));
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg2[4].IsEnable = array[num++] != 0;
					ushort num24 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)(int)num24 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num25 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)(int)num25 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num26 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)(int)num26 / 10.0, 2) - 273.0).ToString("F2"));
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					short num18 = (short)((array[num++] << 8) + array[num++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(num18));
					byte num19 = array[num++];
					// The trailing byte is scaled by 25. Example: 4 gives 100.
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(num19 * 25);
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
					byte[] array = _rpack.Bytes;
					int i = 0;
					// Only the first byte is used, scaled by 25.
					byte num9 = array[i];
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(num9 * 25);
				}
				break;
			case 230:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// This is the final write step. It clears the executing indicator and the
					// progress label whether or not the device reported an error.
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
			case 231:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// This is the final read step. It clears the indicator and label before
					// parsing the last threshold groups.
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
					byte[] array = _rpack.Bytes;
					int num = 0;
					BmsInstance.FormCfg2[6].IsEnable = array[num++] != 0;
					ushort num24 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)(int)num24 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num25 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)(int)num25 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num26 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)(int)num26 / 10.0, 2) - 273.0).ToString("F2"));
					// Group 5 takes its enable flag from group 6, which is read first in this
					// frame.
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					ushort num27 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)(int)num27 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num28 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)(int)num28 / 10.0, 2) - 273.0).ToString("F2"));
					ushort num29 = (ushort)((array[num++] << 8) + array[num++]);
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)(int)num29 / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			case 255:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// A reply is checked only when num is 0. Any other num shows nothing.
					if (_rpack.num == 0)
					{
						byte[] bytes12 = _rpack.Bytes;
						// Only payloads starting with 229 and longer than 25 bytes are checked.
						// Shorter replies show nothing.
						if (bytes12.Length > 25 && bytes12[0] == 229)
						{
							byte[] resetReply = new byte[25] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
							// The first 25 bytes must equal the fixed sequence exactly for success
							// to be shown. Any other content shows the error.
							if (bytes12.Take(25).SequenceEqual(resetReply))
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
		/// Reads one field made of a length byte followed by that many ASCII bytes, and moves
		/// offset past the field. It returns an empty string, without moving offset, when offset is
		/// already at or past the end of the buffer.
		/// </summary>
		private static string ReadLengthPrefixedAscii(byte[] bytes, ref int offset)
		{
			if (offset >= bytes.Length)
			{
				return string.Empty;
			}
			// The length is clamped to the bytes that remain, so a truncated field yields a
			// shorter string instead of throwing. Example: length byte 10 with only 4 bytes left
			// gives a 4-character string, and offset lands on bytes.Length.
			int length = Math.Min(bytes[offset++], bytes.Length - offset);
			string value = Encoding.ASCII.GetString(bytes, offset, length);
			offset += length;
			return value;
		}
	}
}
