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
		public override void AnalyseData(RecivePack _rpack)
		{
			switch (_rpack.cmd)
			{
				case 0x63:
					// num 0x9 signals that the toggle failed. Any other num is treated as success.
					if (_rpack.num == 0x9) {
						GlobalMaster.RestoreStatus();
						// Notice is a UI element, so it is raised through the dispatcher.
						DispatcherHelper.CheckBeginInvokeOnUI(() => {
							Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error);
						});
					} else {
						GlobalMaster.RestoreStatus();
						// The success banner shows for 1 s on a background task, so the receive
						// path is not blocked.
						Task.Factory.StartNew(() => {
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				//读取协议版本号
				case 0x00:
					// At least 20 bytes are required, and the whole payload is read with NULs and
					// spaces stripped.
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20) 
					{
						GlobalMaster.RestoreStatus();
						BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
					}
					break;
				#region 读取BMS报告
				//读取BMS报告 - 系统
				case 0x90:
					if (_rpack.Bytes != null) 
					{
						// The first byte gives the pack count. The communication counter for the
						// selected pack is reset, and the task manager is told the system report
						// was analysed.
						BmsInstance.InitPACKS(_rpack.Bytes[0]);

						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						break;
					}
					break;
				//读取BMS报告 - 模拟量
				case 0x42:
					if (_rpack.Bytes != null)
					{
						PACKAnalog analogInfo = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

						if (analogInfo != null && analogInfo.packs[0] != null)
						{
							var sum = 0.0;
							BmsInstance.CurrentAdr = _rpack.adr;
							foreach (var d in analogInfo.packs[0].SingleBatteryVoltages)
							{
								sum += d;
							}
							// Reject the frame when the cell voltages do not add up to within ±20
							// % of the reported pack voltage. For example, a pack total of 52000
							// accepts a cell sum from 41600 to 62400. A rejected frame updates
							// nothing and only bumps errIndex.
							if (sum < analogInfo.packs[0].PackAllVoltage * 0.8 || sum > analogInfo.packs[0].PackAllVoltage * 1.2)
							{
								if (true == BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
							}
							else
							{
								// Pack voltage is reported in mV and current in 10 mA: 52100 →
								// 52.1 V, -1500 → -15.00 A.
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
									// The observable collections are rebuilt on the UI thread,
									// which is why max/min below read the parsed array rather than
									// SingleBatteries. Those scalars can therefore be set before
									// the UI list is rebuilt.
									DispatcherHelper.CheckBeginInvokeOnUI(() =>
									{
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
												// Alarm and balance flags from the previous list
												// carry over only when the old list had at least as
												// many cells as the new reply. Otherwise each cell
												// starts with no alarm and not balanced until the
												// next 0x44 reply fills them in. They are captured
												// before Clear because Clear would discard them.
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
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogInfo.packs[0].SingleBatteryVoltages.Max();
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogInfo.packs[0].SingleBatteryVoltages.Min();
									// IndexOf returns the first match, so when several cells share
									// the max or min voltage the lowest cell number is shown. The
									// +1 makes the index 1-based like the cell labels.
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
												// The first TemperatureNum-2 channels are cell
												// sensors, then MOS, then environment. The 0x44
												// alarm array is applied by the same positions.
												if (i < analogInfo.packs[0].TemperatureNum - 2)
												{
													// Raw temperature is in 0.1 K with a 2730 offset.
													// For example, 2980 gives (2980-2730)*0.1 = 25.0.
													// The last two channels are always labelled MOS and
													// environment, and the rest are numbered from 1.
													// With a single channel, it is labelled environment.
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

								// The bound current-pack data is set after the UI rebuild is
								// queued, so the list contents may update a moment later.
								BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
								GlobalMaster.RestoreStatus();
								break;
							}
						}
						else
						{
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
						try
						{
							PACKAlarms alarmInfo = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

							if (alarmInfo != null && alarmInfo.packs[0] != null)
							{
								BmsInstance.VAlarm = alarmInfo.packs[0].PACKAllVoltage;
								// The two equalisation status bytes are expanded to one flag per
								// cell, indexed in step with SingleBatteryAlarms.
								bool[] balanceArr = BalancedStatus2Array(new byte[] { alarmInfo.packs[0].EqualisationStates1, alarmInfo.packs[0].EqualisationStates2 });

								// Alarms are applied only when the counts match the lists built
								// from 0x42. A 0x44 reply that arrives before the cell list
								// exists, or after the cell count changed, leaves the per-cell
								// alarms untouched.
								if (alarmInfo.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmInfo.packs[0].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < alarmInfo.packs[0].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmInfo.packs[0].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceArr[i];
									}
								}

								if (alarmInfo.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmInfo.packs[0].TemperatureAlarms.Length)
								{
									for (int i = 0; i < alarmInfo.packs[0].TemperatureAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmInfo.packs[0].TemperatureAlarms[i];
									}
								}

								BmsInstance.PackStates.FullyCharge = (alarmInfo.packs[0].ProtectStates2 & 0x80) == 0x80;
								BmsInstance.PackStates.UpdateChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0x02) == 0x02);
								BmsInstance.PackStates.UpdateDisChargeMOSState((alarmInfo.packs[0].InstructionsStates & 0x04) == 0x04);
								BmsInstance.PackStates.UpdateHeaterEnable((alarmInfo.packs[0].InstructionsStates & 0x80) == 0x80);
								BmsInstance.PackStates.ACin = (alarmInfo.packs[0].InstructionsStates & 0x20) == 0x20;
								BmsInstance.PackStates.Limit = (alarmInfo.packs[0].InstructionsStates & 0x01) == 0x01;
								// Charge or discharge is inferred from the sign of the current
								// stored by the last accepted 0x42 reply, not from any bit in this
								// frame. A current of exactly 0 sets neither.
								BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
								BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

								// LED alarm and limit enable are active-low: a set bit means
								// disabled. The beep bit is active-high.
								BmsInstance.PackStates.UpdateLEDAlarmEnable((alarmInfo.packs[0].ControlStates & 0x20) != 0x20);
								BmsInstance.PackStates.UpdateLimitEnable((alarmInfo.packs[0].ControlStates & 0x10) != 0x10);
								BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmInfo.packs[0].ControlStates & 0x01) == 0x01);

								// The per-pack state strings are stored first, then mirrored into
								// the Current* properties the view binds to.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmInfo.packs[0].ErrStates, alarmInfo.packs[0].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmInfo.packs[0].ProtectStates1, alarmInfo.packs[0].ProtectStates2, alarmInfo.packs[0].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmInfo.packs[0].AlarmStates1, alarmInfo.packs[0].AlarmStates2);

								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

								// The input-side balance switch is synced from the board only
								// once, on the first 0x44 reply after DefaultStatus is set. Bit
								// 0x08 set means the switch is off.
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
						// The software version is a fixed 20-byte field, regardless of payload
						// length.
						string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = str;
					}
					break;
				//软件及硬件版本号
				case 0xC6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// The last 10 bytes are the hardware version, and everything before them
						// is the software version.
						int num = _rpack.Bytes.Length - 10;
						string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, num).Replace("\0", "").Replace(" ", "");
						BmsInstance.PACESoftWareVersion = str;

						str = Encoding.ASCII.GetString(_rpack.Bytes, num, 10).Replace("\0", "").Replace(" ", "");
						BmsInstance.HardwareVersion = str;
					}
					break;
				//BMS固定信息
				case 0xC2:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						// The byte count is taken as InfoLen/2. Characters 0..19 (0x13) form the
						// BMS info and the rest form the pack info. PACKInfo changes only when the
						// reply is longer than 20 characters, so a short reply leaves the previous
						// pack info in place.
						var length = _rpack.InfoLen / 2;

						byte[] bytes1 = new byte[20];
						var flag = false;
						var length1 = length - 20;
						byte[] bytes2 = new byte[Math.Max(length1, 0)];

						var str1 = string.Empty;
						var str2 = string.Empty;
						for (int i = 0; i < length; i++)
						{
							if (i <= 0x13)
							{
								var s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								str1 += s;
							}
							else
							{
								flag = true;
								if (i - 20 < length1)
								{
									var s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
									str2 += s;
								}
							}
						}
						str1 = str1.Replace("\0", "").Replace(" ", "");
						if (flag)
						{
							str2 = str2.Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = str2;
						}
						BmsInstance.BMSInfo = str1;
					}
					break;
				#endregion
				//读取存储记录
				#region 读取存储记录
				case 0xA1:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						if (_rpack.Bytes.Length == 0)
						{
							// An empty payload marks the end of the stored history, which stops
							// the record reading.
							BmsInstance.IsReadBoardRecords = false;
							break;
						}

						try
						{
							byte[] recv = _rpack.Bytes;

							var bdata = new SinglePackData();
							bdata.PackNo = 1;
							int i = 0;
							// The year byte is an offset from 2000, so 24 becomes 2024. Here the
							// fields are not zero-padded: 3 stays "3", unlike the clock reply
							// 0xB1.
							bdata.DataTime += ((recv[i++]) + 2000).ToString();
							bdata.DataTime += "-";
							bdata.DataTime += (recv[i++]).ToString();
							bdata.DataTime += "-";
							bdata.DataTime += (recv[i++]).ToString();
							bdata.DataTime += " ";
							bdata.DataTime += (recv[i++]).ToString();
							bdata.DataTime += ":";
							bdata.DataTime += (recv[i++]).ToString();
							bdata.DataTime += ":";
							bdata.DataTime += (recv[i++]).ToString();
							bdata.Index = BmsInstance.BoardData.Count() + 1;
							// A count byte precedes the cell voltages, and another count byte
							// precedes the temperatures. Each value is 16-bit big-endian (high
							// byte first).
							var num1 = recv[i++];
							for (int j = 0; j < num1; j++)
							{
								ushort temp = (ushort)(((recv[i++]) << 8) + (recv[i++]));
								var ss = (double)temp;
								bdata.SingleBMSVoltages.Add(ss);
							}

							var num2 = recv[i++];
							for (int j = 0; j < num2; j++)
							{
								ushort temp = (ushort)(((recv[i++]) << 8) + (recv[i++]));
								// Same 0.1 K encoding as the live data: 2980 → 25.0.
								var tt = (temp - 2730) / 10.0;
								bdata.Temperatures.Add(tt);
							}
							// Current is signed. For example, 0xFF38 → -200 → -2.00; the unsigned
							// capacities and voltage are not.
							bdata.Current = ((short)((recv[i++] << 8) + recv[i++])) / 100.0;
							bdata.TotalVoltage = ((recv[i++] << 8) + recv[i++]) / 1000.0;
							// Capacities come in units of 10, so a raw 1000 gives 10000.
							bdata.RemainingCapacity = ((recv[i++] << 8) + recv[i++]) * 10;
							bdata.FullCapacity = ((recv[i++] << 8) + recv[i++]) * 10;

							// SOC is remaining/full as a percentage, clamped to 0..100. For
							// example, 5000/10000 gives 50.
							var soctemp = Math.Round((double)bdata.RemainingCapacity / (double)bdata.FullCapacity * 100, 0);
							if (soctemp > 100)
							{
								soctemp = 100;
							}
							if (soctemp < 0)
							{
								soctemp = 0;
							}
							bdata.SOC = soctemp;

							// The five bytes after the capacities are status bytes passed to the
							// fault, protection and alarm text builders. The last one is optional
							// and treated as 0 when the record ends early.
							var adr = recv[i++];
							var alarm1 = recv[i++];
							var bms = recv[i++];
							var can = recv[i++];
							var chk = recv[i++];
							byte cmd = 0x00;
							if (recv.Count() >= i + 1)
								cmd = recv[i++];

							bdata.SingleMaxVoltage = bdata.SingleBMSVoltages.Max();
							bdata.SingleMinVoltage = bdata.SingleBMSVoltages.Min();
							bdata.SingleVoltageDiff = bdata.SingleMaxVoltage - bdata.SingleMinVoltage;

							bdata.ErrMsg = GetFaultStr(bms, 0);
							bdata.ProtectMsg = GetProtectStr(adr, alarm1, cmd);
							bdata.WarnningMsg = GetAlarmStr(can, chk);

							// Grid columns are generated from the cell and temperature counts of
							// the first record only, until isGenedSaveRecordsCloumn is set.
							if (!BmsInstance.isGenedSaveRecordsCloumn)
								Messenger.Default.Send(new DynamicBMSTEM(bdata.SingleBMSVoltages.Count(), bdata.Temperatures.Count()), "GenBoardColumn");

							// BoardData is bound to the view, so records are appended on the UI
							// thread. Index is taken from the count before this record is added.
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								BmsInstance.BoardData.Add(bdata);
								Messenger.Default.Send(new object(), "ScrollLast1");
							});

						}
						catch (Exception)
						{
							// Any parse failure, such as a record shorter than its counts say,
							// ends the record reading instead of retrying.
							BmsInstance.IsReadBoardRecords = false;
						}
					}
					else
					{
						BootStrapper.Resolve<TaskManager>();
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					break;
				//同步时间
				case 0xB1:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						byte[] recv = _rpack.Bytes;
						string b = string.Empty;
						b += ((recv[0]) + 2000).ToString();
						b += "-";
						// The clock fields are zero-padded to two digits, so 3 becomes "03".
						b += (recv[1]).ToString("D2");
						b += "-";
						b += (recv[2]).ToString("D2");
						b += " ";
						b += (recv[3]).ToString("D2");
						b += ":";
						b += (recv[4]).ToString("D2");
						b += ":";
						b += (recv[5]).ToString("D2");
						BmsInstance.BMSTime = b;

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
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// A nonzero num means the board refused the request. The error banner
						// shows for 2 s, but the status text below is still set.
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
						// Progress counts 15 steps. The even D0..DE codes are write
						// acknowledgements, and the odd codes that follow are read replies
						// carrying the values. The step numbers do not follow command-code order.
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg1[0].IsEnable = (b[index++]) != 0x00;

						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));

						// Thresholds arrive in mV and are shown in volts with three decimals: 3650
						// → "3.650".
						BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tempH / 1000.0, 3).ToString("F3"));

						BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tempL / 1000.0, 3).ToString("F3"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
						var temp3 = ((b[index++]));

						// The delay byte is in units of 100, so 5 becomes 500.
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp3 * 100).ToString());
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg1[1].IsEnable = (b[index++]) != 0x00;
						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));

						BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tempH / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tempL / 1000.0, 3).ToString("F3"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

						var temp3 = (b[index++]);

						BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp3 * 100).ToString());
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg1[2].IsEnable = (b[index++]) != 0x00;
						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));

						BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tempH / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(tempL / 1000.0, 3).ToString("F3"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));

						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

						var temp3 = (b[index++]);

						BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp3 * 100).ToString());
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg1[3].IsEnable = (b[index++]) != 0x00;
						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));

						BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tempH / 1000.0, 3).ToString("F3"));
						BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(tempL / 1000.0, 3).ToString("F3"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));

						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

						var temp3 = (b[index++]);

						BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp3 * 100).ToString());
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.BmsCfgs[0].IsEnable = (b[index++]) != 0x00;
						var V = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(V);

						var I = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(I);

						var delay = b[index++];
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.BmsCfgs[2].IsEnable = (b[index++]) != 0x00;

						var tempH = (Int16)(((b[index++]) << 8) + (b[index++]));
						// These values are signed 16-bit, but only the magnitude is stored, so the
						// sign is dropped.
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tempH));

						var tempL = (Int16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tempL));
						var time = b[index++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(time * 100);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg2[0].IsEnable = (b[index++]) != 0x00;
						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						// Temperature thresholds are in 0.1 K and are shown in °C with a 273
						// offset: 3230 → 50.00.
						BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temp1 / 10.0, 2)) - 273).ToString("F2"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(temp2 / 10.0, 2)) - 273).ToString("F2"));

						var temp3 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2)) - 273).ToString("F2"));

						// A single enable byte governs both this entry and the one at index 0. The
						// next three words belong to FormCfg2[2].
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
						var temp4 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(temp4 / 10.0, 2)) - 273).ToString("F2"));

						var temp5 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(temp5 / 10.0, 2)) - 273).ToString("F2"));

						var temp6 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2)) - 273).ToString("F2"));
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg2[1].IsEnable = (b[index++]) != 0x00;
						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(temp1 / 10.0, 2)) - 273).ToString("F2"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(temp2 / 10.0, 2)) - 273).ToString("F2"));

						var temp3 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2)) - 273).ToString("F2"));

						// As in 0xDD, one enable byte is shared by the two entries.
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
						var temp4 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(temp4 / 10.0, 2)) - 273).ToString("F2"));

						var temp5 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(temp5 / 10.0, 2)) - 273).ToString("F2"));

						var temp6 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2)) - 273).ToString("F2"));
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var tempH = (Int16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tempH));

						var time = b[index++];
						// This time byte uses a scale of 25, not 100: 4 → 100.
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(time * 25);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						// Only the first byte is read here, and index is not advanced.
						var time = b[index];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(time * 25);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						// The first word is divided by 1000, while the second is stored unscaled.
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(tempH / 1000.0);
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(tempL);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(tempH / 1000.0);
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(tempL);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var tempH = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[1].Configs[0].SetValue(tempH / 1000.0);
						var tempL = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(tempL);

						var time = (b[index++]);
						// This time byte is stored raw, with no ×100 or ×25 scaling.
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(time);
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg2[4].IsEnable = (b[index++]) != 0x00;
						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(temp1 / 10.0, 2)) - 273).ToString("F2"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(temp2 / 10.0, 2)) - 273).ToString("F2"));

						var temp3 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				case 0xE6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// This is the last write step, so the executing indicator is cleared even
						// on success.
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
						// The final step clears the progress text instead of showing "(15/15)".
						BmsInstance.ReadStatu = string.Empty;
						break;
					}
					break;
				case 0xE7:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0x00)
						{
							Task.Factory.StartNew(() =>
							{
								// The executing flag was already cleared above, so the error task
								// only toggles ShowErr.
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = string.Empty;

						byte[] b = _rpack.Bytes;
						var index = 0;

						BmsInstance.FormCfg2[6].IsEnable = (b[index++]) != 0x00;
						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(temp1 / 10.0, 2)) - 273).ToString("F2"));

						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(temp2 / 10.0, 2)) - 273).ToString("F2"));

						var temp3 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(temp3 / 10.0, 2)) - 273).ToString("F2"));

						// As in 0xDD, one enable byte is shared, here by entries 6 and 5.
						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						var temp4 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(temp4 / 10.0, 2)) - 273).ToString("F2"));

						var temp5 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(temp5 / 10.0, 2)) - 273).ToString("F2"));

						var temp6 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(temp6 / 10.0, 2)) - 273).ToString("F2"));
						break;
					}
					break;
				#endregion
				#region 系统配置 第3部分
				case 0xA6:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						byte[] b = _rpack.Bytes;
						var index = 0;

						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						// Each value arrives in units of 10: 150 → 1500.
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp1 * 10;
						var temp2 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp2 * 10;
						var temp3 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp3 * 10;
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var temp1 = (UInt16)(((b[index++]) << 8) + (b[index++]));
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp1;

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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var temp1 = (b[index++]);
						BmsInstance.SystemCfgs[8].Configs[0].SetValue = temp1;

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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var temp1 = (b[index++]);
						BmsInstance.SystemCfgs[8].Configs[1].SetValue = temp1;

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

						byte[] b = _rpack.Bytes;
						var index = 0;

						// Exactly three bytes are expected. Any other length sets all three to -1,
						// which marks them unknown.
						if (b.Length == 0x03)
						{
							BmsInstance.ProtocolSetting.CanProtocol = b[index++];
							BmsInstance.ProtocolSetting.RS485Protocol = b[index++];
							BmsInstance.ProtocolSetting.Mode = b[index++];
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						var canNum = b[index++];
						BmsInstance.CANProtocolNumber = canNum;
						for (int i = 0; i < canNum; i++)
						{
							// Items are appended, not replaced. Each listed serial becomes a
							// ProtocolItem whose name is filled in by a later 0x61 reply.
							BmsInstance.CANProtocolList.Add(new ProtocolItem(b[index++]));
						}

						var rs485Num = b[index++];
						BmsInstance.RS485ProtocolNumber = rs485Num;
						for (int i = 0; i < rs485Num; i++)
						{
							BmsInstance.RS485ProtocolList.Add(new ProtocolItem(b[index++]));
						}
						break;
					}
					break;
				case 0x61:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();

						byte[] b = _rpack.Bytes;
						var index = 0;

						var num = b[index++];

						// The request bytes decide how to read the reply. [0] == 0 means plain
						// ASCII names, [1] == 1 selects the RS485 list and anything else the CAN
						// list, and [2] is the expected entry count. A count mismatch ignores the
						// whole reply.
						var isAscii = _rpack.PACKCOMMAND[0] == 0x00;
						if (num == _rpack.PACKCOMMAND[2])
						{
							var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
							for (int i = 0; i < num; i++)
							{
								var protocolNumber = b[index++];

								string protocolStr = "";

								if (isAscii)
								{
									// Each name runs until a NUL byte or the end of the payload.
									// The NUL is consumed, so the next entry starts right after
									// it.
									while (index < b.Length)
									{
										string ascii = Encoding.ASCII.GetString(b, index++, 1);
										if (ascii == "\0") break;
										protocolStr += ascii;
									}
								}
								else
								{
									List<byte> byteList = new List<byte>();
									while (index < b.Length)
									{
										byte byteValue = b[index++];
										if (byteValue == 0) break;
										byteList.Add(byteValue);
									}
									string hexString = BitConverter.ToString(byteList.ToArray()).Replace("-", "");
									// A first byte whose high nibble is E (a UTF-8 three-byte lead
									// byte) is decoded as UTF-8. Everything else is decoded as
									// GB2312, which Encoding.GetEncoding provides on .NET
									// Framework.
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

								// Names are matched to existing entries by serial number. A serial
								// not present in the list is skipped.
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

						byte[] b = _rpack.Bytes;
						var index = 0;

						if (b.Length == 0x02)
						{
							var canProtocol = b[index++];
							for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
							{
								if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
								{
									// The setting stores the position in the list, not the serial
									// number. A serial not found leaves the previous value in
									// place.
									BmsInstance.ProtocolSetting.CanProtocol = i;
									break;
								}
							}

							var rs485Protocol = b[index++];
							for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
							{
								if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = i;
									break;
								}
							}

							// Mode -2 is written on both paths of this reply, distinguishing it
							// from the three-byte 0xEB reply.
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
						if (_rpack.num == 0)
						{
							byte[] b = _rpack.Bytes;

							// Feedback is given only when the reply starts with 0xE5 and is longer
							// than 25 bytes. Any other reply, or a nonzero num, shows nothing.
							if (b.Length > 25)
							{
								if (b[0] == 0xE5)
								{
									byte[] check = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };//复位寄存器的值是:
									// Only the first 25 bytes are compared with the fixed prefix,
									// so the register value that follows may vary.
									var comparisonArray = b.Take(25);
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
				// For any other code, num 0 counts as success (1 s banner) and a nonzero num as
				// failure (2 s banner). A null payload gives no feedback.
				default:
					{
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
