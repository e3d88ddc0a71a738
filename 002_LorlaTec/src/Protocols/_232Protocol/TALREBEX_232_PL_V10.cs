/*
 * Decodes reply frames from a battery management system received over a serial link and pushes
 * their contents into the shared BmsInstance model, the TaskManager and several settings
 * collections. AnalyseData switches on the command code of a RecivePack. Each branch checks that a
 * payload exists, reads big-endian fields from Bytes with a running index, scales them and writes
 * them to view-model state, usually after GlobalMaster.RestoreStatus. Collection changes bound to
 * views are marshalled through DispatcherHelper, while short status flashes (ShowSuccess, ShowErr,
 * ShowUnSup) run on thread-pool tasks that set a flag, sleep and clear it. Configuration reads and
 * write acknowledgements come in command pairs that also update a "(n/17)" progress text, and
 * HasBytes guards the variable-length layouts.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PL_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Dispatches one received frame on its cmd value. _rpack.num acts as a reply status: in
        /// most branches a non-zero value triggers the error flash. BmsInstance.SelectPack is
        /// 1-based, so per-pack arrays are indexed with SelectPack - 1. Only the 68 and 161
        /// branches catch exceptions; elsewhere an index past the end of the payload propagates to
        /// the caller.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
		{
			switch (_rpack.cmd)
			{
			// Pack count reply. The first payload byte goes to BmsInstance.InitPACKS. The
			// TaskManager communication counter and timeout counter for the pack selected in the
			// serial connection view are then reset, and Analysed is set.
			case 144:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				BmsInstance.InitPACKS(_rpack.Bytes[0]);
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				SerialConnectViewModel serialConnect = BootStrapper.Resolve<SerialConnectViewModel>();
				// communication and TimeOutTimes are indexed with
				// SerialConnectViewModel.SelectPack as it stands, not minus one.
				taskManager.communication[serialConnect.SelectPack] = 0;
				BootStrapper.Resolve<TaskManager>().Analysed = true;
				BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
				break;
			}
			// Frames shorter than 20 bytes are ignored. Otherwise every payload byte is decoded as
			// ASCII and NUL and space characters are stripped, so padding does not reach
			// OldProtocol.
			case 0:
			{
				if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				BmsInstance.OldProtocol = softwareVersion;
				break;
			}
			// A reply status of 9 shows an error notice built from resource text, on the UI
			// thread. Any other status counts as success and flashes ShowSuccess for one second.
			// RestoreStatus runs on both paths before the feedback.
			case 99:
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
					});
					break;
				}
				GlobalMaster.RestoreStatus();
				// StartNew keeps the one-second sleep off the caller's thread; the flag is set and
				// cleared from a pool thread. Later branches repeat this pattern with 1000 ms for
				// success and 2000 ms for errors.
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			// Live analog data for the selected pack (66 is 0x42). PACKAnalog parses the payload
			// using the frame address and InfoLen. If it yields no first pack, the frame is logged
			// when SysConfig.Log is enabled, counted in TaskManager.errIndex, and nothing is
			// written.
			case 66:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
				if (analog == null || analog.packs[0] == null)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex += 1;
					break;
				}
				var pack = analog.packs[0];
				double voltageSum = 0.0;
				// CurrentAdr is set before the voltage check, so it holds this frame's address
				// even when the frame is rejected below.
				BmsInstance.CurrentAdr = _rpack.adr;
				foreach (double voltage in pack.SingleBatteryVoltages)
				{
					voltageSum += voltage;
				}
				// Plausibility check: the cell voltages must sum to within 80 to 120 percent of
				// the reported pack voltage, both in the same raw units. With PackAllVoltage 52000
				// the sum must lie between 41600 and 62400. A sum of 40000 is rejected and counted
				// in errIndex like a parse failure.
				if (voltageSum < pack.PackAllVoltage * 0.8 || voltageSum > pack.PackAllVoltage * 1.2)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex += 1;
					break;
				}
				// Raw values are scaled here: voltages are divided by 1000 and currents by 100, so
				// 52310 and -1250 become 52.31 and -12.5. Capacities, SOC, SOH and cycles are
				// copied unscaled.
				var monitoring = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
				monitoring.AllVoltage = pack.PackAllVoltage / 1000.0;
				monitoring.SelectCurrent = pack.PackCurrent / 100.0;
				monitoring.SelectSOH = pack.SOH;
				monitoring.SelectSOC = pack.SOC;
				monitoring.Cycles = pack.Cycles;
				monitoring.RemainingCapacity = pack.PackRemainingCapacity;
				monitoring.FullCapacity = pack.PackFullyCapacity;
				monitoring.IndependentVoltage = pack.IndependentVoltage / 1000.0;
				monitoring.IndependentCurrent = pack.IndependentCurrent / 100.0;
				monitoring.AllFullCapacity = pack.AllFullyCapacity;
				monitoring.AllRemainCapacity = pack.AllRemainingCapacity;
				// The cell list is rebuilt on the UI thread because SingleBatteries is an
				// ObservableCollection bound to views. The rebuild is queued, so it may finish
				// after the statistics below are set. The statistics are read straight from the
				// array, not from the list.
				if (pack.BatteryNum > 0)
				{
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						var uiData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
						// When a list already exists, the alarm and balance flags from the
						// previous entries are carried over by position, but only if the new cell
						// count does not exceed the old one. A larger count gives every cell the
						// default alarm and an unbalanced state. The flags are refreshed by the 68
						// branch.
						if (uiData.SingleBatteries.Count > 0)
						{
							ObservableCollection<PACKData.AlarmEnum> batteryAlarms = new ObservableCollection<PACKData.AlarmEnum>();
							ObservableCollection<bool> batteryBalanced = new ObservableCollection<bool>();
							foreach (SingleBatteryVoltage battery in uiData.SingleBatteries)
							{
								batteryAlarms.Add(battery.Alarm);
								batteryBalanced.Add(battery.IsBalanced);
							}
							uiData.SingleBatteries.Clear();
							for (int i = 0; i < pack.BatteryNum; i++)
							{
								PACKData.AlarmEnum alarm = (pack.BatteryNum <= batteryAlarms.Count) ? batteryAlarms[i] : default(PACKData.AlarmEnum);
								bool isBalanced = pack.BatteryNum <= batteryBalanced.Count && batteryBalanced[i];
								uiData.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i], alarm, isBalanced, false));
							}
							return;
						}
						uiData.SingleBatteries.Clear();
						for (int i = 0; i < pack.BatteryNum; i++)
						{
							uiData.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i]));
						}
					});
					// Extremes come from the raw array, and the 1-based index is the first
					// occurrence, so ties report the lower cell. For cells 3300, 3310 and 3290
					// this gives max 3310 at cell 2, min 3290 at cell 3 and a difference of 20.
					monitoring.MaxSingleBatteryVoltage = pack.SingleBatteryVoltages.Max();
					monitoring.MinSingleBatteryVoltage = pack.SingleBatteryVoltages.Min();
					monitoring.MaxSingleIndex = Array.IndexOf(pack.SingleBatteryVoltages, monitoring.MaxSingleBatteryVoltage) + 1;
					monitoring.MinSingleIndex = Array.IndexOf(pack.SingleBatteryVoltages, monitoring.MinSingleBatteryVoltage) + 1;
					monitoring.VoltageDifference = monitoring.MaxSingleBatteryVoltage - monitoring.MinSingleBatteryVoltage;
				}
				// Temperatures use the same queued rebuild. Unlike cells, an alarm is carried over
				// for each index that existed in the previous list, whatever the new count.
				if (pack.TemperatureNum > 0)
				{
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						var uiData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
						if (uiData.Temperatures.Count > 0)
						{
							ObservableCollection<PACKData.AlarmEnum> temperatureAlarms = new ObservableCollection<PACKData.AlarmEnum>();
							foreach (TemperatureInfo temperature in uiData.Temperatures)
							{
								temperatureAlarms.Add(temperature.Alarm);
							}
							uiData.Temperatures.Clear();
							for (int i = 0; i < pack.TemperatureNum; i++)
							{
								// Conversion subtracts 2730 from the raw reading, scales by 0.1
								// and rounds to one decimal. Raw 2980 becomes 25.0 and raw 2630
								// becomes -10.0.
								double value = Math.Round((pack.Temperatures[i] - 2730) * 0.1, 1);
								PACKData.AlarmEnum alarm = (i < temperatureAlarms.Count()) ? temperatureAlarms[i] : default(PACKData.AlarmEnum);
								// The last two sensors get the MOS and ENV headers; earlier ones
								// get the numbered header starting at 1. With six sensors, indexes
								// 0 to 3 are numbered 1 to 4, index 4 is MOS and index 5 is ENV. A
								// single sensor is labelled ENV.
								if (i < pack.TemperatureNum - 2)
								{
									uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), value, alarm));
								}
								else if (i == pack.TemperatureNum - 2)
								{
									uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), value, alarm));
								}
								else if (i == pack.TemperatureNum - 1)
								{
									uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), value, alarm));
								}
							}
							return;
						}
						uiData.Temperatures.Clear();
						for (int i = 0; i < pack.TemperatureNum; i++)
						{
							double value = Math.Round((pack.Temperatures[i] - 2730) * 0.1, 1);
							if (i < pack.TemperatureNum - 2)
							{
								uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), value));
							}
							else if (i == pack.TemperatureNum - 2)
							{
								uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), value));
							}
							else if (i == pack.TemperatureNum - 1)
							{
								uiData.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), value));
							}
						}
					});
				}
				// CurrentMonitoringData is pointed at the selected pack's entry after all fields
				// are written. RestoreStatus runs only for frames that passed both checks.
				BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
				GlobalMaster.RestoreStatus();
				break;
			}
			// Alarm and status frame (68 is 0x44). Parsing is wrapped in a try block, so any
			// exception is logged when logging is enabled and counted in errIndex instead of
			// escaping.
			case 68:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				try
				{
					PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (packAlarms == null || packAlarms.packs[0] == null)
					{
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
						{
							LogHelper.WriteLog("解析44命令失败,丢弃");
						}
						BootStrapper.Resolve<TaskManager>().errIndex++;
						break;
					}
					var pack = packAlarms.packs[0];
					var monitoring = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
					BmsInstance.VAlarm = pack.PACKAllVoltage;
					// BalancedStatus2Array turns the two equalisation bytes into per-cell flags,
					// indexed alongside SingleBatteryAlarms below.
					bool[] balanced = BalancedStatus2Array(new byte[] { pack.EqualisationStates1, pack.EqualisationStates2 });
					// Cell alarms are applied only when the list built by the 66 branch has
					// exactly as many entries as the alarm array. Before that list exists, or
					// while a rebuild with another count is pending, the frame updates no cell.
					// Temperatures follow the same rule.
					if (pack.SingleBatteryAlarms != null && monitoring.SingleBatteries.Count == pack.SingleBatteryAlarms.Length)
					{
						for (int i = 0; i < pack.SingleBatteryAlarms.Length; i++)
						{
							monitoring.SingleBatteries[i].Alarm = pack.SingleBatteryAlarms[i];
							monitoring.SingleBatteries[i].IsBalanced = balanced[i];
						}
					}
					if (pack.TemperatureAlarms != null && monitoring.Temperatures.Count == pack.TemperatureAlarms.Length)
					{
						for (int i = 0; i < pack.TemperatureAlarms.Length; i++)
						{
							monitoring.Temperatures[i].Alarm = pack.TemperatureAlarms[i];
						}
					}
					// Single-bit flags: ProtectStates2 bit 7 drives FullyCharge, and
					// ProtectStates3 bits 0 and 1 drive BTStatus and WIFIStatus.
					// InstructionsStates bits 1, 2, 7, 5 and 0 drive charge MOS, discharge MOS,
					// heater, ACin and Limit.
					BmsInstance.PackStates.FullyCharge = (pack.ProtectStates2 & 128) == 128;
					BmsInstance.PackStates.BTStatus = (pack.ProtectStates3 & 1) == 1;
					BmsInstance.PackStates.WIFIStatus = (pack.ProtectStates3 & 2) == 2;
					BmsInstance.PackStates.UpdateChargeMOSState((pack.InstructionsStates & 2) == 2);
					BmsInstance.PackStates.UpdateDisChargeMOSState((pack.InstructionsStates & 4) == 4);
					BmsInstance.PackStates.UpdateHeaterEnable((pack.InstructionsStates & 128) == 128);
					BmsInstance.PackStates.ACin = (pack.InstructionsStates & 32) == 32;
					BmsInstance.PackStates.Limit = (pack.InstructionsStates & 1) == 1;
					// ControlStates bit 6 sets the system lock and bit 0 the beep alarm. Bits 5
					// and 4 are inverted: a set bit disables the LED alarm or the limit. Charge
					// and discharge direction comes from the sign of SelectCurrent written by the
					// last 66 frame; zero current clears both flags.
					BmsInstance.PackStates.UpdateSystemLockEnable((pack.ControlStates & 64) == 64);
					BmsInstance.PackStates.NomalChargeCurrent = monitoring.SelectCurrent > 0.0;
					BmsInstance.PackStates.NomalDisChargeCurrent = monitoring.SelectCurrent < 0.0;
					BmsInstance.PackStates.UpdateLEDAlarmEnable((pack.ControlStates & 32) != 32);
					BmsInstance.PackStates.UpdateLimitEnable((pack.ControlStates & 16) != 16);
					BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.ControlStates & 1) == 1);
					// Fault, protection and warning texts are stored per pack at SelectPack - 1
					// and then copied into the Current* properties for the selected pack.
					BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.ErrStates, pack.ErrStates2);
					BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.ProtectStates1, pack.ProtectStates2, pack.InstructionsStates, pack.ProtectStates3);
					BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.AlarmStates1, pack.AlarmStates2);
					BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
					// DefaultStatus makes this a one-shot. The first alarm frame handled while it
					// is set writes the inverted ControlStates bit 3 into system config 0x99_0809,
					// and later frames leave that config alone.
					if (DefaultStatus)
					{
						GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pack.ControlStates & 8) != 8;
						DefaultStatus = false;
					}
					GlobalMaster.RestoreStatus();
				}
				catch (Exception ex)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃，" + ex.ToString());
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
				break;
			}
			// Stored board record: each frame is parsed into one SinglePackData and appended to
			// BoardData. A null or empty payload, or any exception while parsing, clears
			// IsReadBoardRecords. An empty payload still calls RestoreStatus first.
			case 161:
			{
				if (_rpack.Bytes == null)
				{
					BmsInstance.IsReadBoardRecords = false;
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.Bytes.Length == 0)
				{
					BmsInstance.IsReadBoardRecords = false;
					break;
				}
				try
				{
					byte[] data = _rpack.Bytes;
					SinglePackData boardData = new SinglePackData();
					boardData.PackNo = 1;
					int num = 0;
					string dataTime = string.Empty;
					// The timestamp is six bytes: year offset from 2000, then month, day, hour,
					// minute and second. The parts are joined without zero padding, so a minute
					// byte of 7 prints as 7, while the 177 branch pads it to 07.
					dataTime += ((int)data[num++] + 2000).ToString();
					dataTime = dataTime + "-" + data[num++];
					dataTime = dataTime + "-" + data[num++];
					dataTime = dataTime + " " + data[num++];
					dataTime = dataTime + ":" + data[num++];
					dataTime = dataTime + ":" + data[num++];
					boardData.DataTime = dataTime;
					// Index is a 1-based row number taken from the current count; the row itself
					// is added later on the UI thread.
					boardData.Index = BmsInstance.BoardData.Count() + 1;
					// Variable part: a cell count byte followed by that many big-endian voltage
					// words, then a sensor count byte and its words. Each word reads the high byte
					// first because C# evaluates operands left to right, so bytes 0x0C, 0xE4 give
					// 3300.
					int singleBMSNum = data[num++];
					for (int i = 0; i < singleBMSNum; i++)
					{
						boardData.SingleBMSVoltages.Add((ushort)((data[num++] << 8) + data[num++]));
					}
					int tempNum = data[num++];
					for (int i = 0; i < tempNum; i++)
					{
						// Same temperature conversion as the live frame but without rounding: raw
						// 2985 gives 25.5.
						double v = ((ushort)((data[num++] << 8) + data[num++]) - 2730) / 10.0;
						boardData.Temperatures.Add(v);
					}
					// Casting to short makes the current signed before dividing: bytes 0xFF, 0x9C
					// give -100 and so -1.00. Capacities are multiplied by 10, so a word of 500 is
					// stored as 5000.
					boardData.Current = (short)((data[num++] << 8) + data[num++]) / 100.0;
					boardData.TotalVoltage = (ushort)((data[num++] << 8) + data[num++]) / 1000.0;
					boardData.RemainingCapacity = (ushort)((data[num++] << 8) + data[num++]) * 10;
					boardData.FullCapacity = (ushort)((data[num++] << 8) + data[num++]) * 10;
					// SOC is derived from the two capacities rather than read from the frame, then
					// rounded and clamped into 0 to 100.
					double soc = Math.Round(boardData.RemainingCapacity / boardData.FullCapacity * 100.0);
					if (soc > 100.0)
					{
						soc = 100.0;
					}
					if (soc < 0.0)
					{
						soc = 0.0;
					}
					boardData.SOC = soc;
					// Fixed status bytes follow: control, instruction, fault and two alarm bytes.
					// An instruction-status byte is read only if one remains. Two bytes are then
					// skipped unconditionally, and the protect byte is read only if a byte remains
					// at the new position. Missing optional bytes default to 0.
					byte ctrlStatus = data[num++];
					byte insStatus = data[num++];
					byte pvErr = data[num++];
					byte pvAlarm = data[num++];
					byte pvAlarm2 = data[num++];
					byte instructionStatus = 0;
					if (data.Count() >= num + 1)
					{
						instructionStatus = data[num++];
					}
					num++;
					num++;
					byte pvProtect = (data.Count() >= num + 1) ? data[num++] : (byte)0;
					// Max and Min throw on an empty voltage list. The catch below then clears
					// IsReadBoardRecords and no record is added.
					boardData.SingleMaxVoltage = boardData.SingleBMSVoltages.Max();
					boardData.SingleMinVoltage = boardData.SingleBMSVoltages.Min();
					boardData.SingleVoltageDiff = boardData.SingleMaxVoltage - boardData.SingleMinVoltage;
					boardData.ErrMsg = GetFaultStr(pvErr, 0);
					// The first two status bytes go into the argument positions that the 68 branch
					// fills with ProtectStates1 and ProtectStates2. The fault text uses only
					// pvErr, with 0 as the second fault byte.
					boardData.ProtectMsg = GetProtectStr(ctrlStatus, insStatus, instructionStatus, pvProtect);
					boardData.WarnningMsg = GetAlarmStr(pvAlarm, pvAlarm2);
					// While isGenedSaveRecordsCloumn is unset, each record asks listeners on the
					// GenBoardColumn token to build grid columns for its cell and sensor counts;
					// this branch does not set the flag.
					if (!BmsInstance.isGenedSaveRecordsCloumn)
					{
						Messenger.Default.Send(new DynamicBMSTEM(boardData.SingleBMSVoltages.Count(), boardData.Temperatures.Count()), "GenBoardColumn");
					}
					// The row is added and the scroll message sent inside one UI-thread delegate,
					// in that order, so the scroll request follows the new row.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						BmsInstance.BoardData.Add(boardData);
						Messenger.Default.Send(new object(), "ScrollLast1");
					});
				}
				catch (Exception)
				{
					BmsInstance.IsReadBoardRecords = false;
				}
				break;
			}
			// BMS clock reply: six bytes are read at fixed offsets with no length check. The year
			// is offset from 2000 and the other fields are padded with D2, so a month byte of 3
			// prints as 03. A success flash follows.
			case 177:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				string bmsTime = string.Empty;
				bmsTime += (data[0] + 2000).ToString();
				bmsTime = bmsTime + "-" + data[1].ToString("D2");
				bmsTime = bmsTime + "-" + data[2].ToString("D2");
				bmsTime = bmsTime + " " + data[3].ToString("D2");
				bmsTime = bmsTime + ":" + data[4].ToString("D2");
				bmsTime = bmsTime + ":" + data[5].ToString("D2");
				BmsInstance.BMSTime = bmsTime;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			}
			// Write acknowledgement counted as step 1 of 17 in the progress text. A non-zero num
			// clears ShowExecuting and flashes ShowErr for two seconds. RestoreStatus runs either
			// way.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/17)";
				}
				break;
			// Read of FormCfg1[0]: an enable byte, then three big-endian words for warning,
			// protect and recovery, each scaled by 1/1000 and shown with three decimals, then a
			// delay byte multiplied by 100. Bytes 0x0E, 0x10 give 3600 and so "3.600"; a delay
			// byte of 20 gives "2000". Parsing runs even when num is non-zero, and the 8 bytes are
			// read without a length check.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement counted as step 2 of 17, with the same error handling as 208.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/17)";
				}
				break;
			// Same 8-byte layout and scaling as 209, stored in FormCfg1[1].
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement labelled step 4 of 17, while 214 is labelled step 3. The
			// progress text follows these fixed labels, not the order in which replies arrive.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/17)";
				}
				break;
			// Same layout as 209, stored in FormCfg1[2] with progress step 4.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement labelled step 3 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/17)";
				}
				break;
			// Same layout as 209, stored in FormCfg1[3] with progress step 3.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement labelled step 16 of 17.
			case 199:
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(16/17)";
				}
				break;
			// Same layout as 209, stored in FormCfg1[4]. This read clears ReadStatu instead of
			// setting a step label.
			case 200:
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
					BmsInstance.ReadStatu = string.Empty;
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[4].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[4].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[4].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[4].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[4].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement that clears ReadStatu rather than showing a step.
			case 201:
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
					BmsInstance.ReadStatu = string.Empty;
				}
				break;
			// Same field order as 209, stored in FormCfg1[5], but the words are temperatures. Each
			// is divided by 10, rounded to two decimals, reduced by 273 and shown with two
			// decimals, so 3230 becomes "50.00". The delay byte is still multiplied by 100.
			case 202:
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(16/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg1[5].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[5].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[5].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg1[5].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
					byte delay = data[index++];
					BmsInstance.FormCfg1[5].SetProtectionDelayValue((delay * 100).ToString());
				}
				break;
			// Write acknowledgement labelled step 5 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/17)";
				}
				break;
			// BmsCfgs[0] read: an enable byte, two unsigned words passed through unscaled, then a
			// delay byte multiplied by 100.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
					ushort value1 = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(value1);
					ushort value2 = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
					byte delay = data[index++];
					BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
				}
				break;
			// Write acknowledgement labelled step 6 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/17)";
				}
				break;
			// BmsCfgs[2] read: the two words are signed and stored as magnitudes, so 0xFF, 0x38
			// (-200) becomes 200. The delay byte is multiplied by 100.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
					short value1 = (short)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value1));
					short value2 = (short)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
					byte delay = data[index++];
					BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
				}
				break;
			// Write acknowledgement labelled step 9 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/17)";
				}
				break;
			// Reads two temperature groups from 13 bytes. An enable byte and three words go into
			// FormCfg2[0], then three more words into FormCfg2[2], which copies the same enable
			// flag. All words use the divide-by-10, minus-273 conversion of 202.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Write acknowledgement labelled step 10 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/17)";
				}
				break;
			// Same two-group layout as 221, filling FormCfg2[1] and then FormCfg2[3].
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Software version: at most the first 20 bytes are decoded as ASCII, with NUL and
			// space characters stripped. Extra bytes are ignored.
			case 193:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
				BmsInstance.SoftWareVersion = softwareVersion;
				break;
			}
			// The hardware version is the last 10 bytes and the software version is everything
			// before them. A 30-byte payload gives bytes 0 to 19 for software and 20 to 29 for
			// hardware. Payloads under 10 bytes are dropped after RestoreStatus.
			case 198:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				if (_rpack.Bytes.Length < 10)
				{
					break;
				}
				int softLength = _rpack.Bytes.Length - 10;
				string softVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softLength).Replace("\0", "").Replace(" ", "");
				BmsInstance.PACESoftWareVersion = softVersion;
				string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softLength, 10).Replace("\0", "").Replace(" ", "");
				BmsInstance.HardwareVersion = hardwareVersion;
				break;
			}
			// Info text: the character count is InfoLen / 2, capped by the decoded length. The
			// first 20 characters go to BMSInfo and any beyond go to PACKInfo. With InfoLen 80 and
			// 40 bytes, characters 0 to 19 and 20 to 39 fill the two fields. When 20 or fewer
			// characters arrive, PACKInfo keeps its previous value.
			case 194:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				string asciiText = Encoding.ASCII.GetString(_rpack.Bytes);
				int charCount = Math.Min(_rpack.InfoLen / 2, asciiText.Length);
				bool hasPackInfo = false;
				int packInfoLength = charCount - 20;
				string bmsInfo = string.Empty;
				string packInfo = string.Empty;
				for (int i = 0; i < charCount; i++)
				{
					if (i <= 19)
					{
						string info = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
						bmsInfo += info;
						continue;
					}
					hasPackInfo = true;
					if (i - 20 < packInfoLength)
					{
						string info = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
						packInfo += info;
					}
				}
				bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
				if (hasPackInfo)
				{
					packInfo = packInfo.Replace("\0", "").Replace(" ", "");
					BmsInstance.PACKInfo = packInfo;
				}
				BmsInstance.BMSInfo = bmsInfo;
				break;
			}
			// Protocol catalogue: a CAN count byte and that many serial bytes, then an RS-485
			// count byte and its serials. The loops stop at the payload end, so a short frame
			// yields fewer items than the stored count. Items are appended to the existing lists;
			// this branch does not clear them first.
			case 96:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (!HasBytes(data, index, 1))
				{
					break;
				}
				byte canCount = data[index++];
				BmsInstance.CANProtocolNumber = canCount;
				for (int i = 0; i < canCount && index < data.Length; i++)
				{
					BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
				}
				if (!HasBytes(data, index, 1))
				{
					break;
				}
				byte rs485Count = data[index++];
				BmsInstance.RS485ProtocolNumber = rs485Count;
				for (int i = 0; i < rs485Count && index < data.Length; i++)
				{
					BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
				}
				break;
			}
			// Protocol names for the list chosen by PACKCOMMAND[1]: 1 selects RS-485, anything
			// else CAN. The count byte must equal PACKCOMMAND[2] or the frame is dropped. Each
			// entry is a serial byte followed by a NUL-terminated name. Names are matched to
			// existing items by serial, and unknown serials are skipped.
			case 97:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (!HasBytes(data, index, 1))
				{
					break;
				}
				byte number = data[index++];
				// PACKCOMMAND[0] of 0 selects ASCII decoding one byte at a time; other values
				// collect raw bytes and choose an encoding below.
				bool isSingleByte = _rpack.PACKCOMMAND[0] == 0;
				if (number != _rpack.PACKCOMMAND[2])
				{
					break;
				}
				ObservableCollection<ProtocolItem> list = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
				for (int j = 0; j < number; j++)
				{
					if (index >= data.Length)
					{
						break;
					}
					byte hexSerial = data[index++];
					string name = "";
					if (isSingleByte)
					{
						while (index < data.Length)
						{
							string character = Encoding.ASCII.GetString(data, index++, 1);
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
						while (index < data.Length)
						{
							byte b = data[index++];
							if (b == 0)
							{
								break;
							}
							nameBytes.Add(b);
						}
						// The encoding is chosen from the hex text of the name. A first byte whose
						// high nibble is E, such as 0xE5, selects UTF-8. Anything else, including
						// an empty name, is decoded as GB2312.
						if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
						{
							name = Encoding.UTF8.GetString(nameBytes.ToArray());
						}
						else
						{
							name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
						}
					}
					ProtocolItem obj = list.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == hexSerial);
					if (obj != null)
					{
						obj.ProtocolName = name;
					}
				}
				break;
			}
			// Active protocol selection. With exactly two bytes, the CAN and RS-485 serials are
			// mapped to their positions in the catalogue lists; the first match wins, and an
			// unmatched serial leaves the previous index unchanged. Any other length sets both
			// indexes to -1. Mode is set to -2 in both cases.
			case 98:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (data.Length == 2)
				{
					byte canNum = data[index++];
					for (int k = 0; k < BmsInstance.CANProtocolList.Count(); k++)
					{
						if (BmsInstance.CANProtocolList[k].ProtocolSerial == canNum)
						{
							BmsInstance.ProtocolSetting.CanProtocol = k;
							break;
						}
					}
					byte rs485Num = data[index++];
					for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
					{
						if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Num)
						{
							BmsInstance.ProtocolSetting.RS485Protocol = j;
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
				break;
			}
			// Exactly three bytes are stored directly as CAN index, RS-485 index and mode. Other
			// lengths set all three to -1, which differs from the -2 mode written by 98.
			case 235:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (data.Length == 3)
				{
					BmsInstance.ProtocolSetting.CanProtocol = data[index++];
					BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
					BmsInstance.ProtocolSetting.Mode = data[index++];
				}
				else
				{
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -1;
				}
				break;
			}
			// One big-endian word, read without a length check, is assigned unscaled to
			// SystemCfgs[3].Configs[0]; a success flash follows.
			case 237:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int index = 0;
				ushort value = (ushort)((data[index++] << 8) + data[index++]);
				BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			}
			// Three big-endian words, each multiplied by 10, go into SystemCfgs[5]; 0x01, 0x2C
			// (300) is stored as 3000.
			case 166:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				byte[] data = _rpack.Bytes;
				int num = 0;
				ushort val = (ushort)((data[num++] << 8) + data[num++]);
				BmsInstance.SystemCfgs[5].Configs[0].SetValue = val * 10;
				ushort secondVal = (ushort)((data[num++] << 8) + data[num++]);
				BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondVal * 10;
				ushort thirdVal = (ushort)((data[num++] << 8) + data[num++]);
				BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdVal * 10;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			}
			// Write acknowledgement labelled step 7 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/17)";
				}
				break;
			// A signed current is stored as its magnitude in BmsCfgs[2].Configs[3], then a delay
			// byte multiplied by 25 goes to Configs[4], so a byte of 4 becomes 100.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					short current = (short)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(current));
					byte delay = data[index++];
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
				}
				break;
			// Write acknowledgement labelled step 11 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/17)";
				}
				break;
			// A single delay byte multiplied by 25 goes into BmsCfgs[2].Configs[5].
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					byte delay = data[index];
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
				}
				break;
			// Write acknowledgement labelled step 12 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/17)";
				}
				break;
			// A voltage word divided by 1000 goes into BmsCfgs[3].Configs[0] and an unscaled word
			// into Configs[1]. The 160 branch fills Configs[2] and [3] with the same layout.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					ushort voltage = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.0);
					ushort value = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
				}
				break;
			// Write acknowledgement labelled step 13 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/17)";
				}
				break;
			// Read counterpart for progress step 13, writing the second voltage and value pair of
			// BmsCfgs[3].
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					ushort voltage = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
					ushort value = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
				}
				break;
			// Write acknowledgement labelled step 8 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/17)";
				}
				break;
			// BmsCfgs[1] read: a voltage word divided by 1000, an unscaled word, then a single
			// setting byte.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					ushort voltage = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[1].Configs[0].SetValue(voltage / 1000.0);
					ushort value = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
					byte setting = data[index++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(setting);
				}
				break;
			// Write acknowledgement labelled step 14 of 17.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/17)";
				}
				break;
			// A single temperature group goes into FormCfg2[4] with the divide-by-10, minus-273
			// conversion; there is no delay byte.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Unlike the other acknowledgements, ShowExecuting is cleared on every reply here, not
			// only inside the error task.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(15/17)";
				}
				break;
			// Two groups like 221, but filled in reverse order: FormCfg2[6] first, then
			// FormCfg2[5], which copies its enable flag. ShowExecuting is cleared synchronously,
			// so the error task only toggles ShowErr.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(15/17)";
					byte[] data = _rpack.Bytes;
					int index = 0;
					BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
					ushort warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					warnning = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273.0).ToString("F2"));
					protect = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
					recovery = (ushort)((data[index++] << 8) + data[index++]);
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			// Network module information. Instead of RestoreStatus, this branch resets the
			// TaskManager communication counter for the selected serial pack and sets Analysed; a
			// non-zero num then ends with an error flash. Status byte 1 carries data, 0 means
			// unsupported and flashes ShowUnSup, and any other value flashes an error.
			case 100:
			{
				if (_rpack.Bytes == null)
				{
					break;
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
					break;
				}
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (!HasBytes(data, index, 1))
				{
					break;
				}
				byte status = data[index++];
				if (status == 1)
				{
					// Eight bytes must follow: the net state, six MAC bytes and the first length
					// byte. Net states 0 to 4 map to resource texts; other values show Unknown.
					if (!HasBytes(data, index, 8))
					{
						break;
					}
					byte netState = data[index++];
					switch (netState)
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
					byte[] mac = new byte[6];
					Array.Copy(_rpack.Bytes, index, mac, 0, 6);
					// The six MAC bytes are shown as hex digits with the separators removed.
					string macText = BitConverter.ToString(mac).Replace("-", "");
					BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macText;
					index += 6;
					byte length = data[index++];
					// Length-prefixed ASCII fields follow. Each HasBytes check covers the field
					// plus the fixed bytes before the next field: +1 for the next length byte, +2
					// where a one-byte value sits between the text and the next length. A failed
					// check stops parsing, leaves the later configs untouched and shows no success
					// flash.
					if (!HasBytes(data, index, length + 1))
					{
						break;
					}
					string text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Trim();
					BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = text;
					index += length;
					length = data[index++];
					if (!HasBytes(data, index, length + 2))
					{
						break;
					}
					text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Trim();
					BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = text;
					index += length;
					// The byte between the second and third text fields is shown as its decimal
					// value.
					byte value = data[index++];
					BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value.ToString();
					length = data[index++];
					if (!HasBytes(data, index, length + 1))
					{
						break;
					}
					text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Trim();
					BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = text;
					index += length;
					length = data[index++];
					if (!HasBytes(data, index, length))
					{
						break;
					}
					// The final field has its spaces stripped throughout, whereas the earlier
					// fields only have their ends trimmed.
					text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = text;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
				if (status == 0)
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
				break;
			}
			// Same status handling as 100; a status of 1 carries one length-prefixed ASCII field
			// for SystemCfgs[9].Configs[0].
			case 102:
			{
				if (_rpack.Bytes == null)
				{
					break;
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
					break;
				}
				byte[] data = _rpack.Bytes;
				int index = 0;
				if (!HasBytes(data, index, 1))
				{
					break;
				}
				byte status = data[index++];
				if (status == 1)
				{
					if (!HasBytes(data, index, 1))
					{
						break;
					}
					byte length = data[index++];
					if (!HasBytes(data, index, length))
					{
						break;
					}
					string text = Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
				if (status == 0)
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
				break;
			}
			// The status sits at data[5]: 0 is a reply, 1 is unsupported and other values are
			// errors. For a reply, bytes 3 and 4 form a big-endian selector: 0x0F, 0x04 gives 3844
			// and 0x0F, 0x05 gives 3845. A data[8] above zero is shown as a number with the suffix
			// in SystemCfgs[10] or [11]; zero writes a name-plus-error text instead. Other
			// selectors flash an error. Offsets up to 8 are read without a length check.
			case 103:
			{
				if (_rpack.Bytes == null)
				{
					break;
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
					break;
				}
				byte[] data = _rpack.Bytes;
				if (data[5] == 0)
				{
					switch ((data[3] << 8) + data[4])
					{
					case 3844:
						if (data[8] > 0)
						{
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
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
						if (data[8] > 0)
						{
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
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
					break;
				}
				if (data[5] == 1)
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
				break;
			}
			// MCU diagnostics. A clock-type byte of 0 shows the external text, and an
			// abnormal-status byte of 0 shows normal. A big-endian operating time follows and is
			// shown as a decimal number. The counters are reset as in 100.
			case 128:
			{
				if (_rpack.Bytes == null)
				{
					break;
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
					break;
				}
				byte[] data = _rpack.Bytes;
				int index = 0;
				BmsInstance.MCUFreqClockType = (data[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
				BmsInstance.AbnormalStatusOfMCU = (data[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
				ushort operatingTime = (ushort)((data[index++] << 8) + data[index++]);
				BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			}
			// Feedback comes only for a num-0 reply longer than 25 bytes whose first byte is 229.
			// If its first 25 bytes match the fixed table, success flashes; otherwise an error
			// flashes. Other frames give no flash.
			case 255:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						byte[] data = _rpack.Bytes;
						if (data.Length > 25 && data[0] == 229)
						{
							byte[] resultByte = new byte[25]
							{
								229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
								173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
								188, 230, 152, 175, 58
							};
							if (data.Take(25).SequenceEqual(resultByte))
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
			// Unlisted commands are treated as plain acknowledgements: num 0 flashes success for
			// one second and anything else flashes an error for two. A null payload does nothing.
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

		/// <summary>
		/// Checks that count bytes are available starting at index and rejects negative arguments.
		/// For a 3-byte array, index 1 with count 2 passes and count 3 fails. Index 3 with count 0
		/// passes because the range is empty.
		/// </summary>
		private static bool HasBytes(byte[] data, int index, int count)
		{
			return index >= 0 && count >= 0 && index <= data.Length && data.Length - index >= count;
		}
	}
}
