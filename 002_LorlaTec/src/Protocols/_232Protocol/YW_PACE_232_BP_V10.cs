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
		/// Dispatches one parsed reply by its command code and updates the shared BmsInstance
		/// state. Almost every branch first calls GlobalMaster.RestoreStatus(), so any reply with a
		/// body clears the pending state. Branches whose body is null do nothing, so a reply with
		/// no body leaves that state in place.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			PACKAlarms pACKAlarms = null;
			switch (_rpack.cmd)
			{
			// num equal to 9 shows a fault notice on the UI thread. Any other value shows the
			// 1-second success banner.
			case 99:
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
					DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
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
				break;
			case 0:
				// The protocol string is accepted only from bodies of at least 20 bytes. Zero
				// bytes and spaces are stripped.
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
				}
				break;
			case 144:
				if (_rpack.Bytes != null)
				{
					// The first body byte sets up the pack list. The communication counter for the
					// selected pack is then reset and the task manager is marked as analysed.
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
				}
				break;
			case 66:
				if (_rpack.Bytes != null)
				{
					// The parse is accepted only when the cells add up to roughly the reported
					// pack voltage. The sum must fall within 80% to 120% of PackAllVoltage. For
					// example, a PackAllVoltage of 52000 accepts a cell sum from 41600 to 62400.
					// Anything outside that range is logged, counted in errIndex and dropped, so
					// no field of the pack is half updated.
					PACKAnalog pACKAnalog2 = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (pACKAnalog2 != null && pACKAnalog2.packs[0] != null)
					{
						double num = 0.0;
						BmsInstance.CurrentAdr = _rpack.adr;
						double[] singleBatteryVoltages = pACKAnalog2.packs[0].SingleBatteryVoltages;
						double[] array = singleBatteryVoltages;
						foreach (double num2 in array)
						{
							num += num2;
						}
						if (!(num < (double)pACKAnalog2.packs[0].PackAllVoltage * 0.8) && !(num > (double)pACKAnalog2.packs[0].PackAllVoltage * 1.2))
						{
							// Scaling: a raw voltage of 52000 becomes 52.000 and a raw current of
							// -150 becomes -1.50. The sign of SelectCurrent is later read in case
							// 68 as the charge or discharge direction.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)pACKAnalog2.packs[0].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)pACKAnalog2.packs[0].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog2.packs[0].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog2.packs[0].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog2.packs[0].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog2.packs[0].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog2.packs[0].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)pACKAnalog2.packs[0].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)pACKAnalog2.packs[0].IndependentCurrent / 100.0;
							if (pACKAnalog2.packs[0].BatteryNum > 0)
							{
								// The cell list is an ObservableCollection bound to the UI, so it
								// is rebuilt on the dispatcher thread. The min and max values
								// below are computed from the parsed array instead, so they do not
								// wait for this rebuild.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// The per-cell Alarm and IsBalanced values set by case 68
									// would be lost on Clear(). They are saved first and copied
									// back by index. This only happens when the old list has at
									// least as many entries as the new cell count; otherwise every
									// cell starts with NoAlarm and not balanced.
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
										for (int i = 0; i < pACKAnalog2.packs[0].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog2.packs[0].SingleBatteryVoltages[i], pACKAnalog2.packs[0].BatteryNum <= observableCollection.Count ? observableCollection[i] : PACKData.AlarmEnum.NoAlarm, pACKAnalog2.packs[0].BatteryNum <= observableCollection2.Count && observableCollection2[i], false));
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int j = 0; j < pACKAnalog2.packs[0].BatteryNum; j++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, pACKAnalog2.packs[0].SingleBatteryVoltages[j]));
										}
									}
								});
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog2.packs[0].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog2.packs[0].SingleBatteryVoltages.Min();
								// Array.IndexOf returns the first match, so when several cells
								// share the extreme voltage the lowest one is reported. The index
								// is 1-based to match the cell numbers shown.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog2.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog2.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							if (pACKAnalog2.packs[0].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// Like the cell list, the temperature alarms from case 68 are
									// kept by position across the rebuild. Positions beyond the
									// old count get NoAlarm.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> observableCollection3 = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											observableCollection3.Add(temperature.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										// The last two temperature channels are always labelled as
										// the MOS sensor and the ambient sensor, in that order.
										// All channels before them are numbered cell sensors. A
										// raw value of 2980 gives (2980 - 2730) * 0.1 = 25.0
										// degrees, rounded to one decimal place.
										for (int k = 0; k < pACKAnalog2.packs[0].TemperatureNum; k++)
										{
											if (k < pACKAnalog2.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((k < observableCollection3.Count()) ? observableCollection3[k] : PACKData.AlarmEnum.NoAlarm)));
											}
											else if (k == pACKAnalog2.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((k < observableCollection3.Count()) ? observableCollection3[k] : PACKData.AlarmEnum.NoAlarm)));
											}
											else if (k == pACKAnalog2.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((k < observableCollection3.Count()) ? observableCollection3[k] : PACKData.AlarmEnum.NoAlarm)));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int l = 0; l < pACKAnalog2.packs[0].TemperatureNum; l++)
										{
											if (l < pACKAnalog2.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (l + 1), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
											else if (l == pACKAnalog2.packs[0].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
											else if (l == pACKAnalog2.packs[0].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)pACKAnalog2.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
											}
										}
									}
								});
							}
							// CurrentMonitoringData is only repointed after a reply has passed the
							// voltage check. A rejected reply therefore leaves the previous data
							// on display.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
						}
						else
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析42命令失败，总电压:" + pACKAnalog2.packs[0].PackAllVoltage.ToString() + "单体电压:" + num.ToString() + ",丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
					}
					else
					{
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
						pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (pACKAlarms != null && pACKAlarms.packs[0] != null)
						{
							BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
							// The two balancing status bytes are expanded into one flag per cell
							// and indexed by cell position.
							bool[] array2 = BalancedStatus2Array(new byte[2]
							{
								pACKAlarms.packs[0].EqualisationStates1,
								pACKAlarms.packs[0].EqualisationStates2
							});
							// Alarms are copied only when the counts match exactly. This avoids
							// writing into a list built from a different cell count. It also means
							// alarms are skipped until a case 66 reply has built the lists.
							if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int m = 0; m < pACKAlarms.packs[0].SingleBatteryAlarms.Length; m++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[m].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[m];
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[m].IsBalanced = array2[m];
								}
							}
							if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int n = 0; n < pACKAlarms.packs[0].TemperatureAlarms.Length; n++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[n].Alarm = pACKAlarms.packs[0].TemperatureAlarms[n];
								}
							}
							// Each flag comes from a single status bit. Note that the LED alarm
							// and limit settings read as enabled when their bit is clear, the
							// reverse of the others.
							BmsInstance.PackStates.FullyCharge = ((pACKAlarms.packs[0].ProtectStates2 & 0x80) == 128);
							BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0x80) == 128);
							BmsInstance.PackStates.ACin = ((pACKAlarms.packs[0].InstructionsStates & 0x20) == 32);
							BmsInstance.PackStates.Limit = ((pACKAlarms.packs[0].InstructionsStates & 1) == 1);
							BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ErrStates2 & 0x40) == 64);
							// The direction of charge or discharge comes from the current last
							// stored by case 66, not from this reply.
							BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
							BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
							BmsInstance.PackStates.UpdateLEDAlarmEnable((pACKAlarms.packs[0].ControlStates & 0x20) != 32);
							BmsInstance.PackStates.UpdateLimitEnable((pACKAlarms.packs[0].ControlStates & 0x10) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 1) == 1);
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates);
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// DefaultStatus makes the control-state bit seed the 0x99_0809 setting
							// only once, on the first alarm reply that parses. Later replies do
							// not overwrite what the user changed.
							if (DefaultStatus)
							{
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((pACKAlarms.packs[0].ControlStates & 8) != 8);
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
					// The version is read from the first 20 bytes, and padding zero bytes and
					// spaces are removed.
					string sWversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = sWversion;
				}
				break;
			case 198:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The last 10 bytes hold the hardware version and everything before them is
					// the software version. For example, a 30-byte body splits into 20 bytes for
					// software and 10 for hardware.
					int num3 = _rpack.Bytes.Length - 10;
					string paceSoftWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, num3).Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
					string hardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, num3, 10).Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
				}
				break;
			case 194:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Half of InfoLen is used as the character count. The first 20 characters are
					// the BMS info and any characters after them are the pack info. PACKInfo is
					// only replaced when the reply is longer than 20 characters; otherwise it
					// keeps its old value.
					int num4 = _rpack.InfoLen / 2;
					bool flag = false;
					int num5 = num4 - 20;
					byte[] array4 = new byte[Math.Max(num5, 0)];
					string text = string.Empty;
					string text2 = string.Empty;
					for (int num6 = 0; num6 < num4; num6++)
					{
						if (num6 <= 19)
						{
							string text3 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(num6, 1);
							text += text3;
						}
						else
						{
							flag = true;
							if (num6 - 20 < num5)
							{
								string text4 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(num6, 1);
								text2 += text4;
							}
						}
					}
					text = text.Replace("\0", "").Replace(" ", "");
					if (flag)
					{
						text2 = text2.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = text2;
					}
					BmsInstance.BMSInfo = text;
				}
				break;
			case 161:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// An empty body ends the stored-record read, and so does any exception during
					// parsing. Both clear IsReadBoardRecords.
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					try
					{
						byte[] bytes = _rpack.Bytes;
						SinglePackData singlePackData = new SinglePackData();
						singlePackData.PackNo = 1;
						int num7 = 0;
						string text5 = string.Empty;
						// The record time is six bytes. The year is stored as an offset from 2000,
						// so a first byte of 24 becomes 2024. Unlike case 177, the remaining
						// fields are not zero padded.
						text5 += (bytes[num7++] + 2000);
						text5 += "-";
						text5 += bytes[num7++];
						text5 += "-";
						text5 += bytes[num7++];
						text5 += " ";
						text5 += bytes[num7++];
						text5 += ":";
						text5 += bytes[num7++];
						text5 += ":";
						text5 += bytes[num7++];
						singlePackData.DataTime = text5;
						// Index numbers records in arrival order, based on how many rows are
						// already in BoardData.
						singlePackData.Index = BmsInstance.BoardData.Count() + 1;
						int num8 = bytes[num7++];
						for (int num9 = 0; num9 < num8; num9++)
						{
							// Each cell voltage is a 16-bit big-endian value. The count byte in
							// front of them decides how many values are read.
							singlePackData.SingleBMSVoltages.Add((ushort)((bytes[num7++] << 8) + bytes[num7++]));
						}
						int num10 = bytes[num7++];
						for (int num11 = 0; num11 < num10; num11++)
						{
							// Temperatures use the same offset as live data: a raw value of 2980
							// gives (2980 - 2730) / 10 = 25.0.
							double item = (double)((ushort)((bytes[num7++] << 8) + bytes[num7++]) - 2730) / 10.0;
							singlePackData.Temperatures.Add(item);
						}
						// Current is signed: a raw 0xFF9C reads as -100, which becomes -1.00.
						// Capacities are stored in tens, so a raw value of 5000 becomes 50000.
						singlePackData.Current = (double)(short)((bytes[num7++] << 8) + bytes[num7++]) / 100.0;
						singlePackData.TotalVoltage = (double)(ushort)((bytes[num7++] << 8) + bytes[num7++]) / 1000.0;
						singlePackData.RemainingCapacity = (ushort)((bytes[num7++] << 8) + bytes[num7++]) * 10;
						singlePackData.FullCapacity = (ushort)((bytes[num7++] << 8) + bytes[num7++]) * 10;
						// SOC is derived rather than read: 2500 over 5000 gives 50. The result is
						// clamped to the range 0 to 100.
						double num12 = Math.Round((double)singlePackData.RemainingCapacity / (double)singlePackData.FullCapacity * 100.0);
						if (num12 > 100.0)
						{
							num12 = 100.0;
						}
						if (num12 < 0.0)
						{
							num12 = 0.0;
						}
						singlePackData.SOC = num12;
						byte b = bytes[num7++];
						byte b2 = bytes[num7++];
						byte b3 = bytes[num7++];
						byte b4 = bytes[num7++];
						byte b5 = bytes[num7++];
						byte cmd = 0;
						// The byte read into cmd is taken only when at least four bytes remain, so
						// shorter records use 0 for it. The cycle count and the fault byte are
						// read after it either way.
						if (bytes.Count() >= num7 + 4)
						{
							cmd = bytes[num7++];
						}
						singlePackData.Cycles = (bytes[num7++] << 8) + bytes[num7++];
						byte b6 = bytes[num7++];
						singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
						singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
						singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
						singlePackData.ErrMsg = GetFaultStr(b3, 0, b6);
						singlePackData.ProtectMsg = GetProtectStr(b, b2, cmd);
						singlePackData.WarnningMsg = GetAlarmStr(b4, b5);
						// The grid columns are generated from the first record's cell and
						// temperature counts until isGenedSaveRecordsCloumn is set elsewhere.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
						}
						// BoardData is UI bound, so rows are appended on the dispatcher thread,
						// followed by a request to scroll to the end.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							BmsInstance.BoardData.Add(singlePackData);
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
			case 177:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes2 = _rpack.Bytes;
					string text6 = string.Empty;
					// The year is again an offset from 2000. The other fields are padded to two
					// digits, so 5 becomes 05.
					text6 += (bytes2[0] + 2000);
					text6 += "-";
					text6 += bytes2[1].ToString("D2");
					text6 += "-";
					text6 += bytes2[2].ToString("D2");
					text6 += " ";
					text6 += bytes2[3].ToString("D2");
					text6 += ":";
					text6 += bytes2[4].ToString("D2");
					text6 += ":";
					text6 += bytes2[5].ToString("D2");
					BmsInstance.BMSTime = text6;
					_ = Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						System.Threading.Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 208:
				{
					if (_rpack.Bytes == null)
					{
						break;
					}
					GlobalMaster.RestoreStatus();
					// A non-zero num marks a failed step. The error banner shows for 2 seconds and
					// the execution indicator is cleared. ReadStatu still advances to the step
					// text shown below.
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
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
					break;
				}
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
				// The (n/15) step numbers are not in command-code order. Each read or write reply
				// labels its own position in the 15-step sequence.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
				byte[] bytes9 = _rpack.Bytes;
				int num32 = 0;
				// Layout: one enable byte, then three big-endian 16-bit values for warning,
				// protect and recovery, then one delay byte. For example, 3650 becomes "3.650",
				// and a delay byte of 5 becomes "500".
				BmsInstance.FormCfg1[0].IsEnable = bytes9[num32++] > 0;
				ushort num33 = (ushort)((bytes9[num32++] << 8) + bytes9[num32++]);
				BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)num33 / 1000.0, 3).ToString("F3"));
				ushort num34 = (ushort)((bytes9[num32++] << 8) + bytes9[num32++]);
				BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)num34 / 1000.0, 3).ToString("F3"));
				ushort num35 = (ushort)((bytes9[num32++] << 8) + bytes9[num32++]);
				BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)num35 / 1000.0, 3).ToString("F3"));
				byte b7 = bytes9[num32++];
				BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)b7 * 100).ToString());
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
				byte[] bytes10 = _rpack.Bytes;
				int num36 = 0;
				BmsInstance.FormCfg1[1].IsEnable = bytes10[num36++] > 0;
				ushort num37 = (ushort)((bytes10[num36++] << 8) + bytes10[num36++]);
				BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)num37 / 1000.0, 3).ToString("F3"));
				ushort num38 = (ushort)((bytes10[num36++] << 8) + bytes10[num36++]);
				BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)num38 / 1000.0, 3).ToString("F3"));
				ushort num39 = (ushort)((bytes10[num36++] << 8) + bytes10[num36++]);
				BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)num39 / 1000.0, 3).ToString("F3"));
				byte b8 = bytes10[num36++];
				BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)b8 * 100).ToString());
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
				byte[] bytes11 = _rpack.Bytes;
				int num40 = 0;
				BmsInstance.FormCfg1[2].IsEnable = bytes11[num40++] > 0;
				ushort num41 = (ushort)((bytes11[num40++] << 8) + bytes11[num40++]);
				BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)num41 / 1000.0, 3).ToString("F3"));
				ushort num42 = (ushort)((bytes11[num40++] << 8) + bytes11[num40++]);
				BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)num42 / 1000.0, 3).ToString("F3"));
				ushort num43 = (ushort)((bytes11[num40++] << 8) + bytes11[num40++]);
				BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)num43 / 1000.0, 3).ToString("F3"));
				byte b9 = bytes11[num40++];
				BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)b9 * 100).ToString());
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
				byte[] bytes12 = _rpack.Bytes;
				int num44 = 0;
				BmsInstance.FormCfg1[3].IsEnable = bytes12[num44++] > 0;
				ushort num45 = (ushort)((bytes12[num44++] << 8) + bytes12[num44++]);
				BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)num45 / 1000.0, 3).ToString("F3"));
				ushort num46 = (ushort)((bytes12[num44++] << 8) + bytes12[num44++]);
				BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)num46 / 1000.0, 3).ToString("F3"));
				ushort num47 = (ushort)((bytes12[num44++] << 8) + bytes12[num44++]);
				BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)num47 / 1000.0, 3).ToString("F3"));
				byte b10 = bytes12[num44++];
				BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)b10 * 100).ToString());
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
				byte[] bytes13 = _rpack.Bytes;
				int num48 = 0;
				BmsInstance.BmsCfgs[0].IsEnable = bytes13[num48++] > 0;
				ushort value = (ushort)((bytes13[num48++] << 8) + bytes13[num48++]);
				BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
				ushort value2 = (ushort)((bytes13[num48++] << 8) + bytes13[num48++]);
				BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
				byte b11 = bytes13[num48++];
				BmsInstance.BmsCfgs[0].Configs[2].SetValue((int)b11 * 100);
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
				byte[] bytes14 = _rpack.Bytes;
				int num49 = 0;
				BmsInstance.BmsCfgs[2].IsEnable = bytes14[num49++] > 0;
				// These values are parsed as signed 16-bit numbers and only their magnitude is
				// kept. For example, a raw 0xFF38 (-200) is stored as 200.
				short value3 = (short)((bytes14[num49++] << 8) + bytes14[num49++]);
				BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value3));
				short value4 = (short)((bytes14[num49++] << 8) + bytes14[num49++]);
				BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value4));
				byte b12 = bytes14[num49++];
				BmsInstance.BmsCfgs[2].Configs[2].SetValue((int)b12 * 100);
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
				byte[] bytes18 = _rpack.Bytes;
				int num62 = 0;
				BmsInstance.FormCfg2[0].IsEnable = bytes18[num62++] > 0;
				ushort num63 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				// Temperature thresholds are in tenths of a kelvin, offset by 273. For example,
				// 3231 becomes 323.1 - 273 = "50.10".
				BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)num63 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num64 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)num64 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num65 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)num65 / 10.0, 2) - 273.0).ToString("F2"));
				// One reply carries two threshold groups. The second group has no enable byte of
				// its own and shares the first group's enable flag.
				BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
				ushort num66 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)num66 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num67 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)num67 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num68 = (ushort)((bytes18[num62++] << 8) + bytes18[num62++]);
				BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)num68 / 10.0, 2) - 273.0).ToString("F2"));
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
				byte[] bytes19 = _rpack.Bytes;
				int num69 = 0;
				BmsInstance.FormCfg2[1].IsEnable = bytes19[num69++] > 0;
				ushort num70 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)num70 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num71 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)num71 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num72 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)num72 / 10.0, 2) - 273.0).ToString("F2"));
				// As in case 221, the second group takes its enable flag from the first group.
				BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
				ushort num73 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)num73 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num74 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)num74 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num75 = (ushort)((bytes19[num69++] << 8) + bytes19[num69++]);
				BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)num75 / 10.0, 2) - 273.0).ToString("F2"));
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
				byte[] bytes15 = _rpack.Bytes;
				int num50 = 0;
				short value5 = (short)((bytes15[num50++] << 8) + bytes15[num50++]);
				BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value5));
				byte b13 = bytes15[num50++];
				// This delay byte is scaled by 25 rather than 100, so a byte of 4 gives 100.
				BmsInstance.BmsCfgs[2].Configs[4].SetValue((int)b13 * 25);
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
				byte[] bytes17 = _rpack.Bytes;
				int num61 = 0;
				byte value7 = bytes17[num61];
				// Only the first byte is used, scaled by 25.
				BmsInstance.BmsCfgs[2].Configs[5].SetValue((int)value7 * 25);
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
				byte[] bytes7 = _rpack.Bytes;
				int num28 = 0;
				ushort num29 = (ushort)((bytes7[num28++] << 8) + bytes7[num28++]);
				BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)num29 / 1000.0);
				ushort value8 = (ushort)((bytes7[num28++] << 8) + bytes7[num28++]);
				BmsInstance.BmsCfgs[3].Configs[3].SetValue(value8);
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
				byte[] bytes20 = _rpack.Bytes;
				int num76 = 0;
				ushort num77 = (ushort)((bytes20[num76++] << 8) + bytes20[num76++]);
				BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)num77 / 1000.0);
				ushort value9 = (ushort)((bytes20[num76++] << 8) + bytes20[num76++]);
				BmsInstance.BmsCfgs[3].Configs[1].SetValue(value9);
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
				byte[] bytes16 = _rpack.Bytes;
				int num51 = 0;
				ushort num52 = (ushort)((bytes16[num51++] << 8) + bytes16[num51++]);
				BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)num52 / 1000.0);
				ushort value10 = (ushort)((bytes16[num51++] << 8) + bytes16[num51++]);
				BmsInstance.BmsCfgs[1].Configs[1].SetValue(value10);
				byte b14 = bytes16[num51++];
				// This byte is stored unscaled.
				BmsInstance.BmsCfgs[1].Configs[2].SetValue(b14);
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
				byte[] bytes8 = _rpack.Bytes;
				int num30 = 0;
				BmsInstance.FormCfg2[4].IsEnable = bytes8[num30++] > 0;
				ushort num31 = (ushort)((bytes8[num30++] << 8) + bytes8[num30++]);
				BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)num31 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num32 = (ushort)((bytes8[num30++] << 8) + bytes8[num30++]);
				BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)num32 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num33 = (ushort)((bytes8[num30++] << 8) + bytes8[num30++]);
				BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)num33 / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			case 230:
			{
				if (_rpack.Bytes == null)
				{
					break;
				}
				GlobalMaster.RestoreStatus();
				// This is the last step of the sequence. It clears the execution indicator and the
				// step text whether or not the step succeeded.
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
				byte[] bytes3 = _rpack.Bytes;
				int num13 = 0;
				BmsInstance.FormCfg2[6].IsEnable = bytes3[num13++] > 0;
				ushort num14 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)num14 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num15 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)num15 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num16 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)num16 / 10.0, 2) - 273.0).ToString("F2"));
				// Here the enable byte belongs to index 6 and is copied to index 5. The second
				// group is read into index 5.
				BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
				ushort num17 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)num17 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num18 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)num18 / 10.0, 2) - 273.0).ToString("F2"));
				ushort num19 = (ushort)((bytes3[num13++] << 8) + bytes3[num13++]);
				BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)num19 / 10.0, 2) - 273.0).ToString("F2"));
				break;
			}
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes6 = _rpack.Bytes;
					int num26 = 0;
					ushort value11 = (ushort)((bytes6[num26++] << 8) + bytes6[num26++]);
					// Each of these values is stored in tens, so a raw value of 12 becomes 120.
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = value11 * 10;
					ushort value12 = (ushort)((bytes6[num26++] << 8) + bytes6[num26++]);
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = value12 * 10;
					ushort value13 = (ushort)((bytes6[num26++] << 8) + bytes6[num26++]);
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = value13 * 10;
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
					byte[] bytes5 = _rpack.Bytes;
					int num24 = 0;
					ushort value14 = (ushort)((bytes5[num24++] << 8) + bytes5[num24++]);
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = value14;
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
					byte[] bytes2 = _rpack.Bytes;
					int num11 = 0;
					// Only a 3-byte body is treated as valid. Any other length sets all three
					// protocol fields to -1.
					if (bytes2.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = bytes2[num11++];
						BmsInstance.ProtocolSetting.RS485Protocol = bytes2[num11++];
						BmsInstance.ProtocolSetting.Mode = bytes2[num11++];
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
					byte[] bytes4 = _rpack.Bytes;
					int num21 = 0;
					// Layout: a count, then that many CAN protocol serials, then a count and the
					// RS485 serials. Items are appended, so the lists grow on every reply unless
					// they are cleared elsewhere.
					byte b = bytes4[num21++];
					BmsInstance.CANProtocolNumber = b;
					for (int num22 = 0; num22 < b; num22++)
					{
						BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes4[num21++]));
					}
					byte b2 = bytes4[num21++];
					BmsInstance.RS485ProtocolNumber = b2;
					for (int num23 = 0; num23 < b2; num23++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes4[num21++]));
					}
				}
				break;
			case 97:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int num2 = 0;
					byte b3 = bytes[num2++];
					// PACKCOMMAND from the request decides how the reply is read. Element 0 equal
					// to 0 selects single-byte ASCII names. Element 1 equal to 1 selects the RS485
					// list instead of the CAN list. Element 2 must equal the count in the reply,
					// or the whole reply is ignored.
					bool flag2 = _rpack.PACKCOMMAND[0] == 0;
					if (b3 != _rpack.PACKCOMMAND[2])
					{
						break;
					}
					ObservableCollection<ProtocolItem> observableCollection = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
					for (int num3 = 0; num3 < b3; num3++)
					{
						byte protocolNumber = bytes[num2++];
						string text = "";
						if (flag2)
						{
							// Each name ends at a zero byte or at the end of the body.
							while (num2 < bytes.Length)
							{
								string text2 = System.Text.Encoding.ASCII.GetString(bytes, num2++, 1);
								if (text2 == "\0")
								{
									break;
								}
								text += text2;
							}
						}
						else
						{
							List<byte> list = new List<byte>();
							while (num2 < bytes.Length)
							{
								byte b4 = bytes[num2++];
								if (b4 == 0)
								{
									break;
								}
								list.Add(b4);
							}
							// When the first hex digit of the name bytes is E, meaning a first
							// byte from 0xE0 to 0xEF, the name is decoded as UTF-8; otherwise as
							// GB2312. Names are matched to existing items by serial, and serials
							// with no matching item are skipped.
							if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
							{
								text = System.Text.Encoding.UTF8.GetString(list.ToArray());
							}
							else
							{
								text = System.Text.Encoding.GetEncoding("GB2312").GetString(list.ToArray());
							}
						}
						ProtocolItem protocolItem = observableCollection.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
						if (protocolItem != null)
						{
							protocolItem.ProtocolName = text;
						}
					}
				}
				break;
			case 98:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					byte[] bytes = _rpack.Bytes;
					int num5 = 0;
					// The reply holds protocol serials, but ProtocolSetting stores list positions.
					// When a serial has no match, the previous index is kept.
					if (bytes.Length == 2)
					{
						byte b5 = bytes[num5++];
						for (int num6 = 0; num6 < BmsInstance.CANProtocolList.Count(); num6++)
						{
							if (BmsInstance.CANProtocolList[num6].ProtocolSerial == b5)
							{
								BmsInstance.ProtocolSetting.CanProtocol = num6;
								break;
							}
						}
						byte b6 = bytes[num5++];
						for (int num7 = 0; num7 < BmsInstance.RS485ProtocolList.Count(); num7++)
						{
							if (BmsInstance.RS485ProtocolList[num7].ProtocolSerial == b6)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = num7;
								break;
							}
						}
						// Mode is set to -2 in both branches, which keeps it apart from the -1
						// that case 235 uses.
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
						byte[] pack = _rpack.Bytes;
						// Success is shown only when num is 0, the body starts with the byte 229,
						// is longer than 25 bytes, and its first 25 bytes match this fixed prefix.
						// A mismatched prefix shows the error banner. Shorter bodies show nothing.
						if (pack.Length > 25 && pack[0] == 229)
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
							if (pack.Take(25).SequenceEqual(expectedStart))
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
				// Codes without their own branch report only success or failure by num: an error
				// banner for 2 seconds, or a success banner for 1 second.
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
