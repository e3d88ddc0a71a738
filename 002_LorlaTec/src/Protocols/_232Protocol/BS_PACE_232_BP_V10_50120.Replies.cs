/*
 * Decodes replies from a battery management system received over a serial link and writes the
 * decoded values into the shared BmsInstance model and the UI status flags. AnalyseData switches
 * on the reply's command byte. Live analog data (0x42) and status bits (0x44) refresh the selected
 * pack's monitoring entry, and board-record replies (0xA1) append history rows. Pairs of "prepare"
 * and "read" replies, with progress labels counting up to 15, fill the FormCfg1, FormCfg2, BmsCfgs
 * and SystemCfgs settings groups. Multi-byte fields parsed here are big-endian and are read with a
 * running index. Collection changes go through the MvvmLight dispatcher, success and error banners
 * are toggled from short background tasks, and rejected replies are logged when logging is on and
 * counted in TaskManager.errIndex.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class BS_PACE_232_BP_V10_50120 : Abstract.RS232Protocal
	{
		/// <summary>
		/// 解析报文
		/// </summary>
		public override void AnalyseData(Interface.RecivePack _rpack)
		{
			// Only the command byte selects the handling. Every branch checks _rpack.Bytes for
			// null first, so a reply without a body is ignored. The one exception is 0xA1, which
			// treats a null body as the end of a record read.
			byte cmd = _rpack.cmd;
			switch (cmd)
			{
				case 0x00://握手
					// Handshake reply: only a body of at least 20 bytes is accepted. The whole
					// body, not just its first 20 bytes, is decoded as ASCII, and NUL padding and
					// spaces are stripped before it is kept as OldProtocol.
					if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
					{
						Common.GlobalMaster.RestoreStatus();

						BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? string.Empty).Replace("\0", "").Replace(" ", "");

					}
					break;

				case 0x90://连接硬件
					// Connect reply: the first body byte goes to InitPACKS. The communication and
					// timeout counters are then zeroed for the pack chosen in the serial connect
					// view, and Analysed is raised, so a successful connect clears the retry
					// bookkeeping for that pack.
					if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
					{
						BmsInstance.InitPACKS(_rpack.Bytes[0]);
						BootStrapper.Resolve<Model.TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
						BootStrapper.Resolve<Model.TaskManager>().Analysed = true;
						BootStrapper.Resolve<Model.TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
					}
					break;
				case 0x42://主界面显示数据
					if (_rpack.Bytes != null)
					{
						// Only packs[0] of the decoded result is used below. The flag passed in is
						// true when the first PACKCOMMAND byte is 0xFF. Address and InfoLen are
						// forwarded unchanged.
						Interface.PACKAnalog pACKAnalog = new Interface.PACKAnalog(_rpack.Bytes, (_rpack.PACKCOMMAND[0] == 0xFF), _rpack.adr, _rpack.InfoLen);
						int index = 0;
						// A decoded result without a first pack entry drops to the else branch
						// further down, which logs the reply and counts it in errIndex instead of
						// updating any monitoring data.
						if (pACKAnalog != null && pACKAnalog.packs != null &&
							pACKAnalog.packs.Length > index && pACKAnalog.packs[index] != null)
						{
							// The address is stored before the voltage check below, so a reply
							// that is later rejected for a bad total still updates CurrentAdr.
							BmsInstance.CurrentAdr = _rpack.adr;
							double temp = 0;
							// Sum of the individual cell voltages, in the same raw units as
							// PackAllVoltage, used only for the plausibility check that follows.
							foreach (double item in pACKAnalog.packs[index].SingleBatteryVoltages)
							{
								temp += item;
							}

							// The reply is discarded unless the cell sum lies within 80–120 % of
							// the reported pack voltage. Example: 16 cells of 3300 give 52800;
							// with PackAllVoltage 53000 the accepted window is 42400–63600, so the
							// reply passes. A sum of 30000 would fail, be logged and bump
							// errIndex.
							if (temp < (pACKAnalog.packs[index].PackAllVoltage * 0.8) ||
								temp > (pACKAnalog.packs[index].PackAllVoltage * 1.2))
							{
								if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
								{
									Common.LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
								}
								BootStrapper.Resolve<Model.TaskManager>().errIndex++;
								return;
							}

							// SelectPack is used as a 1-based index into MonitoringData. Raw
							// voltage is divided by 1000 and raw current by 100, so 53000 becomes
							// 53.0 and 1234 becomes 12.34.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[index].PackAllVoltage / 1000d;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[index].PackCurrent / 100d;

							// SOH, SOC, cycle count and both capacities are copied without
							// scaling.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[index].SOH;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[index].SOC;

							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[index].Cycles;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[index].PackRemainingCapacity;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[index].PackFullyCapacity;

							// The independent voltage and current use the same scaling as the pack
							// values above: divided by 1000 and by 100.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKAnalog.packs[index].IndependentVoltage / 1000d;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKAnalog.packs[index].IndependentCurrent / 100d;

							// The cell list is rebuilt only when the reply reports at least one
							// cell. With a zero count the previous list and the max/min figures
							// stay as they were.
							if (pACKAnalog.packs[index].BatteryNum > 0)
							{
								// The observable collections are bound to the UI, so they are
								// rebuilt on the dispatcher. When this runs off the UI thread the
								// callback is queued, and it may run after AnalyseData has
								// returned.
								GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									// When a list already exists, each cell's previous Alarm and
									// IsBalanced values are captured first. This keeps the flags
									// last set by a 0x44 reply from being lost when the list is
									// replaced.
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
									{
										Model.Monitoring.BMSMonitoringData temps = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
										System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum> temp1 = (new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>());
										System.Collections.ObjectModel.ObservableCollection<bool> temp2 = (new System.Collections.ObjectModel.ObservableCollection<bool>());
										foreach (Model.Monitoring.SingleBatteryVoltage item in temps.SingleBatteries)
										{
											temp1.Add(item.Alarm);
											temp2.Add(item.IsBalanced);

										}
										temps.SingleBatteries.Clear();
										for (int i = 0; i < pACKAnalog.packs[index].BatteryNum; i++)
										{
											// Old flags are reused only when the old list had at
											// least as many cells as the new count. Otherwise
											// every cell starts as Normal and not balanced.
											// Example: 16 old entries and 16 new cells keep their
											// flags; 15 old entries and 16 new cells reset all 16.
											temps.SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1,
												pACKAnalog.packs[0].SingleBatteryVoltages[i],
												pACKAnalog.packs[0].BatteryNum <= temp1.Count ? (Interface.PACKData.AlarmEnum)temp1[i] : Interface.PACKData.AlarmEnum.Normal,

												pACKAnalog.packs[0].BatteryNum <= temp2.Count ? temp2[i] : false));
										}

									}
									else
									{
										// First fill: the list is empty, so cells are created with
										// their default alarm and balance state.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
										for (int i = 0; i < pACKAnalog.packs[index].BatteryNum; i++)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, pACKAnalog.packs[index].SingleBatteryVoltages[i]));
										}
									}
								});

								// Max, min and spread are computed from the decoded array on this
								// thread, not from the UI collection, so they do not wait for the
								// dispatcher callback. Array.IndexOf finds the first matching
								// cell, and +1 makes the index 1-based. With cells 3301, 3310,
								// 3310 the max index is 2, the min index is 1 and the difference
								// is 9.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[index].SingleBatteryVoltages.Max();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[index].SingleBatteryVoltages.Min();
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
							}

							// Temperatures follow the same rebuild pattern as the cells. The last
							// two sensors are labelled as the MOS and environment temperatures,
							// and all others get a numbered header. Previous alarms are kept per
							// index where the old list had an entry at that position.
							if (pACKAnalog.packs[index].TemperatureNum > 0)
							{
								GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
								{
									if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
									{
										Model.Monitoring.BMSMonitoringData temps = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

										ObservableCollection<Interface.PACKData.AlarmEnum> temp1 = new ObservableCollection<Interface.PACKData.AlarmEnum>();
										foreach (Model.Monitoring.TemperatureInfo item in temps.Temperatures)
										{
											temp1.Add(item.Alarm);
										}

										temps.Temperatures.Clear();
										for (int i = 0; i < pACKAnalog.packs[index].TemperatureNum; i++)
										{
											// Example with TemperatureNum 6: indices 0–3 become
											// header 1–4, index 4 is the MOS sensor and index 5
											// the environment sensor. With a single sensor, index
											// 0 matches only the last branch and is labelled as
											// environment.
											if (i < (pACKAnalog.packs[index].TemperatureNum - 2))
											{
												// Raw temperature is in tenths with a 2730 offset,
												// so 2980 becomes (2980 − 2730) × 0.1 = 25.0,
												// rounded to one decimal.
												temps.Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1), i < temp1.Count() ? (Interface.PACKData.AlarmEnum)temp1[i] : Interface.PACKData.AlarmEnum.Normal));
											}
											else if (i == (pACKAnalog.packs[index].TemperatureNum - 2))
											{
												temps.Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1), i < temp1.Count() ? (Interface.PACKData.AlarmEnum)temp1[i]
													: Interface.PACKData.AlarmEnum.Normal));
											}
											else if (i == (pACKAnalog.packs[index].TemperatureNum - 1))
											{
												temps.Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1), i < temp1.Count() ? (Interface.PACKData.AlarmEnum)temp1[i]
													: Interface.PACKData.AlarmEnum.Normal));
											}
										}
									}
									else
									{
										// First fill without previous alarms: the same labelling
										// and conversion as above, with default alarm state.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
										for (int i = 0; i < pACKAnalog.packs[index].TemperatureNum; i++)
										{
											if (i < (pACKAnalog.packs[index].TemperatureNum - 2))
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
											}
											else if (i == (pACKAnalog.packs[index].TemperatureNum - 2))
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
											}
											else if (i == (pACKAnalog.packs[index].TemperatureNum - 1))
											{
												BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
											}
										}
									}
								});
							}

							// The current view is pointed at the selected pack's entry. The cell
							// and temperature collections inside it may still be rebuilt
							// afterwards by the queued dispatcher callbacks.
							BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

							// RestoreStatus is reached only after a fully accepted 0x42 reply.
							// Both rejection paths above skip it.
							Common.GlobalMaster.RestoreStatus();
						}
						else
						{
							// Reached when packs[0] is missing: the reply is logged when logging
							// is on and counted in errIndex.
							if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
							{
								Common.LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
							}
							BootStrapper.Resolve<Model.TaskManager>().errIndex++;
							break;
						}

					}
					break;
				case 0x44://状态数据
					// Status reply: alarm, balance, MOS, control and fault bits for packs[0]. The
					// whole parse is wrapped in a try, so any exception, including an out-of-range
					// index on a short pack array, is logged and counted in errIndex instead of
					// escaping.
					if (_rpack.Bytes != null)
					{
						try
						{
							Interface.PACKAlarms packAlarms = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
							int index = 0;
							if (packAlarms != null && packAlarms.packs[index] != null)
							{
								BmsInstance.CurrentAdr = _rpack.adr;
								BmsInstance.VAlarm = packAlarms.packs[index].PACKAllVoltage;
								// The two equalisation bytes are expanded to one flag per cell,
								// and the flag array is indexed in step with SingleBatteryAlarms
								// below.
								bool[] balanceds = BalancedStatus2Array(new Byte[2] { packAlarms.packs[index].EqualisationStates1,packAlarms.packs[index].EqualisationStates2});
								// Per-cell alarms are applied only when the UI list already holds
								// exactly as many cells as the reply reports. A 0x42 reply, and
								// its dispatcher callback, must have built the list first; if the
								// counts differ, this reply's per-cell alarms and balance flags
								// are skipped.
								if (packAlarms.packs[index].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[index].SingleBatteryAlarms.Length)
								{
									for (int i = 0; i < packAlarms.packs[index].SingleBatteryAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[index].SingleBatteryAlarms[i];
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
									}
								}

								// Temperature alarms are applied under the same rule: the count
								// must equal the number of entries built by the last 0x42 reply.
								if (packAlarms.packs[index].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[index].TemperatureAlarms.Length)
								{
									for (int i = 0; i < packAlarms.packs[index].TemperatureAlarms.Length; i++)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[index].TemperatureAlarms[i];
									}
								}
								// Bit tests on the status bytes. ProtectStates2 bit 7 is fully
								// charged. In InstructionsStates, bit 1 is charge MOS, bit 2 is
								// discharge MOS, bit 7 is heater, bit 5 is ACin and bit 0 is
								// Limit.
								BmsInstance.PackStates.FullyCharge = (packAlarms.packs[index].ProtectStates2 & 128) == 128;
								BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[index].InstructionsStates & 2) == 2);
								BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[index].InstructionsStates & 4) == 4);
								BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[index].InstructionsStates & 128) == 128);
								BmsInstance.PackStates.ACin = (packAlarms.packs[index].InstructionsStates & 32) == 32;
								BmsInstance.PackStates.Limit = (packAlarms.packs[index].InstructionsStates & 1) == 1;
								// Charge and discharge flags come from the sign of the current
								// stored by the last 0x42 reply, not from this payload. A current
								// of exactly 0 clears both flags.
								BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
								BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
								// In ControlStates, bits 5 and 4 are inverted (a set bit means
								// disabled for LED alarm and limit), while bit 0 set means the
								// beep alarm is enabled.
								BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[index].ControlStates & 32) == 32));
								BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[index].ControlStates & 16) == 16));
								BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[index].ControlStates & 1) == 1);

								// Byte 10 of AlarmStates, bit 0, drives this state, so AlarmStates
								// must have at least 11 entries or the catch below handles the
								// exception.
								BmsInstance.PackStates.UpdateCommEnableNoInputSource2((packAlarms.packs[index].AlarmStates[10] & 1) == 1);
								// Fault, protection and warning texts are stored per pack (1-based
								// SelectPack) and then mirrored into the Current* properties that
								// the view shows.
								BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[index].ErrStates, packAlarms.packs[index].ErrStates2);
								BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
																					  packAlarms.packs[index].ProtectStates1,
																					  packAlarms.packs[index].ProtectStates2, packAlarms.packs[index].InstructionsStates);
								BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[index].AlarmStates1,
																									packAlarms.packs[index].AlarmStates2);
								BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
								BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
								// One-shot: while DefaultStatus is true, the first accepted status
								// reply sets system config "0x99_0809" from the inverse of
								// ControlStates bit 3. The flag is then cleared, so later replies
								// leave that config alone.
								if (DefaultStatus == true)
								{
									Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 8) == 8);//通讯拉高正负载
									DefaultStatus = false;
								}
								// As with 0x42, RestoreStatus runs only when the status reply was
								// applied.
								Common.GlobalMaster.RestoreStatus();
							}
							else
							{
								// packAlarms.packs[0] was null: logged when logging is on and
								// counted in errIndex like other rejected replies.
								if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
								{
									Common.LogHelper.WriteLog("解析44命令失败,丢弃");
								}
								BootStrapper.Resolve<Model.TaskManager>().errIndex++;
							}
						}
						catch (Exception ex)
						{
							// The exception text is appended to the log line to show why the
							// status reply was dropped.
							if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
							{
								Common.LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
							}
							BootStrapper.Resolve<Model.TaskManager>().errIndex++;
						}
					}
					break;
				case 0xc1://读取设备名称
					// Name reply: only a body of exactly 20 bytes is accepted. It is decoded as
					// ASCII, stripped of NULs and spaces, and stored as SoftWareVersion.
					if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
					{
						Common.GlobalMaster.RestoreStatus();
						string temp = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? string.Empty).Replace("\0", "").Replace(" ", "");
						BmsInstance.SoftWareVersion = temp;
						BmsInstance.CurrentAdr = _rpack.adr;
					}
					break;
				case 0xc2://读取设备日期和名称
					// Two ASCII fields share this body. The first 20 characters become BMSInfo,
					// and any characters after that become PACKInfo.
					if (_rpack.Bytes != null)
					{
						BmsInstance.CurrentAdr = _rpack.adr;

						Common.GlobalMaster.RestoreStatus();
						// The length used is half of InfoLen, capped at the body length and never
						// below 0. Example: InfoLen 80 and a 40-byte body give _textLen 40,
						// _texterr 20, and characters 0–19 and 20–39 for the two fields.
						int _textLen = Math.Max(0, Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length));
						var text1 = new byte[20];
						bool _flagerr = false;
						int _texterr = Math.Max(0, _textLen - 20);
						var text2 = new Byte[_texterr];
						string temp = "";
						string temp2 = "";
						// Each iteration decodes the whole body and takes one character at
						// position i. Because i stays below _textLen, which is at most the body
						// length, Substring stays in range for single-byte ASCII.
						for (int i = 0; i < _textLen; i++)
						{
							if (i <= 19)
							{
								string temp1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
								temp += temp1;
							}
							else
							{
								_flagerr = true;

								if ((i - 20) < _texterr)
								{
									string temp1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
									temp2 += temp1;
								}
							}
						}

						temp = temp.Replace("\0", "").Replace(" ", "");
						// PACKInfo is replaced only when the text ran past 20 characters. A short
						// reply updates BMSInfo and leaves the previous PACKInfo in place.
						if (_flagerr)
						{
							temp2 = temp2.Replace("\0", "").Replace(" ", "");
							BmsInstance.PACKInfo = temp2;

						}

						BmsInstance.BMSInfo = temp;
					}
					break;
				case 0xA1://读取时间内记录板数据
					// History record reply: one stored record per reply, appended to BoardData. An
					// empty or null body, or any parse exception, sets IsReadBoardRecords to
					// false, which ends the record read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						// An empty body marks the end of the stored records. RestoreStatus has
						// already run above.
						if (_rpack.Bytes.Length == 0)
						{
							BmsInstance.IsReadBoardRecords = false;

							return;
						}
						try
						{
							byte[] content = _rpack.Bytes;
							Model.SinglePackData record = new Model.SinglePackData();
							record.PackNo = 1;
							int index = 0;
							string temp = string.Empty;

							// The first six bytes form the timestamp. The year byte is an offset
							// from 2000, and the other parts are printed without zero padding,
							// unlike the 0xB1 reply.
							temp += ((int)content[index++] + 2000);
							temp += "-";
							temp += content[index++];
							temp += "-";
							temp += content[index++];
							temp += " ";
							temp += content[index++];
							temp += ":";
							temp += content[index++];
							temp += ":";
							temp += content[index++];
							record.DataTime = temp;

							// Row numbers continue from the rows already collected. The count is
							// taken here, before the queued UI add below.
							record.Index = BmsInstance.BoardData.Count() + 1;
							{
								// Each list is prefixed by a one-byte count N, followed by N
								// big-endian 16-bit values. A count larger than the remaining body
								// throws, and the catch ends the read.
								var span = (int)content[index++];
								for (int i = 0; i < span; i++)
								{
									record.SingleBMSVoltages.Add((UInt16)(content[index++] << 8 | content[index++]));
								}
							}
							{
								var span = (int)content[index++];
								for (int i = 0; i < span; i++)
								{
									// Same tenths-with-2730-offset encoding as the live data: raw
									// 2980 becomes 25.0.
									var val = (((UInt16)((content[index++] << 8) | content[index++]) - 2730) / 10d);
									record.Temperatures.Add(val);
								}
							}
							// Current is reinterpreted as signed 16-bit, then divided by 100. Raw
							// 0xFF38 becomes −200 and then −2.00, while 0x04D2 becomes 12.34.
							var current = (ushort)((content[index++] << 8) | content[index++]);
							record.Current = (Int16)current / 100d;
							var voltage = ((UInt16)((content[index++] << 8) | content[index++]));
							record.TotalVoltage = voltage / 1000d;

							// Both capacities are multiplied by 10, so raw 500 becomes 5000.
							record.RemainingCapacity = (ushort)((content[index++] << 8) | content[index++]) * 10;
							record.FullCapacity = (ushort)((content[index++] << 8) | content[index++]) * 10;


							//计算SOC
							double temp2 = Math.Round(((double)record.RemainingCapacity) / record.FullCapacity * 100, 0);
							// SOC is the rounded percentage of remaining over full capacity and is
							// clamped to 0–100. Example: 5000 / 10000 gives 50.
							if (temp2 > 100)
							{
								temp2 = 100;
							}
							if (temp2 < 0)
							{
								temp2 = 0;
							}
							record.SOC = temp2;

							// The five status bytes after the capacities keep the names they are
							// given here and feed the same fault, protection and alarm text
							// builders as the 0x44 reply.
							byte SOE = (byte)content[index++];
							byte CycleNumberH = (byte)content[index++];
							byte Addr = (byte)content[index++];
							byte Hardware = (byte)content[index++];
							byte BMSEfficiencyStatus = (byte)content[index++];
							byte CANStatus = 0;
							// The sixth status byte is optional. When the body ends after the
							// fifth, CANStatus stays 0.
							if (content.Count() >= (index + 1))
							{
								CANStatus = (byte)content[index++];
							}
							// Max and Min throw on an empty voltage list, so a record with a zero
							// cell count also ends in the catch below.
							record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
							record.SingleMinVoltage = record.SingleBMSVoltages.Min();
							record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
							// GetFaultStr gets Addr with 0 as its second argument. GetProtectStr
							// gets SOE, CycleNumberH and CANStatus, and GetAlarmStr gets Hardware
							// and BMSEfficiencyStatus, so the record's texts use the same builders
							// as the 0x44 reply.
							record.ErrMsg = GetFaultStr(Addr, 0);
							record.ProtectMsg = GetProtectStr(SOE, CycleNumberH, CANStatus);
							record.WarnningMsg = GetAlarmStr(Hardware, BMSEfficiencyStatus);
							// Until the grid columns exist, each record sends its cell and
							// temperature counts on the "GenBoardColumn" message so the view can
							// build them.
							if (!BmsInstance.isGenedSaveRecordsCloumn)
							{
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Model.DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
							}

							// The row is added on the dispatcher because BoardData is bound to the
							// UI. "ScrollLast1" is then sent from the same callback so the scroll
							// happens after the add.
							GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								BmsInstance.BoardData.Add(record);
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");

							});
						}
						catch (Exception)
						{
							// Any exception here, typically a body shorter than its counts imply,
							// stops the record read instead of adding a partial row.
							BmsInstance.IsReadBoardRecords = false;
						}
					}
					else
					{
						// A null body also ends the record read. The return leaves the method
						// directly, skipping everything after the switch.
						BmsInstance.IsReadBoardRecords = false;
						return;
					}
					break;
				case 0xB1://获取BMS时间
					// Clock reply: six bytes for year offset, month, day, hour, minute and second.
					// Fewer than six bytes leave BMSTime unchanged.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						byte[] content = _rpack.Bytes;
						string temp = string.Empty;

						if (content.Length < 6)
						{
							break;
						}
						temp += ((int)content[0] + 2000);
						temp += "-";
						// "D2" pads to two digits, so a byte value of 3 prints as "03".
						temp += (content[1]).ToString("D2");
						temp += "-";
						temp += (content[2]).ToString("D2");
						temp += " ";
						temp += (content[3]).ToString("D2");
						temp += ":";
						temp += (content[4]).ToString("D2");
						temp += ":";
						temp += (content[5]).ToString("D2");
						BmsInstance.BMSTime = temp;

						// The success banner is shown for one second on a background task. If
						// another banner task overlaps, the earlier task's reset can clear the
						// flag that the later one set.
						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				#region A0FF
				case 0xD0://读取时间内保护器   准备
					// Prepare replies carry no values. They only advance the progress label to
					// "Writing (n/15)". A non-zero num is shown as an error: the executing
					// indicator is dropped and the error banner flashes for two seconds.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
					}
					break;
				case 0xD1://读取时间内保护器   读取

					// Read reply for FormCfg1[0], labelled step 1. The progress label and error
					// flash are updated before the length check, so a short body still moves the
					// label.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						// Layout: an enable byte, then warning, protection and recovery values as
						// 16-bit numbers divided by 1000 and shown with three decimals, then a
						// delay byte multiplied by 100. That is 8 bytes in total. Example: 0x0E
						// 0x42 gives 3650 and then "3.650", and a delay byte of 5 gives "500".
						if (temp.Length < 8)
						{
							break;
						}
						BmsInstance.FormCfg1[0].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));

						//保护延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
					}
					break;
				case 0xD2://读取放电器   准备
					// Prepare reply labelled step 2, followed by the 0xD3 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
					}
					break;
				case 0xD3://读取时间内保护器   读取

					// Read reply for FormCfg1[1], with the same 8-byte layout and scaling as 0xD1.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 8)
						{
							break;
						}
						BmsInstance.FormCfg1[1].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));

						//保护延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());

					}
					break;
				case 0xD4://读取放电短路   准备
					// Prepare reply labelled step 4. The labels are not in command-byte order:
					// 0xD6 and 0xD7 carry step 3.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
					}
					break;
				case 0xD5://读取时间内保护器   读取

					// Read reply for FormCfg1[2], labelled step 4, with the same 8-byte layout as
					// 0xD1.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 8)
						{
							break;
						}
						BmsInstance.FormCfg1[2].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));

						//保护延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
					}
					break;
				case 0xD6://读取充电器过流   准备
					// Prepare reply labelled step 3, followed by the 0xD7 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
					}
					break;
				case 0xD7://读取时间内保护器   读取

					// Read reply for FormCfg1[3], labelled step 3, with the same 8-byte layout as
					// 0xD1.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 8)
						{
							break;
						}
						BmsInstance.FormCfg1[3].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warn / 1000.0, 3).ToString("F3"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));

						//保护延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());

					}
					break;
				#endregion
				#region A1FF
				case 0xD8://读取时间内告警器1   准备
					// Prepare reply labelled step 5, followed by the 0xD9 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
					}
					break;
				case 0xD9://读取时间内告警器1   读取

					// Read reply for BmsCfgs[0]: an enable byte, two 16-bit values passed raw to
					// Configs[0] and Configs[1], and a delay byte multiplied by 100 for
					// Configs[2]. That is 6 bytes, so shorter bodies change nothing.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 6)
						{
							break;
						}
						BmsInstance.BmsCfgs[0].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[0].Configs[0].SetValue(configvalue);

						//告警恢复值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);

						//告警延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);

					}
					break;
				case 0xDA://读取过流1   准备
					// Prepare reply labelled step 6, followed by the 0xDB read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
					}
					break;
				case 0xDB://读过流1   读取

					// Read reply for BmsCfgs[2], with the 0xD9 layout except that both 16-bit
					// values are read as signed and stored as magnitudes: raw 0xFF38 is −200 and
					// is stored as 200. Math.Abs throws OverflowException for a raw 0x8000
					// (short.MinValue).
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 6)
						{
							break;
						}
						BmsInstance.BmsCfgs[2].IsEnable = temp[tempindex++] != 0;

						//告警值
						short configvalue = (short)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(configvalue));

						//告警恢复值
						short value = (short)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));

						//告警延时
						byte delay = (byte)temp[tempindex++];
						BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);

					}
					break;
				case 0xDC://读取时间内告警器2   准备
					// Prepare reply labelled step 9, followed by the 0xDD read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
					}
					break;
				case 0xDD://读取时间内告警器2   读取

					// Read reply for two temperature groups sharing one enable byte: the first
					// three values fill FormCfg2[0] and the next three fill FormCfg2[2]. That is
					// 13 bytes in total. Values are tenths with a 273 offset: raw 3230 becomes
					// 323.0 − 273 and is shown as "50.00".
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 13)
						{
							break;
						}
						BmsInstance.FormCfg2[0].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

						// The second group has no enable byte of its own and copies the first
						// group's state.
						BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

						//告警值
						ushort warn2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value3 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value4 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));

					}
					break;
				case 0xDE://读取高温告警器2   准备
					// Prepare reply labelled step 10, followed by the 0xDF read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
					}
					break;
				case 0xDF://读取高温告警器2   读取

					// Read reply for FormCfg2[1] and FormCfg2[3], with the same 13-byte, two-group
					// layout and temperature scaling as 0xDD.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 13)
						{
							break;
						}
						BmsInstance.FormCfg2[1].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

						BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

						//告警值
						ushort warn2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value3 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value4 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
					}
					break;
				#endregion
				#region D0FF
				case 0xE2://读告警时间内温度器1   准备
					// Prepare reply labelled step 7, followed by the 0xE3 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
					}
					break;
				case 0xE3://读取时间内告警器1   读取

					// Read reply that extends BmsCfgs[2]: a signed 16-bit value stored as its
					// magnitude in Configs[3], then one byte multiplied by 25 in Configs[4], so a
					// byte of 4 gives 100. This layout has no enable byte.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						//告警值
						if (temp.Length < 3)
						{
							break;
						}
						short configvalue = (short)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(configvalue));

						//告警恢复值
						byte value = (byte)temp[tempindex++];
						BmsInstance.BmsCfgs[2].Configs[4].SetValue(value * 25);
					}
					break;
				case 0xE4://读过温保护长度   准备
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
					}
					break;
				case 0xE5://读取过温保护长度   读取

					// Read reply with a single byte, multiplied by 25 and stored in
					// BmsCfgs[2].Configs[5]. An empty body leaves it unchanged.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 1)
						{
							break;
						}
						byte value = (byte)temp[tempindex++];
						BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
					}
					break;
				#endregion
				#region A8
				case 0xA8://开启免唤醒   准备
					// Prepare reply labelled step 13. Its read reply arrives under command 0xA0.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
					}
					break;
				case 0xA0://读取保护延时清除时间   读取

					// Read reply for BmsCfgs[3].Configs[2] and Configs[3]: the first 16-bit value
					// is divided by 1000, so 3200 becomes 3.2, and the second is stored raw. Four
					// bytes are required.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 4)
						{
							break;
						}
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[3].Configs[2].SetValue(configvalue / 1000.0);

						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
					}
					break;
				#endregion
				case 0xB5://写休眠   准备
					// Prepare reply labelled step 12, followed by the 0xB6 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
					}
					break;
				case 0xB6://写休眠   读取
					// Read reply for BmsCfgs[3].Configs[0] and Configs[1], with the same two-word
					// layout as 0xA0: the first value divided by 1000, the second raw.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 4)
						{
							break;
						}
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[3].Configs[0].SetValue(configvalue / 1000.0);

						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
					}
					break;
				case 0xAE://保护长度   准备
					// Prepare reply labelled step 8, followed by the 0xAF read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
					}
					break;
				case 0xAF://保护长度   读取

					// Read reply for BmsCfgs[1]: a 16-bit value divided by 1000, a raw 16-bit
					// value, and then a raw byte in Configs[2]. Five bytes are required.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 5)
						{
							break;
						}
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[1].Configs[0].SetValue(configvalue / 1000.0);

						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);

						byte value2 = (byte)temp[tempindex++];
						BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
					}
					break;
				case 0xE0://放电过温保护   准备
					// Prepare reply labelled step 14, followed by the 0xE1 read.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
					}
					break;
				case 0xE1://放电过温保护   读取

					// Read reply for the single temperature group FormCfg2[4]: an enable byte and
					// three values in tenths with a 273 offset, 7 bytes in total.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowExecuting = false;
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 7)
						{
							break;
						}
						BmsInstance.FormCfg2[4].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
					}
					break;
				case 0xE6://放电器过温保护   准备
					// Final prepare reply of the sequence: it drops the executing indicator
					// whatever num says and empties the progress label instead of showing a step.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = "";
					}
					break;
				case 0xE7://放电器过温保护   读取

					// Final read reply: FormCfg2[6] is filled from the first group and FormCfg2[5]
					// from the second, the reverse of the 0xDD and 0xDF order. The layout is the
					// same 13 bytes, and the progress label is emptied.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						BmsInstance.ShowExecuting = false;
						if (_rpack.num != 0)
						{
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						BmsInstance.ReadStatu = "";

						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length < 13)
						{
							break;
						}
						BmsInstance.FormCfg2[6].IsEnable = temp[tempindex++] != 0;

						//告警值
						ushort warn = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

						// As in 0xDD, the second group copies the enable state of the first group.
						BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

						//告警值
						ushort warn2 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));

						//保护值
						ushort value3 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));

						//保护恢复值
						ushort value4 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
					}
					break;
				case 0xA6://写Ah数和循环次数
					// Reply with three 16-bit values, each multiplied by 10 and assigned to
					// SystemCfgs[5].Configs[0–2]. Example: raw 100 becomes 1000. Six bytes are
					// required before anything is written or the success banner is shown.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 6)
						{
							break;
						}
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.SystemCfgs[5].Configs[0].SetValue = configvalue * 10;

						ushort value = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.SystemCfgs[5].Configs[1].SetValue = value * 10;

						ushort value1 = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.SystemCfgs[5].Configs[2].SetValue = value1 * 10;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				case 0xED://获取有效Ah
					// Reply with one raw 16-bit value for SystemCfgs[3].Configs[0], followed by a
					// one-second success banner. Two bytes are required.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						byte[] temp = _rpack.Bytes;
						int tempindex = 0;

						//告警值
						if (temp.Length < 2)
						{
							break;
						}
						ushort configvalue = (ushort)((temp[tempindex++] << 8) | temp[tempindex++]);
						BmsInstance.SystemCfgs[3].Configs[0].SetValue = configvalue;

						Task.Factory.StartNew(() =>
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
					}
					break;
				case 0xeb://协议类型读取、设置
					// Protocol reply: exactly three bytes, a CAN protocol code, an RS-485 protocol
					// code and a mode. Any other length sets all three settings to −1.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						byte[] temp = _rpack.Bytes;
						int tempindex = 0;
						if (temp.Length == 3)
						{
							var cancan = temp[tempindex++];
							var d2 = temp[tempindex++];
							BmsInstance.ProtocolSetting.Mode = temp[tempindex++];
							// Codes are turned into list positions by scanning the code tables. If
							// no entry matches, the previous setting stays; if several match, the
							// last one wins.
							for (int i = 0; i < CANProtocolCodes.Count(); i++)
							{
								if (CANProtocolCodes[i].Code == cancan)
								{
									BmsInstance.ProtocolSetting.CanProtocol = i;
								}
							}
							for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
							{
								if (RS485ProtocolCodes[i].Code == d2)
								{
									BmsInstance.ProtocolSetting.RS485Protocol = i;
								}
							}
						}
						else
						{
							BmsInstance.ProtocolSetting.CanProtocol = -1;
							BmsInstance.ProtocolSetting.RS485Protocol = -1;
							BmsInstance.ProtocolSetting.Mode = -1;
						}
					}
					break;
				case 0xFF:
					// Reply to a register read. Nothing is shown when num is non-zero, or when the
					// body is 25 bytes or shorter or does not start with 0xE5.
					if (_rpack.Bytes != null)
					{
						Common.GlobalMaster.RestoreStatus();
						if (_rpack.num == 0)
						{
							byte[] temp = _rpack.Bytes;

							if (temp.Length > 25 && temp[0] == 0xE5)
							{
								// The body's first 25 bytes must equal this fixed prefix for the
								// reply to count as a success. Any other prefix that starts with
								// 0xE5 flashes the error banner instead.
								var bytes = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
								if (temp.Take(25).SequenceEqual(bytes))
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

					break;
				default:
					// Every other command is treated as a plain acknowledgement: num 0 flashes
					// success for one second, and any other num flashes the error banner for two
					// seconds. RestoreStatus runs in both cases.
					if (_rpack.Bytes != null)
					{
						if (_rpack.num != 0)
						{
							Common.GlobalMaster.RestoreStatus();
							Task.Factory.StartNew(() =>
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
						else
						{
							Common.GlobalMaster.RestoreStatus();
							Task.Factory.StartNew(() =>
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
