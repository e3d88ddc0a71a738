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
		/// Decodes one reply by its command byte and copies the values into the shared BmsInstance
		/// state. Every case first checks that Bytes is not null. A null payload falls through to
		/// the final break, so nothing is updated and RestoreStatus is not called.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte cmd = _rpack.cmd;
			switch (cmd)
			{
				case 0:
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
					{
						GlobalMaster.RestoreStatus();
						// Any reply of 20 or more bytes is read as ASCII in full. Then NULs and
						// spaces are removed, so padded fields compare equal whatever their
						// padding.
						BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
						return;
					}
					break;
				case 66:
					{
						if (_rpack.Bytes != null)
						{
							// The second argument is true only when the first PACKCOMMAND byte is
							// 0xFF. InfoLen is passed so the parser can size the fields.
							PACKAnalog pACKAnalog = new PACKAnalog(_rpack.Bytes, (int)_rpack.PACKCOMMAND[0]== 0xFF, _rpack.adr, _rpack.InfoLen);
							// Only the first pack in the reply is used. num2 stays 0 throughout,
							// so packs[0] and packs[num2] below refer to the same entry.
							int num2 = 0;
							if (pACKAnalog == null || pACKAnalog.packs == null || pACKAnalog.packs.Length <= num2 || pACKAnalog.packs[num2] == null)
							{
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
								}
								// errIndex counts rejected frames. Both rejection paths return
								// before CurrentAdr or any monitoring value is touched.
								BootStrapper.Resolve<TaskManager>().errIndex++;
								return;
							}
							BmsInstance.CurrentAdr = _rpack.adr;
							double num = 0;
							foreach (var item in pACKAnalog.packs[num2].SingleBatteryVoltages)
							{
                                num += (double)item;
							}

							// This sanity check drops frames whose cell voltages do not add up to
							// the reported pack voltage within ±20%. For example, a pack voltage
							// of 52000 accepts a cell sum from 41600 to 62400. Both sides are in
							// the same raw units, so the scaling comes afterwards.
							if(num< pACKAnalog.packs[num2].PackAllVoltage * 0.8
                                || num > pACKAnalog.packs[num2].PackAllVoltage*1.2)
							{
								if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
								{
									LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								}
								BootStrapper.Resolve<TaskManager>().errIndex++;
								return;
							}

							// Raw voltages are divided by 1000 and currents by 100. So 52000
							// becomes 52.0 and -1500 becomes -15.00. The current keeps its sign,
							// and cases 68 and 161 rely on that sign.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)pACKAnalog.packs[num2].PackAllVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)pACKAnalog.packs[num2].PackCurrent / 100.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[num2].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[num2].SOC;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = (int)pACKAnalog.packs[num2].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[num2].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[num2].PackFullyCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)pACKAnalog.packs[num2].IndependentVoltage / 1000.0;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)pACKAnalog.packs[num2].IndependentCurrent / 100.0;
							if (pACKAnalog.packs[num2].BatteryNum > 0)
							{
								// The collection is bound to the UI, so it is rebuilt on the
								// dispatcher. This runs later than the Max, Min and index values
								// set just below, which read the array directly.
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									// The Alarm and IsBalanced flags come from the 68 reply. They
									// are copied out by position before the list is cleared, so a
									// voltage refresh does not blank them until the next 68 reply.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> observableCollection4 = new ObservableCollection<PACKData.AlarmEnum>();
										ObservableCollection<bool> observableCollection5 = new ObservableCollection<bool>();
										foreach (SingleBatteryVoltage item2 in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
										{
											observableCollection4.Add(item2.Alarm);
											observableCollection5.Add(item2.IsBalanced);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int l = 0; l < pACKAnalog.packs[num2].BatteryNum; l++)
										{
											// Old flags are reused only when the new cell count is
											// no larger than the old one. If the count grows,
											// every cell starts again with None and false, not
											// just the added cells.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(l + 1, pACKAnalog.packs[0].SingleBatteryVoltages[l], (pACKAnalog.packs[0].BatteryNum > observableCollection4.Count) ? PACKData.AlarmEnum.None : observableCollection4[l], (pACKAnalog.packs[0].BatteryNum > observableCollection5.Count) ? false : observableCollection5[l]));
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < pACKAnalog.packs[num2].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[num2].SingleBatteryVoltages[i]));
										}
									}
								});
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[num2].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[num2].SingleBatteryVoltages.Min();
								// IndexOf returns the first match, so equal voltages report the
								// lowest cell. The +1 makes the number 1-based, matching the cell
								// labels above.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[num2].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[num2].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}
							if (pACKAnalog.packs[num2].TemperatureNum > 0)
							{
								DispatcherHelper.CheckBeginInvokeOnUI(delegate
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										ObservableCollection<PACKData.AlarmEnum> observableCollection = new ObservableCollection<PACKData.AlarmEnum>();
										foreach (TemperatureInfo item3 in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
										{
											observableCollection.Add(item3.Alarm);
										}
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int j = 0; j < pACKAnalog.packs[num2].TemperatureNum; j++)
										{
											// The last two readings are always the MOS sensor and
											// then the ambient sensor. Only the ones before them
											// get numbered labels. The conversion is (raw - 2730)
											// * 0.1, so 2980 becomes 25.0 and 2630 becomes -10.0.
											if (j < pACKAnalog.packs[num2].TemperatureNum - 2)
											{
												// A previous alarm is kept only when a sensor
												// existed at the same position. Sensors beyond the
												// old count start at None.
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[j] - 2730) * 0.1, 1), (j < observableCollection.Count()) ? observableCollection[j] : PACKData.AlarmEnum.None));
											}
											else if (j == pACKAnalog.packs[num2].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[j] - 2730) * 0.1, 1), (j < observableCollection.Count()) ? observableCollection[j] : PACKData.AlarmEnum.None));
											}
											else if (j == pACKAnalog.packs[num2].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[j] - 2730) * 0.1, 1), (j < observableCollection.Count()) ? observableCollection[j] : PACKData.AlarmEnum.None));
											}
										}
									}
									else
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int k = 0; k < pACKAnalog.packs[num2].TemperatureNum; k++)
										{
											if (k < pACKAnalog.packs[num2].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[k] - 2730) * 0.1, 1)));
											}
											else if (k == pACKAnalog.packs[num2].TemperatureNum - 2)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[k] - 2730) * 0.1, 1)));
											}
											else if (k == pACKAnalog.packs[num2].TemperatureNum - 1)
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[num2].Temperatures[k] - 2730) * 0.1, 1)));
											}
										}
									}
								});
							}
							// CurrentMonitoringData is pointed at the selected pack's entry. The
							// UI-thread list rebuilds may still be pending when this runs.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
							GlobalMaster.RestoreStatus();
							return;
						}
						break;
					}
				case 68:
					{
						if (_rpack.Bytes != null)
						{
							try
							{
								PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
								int num = 0;
								// The null check covers the packs entry only. Any exception from
								// parsing or indexing is handled by the catch below, which logs
								// the frame, counts it and discards it.
								if (pACKAlarms == null || pACKAlarms.packs[num] == null)
								{
									if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
									{
										LogHelper.WriteLog("解析44命令失败,丢弃");
									}
									BootStrapper.Resolve<TaskManager>().errIndex++;
									break;
								}
								BmsInstance.CurrentAdr = _rpack.adr;
								BmsInstance.VAlarm = pACKAlarms.packs[num].PACKAllVoltage;
								// The two equalisation bytes become one flag per cell. The array
								// is indexed by the same i as the cells.
								bool[] array = BalancedStatus2Array(new byte[2]
								{
									pACKAlarms.packs[num].EqualisationStates1,
									pACKAlarms.packs[num].EqualisationStates2
								});
								// Alarms are applied only when the cell count matches the list
								// built by the last 42 reply. Until a 42 reply arrives, or while
								// its UI rebuild is still pending, per-cell alarms are skipped.
								if (pACKAlarms.packs[num].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[num].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < pACKAlarms.packs[num].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[num].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = array[i];
									}
								}
								if (pACKAlarms.packs[num].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[num].TemperatureAlarms.Length)
								{
									for (int j = 0; j < pACKAlarms.packs[num].TemperatureAlarms.Length; j++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = pACKAlarms.packs[num].TemperatureAlarms[j];
									}
								}
								// Bit 0x80 of protect state 2 means fully charged.
								BmsInstance.PackStates.FullyCharge = ((pACKAlarms.packs[num].ProtectStates2 & 0x80) == 128);
								// The instruction byte holds these bits: 0x02 charge MOS, 0x04
								// discharge MOS, 0x80 heater, 0x20 AC in, 0x01 limit.
								BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[num].InstructionsStates & 2) == 2);
								BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[num].InstructionsStates & 4) == 4);
								BmsInstance.PackStates.Heater = ((pACKAlarms.packs[num].InstructionsStates & 0x80) == 128);
								BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ControlStates & 0x40) == 64);
								BmsInstance.PackStates.ACin = ((byte)(pACKAlarms.packs[num].InstructionsStates & 0x20) == 32);
								BmsInstance.PackStates.Limit = ((byte)(pACKAlarms.packs[num].InstructionsStates & 1) == 1);
								// Charge and discharge direction come from the current sign stored
								// by the last 42 reply, not from this frame. Zero current sets
								// both to false.
								BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
								BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
								// The LED alarm and limit enables are set when their bits are
								// clear. The beep enable is set when bit 0x01 is set.
								BmsInstance.PackStates.UpdateLEDAlarmEnable((pACKAlarms.packs[num].ControlStates & 0x20) != 32);
								BmsInstance.PackStates.UpdateLimitEnable((pACKAlarms.packs[num].ControlStates & 0x10) != 16);
								BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[num].ControlStates & 1) == 1);
								// Per-pack text is stored by pack index, and the current-view
								// copies are then taken from the same slot.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[num].ErrStates, pACKAlarms.packs[num].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[num].ProtectStates1, pACKAlarms.packs[num].ProtectStates2, pACKAlarms.packs[num].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[num].AlarmStates1, pACKAlarms.packs[num].AlarmStates2);
								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
								// This runs once after DefaultStatus is set. The setting is true
								// when control bit 0x08 is clear, and the flag is then cleared so
								// later frames leave the setting alone.
								if (DefaultStatus)
								{
									GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((pACKAlarms.packs[0].ControlStates & 8) != 8);
									DefaultStatus = false;
								}
								GlobalMaster.RestoreStatus();
								break;
							}
							catch (Exception ex)
							{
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
						// The first byte gives the pack count. The communication and timeout
						// counters for the selected pack are reset so the link counts as alive.
						BmsInstance.InitPACKS(_rpack.Bytes[0]);
						BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<TaskManager>().Analysed = true;
						BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
						return;
					}
					break;
				// Each 161 reply holds one stored history record. An empty payload marks the end
				// of reading.
				case 161:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// An empty payload stops the board-record read.
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;
                            return;
						}
                        try
                        {
                            byte[] Bytes = _rpack.Bytes;
                            SinglePackData Item = new SinglePackData();
                            Item.PackNo = 1;
                            int dataStartIndex = 0;
                            string timeString = string.Empty;
                            // The year byte is an offset from 2000. Unlike case 177, fields are
                            // not zero-padded, so a month byte of 5 gives "5", not "05".
                            timeString += (Bytes[dataStartIndex++] + 2000);
                            timeString += "-";
                            timeString += Bytes[dataStartIndex++];
                            timeString += "-";
                            timeString += Bytes[dataStartIndex++];
                            timeString += " ";
                            timeString += Bytes[dataStartIndex++];
                            timeString += ":";
                            timeString += Bytes[dataStartIndex++];
                            timeString += ":";
                            timeString += Bytes[dataStartIndex++];
                            Item.DataTime = timeString;
                            // Index numbers records from 1 by the count already in BoardData.
                            Item.Index = BmsInstance.BoardData.Count() + 1;
                            int cellNum = Bytes[dataStartIndex++];
                            for (int i = 0; i < cellNum; i++)
                            {
                                // Every multi-byte field is big-endian. Any frame shorter than its
                                // counts say throws IndexOutOfRange, which the catch turns into an
                                // ended read.
                                Item.SingleBMSVoltages.Add(((Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++]) * 1.0);
                            }
                            int tempNum = Bytes[dataStartIndex++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                // Temperature uses (raw - 2730) / 10, so 2980 becomes 25.0.
                                double tempValue = ((Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++] - 2730) / 10.0;
                                Item.Temperatures.Add(tempValue);
                            }
                            // The cast to short makes the current signed. For example, 0xFF38
                            // gives -200, which becomes -2.00.
                            Item.Current = ((short)(Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++]) / 100.0;
                            Item.TotalVoltage = ((Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++]) / 1000.0;
                            // Capacities are sent in tens, so raw 5000 becomes 50000.
                            Item.RemainingCapacity = ((Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++]) * 10;
                            Item.FullCapacity = ((Bytes[dataStartIndex++] << 8) + Bytes[dataStartIndex++]) * 10;
                            // For example, 25000 / 50000 rounds to 50. Values outside 0..100 are
                            // clamped. If FullCapacity is 0, a positive remainder clamps to 100,
                            // while 0/0 gives NaN, which passes both checks unchanged.
                            double SOC = Math.Round((double)Item.RemainingCapacity / (double)Item.FullCapacity * 100.0, 0);
                            if (SOC > 100.0)
                            {
                                SOC = 100.0;
                            }
                            if (SOC < 0.0)
                            {
                                SOC = 0.0;
                            }
                            Item.SOC = SOC;
                            byte protectStatus1 = Bytes[dataStartIndex++];
                            byte protectStatus2 = Bytes[dataStartIndex++];
                            byte addr = Bytes[dataStartIndex++];
                            byte alarmStatus1 = Bytes[dataStartIndex++];
                            byte alarmStatus2 = Bytes[dataStartIndex++];
                            byte operateStatus = 0;
                            // The operate-status byte is optional at the end of the record.
                            // Without it, 0 goes to GetProtectStr as the instruction state.
                            if (Bytes.Count() >= (dataStartIndex + 1))
                            {
                                operateStatus = Bytes[dataStartIndex++];
                            }

                            // Max and Min throw on a record with no cells. That sends it to the
                            // catch, which stops the read.
                            Item.SingleMaxVoltage = Item.SingleBMSVoltages.Max();
                            Item.SingleMinVoltage = Item.SingleBMSVoltages.Min();
                            Item.SingleVoltageDiff = Item.SingleMaxVoltage - Item.SingleMinVoltage;
                            // The byte read after protect status 2 is passed as the first fault
                            // byte, with 0 as the second.
                            Item.ErrMsg = GetFaultStr(addr, 0);
                            Item.ProtectMsg = GetProtectStr(protectStatus1, protectStatus2, operateStatus);
                            Item.WarnningMsg = GetAlarmStr(alarmStatus1, alarmStatus2);

                            // The history grid columns are generated to match this record's cell
                            // and temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(Item.SingleBMSVoltages.Count(), Item.Temperatures.Count()), "GenBoardColumn");
                            }
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The record is added and the grid scrolled on the UI thread,
                                // because BoardData is bound to the view.
                                BmsInstance.BoardData.Add(Item);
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
					// Only a payload of exactly 20 bytes is accepted. Any other length falls
					// through without clearing the busy state.
					if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
					{
						GlobalMaster.RestoreStatus();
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
						// The text length is InfoLen / 2. The first 20 characters are BMS info and
						// the rest, if any, are pack info. For example, InfoLen 80 gives 40
						// characters, split 20 and 20.
						int num = _rpack.InfoLen / 2;
						bool flag = false;
						int num2 = num - 20;
						string text = string.Empty;
						string text2 = string.Empty;
						for (int i = 0; i < num; i++)
						{
							if (i <= 19)
							{
								// The whole payload is decoded again for every character. A length
								// beyond the decoded string makes Substring throw.
								string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								text += str;
							}
							else
							{
								flag = true;
								if (i - 20 < num2)
								{
									string str2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
									text2 += str2;
								}
							}
						}
						text = (text ?? "").Replace("\0", "").Replace(" ", "");
						// PACKInfo is updated only when the reply is longer than 20 characters.
						// Otherwise its previous value stays.
						if (flag)
						{
							text2 = (text2 ?? "").Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = text2;
						}
						BmsInstance.BMSInfo = text;
						return;
					}
					break;
				case 177:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						byte[] b = _rpack.Bytes;
						string text3 = string.Empty;
                        // Unlike case 161, fields are zero-padded with D2, so 5 gives "05". The
                        // year is an offset from 2000.
                        text3 += (b[0] + 2000);
						text3 += "-";
						text3 += b[1].ToString("D2");
						text3 += "-";
						text3 += b[2].ToString("D2");
						text3 += " ";
						text3 += b[3].ToString("D2");
						text3 += ":";
						text3 += b[4].ToString("D2");
						text3 += ":";
						text3 += b[5].ToString("D2");
						BmsInstance.BMSTime = text3;
						// The success banner shows for one second on a pool thread, so the handler
						// returns at once.
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						return;
					}
					break;
				case 208:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// A non-zero num marks a failed reply. Executing is cleared and the error
						// banner shows for two seconds, but the step text below is still updated.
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
						// The (n/15) counter follows the step order of the settings sequence, not
						// the command order. For example, 214 is step 3 while 212 is step 4.
						BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
						return;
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
						byte[] bytes = _rpack.Bytes;
						int num8 = 0;
						// The reply layout is: an enable byte, then big-endian warning, protect
						// and recovery values in thousandths, then a delay byte in units of 100.
						// For example, 0x0E10 = 3600 becomes "3.600", and a delay byte of 20
						// becomes "2000".
						BmsInstance.FormCfg1[0].IsEnable = (bytes[num8++] != 0);
						ushort num9 = (ushort)((bytes[num8++] << 8) + bytes[num8++]);
						BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)(int)num9 / 1000.0, 3)).ToString("F3"));
						int num10 = (ushort)((bytes[num8++] << 8) + bytes[num8++]);
						BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)num10 / 1000.0, 3)).ToString("F3"));
						int num11 = (ushort)((bytes[num8++] << 8) + bytes[num8++]);
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)num11 / 1000.0, 3)).ToString("F3"));
						byte b8 = bytes[num8++];
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((b8 * 100).ToString());
						return;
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
						byte[] bytes2 = _rpack.Bytes;
						int num12 = 0;
						// This uses the same layout as case 209 but fills FormCfg1 slot 1.
						BmsInstance.FormCfg1[1].IsEnable = (bytes2[num12++] != 0);
						ushort num13 = (ushort)((bytes2[num12++] << 8) + bytes2[num12++]);
						BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)(int)num13 / 1000.0, 3)).ToString("F3"));
						int num14 = (ushort)((bytes2[num12++] << 8) + bytes2[num12++]);
						BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)num14 / 1000.0, 3)).ToString("F3"));
						int num15 = (ushort)((bytes2[num12++] << 8) + bytes2[num12++]);
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)num15 / 1000.0, 3)).ToString("F3"));
						byte b9 = bytes2[num12++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue((b9 * 100).ToString());
						return;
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
						byte[] bytes3 = _rpack.Bytes;
						int num16 = 0;
						// This uses the same layout as case 209 but fills FormCfg1 slot 2.
						BmsInstance.FormCfg1[2].IsEnable = (bytes3[num16++] != 0);
						ushort num17 = (ushort)((bytes3[num16++] << 8) + bytes3[num16++]);
						BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)(int)num17 / 1000.0, 3)).ToString("F3"));
						int num18 = (ushort)((bytes3[num16++] << 8) + bytes3[num16++]);
						BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)num18 / 1000.0, 3)).ToString("F3"));
						int num19 = (ushort)((bytes3[num16++] << 8) + bytes3[num16++]);
						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)num19 / 1000.0, 3)).ToString("F3"));
						byte b10 = bytes3[num16++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue((b10 * 100).ToString());
						return;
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
						byte[] bytes4 = _rpack.Bytes;
						int num20 = 0;
						// This uses the same layout as case 209 but fills FormCfg1 slot 3.
						BmsInstance.FormCfg1[3].IsEnable = (bytes4[num20++] != 0);
						ushort num21 = (ushort)((bytes4[num20++] << 8) + bytes4[num20++]);
						BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)(int)num21 / 1000.0, 3)).ToString("F3"));
						int num22 = (ushort)((bytes4[num20++] << 8) + bytes4[num20++]);
						BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)num22 / 1000.0, 3)).ToString("F3"));
						int num23 = (ushort)((bytes4[num20++] << 8) + bytes4[num20++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)num23 / 1000.0, 3)).ToString("F3"));
						byte b11 = bytes4[num20++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue((b11 * 100).ToString());
						return;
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
						byte[] bytes5 = _rpack.Bytes;
						int num24 = 0;
						BmsInstance.BmsCfgs[0].IsEnable = (bytes5[num24++] != 0);
						// The two thresholds go to SetValue as raw numbers with no scaling. Only
						// the delay byte is multiplied by 100.
						ushort num25 = (ushort)((bytes5[num24++] << 8) + bytes5[num24++]);
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(num25);
						ushort num26 = (ushort)((bytes5[num24++] << 8) + bytes5[num24++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(num26);
						byte b12 = bytes5[num24++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(b12 * 100);
						return;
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
						byte[] bytes6 = _rpack.Bytes;
						int num27 = 0;
						BmsInstance.BmsCfgs[2].IsEnable = (bytes6[num27++] != 0);
						// The values are read as signed shorts and stored as magnitudes. For
						// example, 0xFF38 is -200 and is stored as 200.
						short num28 = (short)((bytes6[num27++] << 8) + bytes6[num27++]);
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(num28));
						short num29 = (short)((bytes6[num27++] << 8) + bytes6[num27++]);
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(num29));
						byte b13 = bytes6[num27++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(b13 * 100);
						return;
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
						byte[] bytes7 = _rpack.Bytes;
						int num30 = 0;
						BmsInstance.FormCfg2[0].IsEnable = (bytes7[num30++] != 0);
						ushort num31 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						// Temperatures use raw / 10 - 273, so 2981 becomes "25.10". Two limit sets
						// share one enable byte: slot 0 is read first, and slot 2 copies its
						// enable.
						BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)(int)num31 / 10.0, 2) - 273.0).ToString("F2"));
						int num32 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)num32 / 10.0, 2) - 273.0).ToString("F2"));
						int num33 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)num33 / 10.0, 2) - 273.0).ToString("F2"));
						// Slot 2 has no enable byte of its own in this reply.
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
						int num34 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)num34 / 10.0, 2) - 273.0).ToString("F2"));
						int num35 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)num35 / 10.0, 2) - 273.0).ToString("F2"));
						int num36 = (ushort)((bytes7[num30++] << 8) + bytes7[num30++]);
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)num36 / 10.0, 2) - 273.0).ToString("F2"));
						return;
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
						byte[] bytes8 = _rpack.Bytes;
						int num37 = 0;
						BmsInstance.FormCfg2[1].IsEnable = (bytes8[num37++] != 0);
						ushort num38 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)(int)num38 / 10.0, 2) - 273.0).ToString("F2"));
						int num39 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)num39 / 10.0, 2) - 273.0).ToString("F2"));
						int num40 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)num40 / 10.0, 2) - 273.0).ToString("F2"));
						// Slot 3 shares the enable of slot 1, in the same pattern as case 221.
						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
						int num41 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)num41 / 10.0, 2) - 273.0).ToString("F2"));
						int num42 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)num42 / 10.0, 2) - 273.0).ToString("F2"));
						int num43 = (ushort)((bytes8[num37++] << 8) + bytes8[num37++]);
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)num43 / 10.0, 2) - 273.0).ToString("F2"));
						return;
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
						byte[] bytes9 = _rpack.Bytes;
						int num44 = 0;
						// There is no enable byte here. The signed value is stored as a magnitude,
						// and the delay byte is in units of 25, so 8 becomes 200.
						short num45 = (short)((bytes9[num44++] << 8) + bytes9[num44++]);
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(num45));
						byte b14 = bytes9[num44++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(b14 * 25);
						return;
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
						byte[] bytes10 = _rpack.Bytes;
						int index = 0;
						// Only the first byte is used, in units of 25.
						byte b15 = bytes10[index];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(b15 * 25);
						return;
					}
					break;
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
						byte[] bytes11 = _rpack.Bytes;
						int num46 = 0;
						ushort num47 = (ushort)((bytes11[num46++] << 8) + bytes11[num46++]);
						// The first value is in thousandths, so 3500 becomes 3.5. The second is
						// passed raw.
						BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)(int)num47 / 1000.0);
						ushort num48 = (ushort)((bytes11[num46++] << 8) + bytes11[num46++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(num48);
						return;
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
						byte[] bytes12 = _rpack.Bytes;
						int num49 = 0;
						ushort num50 = (ushort)((bytes12[num49++] << 8) + bytes12[num49++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(int)num50 / 1000.0);
						ushort num51 = (ushort)((bytes12[num49++] << 8) + bytes12[num49++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(num51);
						return;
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
						byte[] bytes13 = _rpack.Bytes;
						int num52 = 0;
						ushort num53 = (ushort)((bytes13[num52++] << 8) + bytes13[num52++]);
						BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(int)num53 / 1000.0);
						ushort num54 = (ushort)((bytes13[num52++] << 8) + bytes13[num52++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(num54);
						// The third byte is passed raw, with no scaling.
						byte value = bytes13[num52++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(value);
						return;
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
						byte[] bytes14 = _rpack.Bytes;
						int num55 = 0;
						// A single limit set is read, with the same temperature scaling as case
						// 221.
						BmsInstance.FormCfg2[4].IsEnable = (bytes14[num55++] != 0);
						ushort num56 = (ushort)((bytes14[num55++] << 8) + bytes14[num55++]);
						BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)(int)num56 / 10.0, 2) - 273.0).ToString("F2"));
						int num57 = (ushort)((bytes14[num55++] << 8) + bytes14[num55++]);
						BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)num57 / 10.0, 2) - 273.0).ToString("F2"));
						int num58 = (ushort)((bytes14[num55++] << 8) + bytes14[num55++]);
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)num58 / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				case 230:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						// This is the final step. Executing is cleared even on success, and the
						// step text is emptied.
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
						byte[] bytes15 = _rpack.Bytes;
						int num59 = 0;
						BmsInstance.FormCfg2[6].IsEnable = (bytes15[num59++] != 0);
						ushort num60 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)(int)num60 / 10.0, 2) - 273.0).ToString("F2"));
						int num61 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)num61 / 10.0, 2) - 273.0).ToString("F2"));
						int num62 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)num62 / 10.0, 2) - 273.0).ToString("F2"));
						// Slot 6 is read before slot 5, and slot 5 takes slot 6's enable.
						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
						int num63 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)num63 / 10.0, 2) - 273.0).ToString("F2"));
						int num64 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)num64 / 10.0, 2) - 273.0).ToString("F2"));
						int num65 = (ushort)((bytes15[num59++] << 8) + bytes15[num59++]);
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)num65 / 10.0, 2) - 273.0).ToString("F2"));
						return;
					}
					break;
				case 166:
					if (_rpack.Bytes != null)
					{
						GlobalMaster.RestoreStatus();
						byte[] bytes16 = _rpack.Bytes;
						int num66 = 0;
						ushort num67 = (ushort)((bytes16[num66++] << 8) + bytes16[num66++]);
						// All three values are sent in tens, so raw 120 becomes 1200.
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = num67 * 10;
						ushort num68 = (ushort)((bytes16[num66++] << 8) + bytes16[num66++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = num68 * 10;
						ushort num69 = (ushort)((bytes16[num66++] << 8) + bytes16[num66++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = num69 * 10;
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
						byte[] bytes17 = _rpack.Bytes;
						int num70 = 0;
						ushort num71 = (ushort)((bytes17[num70++] << 8) + bytes17[num70++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = num71;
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
						byte[] bytes18 = _rpack.Bytes;
						int num72 = 0;
						// Only a 3-byte reply is accepted: CAN code, RS485 code, then mode. Any
						// other length sets all three to -1 to mark them unknown.
						if (bytes18.Length == 3)
						{
							byte b16 = bytes18[num72++];
							byte b17 = bytes18[num72++];
							BmsInstance.ProtocolSetting.Mode = bytes18[num72++];
							// Codes are looked up as list indices. If nothing matches, the
							// previous selection stays. If a code appears twice, the last match
							// wins.
							for (int i = 0; i < CANProtocolCodes.Count(); i++)
							{
								if (CANProtocolCodes[i].Code == b16)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
								}
							}
							for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
							{
								if (RS485ProtocolCodes[j].Code == b17)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = j;
								}
							}
							// This path leaves through break, but both paths end the method the
							// same way.
							break;
						}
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
							byte[] bytes19 = _rpack.Bytes;
							// The first 25 bytes are compared with a fixed byte prefix. A match
							// shows success and any other text shows an error. Replies of 25 bytes
							// or fewer, or starting with another byte, show nothing.
							if (bytes19.Length > 25 && bytes19[0] == 229)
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
								if (bytes19.Take(25).SequenceEqual(second))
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
					// Unlisted commands are treated as plain acknowledgements. A non-zero num
					// shows the error banner and zero shows success.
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
