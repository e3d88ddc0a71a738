/*
 * Decodes reply packets from one serial battery-management protocol and writes the decoded values
 * into the shared BmsInstance model, the GlobalMaster settings and the TaskManager counters.
 * AnalyseData is the single entry point: it switches on the packet's command byte, checks the
 * payload, and then parses it with a running byte index where most multi-byte fields are
 * big-endian. Live monitoring replies fill the entry for the selected pack and rebuild its cell
 * and temperature collections on the UI thread. A numbered read/write sequence of settings replies
 * updates ReadStatu with a step label and fills the FormCfg and BmsCfgs tables. Other replies
 * cover versions, stored records, protocol lists and wireless information. Short ShowSuccess,
 * ShowErr and ShowUnSup flashes are raised from pool tasks that sleep and then clear the flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol;

public partial class OT039_DORRAZO_UART_HS001_V10 : RS232Protocal
{
	/// <summary>
	/// Handles one received packet, choosing the branch from _rpack.cmd. Most branches do nothing
	/// when Bytes is null. In most branches a nonzero _rpack.num is treated as a failed reply and
	/// raises the error flash. Most successful paths call GlobalMaster.RestoreStatus. The branches
	/// that handle wireless and MCU replies instead reset the TaskManager communication slot and
	/// set Analysed.
	/// </summary>
	public override void AnalyseData(RecivePack _rpack)
	{
		byte cmd = _rpack.cmd;
		switch (cmd)
		{
		case 99:
			// Result code 9 is the only value here that raises the fault notice. Any other value
			// counts as success. Both paths call RestoreStatus first.
			if (_rpack.num == 9)
			{
				GlobalMaster.RestoreStatus();
				// Notice.Show is a UI call, so it is marshalled through DispatcherHelper instead
				// of being run on the receiving thread.
				DispatcherHelper.CheckBeginInvokeOnUI(delegate
				{
					Notice.Show(GlobalMaster.GetStringResourceByKey(new string[2] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
				});
			}
			else
			{
				GlobalMaster.RestoreStatus();
				Task.Factory.StartNew(delegate
				{
					// The success flash runs on a pool task so the one-second sleep does not block
					// packet handling. The flag is cleared when the sleep ends.
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 0:
			// The reply must carry at least 20 bytes, but the whole buffer is converted, not only
			// the first 20.
			if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
			{
				GlobalMaster.RestoreStatus();
				// Null padding and spaces are removed, so a padded field such as "AB\0\0 " is
				// stored as "AB".
				BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
			}
			break;
		case 144:
			if (_rpack.Bytes != null)
			{
				// Only the first payload byte is passed to InitPACKS.
				BmsInstance.InitPACKS(_rpack.Bytes[0]);
				GlobalMaster.RestoreStatus();
			}
			break;
		case 66:
			if (_rpack.Bytes != null)
			{
				// Only packs[0] is read from the parsed result, so a reply is applied to one pack
				// at a time.
				PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
				if (analog != null && analog.packs[0] != null)
				{
					// SelectPack is 1-based, so SelectPack 1 writes MonitoringData[0]. The scalar
					// fields below are copied on the calling thread.
					BmsInstance.CurrentAdr = _rpack.adr;
					// Scaling: a raw total of 52000 becomes 52.0 after the division by 1000, and a
					// raw current of 1500 becomes 15.0 after the division by 100.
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
					if (analog.packs[0].BatteryNum > 0)
					{
						// Collection changes are queued to the UI thread. The delegate reads
						// BmsInstance.SelectPack when it runs, not when it is queued.
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
							{
								// The old per-cell alarm and balance flags are copied out before
								// Clear so they can be carried into the rebuilt list by position.
								ObservableCollection<PACKData.AlarmEnum> alarmList = new ObservableCollection<PACKData.AlarmEnum>();
								ObservableCollection<bool> balanceList = new ObservableCollection<bool>();
								foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
								{
									alarmList.Add(singleBattery.Alarm);
									balanceList.Add(singleBattery.IsBalanced);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int j = 0; j < analog.packs[0].BatteryNum; j++)
								{
									// Old flags are kept only when the new cell count is not
									// larger than the old list. With 16 old cells and 16 new ones,
									// each cell keeps its flags. With 20 new cells, every cell
									// starts with the default alarm and false for balancing.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, analog.packs[0].SingleBatteryVoltages[j], (analog.packs[0].BatteryNum <= alarmList.Count) ? alarmList[j] : default(PACKData.AlarmEnum), (analog.packs[0].BatteryNum <= balanceList.Count) ? balanceList[j] : false, false));
								}
							}
							else
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									// On the first fill there is no earlier state, so cells are
									// created from the voltage alone.
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
								}
							}
						});
						// Max and min are taken from the raw voltage array on the calling thread,
						// so they are set even before the queued UI rebuild has run.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
						// IndexOf returns the first match and +1 makes the index 1-based. For
						// voltages [3300, 3310, 3310], the max is 3310 at index 2.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
						// The difference is in the raw units of the cell voltages. For example,
						// 3310 − 3300 gives 10.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
					}
					if (analog.packs[0].TemperatureNum > 0)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
							{
								ObservableCollection<PACKData.AlarmEnum> temperatureAlarms = new ObservableCollection<PACKData.AlarmEnum>();
								foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
								{
									temperatureAlarms.Add(temperature.Alarm);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int k = 0; k < analog.packs[0].TemperatureNum; k++)
								{
									// The last two temperature slots are named as the MOS and
									// environment readings, and the rest are numbered. With
									// TemperatureNum 6, slots 0 to 3 become header 1 to 4, slot 4
									// is MOS and slot 5 is ENV.
									if (k < analog.packs[0].TemperatureNum - 2)
									{
										// The raw reading minus 2730, times 0.1, rounded to one
										// decimal: 2980 gives 25.0. Unlike the cell rule, the old
										// alarm is kept for each index that existed before.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round((analog.packs[0].Temperatures[k] - 2730) * 0.1, 1), (k < temperatureAlarms.Count) ? temperatureAlarms[k] : default(PACKData.AlarmEnum)));
									}
									else if (k == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[k] - 2730) * 0.1, 1), (k < temperatureAlarms.Count) ? temperatureAlarms[k] : default(PACKData.AlarmEnum)));
									}
									else if (k == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[k] - 2730) * 0.1, 1), (k < temperatureAlarms.Count) ? temperatureAlarms[k] : default(PACKData.AlarmEnum)));
									}
								}
							}
							else
							{
								// First fill: the same naming and conversion, with no alarms to
								// carry over.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int l = 0; l < analog.packs[0].TemperatureNum; l++)
								{
									if (l < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (l + 1), Math.Round((analog.packs[0].Temperatures[l] - 2730) * 0.1, 1)));
									}
									else if (l == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[l] - 2730) * 0.1, 1)));
									}
									else if (l == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[l] - 2730) * 0.1, 1)));
									}
								}
							}
						});
					}
					// CurrentMonitoringData is pointed at the selected pack's entry, so views
					// reading it see the values just written.
					BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
					GlobalMaster.RestoreStatus();
					break;
				}
				// This is reached only when packs[0] is null, because the success path leaves the
				// switch at the break above. A log entry is written only when logging is enabled,
				// and errIndex counts the discarded reply.
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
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
					// Parsing and applying are inside the try, so an exception at any step ends in
					// the catch, which logs and counts the error.
					PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
					if (alarms == null || alarms.packs[0] == null)
					{
						if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
						{
							LogHelper.WriteLog("解析44命令失败,丢弃");
						}
						BootStrapper.Resolve<TaskManager>().errIndex++;
						break;
					}
					// VAlarm is taken directly from the pack-voltage alarm field.
					BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
					// The two equalisation bytes are turned into per-cell balance flags by
					// BalancedStatus2Array.
					bool[] balancedStates = BalancedStatus2Array(new byte[2] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
					// Cell alarms and balance flags are applied only when the alarm array has the
					// same length as the cell list that the monitoring reply built. Otherwise the
					// per-cell part is skipped and the rest still applies.
					if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
					{
						for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
						{
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStates[i];
						}
					}
					// Temperature alarms follow the same rule and need a count that matches the
					// current Temperatures list.
					if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
					{
						for (int j = 0; j < alarms.packs[0].TemperatureAlarms.Length; j++)
						{
							BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarms.packs[0].TemperatureAlarms[j];
						}
					}
					// Single-bit tests: ProtectStates2 bit 7 is fully charged, and ProtectStates3
					// bits 0 and 1 are the two wireless link states.
					BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 128;
					BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 1) == 1;
					BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 2) == 2;
					// InstructionsStates bits: bit 1 charge MOS, bit 2 discharge MOS, bit 7 fan,
					// bit 5 ACin and bit 0 Limit. A value of 0x86, for example, sets charge MOS,
					// discharge MOS and fan.
					BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
					BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
					BmsInstance.PackStates.UpdateFanEnable((alarms.packs[0].InstructionsStates & 0x80) == 128);
					BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 32;
					BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
					// ControlStates bit 6 drives the system-lock flag.
					BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 64);
					// The charge and discharge flags come from the sign of the current stored by
					// the monitoring reply, not from this packet. A current of zero leaves both
					// false.
					BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
					BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
					// These two ControlStates bits are inverted: a clear bit means enabled.
					// ControlStates 0x20 therefore disables the LED alarm and enables the limit.
					BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 32);
					BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 16);
					// Beep enable uses bit 0 directly.
					BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
					// Fault, protection and warning texts are stored per pack and then mirrored
					// into the Current properties used for the selected pack.
					BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
					BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
					BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
					BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
					BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
					// DefaultStatus makes this a one-time action. Only the first alarm reply after
					// the flag is set copies the inverted ControlStates bit 3 into system config
					// "0x99_0809", and the flag is then cleared.
					if (DefaultStatus)
					{
						GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
						DefaultStatus = false;
					}
					GlobalMaster.RestoreStatus();
				}
				catch (Exception ex)
				{
					// Exceptions raised anywhere in the parse are logged when logging is enabled
					// and counted in errIndex. The model may already have been partly updated when
					// this happens.
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
			}
			break;
		case 193:
			// Only the first 20 bytes are used as the software version, even if the reply is
			// longer.
			if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
			{
				GlobalMaster.RestoreStatus();
				string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
				BmsInstance.SoftWareVersion = softWareVersion;
			}
			break;
		case 198:
			if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
			{
				GlobalMaster.RestoreStatus();
				// The last 10 bytes hold the hardware version and everything before them is the
				// software version. A 30-byte payload splits 20/10, and a 10-byte payload gives an
				// empty software version.
				int versionLength = _rpack.Bytes.Length - 10;
				string paceSoftWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength) ?? "").Replace("\0", "").Replace(" ", "");
				BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
				string hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
				BmsInstance.HardwareVersion = hardwareVersion;
			}
			break;
		case 194:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				// The character count is half of InfoLen, capped by the buffer length. For InfoLen
				// 80 and 40 bytes, 40 characters are read.
				int infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
				bool hasPackInfo = false;
				int packInfoLength = infoLength - 20;
				string bmsInfo = string.Empty;
				string packInfo = string.Empty;
				for (int m = 0; m < infoLength; m++)
				{
					// Characters 0 to 19 form the BMS text.
					if (m <= 19)
					{
						string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(m, 1);
						bmsInfo += character;
						continue;
					}
					// Any character past position 19 marks the reply as carrying pack text, so
					// PACKInfo keeps its old value when the payload is 20 characters or shorter.
					hasPackInfo = true;
					if (m - 20 < packInfoLength)
					{
						string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(m, 1);
						packInfo += character;
					}
				}
				// Both texts are stripped of nulls and spaces before they are stored.
				bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
				if (hasPackInfo)
				{
					packInfo = packInfo.Replace("\0", "").Replace(" ", "");
					BmsInstance.PACKInfo = packInfo;
				}
				BmsInstance.BMSInfo = bmsInfo;
			}
			break;
		case 161:
			// A null or empty payload clears IsReadBoardRecords, which ends the record read.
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
				byte[] bytes = _rpack.Bytes;
				SinglePackData data = new SinglePackData();
				// Records are stored with PackNo 1.
				data.PackNo = 1;
				int index = 0;
				string text = string.Empty;
				// The year byte is offset by 2000 and the other fields are not zero-padded, so a
				// month byte of 5 gives "-5-". The BMS time reply below pads to two digits.
				int year = bytes[index++] + 2000;
				text += year;
				text += "-";
				text += bytes[index++];
				text += "-";
				text += bytes[index++];
				text += " ";
				text += bytes[index++];
				text += ":";
				text += bytes[index++];
				text += ":";
				text += bytes[index++];
				data.DataTime = text;
				// The row number is taken from BoardData's count before the queued Add runs.
				data.Index = BmsInstance.BoardData.Count() + 1;
				// The layout is a count byte followed by that many two-byte values, and the same
				// holds for the temperature block that follows.
				int voltageCount = bytes[index++];
				for (int i = 0; i < voltageCount; i++)
				{
					// C# evaluates operands left to right, so the first index++ reads the high
					// byte. The bytes 0x0C,0xE4 give 3300.
					data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
				}
				int temperatureCount = bytes[index++];
				for (int j = 0; j < temperatureCount; j++)
				{
					// The raw value minus 2730, divided by 10: 2980 gives 25.0.
					double temperature = ((ushort)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
					data.Temperatures.Add(temperature);
				}
				// The cast to short keeps the sign: 0xFF,0x38 is −200, which becomes −2.0.
				data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100.0;
				data.TotalVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]) / 1000.0;
				// Both capacities are stored as the raw value times 10.
				data.RemainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
				data.FullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]) * 10;
				// SOC is the remaining capacity as a percentage of the full capacity, rounded and
				// then clamped to 0–100. For example, 500 and 1000 give 50.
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
				byte protectStates1 = bytes[index++];
				byte protectStates2 = bytes[index++];
				byte errStates = bytes[index++];
				byte alarmStates1 = bytes[index++];
				byte alarmStates2 = bytes[index++];
				// The instruction byte is optional. It is read only if one byte remains after the
				// alarm bytes, and it defaults to 0 otherwise.
				byte instructionStates = 0;
				if (bytes.Count() >= index + 1)
				{
					instructionStates = bytes[index++];
				}
				data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
				data.SingleMinVoltage = data.SingleBMSVoltages.Min();
				data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
				// Records carry one error byte and no third protection byte, so 0 and null are
				// passed in their place.
				data.ErrMsg = GetFaultStr(errStates, 0);
				data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates, null);
				data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
				// While the record columns have not been generated, a message carrying the cell
				// and temperature counts of this record is sent so the columns can be built to
				// match.
				if (!BmsInstance.isGenedSaveRecordsCloumn)
				{
					Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
				}
				// The row is added on the UI thread and is then followed by the scroll message.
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
			break;
		case 177:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				string text = string.Empty;
				// The six bytes are year offset from 2000, then month, day, hour, minute and
				// second, each padded with "D2", so a byte value 3 shows as "03".
				int year = bytes[0] + 2000;
				text += year;
				text += "-";
				text += bytes[1].ToString("D2");
				text += "-";
				text += bytes[2].ToString("D2");
				text += " ";
				text += bytes[3].ToString("D2");
				text += ":";
				text += bytes[4].ToString("D2");
				text += ":";
				text += bytes[5].ToString("D2");
				BmsInstance.BMSTime = text;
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
				// Write acknowledgement for step 1 of the 15-step settings sequence. A nonzero
				// result flashes the error and hides the executing indicator, and the step label
				// is still updated afterwards.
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
				// The status shows the localised "Writing" text followed by the step, such as
				// "(1/15)".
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
				// Read reply for step 1. The step label is set before the payload is parsed, even
				// when num reported a failure.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// The first byte is the enable flag, and any nonzero value enables.
				BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
				// The three thresholds are big-endian values divided by 1000 and shown with three
				// decimals: 0x0D,0x48 is 3400, which shows as "3.400".
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				// The delay byte is scaled by 100, so 5 becomes "500".
				int delay = bytes[index++];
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
				// Write acknowledgement for step 2.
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
				// Step 2 fills FormCfg1[1] with the same layout of enable, three thresholds and
				// delay.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				int delay = bytes[index++];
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
				// Write acknowledgement for step 4. The step labels follow the strings, not the
				// order of the command codes.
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
				// Step 4 fills FormCfg1[2] with the same threshold layout.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				int delay = bytes[index++];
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
				// Write acknowledgement for step 3.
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
				// Step 3 fills FormCfg1[3] with the same threshold layout.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
				int delay = bytes[index++];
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
				// Write acknowledgement for step 5.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 5 fills BmsCfgs[0]: enable, two raw 16-bit values with no scaling, and the
				// delay times 100.
				BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
				ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
				ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
				int delay = bytes[index++];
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
				// Write acknowledgement for step 6.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 6 writes to BmsCfgs[2], not BmsCfgs[1].
				BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
				// The values are read as signed 16-bit and stored as magnitudes: 0xFF,0x38 is
				// −200, which is stored as 200.
				short firstValue = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
				short secondValue = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
				int delay = bytes[index++];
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
				// Write acknowledgement for step 9.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// The first enable byte is applied to both FormCfg2[0] and FormCfg2[2], and six
				// thresholds follow: three for each entry.
				BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// The temperature thresholds are divided by 10 and then 273 is subtracted, shown
				// with two decimals: 3230 shows as "50.00".
				BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
				ushort secondWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
				// Write acknowledgement for step 10.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 10 fills FormCfg2[1] and FormCfg2[3] from one shared enable byte, with the
				// same conversion.
				BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
				ushort secondWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
				// Write acknowledgement for step 7.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 7 has no enable byte. The signed value is stored as its magnitude in
				// BmsCfgs[2].Configs[3].
				short firstValue = (short)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(firstValue));
				int secondValue = bytes[index++];
				// The single byte is scaled by 25, so 4 becomes 100.
				BmsInstance.BmsCfgs[2].Configs[4].SetValue(secondValue * 25);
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
				// Write acknowledgement for step 11.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Only the first byte is used. It is scaled by 25 into BmsCfgs[2].Configs[5].
				byte value = bytes[index];
				BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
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
				// Write acknowledgement for step 13.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 13: the first value is divided by 1000 into BmsCfgs[3].Configs[2], and the
				// second is stored raw.
				ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[2].SetValue(firstValue / 1000.0);
				ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[3].SetValue(secondValue);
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
				// Write acknowledgement for step 12.
				BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 12 fills BmsCfgs[3].Configs[0] (divided by 1000) and Configs[1] (raw).
				ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[0].SetValue(firstValue / 1000.0);
				ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[3].Configs[1].SetValue(secondValue);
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
				// Write acknowledgement for step 8.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 8 fills BmsCfgs[1]: a value divided by 1000, a raw 16-bit value and a raw
				// single byte.
				ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[0].SetValue(firstValue / 1000.0);
				ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.BmsCfgs[1].Configs[1].SetValue(secondValue);
				byte thirdValue = bytes[index++];
				BmsInstance.BmsCfgs[1].Configs[2].SetValue(thirdValue);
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
				// Write acknowledgement for step 14.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Step 14 fills FormCfg2[4] with one enable byte and three temperature thresholds.
				BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		case 230:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				// This is the final write acknowledgement, so the executing indicator is hidden
				// and the step label is cleared.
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
				// This is the final read reply. ShowExecuting is cleared here on the calling
				// thread, which is why its error task only toggles ShowErr.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// The enable byte is read into FormCfg2[6] and copied to FormCfg2[5]. The first
				// set of thresholds goes to entry 6 and the second to entry 5.
				BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
				ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));
				ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protect / 10.0, 2) - 273.0).ToString("F2"));
				ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
				BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
				ushort secondWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtect / 10.0, 2) - 273.0).ToString("F2"));
				ushort secondRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
			}
			break;
		case 166:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				// Three 16-bit values are each scaled by 10 into SystemCfgs[5], so 12 becomes 120.
				BmsInstance.SystemCfgs[5].Configs[0].SetValue = firstValue * 10;
				ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[1].SetValue = secondValue * 10;
				ushort thirdValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[5].Configs[2].SetValue = thirdValue * 10;
				Task.Factory.StartNew(delegate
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// One raw 16-bit value is stored into SystemCfgs[3].Configs[0].
				ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case 235:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Exactly three bytes fill CAN protocol, RS485 protocol and mode. Any other length
			// sets all three to −1.
			if (bytes.Length == 3)
			{
				BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
				BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
				BmsInstance.ProtocolSetting.Mode = bytes[index++];
				break;
			}
			BmsInstance.ProtocolSetting.CanProtocol = -1;
			BmsInstance.ProtocolSetting.RS485Protocol = -1;
			BmsInstance.ProtocolSetting.Mode = -1;
			break;
		}
		case 96:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes.Length == 0)
				{
					break;
				}
				// The layout is a CAN count and that many serial bytes, then an RS485 count and
				// its serials. Bytes {2,5,7,1,9} give CAN [5,7] and RS485 [9]. The loops stop
				// early at the end of the buffer.
				byte canCount = bytes[index++];
				BmsInstance.CANProtocolNumber = canCount;
				for (int i = 0; i < canCount && index < bytes.Length; i++)
				{
					// Items are appended to the existing lists.
					BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
				}
				// A reply that ends after the CAN block leaves the RS485 count and list untouched.
				if (index >= bytes.Length)
				{
					break;
				}
				byte rs485Count = bytes[index++];
				BmsInstance.RS485ProtocolNumber = rs485Count;
				for (int j = 0; j < rs485Count && index < bytes.Length; j++)
				{
					BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
				}
			}
			break;
		case 97:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes.Length == 0)
				{
					break;
				}
				byte count = bytes[index++];
				// PACKCOMMAND supplies the request context: [0] selects ASCII names when it is 0,
				// [1] equal to 1 selects the RS485 list and any other value selects CAN, and [2]
				// is the expected count.
				bool isAscii = _rpack.PACKCOMMAND[0] == 0;
				// A reply whose count byte differs from the requested count is dropped without
				// changes.
				if (count != _rpack.PACKCOMMAND[2])
				{
					break;
				}
				ObservableCollection<ProtocolItem> protocolList = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
				for (int i = 0; i < count && index < bytes.Length; i++)
				{
					// Each entry is a serial byte followed by a name that ends at a zero byte or
					// at the end of the buffer.
					byte protocolNumber = bytes[index++];
					string name = "";
					if (isAscii)
					{
						while (index < bytes.Length)
						{
							string character = Encoding.ASCII.GetString(bytes, index++, 1);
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
						while (index < bytes.Length)
						{
							byte value = bytes[index++];
							if (value == 0)
							{
								break;
							}
							nameBytes.Add(value);
						}
						// When the hex text of the name starts with "E", meaning the first byte is
						// in 0xE0–0xEF, it is decoded as UTF-8 and otherwise as GB2312. An empty
						// name gives an empty string.
						if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
						{
							name = Encoding.UTF8.GetString(nameBytes.ToArray());
						}
						else
						{
							name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
						}
					}
					// Names are attached only to items already in the list by serial, so the list
					// reply has to be handled before this one. Unknown serials are ignored.
					ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
					if (protocolItem != null)
					{
						protocolItem.ProtocolName = name;
					}
				}
			}
			break;
		case 98:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// Two bytes hold the current CAN and RS485 serials, and they are mapped to
				// positions in the lists. With CAN serials [3,8], a byte of 8 gives CanProtocol 1.
				// A serial that is not found leaves the previous value.
				if (bytes.Length == 2)
				{
					byte canSerial = bytes[index++];
					for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
					{
						if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
						{
							BmsInstance.ProtocolSetting.CanProtocol = i;
							break;
						}
					}
					byte rs485Serial = bytes[index++];
					for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
					{
						if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
						{
							BmsInstance.ProtocolSetting.RS485Protocol = j;
							break;
						}
					}
					// Mode is set to −2 on both paths, unlike the three-byte reply above, which
					// reads the mode from the payload.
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
				// The communication slot for the pack selected in SerialConnectViewModel is reset
				// and Analysed is set before the result code is checked.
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes[index++] == 1)
				{
					// Byte 0 is the flag, byte 1 the state and bytes 2–7 a six-byte field, so the
					// first length byte is at 8. The loop walks five fields, and field 2 is a
					// single byte rather than being length-prefixed.
					int fieldEnd = index + 7;
					int fieldCount = 0;
					while (fieldCount < 5 && fieldEnd < bytes.Length)
					{
						// With lengths 4, 5, a single byte, then 3 and 2, fieldEnd goes
						// 8→13→19→20→24→27, so at least 27 bytes are needed.
						fieldEnd += (fieldCount == 2) ? 1 : (bytes[fieldEnd] + 1);
						fieldCount++;
					}
					// The walk stops at the end of the buffer, so fewer than five fields, or a
					// last field that runs past the end, raises the error flash before anything is
					// stored.
					if (fieldCount < 5 || fieldEnd > bytes.Length)
					{
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					byte state = bytes[index++];
					// State values 0–4 map to localised texts, and any other value shows
					// "Unknown".
					switch (state)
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
					byte[] macBytes = new byte[6];
					Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
					// The six bytes are shown as twelve uppercase hex digits without separators.
					string macText = BitConverter.ToString(macBytes).Replace("-", "");
					BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macText;
					index += 6;
					// Each text is a length byte followed by that many ASCII bytes, with nulls and
					// spaces removed, and the index then moves past it.
					int firstLength = bytes[index++];
					string firstText = (Encoding.ASCII.GetString(_rpack.Bytes, index, firstLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firstText;
					index += firstLength;
					int secondLength = bytes[index++];
					string secondText = (Encoding.ASCII.GetString(_rpack.Bytes, index, secondLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = secondText;
					index += secondLength;
					// This single byte is the field the walk above counted as one byte.
					int number = bytes[index++];
					BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = number.ToString();
					int thirdLength = bytes[index++];
					string thirdText = (Encoding.ASCII.GetString(_rpack.Bytes, index, thirdLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = thirdText;
					index += thirdLength;
					int fourthLength = bytes[index++];
					string fourthText = (Encoding.ASCII.GetString(_rpack.Bytes, index, fourthLength) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = fourthText;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
				// When the flag is not 1, the same byte decides the notice: 0 shows "unsupported"
				// and anything else shows the error notice.
				if (bytes[0] == 0)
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
		case 102:
			if (_rpack.Bytes != null)
			{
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				if (bytes[index++] == 1)
				{
					// The length byte must fit in the bytes that follow it. With 10 bytes and the
					// length at index 1, at most 8 is accepted.
					if (index >= bytes.Length || bytes[index] > bytes.Length - index - 1)
					{
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					}
					byte length = bytes[index++];
					string text = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
					BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowSuccess = true;
						Thread.Sleep(1000);
						BmsInstance.ShowSuccess = false;
					});
					break;
				}
				// The same flag rule applies here: when the first byte is not 1, a 0 in that
				// byte means the feature is unsupported.
				if (bytes[0] == 0)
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
		case 103:
			if (_rpack.Bytes != null)
			{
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
				byte[] bytes = _rpack.Bytes;
				// Byte 5 is the status: 0 is handled by the 16-bit value in bytes 3 and 4, 1 shows
				// "unsupported" and anything else is an error.
				if (bytes[5] == 0)
				{
					switch ((bytes[3] << 8) + bytes[4])
					{
					case 3843:
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowSuccess = true;
							Thread.Sleep(1000);
							BmsInstance.ShowSuccess = false;
						});
						break;
					case 3844:
						// A positive byte 8 is shown with the suffix, so 60 becomes "60 dbm*(-1)".
						// A zero stores an error text and raises the error flash.
						if (bytes[8] > 0)
						{
							BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
							break;
						}
						BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					case 3845:
						// Same handling as above, written into SystemCfgs[11] instead of
						// SystemCfgs[10].
						if (bytes[8] > 0)
						{
							BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
							Task.Factory.StartNew(delegate
							{
								BmsInstance.ShowSuccess = true;
								Thread.Sleep(1000);
								BmsInstance.ShowSuccess = false;
							});
							break;
						}
						BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
						Task.Factory.StartNew(delegate
						{
							BmsInstance.ShowErr = true;
							Thread.Sleep(2000);
							BmsInstance.ShowErr = false;
						});
						break;
					default:
						// An unrecognised value in bytes 3 and 4 counts as an error.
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
				if (bytes[5] == 1)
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
		case 128:
			if (_rpack.Bytes != null)
			{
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
				byte[] bytes = _rpack.Bytes;
				int index = 0;
				// A nonzero byte 0 selects the "internal" text and a nonzero byte 1 selects the
				// "abnormal" text.
				BmsInstance.MCUFreqClockType = ((bytes[index++] != 0) ? ResourceManager.Current.GetStringResourceByKey("internal") : ResourceManager.Current.GetStringResourceByKey("external"));
				BmsInstance.AbnormalStatusOfMCU = ((bytes[index++] != 0) ? ResourceManager.Current.GetStringResourceByKey("abnormal") : ResourceManager.Current.GetStringResourceByKey("normal"));
				// Bytes 2 and 3 form a big-endian count that is stored as text.
				ushort operatingTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
				BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		case byte.MaxValue:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				if (_rpack.num == 0)
				{
					byte[] bytes = _rpack.Bytes;
					// Only a successful reply longer than 25 bytes whose first byte is 229 is
					// checked. Any other reply shows no flash.
					if (bytes.Length > 25 && bytes[0] == 229)
					{
						byte[] expected = new byte[25]
						{
							229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
							173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
							188, 230, 152, 175, 58
						};
						// The first 25 bytes must match the table exactly to show success, and any
						// difference shows the error flash.
						if (bytes.Take(25).SequenceEqual(expected))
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
					}
				}
			}
			break;
		case 241:
			if (_rpack.Bytes != null)
			{
				GlobalMaster.RestoreStatus();
				if (_rpack.num == 0)
				{
					byte[] bytes = _rpack.Bytes;
					// Each pair is combined as a big-endian value times 0.1, so 0x01,0xF4 is 500,
					// which becomes 50.0.
					BmsInstance.SystemCfgs[13].Configs[0].SetValue = ((bytes[0] << 8) | bytes[1]) * 0.1;
					BmsInstance.SystemCfgs[13].Configs[1].SetValue = ((bytes[2] << 8) | bytes[3]) * 0.1;
				}
				// The message window is told the outcome for both success and failure, while the
				// values are stored only on success.
				GlobalMaster.MessageWindowInfo(_rpack.num == 0);
			}
			break;
		default:
			if (_rpack.Bytes != null)
			{
				// Any command not listed above is treated as a bare acknowledgement. A nonzero
				// result shows the two-second error flash and zero shows the one-second success
				// flash.
				if (_rpack.num != 0)
				{
					GlobalMaster.RestoreStatus();
					Task.Factory.StartNew(delegate
					{
						BmsInstance.ShowErr = true;
						Thread.Sleep(2000);
						BmsInstance.ShowErr = false;
					});
					break;
				}
				GlobalMaster.RestoreStatus();
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			break;
		}
	}
}
