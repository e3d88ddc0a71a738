/*
 * Decodes replies from a battery management board over a serial link and writes the decoded values
 * into the shared BmsInstance state that the monitoring and settings views read. AnalyseData
 * switches on the reply's command byte. Most branches call GlobalMaster.RestoreStatus, read
 * big-endian fields from _rpack.Bytes with a running index, scale them, and store them in
 * MonitoringData, the configuration collections or version strings. Observable collections are
 * rebuilt on the UI thread through DispatcherHelper, while short-lived ShowSuccess and ShowErr
 * flags are raised and cleared from background tasks that sleep one or two seconds. Rejected
 * monitoring frames are logged when logging is enabled and counted in TaskManager.errIndex.
 */
using GalaSoft.MvvmLight;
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
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class TALREBEX_232_PND_V12 : RS232Protocal
	{
		/// <summary>
		/// Handles one received pack and returns nothing; every result is a side effect on
		/// BmsInstance, GlobalMaster, TaskManager or a Messenger message. In most of the
		/// configuration branches, a non-zero _rpack.num is shown as an error, yet the payload is
		/// still parsed when present. Branches that index MonitoringData, MalfunctionState and the
		/// related arrays use BmsInstance.SelectPack - 1, so SelectPack must be at least 1 and
		/// within those arrays, or an index exception is thrown.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			switch (_rpack.cmd)
			{
				// This branch does not test Bytes for null. A num of 0x9 shows an error notice on
				// the UI thread, and any other num pulses the success flag for one second.
				case 0x63:
					if (_rpack.num == 0x9) {
						GlobalMaster.RestoreStatus();
						DispatcherHelper.CheckBeginInvokeOnUI(() => {
							// The notice text is built from the "Toggle" and "Fault" resource keys
							// and titled with the "SoftwareSetting" string.
							Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error);
						});
					} else {
						GlobalMaster.RestoreStatus();
						// The flag is set, held for 1000 ms on a pool thread and then cleared. If
						// replies overlap, several such tasks run at once and each one clears the
						// flag when its own second ends.
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				//读取协议版本号
				case 0x00:
					// Shorter or null payloads are ignored completely, so OldProtocol keeps its
					// old value and RestoreStatus is not called.
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20) 
					{
						GlobalMaster.RestoreStatus();
						// The whole buffer, not only its first 20 bytes, is decoded as ASCII. All
						// NUL characters and spaces are then removed, so "V1.2\0\0 " becomes
						// "V1.2".
						BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
					}
					break;
				#region 读取BMS报告
				//读取BMS报告 - 系统
				case 0x90:
					if (_rpack.Bytes != null) 
					{
						// Only the first payload byte is used, and it is passed to InitPACKS. An
						// empty array throws here.
						BmsInstance.InitPACKS(_rpack.Bytes[0]);

						// The communication slot is taken from the connection view model's
						// SelectPack, not from BmsInstance.SelectPack. Zeroing it and setting
						// Analysed marks the system reply as handled for that selection.
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						break;
					}
					break;
				//读取BMS报告 - 模拟量
				case 0x42:
					if (_rpack.Bytes != null)
					{
						// Only packs[0] of the parsed result is used below. Its cell, temperature
						// and summary fields feed the selected pack's entry.
						PACKAnalog analogInfo = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

						if (analogInfo != null && analogInfo.packs[0] != null)
						{
							// This is a plausibility check. The sum of the cell voltages must lie
							// within 80%–120% of the reported pack voltage. For PackAllVoltage
							// 52000 the accepted sum range is 41600 to 62400, and a frame outside
							// that range is dropped and counted in errIndex.
							var cellVoltageSum = 0.0;
							// CurrentAdr is updated before the check, so a frame that is later
							// rejected still changes it.
							BmsInstance.CurrentAdr = _rpack.adr;
							foreach (var voltage in analogInfo.packs[0].SingleBatteryVoltages)
							{
								cellVoltageSum += voltage;
							}
							if (cellVoltageSum < analogInfo.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > analogInfo.packs[0].PackAllVoltage * 1.2)
							{
								if (true == BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
							else
							{
								// Raw integers are scaled here. Voltages are divided by 1000
								// (52340 → 52.34) and currents by 100 (-1250 → -12.5). SOH, SOC,
								// cycle count and capacities are stored unscaled.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogInfo.packs[0].PackAllVoltage / 1000.0;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogInfo.packs[0].PackCurrent / 100.0;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogInfo.packs[0].SOH;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogInfo.packs[0].SOC;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogInfo.packs[0].Cycles;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogInfo.packs[0].PackRemainingCapacity;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogInfo.packs[0].PackFullyCapacity;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogInfo.packs[0].IndependentVoltage / 1000.0;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogInfo.packs[0].IndependentCurrent / 100.0;

								#region (BMS菜单) 单体电压
								if (analogInfo.packs[0].BatteryNum > 0)
								{
									// SingleBatteries is rebuilt inside a UI-thread callback. The
									// callback may run after this method has returned, and it
									// reads the captured analogInfo at that time.
									DispatcherHelper.CheckBeginInvokeOnUI(() =>
									{
										// Alarm and balance flags normally arrive with command
										// 0x44, so the old rows are copied by position before
										// clearing to keep them across a refresh.
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
										{
											ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
											ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();

											foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
											{
												alarms.Add(item.Alarm);
												isBalanceds.Add(item.IsBalanced);
											}
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

											for (int i = 0; i < analogInfo.packs[0].BatteryNum; i++)
											{
												// The copied flags are reused only when the old row
												// count covered every new cell. For example, 16 old
												// rows and 16 cells keep their flags, but 15 old
												// rows and 16 cells reset all flags to 0 and false.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogInfo.packs[0].SingleBatteryVoltages[i], analogInfo.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analogInfo.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false));
											}
										}
										else
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
											for (int i = 0; i < analogInfo.packs[0].BatteryNum; i++)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogInfo.packs[0].SingleBatteryVoltages[i]));
											}
										}
									});
									// Max and Min run on the calling thread over the whole
									// SingleBatteryVoltages array. Each index is the 1-based
									// position of the first match, so voltages [3300, 3350, 3350]
									// give a maximum of 3350 at index 2.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogInfo.packs[0].SingleBatteryVoltages.Max();
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogInfo.packs[0].SingleBatteryVoltages.Min();
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogInfo.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogInfo.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
								}
								#endregion

								#region (BMS菜单) 温度
								if (analogInfo.packs[0].TemperatureNum > 0)
								{
									DispatcherHelper.CheckBeginInvokeOnUI(() =>
									{
										// Temperature alarms are reused position by position
										// whenever an old row exists at that index. This differs
										// from the cell rows, which need the full old count.
										if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
										{
											ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();

											foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
											{
												alarms.Add(item.Alarm);
											}
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

											for (int i = 0; i < analogInfo.packs[0].TemperatureNum; i++)
											{
												// The last two readings are labelled MOS and
												// environment, and the rest are numbered probes.
												// With TemperatureNum 6 this gives probes 1–4, then
												// MOS, then environment. With TemperatureNum 1 the
												// only reading is labelled environment.
												if (i < analogInfo.packs[0].TemperatureNum - 2)
												{
													// The raw value has 2730 subtracted, is multiplied
													// by 0.1 and is rounded to one decimal. For example,
													// 2985 becomes 25.5 and 2700 becomes -3.0.
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
												}
												else if (i == analogInfo.packs[0].TemperatureNum - 2)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
												}
												else if (i == analogInfo.packs[0].TemperatureNum - 1)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
												}
											}
										}
										else
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

											for (int i = 0; i < analogInfo.packs[0].TemperatureNum; i++)
											{
												if (i < analogInfo.packs[0].TemperatureNum - 2)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
												}
												else if (i == analogInfo.packs[0].TemperatureNum - 2)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
												}
												else if (i == analogInfo.packs[0].TemperatureNum - 1)
												{
													BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogInfo.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
												}
											}
										}
									});
								}

								#endregion

								// The selected pack's entry is published as the current data, and
								// status is restored only on this accepted path. The break leaves
								// the switch.
								BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
								GlobalMaster.RestoreStatus();
								break;
							}
						}
						else
						{
							// This path is reached only when packs[0] is null. The log text
							// reports a data-length fault.
							if (true == BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
							{
								LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					break;
				//读取BMS报告 - 告警状态
				case 0x44:
					if (_rpack.Bytes != null)
					{
						// The whole alarm decode is guarded. An exception, such as too few balance
						// flags for the cell count, is logged when enabled and counted in errIndex
						// instead of escaping.
						try
						{
							PACKAlarms alarmInfo = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

							if (alarmInfo != null && alarmInfo.packs[0] != null)
							{
								BmsInstance.VAlarm = alarmInfo.packs[0].PACKAllVoltage;
								// The two equalisation bytes are turned into one flag per cell.
								// That array is indexed by cell position below, so it must have at
								// least as many entries as there are cells.
								bool[] balanceArr = BalancedStatus2Array(new byte[] { alarmInfo.packs[0].EqualisationStates1, alarmInfo.packs[0].EqualisationStates2 });

								// Per-cell alarms are applied only when their count matches the
								// rows built by the last 0x42 reply. A 0x44 that arrives before
								// any 0x42 therefore leaves the cells untouched.
								if (alarmInfo.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmInfo.packs[0].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < alarmInfo.packs[0].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmInfo.packs[0].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceArr[i];
									}
								}

								// Temperature alarms follow the same rule: they are applied only
								// when their count equals the current number of temperature rows.
								if (alarmInfo.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmInfo.packs[0].TemperatureAlarms.Length)
								{
									for (int i = 0; i < alarmInfo.packs[0].TemperatureAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmInfo.packs[0].TemperatureAlarms[i];
									}
								}

								// Each status is a single bit. In InstructionsStates, 0x01 means
								// limit, 0x02 charge MOS, 0x04 discharge MOS, 0x20 ACin and 0x80
								// heater. For example, InstructionsStates 0x26 gives charge MOS
								// on, discharge MOS on and ACin, with limit and heater off.
								BmsInstance.PackStates.FullyCharge = (alarmInfo.packs[0].ProtectStates2 & 0x80) == 0x80;
								BmsInstance.PackStates.UpdateChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0x02) == 0x02);
								BmsInstance.PackStates.UpdateDisChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0x04) == 0x04);
								BmsInstance.PackStates.UpdateHeaterEnable((alarmInfo.packs[0].InstructionsStates & 0x80) == 0x80);
								BmsInstance.PackStates.ACin = (alarmInfo.packs[0].InstructionsStates & 0x20) == 0x20;
								BmsInstance.PackStates.Limit = (alarmInfo.packs[0].InstructionsStates & 0x01) == 0x01;
								// The direction comes from the sign of the current stored by the
								// last 0x42 reply. A current of zero leaves both flags false.
								BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
								BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

								// The sense is inverted for the LED alarm (0x20) and limit (0x10)
								// bits: a set bit means disabled. Bit 0x01 set means the beep
								// alarm is enabled. For example, ControlStates 0x21 gives LED
								// alarm off, limit enabled and beep on.
								BmsInstance.PackStates.UpdateLEDAlarmEnable((alarmInfo.packs[0].ControlStates & 0x20) != 0x20);
								BmsInstance.PackStates.UpdateLimitEnable((alarmInfo.packs[0].ControlStates & 0x10) != 0x10);
								BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmInfo.packs[0].ControlStates & 0x01) == 0x01);

								// The text for each category is stored in the selected pack's slot
								// first. Those slots are then mirrored into the Current*
								// properties.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmInfo.packs[0].ErrStates, alarmInfo.packs[0].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmInfo.packs[0].ProtectStates1, alarmInfo.packs[0].ProtectStates2, alarmInfo.packs[0].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmInfo.packs[0].AlarmStates1, alarmInfo.packs[0].AlarmStates2);

								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

								// This is a one-shot refresh. Only the first successful alarm
								// decode after DefaultStatus is set copies the inverted 0x08
								// control bit into the "0x99_0809" configuration entry, because
								// the flag is cleared straight after.
								if (DefaultStatus)
								{
									GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmInfo.packs[0].ControlStates & 0x8) == 0x8);//默认开启输入端均衡，这里是实时刷新开关状态
									DefaultStatus = false;
								}
								GlobalMaster.RestoreStatus();
							}
							else
							{
								if (true == BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析44命令失败,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
						}
						catch (Exception ex)
						{
							if (true == BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
							{
								LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}

					}
					break;
				//软件版本号
				case 0xC1:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// At least 20 bytes are required. A shorter payload makes GetString throw,
						// and nothing here catches it.
						string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = softwareVersion;
					}
					break;
				//软件及硬件版本号
				case 0xC6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// The last 10 bytes hold the hardware version and everything before them
						// holds the software version. For example, a 30-byte payload splits into
						// bytes 0–19 and bytes 20–29. At least 10 bytes are required.
						int versionLength = _rpack.Bytes.Length - 10;
						string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
						BmsInstance.PACESoftWareVersion = version;

						version = Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
						BmsInstance.HardwareVersion = version;
					}
					break;
				//BMS固定信息
				case 0xC2:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						// Half of InfoLen is taken as the character count. Characters 0–19 (0x13)
						// form the BMS text and any characters after them form the pack text.
						// InfoLen 80 gives 40 characters, split 20 and 20. With InfoLen 40 or
						// less, PACKInfo is left unchanged.
						var infoLength = _rpack.InfoLen / 2;

						var hasPackInfo = false;
						var packInfoLength = infoLength - 20;
						byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];

						var bmsInfo = string.Empty;
						var packInfo = string.Empty;
						for (int i = 0; i < infoLength; i++)
						{
							if (i <= 0x13)
							{
								// The whole buffer is decoded again for each character before one
								// character is taken. Substring throws when infoLength is greater
								// than the decoded length.
								var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								bmsInfo += character;
							}
							else
							{
								hasPackInfo = true;
								if (i - 20 < packInfoLength)
								{
									var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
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
				#endregion
				//读取存储记录
				#region 读取存储记录
				case 0xA1:
					if (_rpack.Bytes != null)
					{
						// Status is restored before the empty check, so the empty reply that ends
						// a record download also restores it.
						GlobalMaster.RestoreStatus();
						// An empty payload marks the end of the stored records, and reading stops.
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;
							break;
						}

						try
						{

							var bdata = new SinglePackData();
							bdata.PackNo = 1;
							int i = 0;
							// The six time bytes are the year offset from 2000, then month, day,
							// hour, minute and second. They are written without zero padding,
							// unlike the 0xB1 branch, which pads to two digits.
							bdata.DataTime += ((_rpack.Bytes[i++]) + 2000).ToString();
							bdata.DataTime += "-";
							bdata.DataTime += (_rpack.Bytes[i++]).ToString();
							bdata.DataTime += "-";
							bdata.DataTime += (_rpack.Bytes[i++]).ToString();
							bdata.DataTime += " ";
							bdata.DataTime += (_rpack.Bytes[i++]).ToString();
							bdata.DataTime += ":";
							bdata.DataTime += (_rpack.Bytes[i++]).ToString();
							bdata.DataTime += ":";
							bdata.DataTime += (_rpack.Bytes[i++]).ToString();
							// The 1-based row number comes from the rows already added. Those rows
							// are appended asynchronously on the UI thread.
							bdata.Index = BmsInstance.BoardData.Count() + 1;
							// The layout is a count byte followed by that many big-endian 16-bit
							// cell voltages. For example, bytes 0x0C 0xE4 give 3300.
							var cellCount = _rpack.Bytes[i++];
							for (int j = 0; j < cellCount; j++)
							{
								ushort voltage = (ushort)(((_rpack.Bytes[i++]) << 8) + (_rpack.Bytes[i++]));
								bdata.SingleBMSVoltages.Add(voltage);
							}

							var temperatureCount = _rpack.Bytes[i++];
							for (int j = 0; j < temperatureCount; j++)
							{
								// Temperatures use the same count-then-words layout and the same
								// offset as the live data. A raw value of 2980 gives 25.0.
								ushort rawTemperature = (ushort)(((_rpack.Bytes[i++]) << 8) + (_rpack.Bytes[i++]));
								var temperature = (rawTemperature - 2730) / 10.0;
								bdata.Temperatures.Add(temperature);
							}
							// The current is a signed 16-bit value divided by 100, so 0xFF 0x38 is
							// -200, giving -2.0. The total voltage is unsigned and divided by
							// 1000. Both capacities are multiplied by 10.
							bdata.Current = ((short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 100.0;
							bdata.TotalVoltage = ((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 1000.0;
							bdata.RemainingCapacity = ((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
							bdata.FullCapacity = ((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;

							// SOC is the remaining-to-full ratio times 100, rounded to a whole
							// number and clamped to the range 0–100.
							var soc = Math.Round(bdata.RemainingCapacity / bdata.FullCapacity * 100, 0);
							if (soc > 100)
							{
								soc = 100;
							}
							if (soc < 0)
							{
								soc = 0;
							}
							bdata.SOC = soc;

							// Five status bytes are always read. The instruction byte is read only
							// if the frame still has a byte left; otherwise 0 is used, so the
							// protection text is built without instruction bits.
							var protectStates1 = _rpack.Bytes[i++];
							var protectStates2 = _rpack.Bytes[i++];
							var faultStates = _rpack.Bytes[i++];
							var alarmStates1 = _rpack.Bytes[i++];
							var alarmStates2 = _rpack.Bytes[i++];
							byte instructionStates = 0x00;
							if (_rpack.Bytes.Count() >= i + 1)
								instructionStates = _rpack.Bytes[i++];

							// Max and Min throw on a record with zero cells. Like any read past
							// the end of the buffer, that exception is caught below and ends the
							// record reading.
							bdata.SingleMaxVoltage = bdata.SingleBMSVoltages.Max();
							bdata.SingleMinVoltage = bdata.SingleBMSVoltages.Min();
							bdata.SingleVoltageDiff = bdata.SingleMaxVoltage - bdata.SingleMinVoltage;

							// Records carry only one fault byte, so 0 is passed as the second.
							bdata.ErrMsg = GetFaultStr(faultStates, 0);
							bdata.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
							bdata.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

							// The grid columns are sized from the first record's cell and
							// temperature counts. The request is sent only while
							// isGenedSaveRecordsCloumn is false.
							if (!BmsInstance.isGenedSaveRecordsCloumn)
								Messenger.Default.Send(new DynamicBMSTEM(bdata.SingleBMSVoltages.Count(), bdata.Temperatures.Count()), "GenBoardColumn");

							// The record is added on the UI thread because BoardData is a bound
							// collection. The "ScrollLast1" message follows so the view can scroll
							// to the new row.
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								BmsInstance.BoardData.Add(bdata);
								Messenger.Default.Send(new object(), "ScrollLast1");
							});

						}
						catch (Exception)
						{
							// Any decoding exception stops the download without logging and
							// without changing errIndex.
							BmsInstance.IsReadBoardRecords = false;
						}
					}
					else
					{
						BootStrapper.Resolve<TaskManager>();
						// A null payload also ends the record download.
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					break;
				//同步时间
				case 0xB1:
					// Six bytes are read: the year offset from 2000, then month, day, hour, minute
					// and second. Each part except the year is zero-padded to two digits, so 5
					// becomes "05". The time is stored as text, and then the success flag is
					// pulsed.
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						string bmsTime = string.Empty;
						bmsTime += ((_rpack.Bytes[0]) + 2000).ToString();
						bmsTime += "-";
						bmsTime += (_rpack.Bytes[1]).ToString("D2");
						bmsTime += "-";
						bmsTime += (_rpack.Bytes[2]).ToString("D2");
						bmsTime += " ";
						bmsTime += (_rpack.Bytes[3]).ToString("D2");
						bmsTime += ":";
						bmsTime += (_rpack.Bytes[4]).ToString("D2");
						bmsTime += ":";
						bmsTime += (_rpack.Bytes[5]).ToString("D2");
						BmsInstance.BMSTime = bmsTime;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}

					break;
				#endregion
				#region 功能配置 10
				//读取功能配置 - 系统
				#region 读取功能配置 第1部分
				case 0xD0:
					// In this section, even-numbered write acknowledgements update the progress
					// text as "Writing (n/15)" and their read counterparts as "Reading (n/15)".
					// The step numbers do not follow the command order: 0xD4 is step 4 and 0xD6 is
					// step 3. A non-zero num clears ShowExecuting and shows the error flag for two
					// seconds, but the progress text is still updated.
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
						break;
					}
					break;
				case 0xD1:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

						var index = 0;

						// The layout is an enable byte, three big-endian words for warning,
						// protection and recovery, and a delay byte, 8 bytes in all. The words are
						// divided by 1000 and shown with three decimals (3650 → "3.650"). The
						// delay is multiplied by 100 (20 → "2000").
						BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[index++]) != 0x00;

						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

						BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));

						var recovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
						var delay = ((_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
						break;
					}
					break;
				case 0xD2:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
						break;
					}
					break;
				case 0xD3:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

						var index = 0;

						// This uses the same 8-byte layout and scaling as 0xD1, but fills the
						// second FormCfg1 entry.
						BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));

						var recovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

						var delay = (_rpack.Bytes[index++]);

						BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
						break;
					}
					break;
				case 0xD4:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
						break;
					}
					break;
				case 0xD5:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

						var index = 0;

						// This uses the same 8-byte layout as 0xD1 and fills the third FormCfg1
						// entry.
						BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));

						var recovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

						var delay = (_rpack.Bytes[index++]);

						BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
						break;
					}
					break;
				case 0xD6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
						break;
					}
					break;
				case 0xD7:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

						var index = 0;

						// This uses the same 8-byte layout as 0xD1 and fills the fourth FormCfg1
						// entry.
						BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));

						var recovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));

						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

						var delay = (_rpack.Bytes[index++]);

						BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
						break;
					}
					break;
				case 0xD8:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
						break;
					}
					break;
				case 0xD9:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

						var index = 0;

						// The layout is enable, warning word, protection word and delay byte, with
						// no recovery field. The words are stored unscaled, and the delay is
						// multiplied by 100.
						BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);

						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);

						var delay = _rpack.Bytes[index++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
						break;
					}
					break;
				case 0xDA:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
						break;
					}
					break;
				case 0xDB:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

						var index = 0;

						BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[index++]) != 0x00;

						// The values are read as signed 16-bit and stored as magnitudes, so 0xFF
						// 0x9C is -100 and is stored as 100. BmsCfgs[2] is filled here, while
						// BmsCfgs[1] comes from 0xAF.
						var warning = (Int16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));

						var protect = (Int16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
						var delay = _rpack.Bytes[index++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
						break;
					}
					break;
				case 0xDC:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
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
					break;
				case 0xDD:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

						var index = 0;

						// The layout is an enable byte followed by six words: high-temperature
						// warning, protection and recovery, first for charge and then for
						// discharge, 13 bytes in all. Each word is divided by 10, rounded to two
						// decimals and reduced by 273, so 3230 becomes "50.00".
						BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var chargeHighWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(chargeHighWarning / 10.0, 2)) - 273).ToString("F2"));

						var chargeHighProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(chargeHighProtect / 10.0, 2)) - 273).ToString("F2"));

						var chargeHighRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(chargeHighRecovery / 10.0, 2)) - 273).ToString("F2"));

						// The discharge entry has no enable byte of its own, so it takes the
						// charge entry's flag.
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
						var dischargeHighWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(dischargeHighWarning / 10.0, 2)) - 273).ToString("F2"));

						var dischargeHighProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(dischargeHighProtect / 10.0, 2)) - 273).ToString("F2"));

						var dischargeHighRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(dischargeHighRecovery / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				case 0xDE:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
						break;
					}
					break;
				case 0xDF:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

						var index = 0;

						// This uses the same 13-byte layout as 0xDD, for the low-temperature
						// limits. The charge values go to FormCfg2[1] and the discharge values to
						// FormCfg2[3]. For example, 2630 becomes "-10.00".
						BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var chargeLowWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(chargeLowWarning / 10.0, 2)) - 273).ToString("F2"));

						var chargeLowProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(chargeLowProtect / 10.0, 2)) - 273).ToString("F2"));

						var chargeLowRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(chargeLowRecovery / 10.0, 2)) - 273).ToString("F2"));

						// The discharge low-temperature entry shares the enable flag read for
						// charge.
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
						var dischargeLowWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(dischargeLowWarning / 10.0, 2)) - 273).ToString("F2"));

						var dischargeLowProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(dischargeLowProtect / 10.0, 2)) - 273).ToString("F2"));

						var dischargeLowRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(dischargeLowRecovery / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				case 0xE2:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
						break;
					}
					break;
				case 0xE3:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

						var index = 0;

						// The first field is a signed word stored as its magnitude. The delay byte
						// is multiplied by 25 instead of 100, so 8 becomes 200.
						var dischargeCurrentProtect2 = (Int16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));

						var dischargeCurrentDelay2 = _rpack.Bytes[index++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
						break;
					}
					break;
				case 0xE4:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
						break;
					}
					break;
				case 0xE5:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

						var index = 0;

						// The payload is a single byte, stored multiplied by 25.
						var shortCircuitDelay = _rpack.Bytes[index];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
						break;
					}
					break;
				case 0xA8:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
						break;
					}
					break;
				case 0xA0:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

						var index = 0;

						// The first word is divided by 1000, and the second word is stored as
						// read.
						var sleepVoltage = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
						var sleepDelay = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
						break;
					}
					break;
				case 0xB5:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
						break;
					}
					break;
				case 0xB6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

						var index = 0;

						// The balance voltage is divided by 1000, and the voltage-difference word
						// is stored unscaled.
						var balanceVoltage = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
						var balanceVoltageDiff = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
						break;
					}
					break;
				case 0xAE:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
						break;
					}
					break;
				case 0xAF:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

						var index = 0;

						// The layout is two words and a byte. Only the first word is divided by
						// 1000.
						var cutOffVoltage = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
						var cutOffCurrent = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);

						var lowWarning = (_rpack.Bytes[index++]);
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
						break;
					}
					break;
				case 0xE0:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
						break;
					}
					break;
				case 0xE1:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}

						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

						var index = 0;

						// This uses the same scaling as the other temperature entries: divide by
						// 10, round to two decimals and subtract 273. There are three words after
						// the enable byte.
						BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var warning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warning / 10.0, 2)) - 273).ToString("F2"));

						var protect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protect / 10.0, 2)) - 273).ToString("F2"));

						var recovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recovery / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				// This is the last write step. ShowExecuting is cleared at once and the progress
				// text is emptied to end the sequence.
				case 0xE6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;
						break;
					}
					break;
				case 0xE7:
					if (_rpack.Bytes != null)
					{
						// This is the last read step, so it also clears ShowExecuting and the
						// progress text. Its error task does not clear ShowExecuting a second
						// time.
						GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;

						var index = 0;

						// The high-temperature limits go to FormCfg2[6]. The low-temperature
						// limits that follow go to FormCfg2[5], which shares the same enable flag.
						BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[index++]) != 0x00;
						var highWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(highWarning / 10.0, 2)) - 273).ToString("F2"));

						var highProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(highProtect / 10.0, 2)) - 273).ToString("F2"));

						var highRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(highRecovery / 10.0, 2)) - 273).ToString("F2"));

						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						var lowWarning = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(lowWarning / 10.0, 2)) - 273).ToString("F2"));

						var lowProtect = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(lowProtect / 10.0, 2)) - 273).ToString("F2"));

						var lowRecovery = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(lowRecovery / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				#endregion
				#region 系统配置 第3部分
				// Here the system settings are assigned as property values rather than through
				// SetValue calls. num is not checked: any non-null payload pulses the success
				// flag.
				case 0xA6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// Three big-endian capacity words are each multiplied by 10, so 0x03 0xE8
						// (1000) is stored as 10000.
						var remainingCapacity = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
						var fullCapacity = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
						var designCapacity = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					break;
				case 0xED:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// A single word is stored unscaled as the first entry of SystemCfgs[3].
						var startUpCurrent = (UInt16)(((_rpack.Bytes[index++]) << 8) + (_rpack.Bytes[index++]));
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					break;
				case 0x92:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// One byte is stored unscaled as the first SOC threshold. Command 0x94
						// fills the second.
						var lowSocThreshold = (_rpack.Bytes[index++]);
						BmsInstance.SystemCfgs[8].Configs[0].SetValue = lowSocThreshold;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					break;
				case 0x94:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// One byte is stored unscaled as the second SOC threshold of
						// SystemCfgs[8].
						var highSocThreshold = (_rpack.Bytes[index++]);
						BmsInstance.SystemCfgs[8].Configs[1].SetValue = highSocThreshold;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					break;
				#endregion

				case 0xEB:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// Only a payload of exactly 3 bytes is read, as the CAN, RS485 and mode
						// values in that order. Any other length sets all three to -1.
						if (_rpack.Bytes.Length == 0x03)
						{
							BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
							BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
							BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
						}
						else
						{
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -1;
						}
						break;
					}
					break;
				case 0x60:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// The layout is a count byte and that many protocol serial bytes for CAN,
						// then the same for RS485. For example, 02 05 07 01 03 gives CAN [5, 7]
						// and RS485 [3]. Items are appended, and nothing in this branch clears the
						// lists first.
						var canNum = _rpack.Bytes[index++];
						BmsInstance.CANProtocolNumber = canNum;
						for (int i = 0; i < canNum; i++)
						{
							BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
						}

						var rs485Num = _rpack.Bytes[index++];
						BmsInstance.RS485ProtocolNumber = rs485Num;
						for (int i = 0; i < rs485Num; i++)
						{
							BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
						}
						break;
					}
					break;
				case 0x61:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						var protocolCount = _rpack.Bytes[index++];

						// The request bytes choose how the reply is read. PACKCOMMAND[0] = 0 means
						// ASCII names. PACKCOMMAND[1] = 1 selects the RS485 list, and any other
						// value selects the CAN list. PACKCOMMAND[2] must equal the reply's count,
						// or the reply is ignored.
						var isAscii = _rpack.PACKCOMMAND[0] == 0x00;
						if (protocolCount == _rpack.PACKCOMMAND[2])
						{
							var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
							for (int i = 0; i < protocolCount; i++)
							{
								// Each entry is a serial byte followed by a name ended by a NUL
								// byte or the end of the buffer.
								var protocolNumber = _rpack.Bytes[index++];

								string protocolStr = "";

								if (isAscii)
								{
									while (index < _rpack.Bytes.Length)
									{
										string ascii = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
										if (ascii == "\0") break;
										protocolStr += ascii;
									}
								}
								else
								{
									List<byte> byteList = new List<byte>();
									while (index < _rpack.Bytes.Length)
									{
										byte byteValue = _rpack.Bytes[index++];
										if (byteValue == 0) break;
										byteList.Add(byteValue);
									}
									// The encoding is chosen from the high nibble of the first
									// name byte. Bytes 0xE0–0xEF are decoded as UTF-8, and
									// anything else, including an empty name, is decoded as
									// GB2312.
									string hexString = BitConverter.ToString(byteList.ToArray()).Replace("-", "");
									if (hexString.StartsWith("E"))
									{
										protocolStr = Encoding.UTF8.GetString(byteList.ToArray());
									}
									else
									{
										Encoding gb2312 = Encoding.GetEncoding("GB2312");
										protocolStr = gb2312.GetString(byteList.ToArray());
									}
								}

								// The name goes to the first list item with a matching serial.
								// Serials not announced by an earlier 0x60 reply are skipped.
								var item = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
								if (item != null)
								{
									item.ProtocolName = protocolStr;
								}
							}
						}
					}
					break;
				case 0x62:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						var index = 0;

						// Exactly 2 bytes are expected: the CAN serial and then the RS485 serial.
						// Each serial is turned into its position in the lists filled by 0x60. If
						// a serial is not found, the previous selection is kept.
						if (_rpack.Bytes.Length == 0x02)
						{
							var canProtocol = _rpack.Bytes[index++];
							for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
							{
								if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
									break;
								}
							}

							var rs485Protocol = _rpack.Bytes[index++];
							for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
							{
								if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = i;
									break;
								}
							}

							// Mode is set to -2 on both paths of this branch.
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
					break;
				#endregion

				case 0xFF:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// Only a num of 0 with more than 25 bytes starting with 0xE5 is checked
						// further. Any other reply restores status and shows nothing.
						if (_rpack.num == 0)
						{

							if (_rpack.Bytes.Length > 25)
							{
								if (_rpack.Bytes[0] == 0xE5)
								{
									byte[] check = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };//复位寄存器的值是:
									// The first 25 bytes are compared with the fixed sequence. A
									// match pulses success for one second, and any difference
									// shows the error flag for two seconds.
									var comparisonArray = _rpack.Bytes.Take(25);
									var equal = comparisonArray.SequenceEqual(check);
									if (equal)
									{
										Task.Factory.StartNew(() =>
										{
											BmsInstance.ShowSuccess = true;
											Thread.Sleep(1000);
											BmsInstance.ShowSuccess = false;
										});
									}
									else
									{
										Task.Factory.StartNew(() =>
										{
											BmsInstance.ShowErr = true;
											Thread.Sleep(2000);
											BmsInstance.ShowErr = false;
										});
									}
								}
							}
						}
					}
					break;
				default:
					{
						// Replies to commands without their own case are judged only by num:
						// non-zero shows the error flag for two seconds and zero pulses success
						// for one second. A null payload does nothing, not even RestoreStatus.
						if (_rpack.Bytes != null)
						{
							if (_rpack.num != 0x00)
							{
								GlobalMaster.RestoreStatus();
								Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowErr = true;
									Thread.Sleep(2000);
									BmsInstance.ShowErr = false;
								});
							}
							else
							{
								GlobalMaster.RestoreStatus();
								Task.Factory.StartNew(() =>
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
							}
						}
					}
					break;
			}
		}
	}
}
