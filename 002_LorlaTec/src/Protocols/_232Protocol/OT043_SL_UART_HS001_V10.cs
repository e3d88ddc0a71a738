/*
 * Decodes one reply packet from the battery management system and writes its contents into the
 * shared BmsInstance state that the monitoring and settings views read. AnalyseData switches on
 * the packet's command byte. Each branch checks the payload for null and reads fields from Bytes
 * at fixed offsets or with a running index. It then scales the raw integers into display units and
 * stores them as monitoring values, configuration rows, protocol lists or status strings. The
 * reply code in num picks between a success flash, an error flash or a notice; bound lists are
 * rebuilt on the UI dispatcher, and short-lived indicator flags are raised and cleared on
 * thread-pool tasks.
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

namespace LorlaTec.Protocols._232Protocol
{
	public partial class OT043_SL_UART_HS001_V10 : RS232Protocal
	{
		/// <summary>
		/// Handles one parsed reply. The case labels are decimal values of the command byte, and
		/// the log messages name them in hex: 66 is 0x42 and 68 is 0x44. Multi-byte integers are
		/// read big-endian throughout as (high &lt;&lt; 8) + low, so bytes 0x0C 0xE4 give 3300. A
		/// null Bytes makes almost every branch do nothing; case 161 instead ends record reading.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
			byte cmd = _rpack.cmd;
			switch (cmd)
			{
			// Command 99: a reply code of 9 is reported as a fault in a three-second error notice,
			// and any other code gets a one-second success flash.
			case 99:
				if (_rpack.num == 9)
				{
					GlobalMaster.RestoreStatus();
					// Notice.Show creates UI, so it is posted to the dispatcher;
					// CheckBeginInvokeOnUI runs it inline when the caller is already on the UI
					// thread.
					DispatcherHelper.CheckBeginInvokeOnUI(delegate()
					{
						Notice.Show(GlobalMaster.GetStringResourceByKey(new string[]
						{
							"Toggle",
							"Fault"
						}), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
					});
					// Leaving here skips the success flash below, so a fault never shows both
					// indicators.
					break;
				}
				GlobalMaster.RestoreStatus();
				// The flag is raised, held for one second with Thread.Sleep on a pool thread, then
				// cleared, so the receive path is not blocked. The same pattern is used below with
				// two seconds for ShowErr and ShowUnSup.
				Task.Factory.StartNew(delegate()
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
				break;
			case 0:
				// Payloads shorter than 20 bytes are ignored completely, and RestoreStatus is not
				// called for them either.
				if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
				{
					GlobalMaster.RestoreStatus();
					// The whole payload is read as ASCII and every NUL and space is removed, so
					// padded fields collapse to their bare text.
					BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
				}
				break;
			case 144:
				if (_rpack.Bytes != null)
				{
					// Only the first payload byte is passed to InitPACKS; the rest of the payload
					// is not read here.
					BmsInstance.InitPACKS(_rpack.Bytes[0]);
					GlobalMaster.RestoreStatus();
				}
				break;
			// Real-time analog reply. Every value is written to MonitoringData[SelectPack - 1], so
			// SelectPack is 1-based and must select an existing entry.
			case 66:
				if (_rpack.Bytes != null)
				{
					// PACKAnalog does the byte-level decoding; only packs[0] is used, and a null
					// first pack is treated as a malformed reply in the else path below.
					PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (analog != null && analog.packs[0] != null)
					{
						// CurrentAdr records the device address that answered, taken from the
						// packet header rather than the payload.
						BmsInstance.CurrentAdr = _rpack.adr;
						// Voltages (total and independent) are divided by 1000 and currents by
						// 100: a raw total of 52800 becomes 52.8 and a raw current of 1500 becomes
						// 15.0. Capacities, SOH, SOC and cycles are stored as decoded.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
						// Cell data is touched only when at least one cell is reported; a zero
						// count leaves the previous list, extremes and difference in place.
						if (analog.packs[0].BatteryNum > 0)
						{
							// SingleBatteries is bound to the view, so it is rebuilt on the
							// dispatcher. The delegate may run after the extreme-value lines that
							// follow it, which read the decoded array directly.
							DispatcherHelper.CheckBeginInvokeOnUI(delegate()
							{
								// When the list already exists, the alarm and balance flags set by
								// an earlier command-68 reply are copied out first, so rebuilding
								// the list does not reset them.
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
								{
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									ObservableCollection<bool> balances = new ObservableCollection<bool>();
									foreach (SingleBatteryVoltage battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
									{
										alarms.Add(battery.Alarm);
										balances.Add(battery.IsBalanced);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
									for (int i = 0; i < analog.packs[0].BatteryNum; i++)
									{
										// The old flags are reused only when the new cell count is
										// not larger than the old list. With 16 old and 16 new
										// cells each cell keeps its flags; with 16 old and 17 new
										// cells every cell restarts as OkEnum and unbalanced.
										// Cells are numbered from 1.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (analog.packs[0].BatteryNum <= alarms.Count) ? alarms[i] : PACKData.AlarmEnum.OkEnum, (analog.packs[0].BatteryNum <= balances.Count) ? balances[i] : false, false));
									}
									return;
								}
								// No earlier list exists: cells are created from their number and
								// voltage only, with the constructor's default alarm and balance
								// state.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
								}
							});
							// Extremes come straight from the decoded voltage array, independent
							// of the pending list rebuild.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
							// Array.IndexOf returns the first match, so ties go to the lowest
							// cell, and +1 makes the index 1-based. Voltages 3.30, 3.35 and 3.28
							// give the maximum 3.35 at cell 2, the minimum 3.28 at cell 3 and a
							// difference of 0.07.
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
						}
						// Temperatures use the same keep-and-rebuild scheme as cells, but an old
						// alarm is reused for each index that existed before, even when the sensor
						// count has grown.
						if (analog.packs[0].TemperatureNum > 0)
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate()
							{
								if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
								{
									ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
									foreach (TemperatureInfo temperatureInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
									{
										alarms.Add(temperatureInfo.Alarm);
									}
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
									for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
									{
										// The last two sensors get fixed labels from the
										// MOSTemperatureHeader and ENVTemperatureHeader resources;
										// the others are numbered. With six sensors, indices 0 to
										// 3 become TemperatureHeader plus 1 to 4, index 4 is the
										// MOS entry and index 5 the ENV entry.
										if (i < analog.packs[0].TemperatureNum - 2)
										{
											// A reading is (raw - 2730) × 0.1, rounded to one
											// decimal: raw 2980 gives 25.0 and raw 2700 gives
											// -3.0.
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < alarms.Count<PACKData.AlarmEnum>()) ? alarms[i] : PACKData.AlarmEnum.OkEnum));
										}
										else if (i == analog.packs[0].TemperatureNum - 2)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < alarms.Count<PACKData.AlarmEnum>()) ? alarms[i] : PACKData.AlarmEnum.OkEnum));
										}
										else if (i == analog.packs[0].TemperatureNum - 1)
										{
											BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < alarms.Count<PACKData.AlarmEnum>()) ? alarms[i] : PACKData.AlarmEnum.OkEnum));
										}
									}
									return;
								}
								// First temperature reply for this pack: entries are created
								// without an alarm argument, with the same labelling and
								// conversion as above.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
								{
									if (i < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
								}
							});
						}
						// CurrentMonitoringData is pointed at the selected pack's entry after all
						// scalar fields are written; the cell and temperature lists may still be
						// updating on the UI thread.
						BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
						// RestoreStatus is reached only after a successful decode; a failed decode
						// below does not call it.
						GlobalMaster.RestoreStatus();
						break;
					}
					// Reached when packs[0] is null. The reply is dropped, logged only when
					// SysConfig.Log is true, and counted in TaskManager.errIndex.
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
				break;
			case 68:
				if (_rpack.Bytes != null)
				{
					try
					{
						// Alarm and status reply. All decoding and every write sit inside try, so
						// any exception, such as an index past the end of a list, is logged when
						// enabled and counted in errIndex instead of propagating.
						PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
						if (packAlarms == null || packAlarms.packs[0] == null)
						{
							if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
							{
								LogHelper.WriteLog("解析44命令失败,丢弃");
							}
							BootStrapper.Resolve<TaskManager>().errIndex++;
						}
						else
						{
							BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
							// The two equalisation bytes are expanded to one flag per cell by
							// BalancedStatus2Array, which defines the bit order; balancedStates[i]
							// is read for each alarm index below.
							bool[] balancedStates = BalancedStatus2Array(new byte[]
							{
								packAlarms.packs[0].EqualisationStates1,
								packAlarms.packs[0].EqualisationStates2
							});
							// Per-cell alarm and balance flags are applied only when the cell list
							// built by command 66 has exactly as many entries as the alarm array.
							// A reply arriving before any analog reply, or with a different count,
							// leaves the cells unchanged.
							if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
							{
								for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStates[i];
								}
							}
							// Temperature alarms follow the same rule: they are copied only when
							// the sensor list from command 66 matches the alarm count one to one.
							if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
							{
								for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
								}
							}
							// Each flag is one bit test. ProtectStates2 bit 7 (mask 128) marks
							// full charge, and ProtectStates3 bits 0 and 1 give the Bluetooth and
							// Wi-Fi status.
							BmsInstance.PackStates.FullyCharge = ((packAlarms.packs[0].ProtectStates2 & 128) == 128);
							BmsInstance.PackStates.BTStatus = ((packAlarms.packs[0].ProtectStates3 & 1) == 1);
							BmsInstance.PackStates.WIFIStatus = ((packAlarms.packs[0].ProtectStates3 & 2) == 2);
							// InstructionsStates bits 1, 2, 7, 5 and 0 drive the charge MOS,
							// discharge MOS, heater, AC input and limit states; value 0x86, for
							// example, sets charge MOS, discharge MOS and heater and clears the
							// other two.
							BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
							BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
							BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 128) == 128);
							BmsInstance.PackStates.ACin = ((packAlarms.packs[0].InstructionsStates & 32) == 32);
							BmsInstance.PackStates.Limit = ((packAlarms.packs[0].InstructionsStates & 1) == 1);
							// The ControlStates byte feeds the enable toggles: bit 6 is the system
							// lock and bit 0 the beep alarm, both set-means-enabled.
							BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 64) == 64);
							// Charge and discharge direction come from the sign of the current
							// stored by the last command-66 reply, not from this packet; a current
							// of exactly zero sets both to false.
							BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0);
							BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0);
							// These two enables are inverted: a cleared bit 5 means the LED alarm
							// is enabled and a cleared bit 4 means the limit is enabled.
							BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 32) != 32);
							BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 16) != 16);
							BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
							// GetFaultStr, GetProtectStr and GetAlarmStr build the fault,
							// protection and warning texts from the raw state bytes. The texts are
							// stored per pack and then copied into the Current properties for the
							// selected pack.
							BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
							BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, new byte?(packAlarms.packs[0].InstructionsStates), new byte?(packAlarms.packs[0].ProtectStates3));
							BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
							BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
							BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
							// DefaultStatus makes this a one-time step. The first successful reply
							// seeds the 0x99_0809 system config from ControlStates bit 3,
							// inverted, then clears the flag, so later replies leave that setting
							// alone.
							if (DefaultStatus)
							{
								GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((packAlarms.packs[0].ControlStates & 8) != 8);
								DefaultStatus = false;
							}
							GlobalMaster.RestoreStatus();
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
					// Software version: exactly the first 20 bytes are read as ASCII and stripped
					// of NULs and spaces, so the payload must hold at least 20 bytes.
					string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SoftWareVersion = softWareVersion;
				}
				break;
			case 198:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The payload ends with a 10-byte hardware version, and everything before it
					// is the software version. A 30-byte payload yields 20 software bytes and 10
					// hardware bytes, so at least 10 bytes are required.
					int softWareLength = _rpack.Bytes.Length - 10;
					string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, softWareLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.PACESoftWareVersion = softWareVersion;
					string hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, softWareLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.HardwareVersion = hardwareVersion;
				}
				break;
			case 194:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// The character count is half of InfoLen. The first 20 characters form BMSInfo
					// and any beyond them form PACKInfo. With InfoLen 80 there are 40 characters,
					// 20 of each; with 40 or less, PACKInfo keeps its previous value.
					int length = _rpack.InfoLen / 2;
					bool hasPackInfo = false;
					int packInfoLength = length - 20;
					string softWareVersion = string.Empty;
					string packInfo = string.Empty;
					for (int i = 0; i < length; i++)
					{
						if (i <= 19)
						{
							// The whole payload is decoded to a string for every character, and
							// only character i is kept from each pass.
							string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
							softWareVersion += character;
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
					// NULs and spaces are stripped only after collecting, so padding anywhere in
					// the 20 characters disappears.
					softWareVersion = softWareVersion.Replace("\0", "").Replace(" ", "");
					if (hasPackInfo)
					{
						packInfo = packInfo.Replace("\0", "").Replace(" ", "");
						BmsInstance.PACKInfo = packInfo;
					}
					BmsInstance.BMSInfo = softWareVersion;
				}
				break;
			case 161:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Stored-record reply. An empty payload marks the end of the record stream and
					// clears IsReadBoardRecords; a non-empty one holds exactly one record.
					if (_rpack.Bytes.Length == 0)
					{
						BmsInstance.IsReadBoardRecords = false;
						break;
					}
					try
					{
						SinglePackData data = new SinglePackData();
						data.PackNo = 1;
						int index = 0;
						string time = string.Empty;
						// The six leading bytes are the year offset from 2000, then month, day,
						// hour, minute and second. They are written without zero padding, so a
						// byte 7 appears as 7, not 07 as in command 177.
						int year = _rpack.Bytes[index++] + 2000;
						time += year.ToString();
						time += "-";
						time += _rpack.Bytes[index++].ToString();
						time += "-";
						time += _rpack.Bytes[index++].ToString();
						time += " ";
						time += _rpack.Bytes[index++].ToString();
						time += ":";
						time += _rpack.Bytes[index++].ToString();
						time += ":";
						time += _rpack.Bytes[index++].ToString();
						data.DataTime = time;
						// Rows are numbered from 1 by the count already in BoardData; that count
						// is read here, before the row is queued for adding on the UI thread.
						data.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
						// Count-prefixed block: one count byte, then that many big-endian 16-bit
						// cell voltages kept as raw integers; bytes 0x0C 0xE4 store 3300.
						int voltageCount = _rpack.Bytes[index++];
						for (int i = 0; i < voltageCount; i++)
						{
							data.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]));
						}
						int temperatureCount = _rpack.Bytes[index++];
						for (int i = 0; i < temperatureCount; i++)
						{
							// Temperatures use the same 2730 offset and tenth scale as command 66:
							// raw 3000 gives 27.0.
							double temperature = ((ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) - 2730) / 10.0;
							data.Temperatures.Add(temperature);
						}
						// Current is cast to short so that values above 0x7FFF read as negative:
						// bytes 0xFF 0x9C give -100, stored as -1.00. Total voltage is in
						// thousandths, and both capacities are multiplied by 10.
						data.Current = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 100.0;
						data.TotalVoltage = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) / 1000.0;
						data.RemainingCapacity = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
						data.FullCapacity = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]) * 10;
						// SOC is the remaining-to-full ratio as a percentage, rounded to a whole
						// number and then clamped to the range 0 to 100.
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
						// Five state bytes follow the capacities. An instruction byte after them
						// is optional and stays 0 when the payload ends there.
						byte protectState1 = _rpack.Bytes[index++];
						byte protectState2 = _rpack.Bytes[index++];
						byte faultState = _rpack.Bytes[index++];
						byte alarmState1 = _rpack.Bytes[index++];
						byte alarmState2 = _rpack.Bytes[index++];
						byte instructionState = 0;
						// Count() >= index + 1 holds exactly when at least one unread byte
						// remains.
						if (_rpack.Bytes.Count<byte>() >= index + 1)
						{
							instructionState = _rpack.Bytes[index++];
						}
						// Max and Min need at least one voltage. An empty voltage block makes them
						// throw, and the catch below turns that into the end of reading.
						data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
						data.SingleMinVoltage = data.SingleBMSVoltages.Min();
						data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
						// Records carry a single fault byte, so 0 fills the second fault argument.
						// There is no fourth protect byte, so null is passed for it.
						data.ErrMsg = GetFaultStr(faultState, 0);
						data.ProtectMsg = GetProtectStr(protectState1, protectState2, new byte?(instructionState), null);
						data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
						// The flag is only tested here. While the record grid lacks its columns, a
						// message sized by this record's voltage and temperature counts is sent on
						// the GenBoardColumn token so the columns can be built.
						if (!BmsInstance.isGenedSaveRecordsCloumn)
						{
							Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count<double>(), data.Temperatures.Count<double>()), "GenBoardColumn");
						}
						// BoardData is bound to the view, so the row is added on the dispatcher,
						// followed by an empty ScrollLast1 message after each add.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate()
						{
							BmsInstance.BoardData.Add(data);
							Messenger.Default.Send<object>(new object(), "ScrollLast1");
						});
					}
					catch (Exception)
					{
						// Any decoding failure, such as a payload shorter than its counts imply,
						// ends the reading session instead of being logged or counted.
						BmsInstance.IsReadBoardRecords = false;
					}
					break;
				}
				// A null payload also ends record reading.
				BmsInstance.IsReadBoardRecords = false;
				break;
			case 177:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					string str = string.Empty;
					// Device clock: the same six-byte time layout as the records, but every field
					// after the year is padded to two digits with D2, so byte 7 becomes 07.
					int year = _rpack.Bytes[0] + 2000;
					str += year.ToString();
					str += "-";
					str += _rpack.Bytes[1].ToString("D2");
					str += "-";
					str += _rpack.Bytes[2].ToString("D2");
					str += " ";
					str += _rpack.Bytes[3].ToString("D2");
					str += ":";
					str += _rpack.Bytes[4].ToString("D2");
					str += ":";
					str += _rpack.Bytes[5].ToString("D2");
					BmsInstance.BMSTime = str;
					Task.Factory.StartNew(delegate()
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
					// Write acknowledgement for the first configuration step. A non-zero reply
					// code clears ShowExecuting and flashes the error flag for two seconds, but
					// the progress text still advances.
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					// Progress text is the localized Writing or Reading word plus the step out of
					// 15. From 208 to 231, even codes acknowledge writes and the next odd code
					// carries the read data for the same step.
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
				}
				break;
			case 209:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
					int index = 0;
					// Read layout shared by 209, 211, 213 and 215: an enable byte (non-zero means
					// enabled), three 16-bit values for warning, protection and recovery in
					// thousandths, then a delay byte in units of 100. Bytes 0x0C 0xE4 give 3.300,
					// and a delay byte of 5 gives 500.
					BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[index++];
					// The delay byte is widened to int before multiplying, so the largest byte,
					// 255, gives 25500 without wrapping.
					int protectionDelayValue = delay * 100;
					BmsInstance.FormCfg1[0].SetProtectionDelayValue(protectionDelayValue.ToString());
				}
				break;
			case 210:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
					int index = 0;
					// Same layout as command 209, written to FormCfg1[1].
					BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[index++];
					int protectionDelayValue = delay * 100;
					BmsInstance.FormCfg1[1].SetProtectionDelayValue(protectionDelayValue.ToString());
				}
				break;
			case 212:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					// Commands 212 and 213 are labelled step 4 and commands 214 and 215 step 3, so
					// the step label does not follow command order.
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
				}
				break;
			case 213:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
					int index = 0;
					// Same layout as command 209, written to FormCfg1[2].
					BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[index++];
					int protectionDelayValue = delay * 100;
					BmsInstance.FormCfg1[2].SetProtectionDelayValue(protectionDelayValue.ToString());
				}
				break;
			case 214:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
					int index = 0;
					// Same layout as command 209, written to FormCfg1[3].
					BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warnning / 1000.0, 3).ToString("F3"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
					byte delay = _rpack.Bytes[index++];
					int protectionDelayValue = delay * 100;
					BmsInstance.FormCfg1[3].SetProtectionDelayValue(protectionDelayValue.ToString());
				}
				break;
			case 216:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
					int index = 0;
					// Enable byte, two 16-bit values passed to BmsCfgs[0] without scaling, then a
					// delay byte in units of 100.
					BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
					ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
					byte delay = _rpack.Bytes[index++];
					BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
				}
				break;
			case 218:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
					int index = 0;
					BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[index++] != 0);
					// Values are read as signed 16-bit and stored as magnitudes: bytes 0xFF 0x38
					// give -200, which is stored as 200. This step fills BmsCfgs[2], not
					// BmsCfgs[1].
					short firstValue = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
					short secondValue = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
					byte delay = _rpack.Bytes[index++];
					BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
				}
				break;
			case 220:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
					int index = 0;
					// Temperature thresholds: an enable byte, then two triplets of warning,
					// protection and recovery values in tenths with 273 subtracted. Raw 3230 gives
					// 323.0 - 273 = 50.00, and raw 2630 gives -10.00.
					BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
					// The second triplet goes to FormCfg2[2], which has no enable byte of its own
					// and copies the enable flag of FormCfg2[0].
					BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
					ushort secondWarnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)secondWarnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)secondProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			case 222:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
					int index = 0;
					// Same layout as command 221, filling FormCfg2[1] and its partner FormCfg2[3].
					BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
					ushort secondWarnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)secondWarnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)secondProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			case 226:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
					int index = 0;
					// One signed value stored as a magnitude in Configs[3], then a delay byte
					// scaled by 25 rather than 100: byte 4 gives 100.
					short value = (short)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
					byte delay = _rpack.Bytes[index++];
					BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
				}
				break;
			case 228:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
					// Single-byte payload: a delay scaled by 25 into Configs[5], so byte 8 gives
					// 200.
					byte delay = _rpack.Bytes[0];
					BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
				}
				break;
			case 168:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
			case 160:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
					int index = 0;
					// First value in thousandths, second raw, into the third and fourth entries of
					// BmsCfgs[3]; command 182 fills the first two entries with the same layout.
					ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)firstValue / 1000.0);
					ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondValue);
				}
				break;
			case 181:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
			case 182:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
					int index = 0;
					// Same two-value layout as command 160, into Configs[0] and Configs[1] of
					// BmsCfgs[3].
					ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)firstValue / 1000.0);
					ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondValue);
				}
				break;
			case 174:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
					int index = 0;
					// Two 16-bit values (the first in thousandths) and a third single byte stored
					// raw, all in BmsCfgs[1].
					ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)firstValue / 1000.0);
					ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondValue);
					byte value = _rpack.Bytes[index++];
					BmsInstance.BmsCfgs[1].Configs[2].SetValue(value);
				}
				break;
			case 224:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowExecuting = false;
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
					int index = 0;
					// Like command 221, but with only one triplet and no partner row.
					BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			case 230:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Final write step: ShowExecuting is cleared at once, whatever the code, and
					// the progress text is emptied.
					BmsInstance.ShowExecuting = false;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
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
					// Final read step. The indicator is cleared here, so the error task does not
					// clear it again.
					BmsInstance.ShowExecuting = false;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					BmsInstance.ReadStatu = string.Empty;
					int index = 0;
					// The first triplet goes to FormCfg2[6] and the second to FormCfg2[5], which
					// takes the shared enable flag. This is the reverse of the index order used by
					// commands 221 and 223.
					BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[index++] != 0);
					ushort warnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort protect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
					ushort recovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
					BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
					ushort secondWarnning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)secondWarnning / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondProtect = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)secondProtect / 10.0, 2) - 273.0).ToString("F2"));
					ushort secondRecovery = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
				}
				break;
			case 166:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					// Three 16-bit values, each multiplied by 10: bytes 0x00 0x64 give 100, stored
					// as 1000. Unlike the configuration steps, this reply always flashes success.
					ushort firstValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
					ushort secondValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
					ushort thirdValue = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 237:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					// One 16-bit value stored unscaled, followed by a success flash.
					ushort value = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 235:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					// Exactly three bytes are expected: CAN protocol, RS-485 protocol and mode,
					// taken as raw bytes. Any other length sets all three to -1.
					if (_rpack.Bytes.Length == 3)
					{
						BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
						BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
						BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
						break;
					}
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -1;
				}
				break;
			case 96:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					// Two count-prefixed lists of one-byte protocol serials, CAN first, then
					// RS-485. New items are appended to whatever the lists already hold, and this
					// is done on the receive thread, not the dispatcher.
					byte canCount = _rpack.Bytes[index++];
					BmsInstance.CANProtocolNumber = canCount;
					for (int j = 0; j < canCount; j++)
					{
						BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
					}
					byte rs485Count = _rpack.Bytes[index++];
					BmsInstance.RS485ProtocolNumber = rs485Count;
					for (int j = 0; j < rs485Count; j++)
					{
						BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
					}
				}
				break;
			case 97:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					byte count = _rpack.Bytes[index++];
					// Element 0 of PACKCOMMAND selects ASCII names when 0, element 1 selects the
					// RS-485 list when 1 and the CAN list otherwise, and element 2 must equal the
					// count byte, or the whole reply is ignored.
					bool isAscii = _rpack.PACKCOMMAND[0] == 0;
					if (count == _rpack.PACKCOMMAND[2])
					{
						ObservableCollection<ProtocolItem> protocols = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
						for (int j = 0; j < count; j++)
						{
							// Each entry is a serial byte followed by a NUL-terminated name. The
							// terminator is consumed, and a name that runs to the end of the
							// payload is also accepted.
							byte protocolNumber = _rpack.Bytes[index++];
							string protocolName = "";
							if (isAscii)
							{
								while (index < _rpack.Bytes.Length)
								{
									string character = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
									if (character == "\0")
									{
										break;
									}
									protocolName += character;
								}
							}
							else
							{
								List<byte> nameBytes = new List<byte>();
								while (index < _rpack.Bytes.Length)
								{
									byte nameByte = _rpack.Bytes[index++];
									if (nameByte == 0)
									{
										break;
									}
									nameBytes.Add(nameByte);
								}
								// Non-ASCII names are decoded by their first byte: when its hex
								// form starts with E (0xE0 to 0xEF) the bytes are read as UTF-8,
								// otherwise as GB2312. An empty name gives an empty hex string and
								// takes the GB2312 path.
								if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
								{
									protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
								}
								else
								{
									protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
								}
							}
							// Names are matched to existing items by serial, so a name whose
							// serial was not listed by command 96 is discarded.
							ProtocolItem protocolItem = protocols.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
							if (protocolItem != null)
							{
								protocolItem.ProtocolName = protocolName;
							}
						}
					}
				}
				break;
			case 98:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					int index = 0;
					// Two bytes hold the selected CAN and RS-485 serials, and each is converted to
					// that item's position in its list. If no item has the serial, the setting
					// keeps its previous value.
					if (_rpack.Bytes.Length == 2)
					{
						byte canSerial = _rpack.Bytes[index++];
						for (int j = 0; j < BmsInstance.CANProtocolList.Count<ProtocolItem>(); j++)
						{
							if (BmsInstance.CANProtocolList[j].ProtocolSerial == canSerial)
							{
								BmsInstance.ProtocolSetting.CanProtocol = j;
								break;
							}
						}
						byte rs485Serial = _rpack.Bytes[index++];
						for (int j = 0; j < BmsInstance.RS485ProtocolList.Count<ProtocolItem>(); j++)
						{
							if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
							{
								BmsInstance.ProtocolSetting.RS485Protocol = j;
								break;
							}
						}
						// Mode is -2 on both paths here, while command 235 stores the device's own
						// mode byte or -1.
						BmsInstance.ProtocolSetting.Mode = -2;
						break;
					}
					BmsInstance.ProtocolSetting.CanProtocol = -1;
					BmsInstance.ProtocolSetting.RS485Protocol = -1;
					BmsInstance.ProtocolSetting.Mode = -2;
				}
				break;
			case 100:
				if (_rpack.Bytes != null)
				{
					// Network-info reply. Instead of calling RestoreStatus, this resets the
					// TaskManager communication entry for the pack selected in
					// SerialConnectViewModel to 0 and sets Analysed; commands 102, 103 and 128 do
					// the same.
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					int index = 0;
					// First data byte: 1 means supported with data following, 0 means unsupported
					// and flashes ShowUnSup, and any other value flashes an error.
					byte supportState = _rpack.Bytes[index++];
					if (supportState == 1)
					{
						byte networkState = _rpack.Bytes[index++];
						// Network states 0 to 4 map to localized resource keys; any other value
						// shows the literal text Unknown, which is not localized.
						switch (networkState)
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
						// Six bytes become 12 uppercase hex digits with the separators removed, so
						// bytes 0A 1B 2C 3D 4E 5F display as 0A1B2C3D4E5F.
						byte[] macBytes = new byte[6];
						Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
						string mac = BitConverter.ToString(macBytes).Replace("-", "");
						BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
						index += 6;
						// The rest is length-prefixed ASCII strings (a length byte, then that many
						// bytes) for Configs[2], [3], [5] and [6]. After the second string comes
						// one plain byte, shown as a number in Configs[4].
						byte length = _rpack.Bytes[index++];
						string text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = text;
						index += length;
						length = _rpack.Bytes[index++];
						text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = text;
						index += length;
						byte value = _rpack.Bytes[index++];
						BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value.ToString();
						length = _rpack.Bytes[index++];
						text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = text;
						index += length;
						length = _rpack.Bytes[index++];
						text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = text;
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					if (supportState == 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						break;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				break;
			case 102:
				if (_rpack.Bytes != null)
				{
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					int index = 0;
					byte supportState = _rpack.Bytes[index++];
					if (supportState == 1)
					{
						// One length-prefixed ASCII string, stripped of NULs and spaces, goes into
						// SystemCfgs[9].
						byte length = _rpack.Bytes[index++];
						string text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
						BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					}
					if (supportState == 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						break;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				break;
			case 103:
				if (_rpack.Bytes != null)
				{
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					// Byte 5 is the status: 0 is success, 1 is unsupported, and anything else is
					// an error. On success, bytes 3 and 4 form a 16-bit sub-code, so bytes 0x0F
					// and 0x04 give 0x0F04.
					if (_rpack.Bytes[5] == 0)
					{
						switch ((_rpack.Bytes[3] << 8) + _rpack.Bytes[4])
						{
						// Sub-code 0x0F03 carries no data. Returning from inside the inner switch
						// ends the method, the same effect as break since nothing follows.
						case 0x0F03:
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
							return;
						case 0x0F04:
							// Byte 8 is shown with the suffix " dbm*(-1)", so a byte of 65
							// displays as 65 dbm*(-1). A zero byte instead writes the localized
							// BlueToothName error text and flashes an error.
							if (_rpack.Bytes[8] > 0)
							{
								BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								return;
							}
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						// Same rule as 0x0F04, for SystemCfgs[11], with the SSID error text.
						case 0x0F05:
							if (_rpack.Bytes[8] > 0)
							{
								BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								return;
							}
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						// Any other sub-code with a success status is still reported as an error.
						default:
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
							return;
						}
					}
					if (_rpack.Bytes[5] == 1)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowUnSup = true;
							Thread.Sleep(2000);
							BmsInstance.ShowUnSup = false;
						});
						break;
					}
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
				}
				break;
			case 128:
				if (_rpack.Bytes != null)
				{
					BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
					BootStrapper.Resolve<TaskManager>().Analysed = true;
					if (_rpack.num != 0)
					{
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					int index = 0;
					// Four bytes: clock source (0 external, otherwise internal), MCU status (0
					// normal, otherwise abnormal), then a 16-bit operating time shown as its plain
					// number.
					BmsInstance.MCUFreqClockType = (_rpack.Bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
					BmsInstance.AbnormalStatusOfMCU = (_rpack.Bytes[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
					ushort operatingTime = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
					BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
					Task.Factory.StartNew(delegate()
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
				}
				break;
			case 240:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					// Only on a zero reply code are the two thresholds updated, each built from a
					// two-byte pair by GlobalMaster.ByteArray2Int. The message window runs for
					// every non-null payload and receives num == 0 as its success flag.
					if (_rpack.num == 0)
					{
						GlobalMaster.GetSystemConfig("PolarHighTemperatureProtectThreshold").SetValue = GlobalMaster.ByteArray2Int(new byte[]
						{
							_rpack.Bytes[0],
							_rpack.Bytes[1]
						});
						GlobalMaster.GetSystemConfig("PolarHighTemperatureRecoveryThreshold").SetValue = GlobalMaster.ByteArray2Int(new byte[]
						{
							_rpack.Bytes[2],
							_rpack.Bytes[3]
						});
					}
					GlobalMaster.MessageWindowInfo(new bool?(_rpack.num == 0), null, MessageBoxIcon.None, new string[0]);
				}
				break;
			case 255:
				if (_rpack.Bytes != null)
				{
					GlobalMaster.RestoreStatus();
					if (_rpack.num == 0)
					{
						// Only a zero reply code with more than 25 bytes and a first byte of 229
						// is checked. A 25-byte prefix equal to the fixed array flashes success,
						// and a mismatch flashes an error. Shorter replies and replies with a
						// different first byte show nothing.
						if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
						{
							byte[] expectedPrefix = new byte[]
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
							if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
							{
								Task.Factory.StartNew(delegate()
								{
									BmsInstance.ShowSuccess = true;
									Thread.Sleep(1000);
									BmsInstance.ShowSuccess = false;
								});
								break;
							}
							Task.Factory.StartNew(delegate()
							{
								BmsInstance.ShowErr = true;
								Thread.Sleep(2000);
								BmsInstance.ShowErr = false;
							});
						}
					}
				}
				break;
			default:
				// Any other command is treated as a plain acknowledgement: a non-zero reply code
				// flashes an error for two seconds and zero flashes success for one second. A null
				// payload shows neither and skips RestoreStatus.
				if (_rpack.Bytes != null)
				{
					if (_rpack.num != 0)
					{
						GlobalMaster.RestoreStatus();
						Task.Factory.StartNew(delegate()
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
					}
					else
					{
						GlobalMaster.RestoreStatus();
						Task.Factory.StartNew(delegate()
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
