/*
 * Decodes replies from a battery management system on a serial link, and builds the request for
 * the system-wide summary. AnalyseData switches on the reply's command byte and writes the decoded
 * payload into shared state reached through BmsInstance. That state covers the selected pack's
 * MonitoringData entry, SummaryData, the protection and alarm texts, the threshold forms FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs, and the board record list. Multi-byte fields are read
 * big-endian with a running index, and changes to bound collections are queued to the UI thread
 * through DispatcherHelper. Most branches call GlobalMaster.RestoreStatus once a reply is accepted
 * and flash a short success, error or unsupported flag from a background task. The configuration
 * read and write replies also advance ReadStatu through numbered steps out of 15.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol;

public partial class HS001_PC_232_BP_UN_DATA_V32 : RS232Protocal
{
	/// <summary>
	/// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData (case 67); the
	/// request carries no data, as the 485 protocols that decode the same reply send it.
	/// </summary>
	public override SendPack GetSummaryData(byte adr)
	{
		return GenSendPack(0x43, adr);
	}

	/// <summary>
	/// Cases are written in decimal, so 66, 67 and 68 are the 0x42, 0x43 and 0x44 replies. Bytes
	/// holds the payload, and a non-zero num is treated as a failure code by the configuration,
	/// network and default branches. A payload shorter than a branch reads throws
	/// IndexOutOfRangeException out of this method, except in cases 68 and 161, whose try blocks
	/// catch it.
	/// </summary>
	public override void AnalyseData(RecivePack _rpack)
	{
		byte cmd = _rpack.cmd;
		switch (cmd)
		{
		// Case 99 does not look at Bytes. A num of 9 is the failure answer and raises a fault
		// notice on the UI thread; any other value flashes ShowSuccess. RestoreStatus runs in both
		// paths.
		case 99:
		{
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
			// ShowSuccess is raised for one second on a thread-pool task, so the Sleep blocks that
			// worker and not the thread parsing replies. The same pattern, with two seconds for
			// ShowErr and ShowUnSup, recurs in the branches below.
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// Case 0 ignores payloads under 20 bytes without calling RestoreStatus. Otherwise the
		// whole payload is read as ASCII with NULs and spaces removed, so "AB 12\0\0" is stored as
		// "AB12".
		case 0:
		{
			if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
			break;
		}
		case 144:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// The first payload byte is the pack count handed to InitPACKS. The selected pack's
			// communication and TimeOutTimes counters are then zeroed and Analysed is set. Those
			// arrays are indexed by SerialConnectViewModel.SelectPack, while the monitoring arrays
			// below use BmsInstance.SelectPack - 1.
			BmsInstance.InitPACKS(_rpack.Bytes[0]);
			BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			BootStrapper.Resolve<TaskManager>().Analysed = true;
			BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
			break;
		}
		case 66:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// Case 66 parses the analog reply and uses only packs[0]. The values therefore land on
			// the currently selected pack whatever _rpack.adr holds; the address is only copied
			// into CurrentAdr.
			PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
			if (analog != null && analog.packs[0] != null)
			{
				// Frames whose cell voltages don't add up to the reported total are discarded. The
				// sum must lie within 80 % to 120 % of PackAllVoltage in the same raw units. For a
				// total of 52000 the accepted range is 41600 to 62400, so sixteen cells at 3250
				// (sum 52000) pass, and a frame with eight of those cells missing (sum 26000) is
				// rejected.
				double voltageSum = 0.0;
				BmsInstance.CurrentAdr = _rpack.adr;
				double[] singleBatteryVoltages = analog.packs[0].SingleBatteryVoltages;
				foreach (double cellVoltage in singleBatteryVoltages)
				{
					voltageSum += cellVoltage;
				}
				if (!(voltageSum < analog.packs[0].PackAllVoltage * 0.8) && !(voltageSum > analog.packs[0].PackAllVoltage * 1.2))
				{
					// MonitoringData is indexed by SelectPack - 1, so SelectPack is 1-based and
					// must be at least 1. Voltages are divided by 1000 and currents by 100: a raw
					// total of 52000 becomes 52.0, and a raw current of -1250 becomes -12.5. The
					// sign is kept, and the 0x44 reply later reads it for the charge and discharge
					// flags.
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[0].PackAllVoltage / 1000.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)analog.packs[0].PackCurrent / 100.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)analog.packs[0].IndependentVoltage / 1000.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)analog.packs[0].IndependentCurrent / 100.0;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
					BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
					// SingleBatteries is an ObservableCollection, so it is rebuilt on the UI
					// thread. The alarm and balancing flags set by the 0x44 reply are copied out
					// first, so the rebuild doesn't erase them between alarm replies.
					if (analog.packs[0].BatteryNum > 0)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
							{
								ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
								ObservableCollection<bool> balanced = new ObservableCollection<bool>();
								ObservableCollection<bool> activeBalanced = new ObservableCollection<bool>();
								foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
								{
									alarms.Add(singleBattery.Alarm);
									balanced.Add(singleBattery.IsBalanced);
									activeBalanced.Add(singleBattery.IsActiveBalanced);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								// Old alarm and balanced flags are carried over by position only
								// when the snapshot holds at least BatteryNum entries; otherwise
								// each cell gets the default alarm and false. With 16 old cells
								// and 16 new ones every flag is kept; with 8 old cells and 16 new
								// ones all are reset. SingleBatteryVoltages must hold at least
								// BatteryNum entries.
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (analog.packs[0].BatteryNum <= alarms.Count) ? alarms[i] : default(AlarmEnum), (analog.packs[0].BatteryNum <= balanced.Count) && balanced[i], false));
								}
							}
							else
							{
								// With an empty list there is nothing to carry over, so each cell
								// is created with only its number and voltage.
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
								for (int i = 0; i < analog.packs[0].BatteryNum; i++)
								{
									BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
								}
							}
						});
						// Max, min and their positions come from the raw voltage array, not from
						// the collection being rebuilt, so they are set without waiting for the
						// queued UI delegate. IndexOf finds the first match and the +1 makes
						// positions 1-based. For voltages 3300, 3350, 3290, 3350, MaxSingleIndex
						// is 2, MinSingleIndex is 3 and VoltageDifference is 60.
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
					}
					// The last two temperature readings are the MOS and environment sensors, and
					// the rest are numbered cell sensors. With TemperatureNum 6, positions 0 to 3
					// get the header followed by 1 to 4, position 4 is the MOS entry and position
					// 5 the environment entry.
					if (analog.packs[0].TemperatureNum > 0)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(delegate
						{
							// Unlike the cell list, a temperature alarm is carried over whenever
							// its position exists in the snapshot, so growing from 4 to 6 sensors
							// keeps the first four alarms.
							if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
							{
								ObservableCollection<AlarmEnum> tempAlarms = new ObservableCollection<AlarmEnum>();
								foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
								{
									tempAlarms.Add(temperature.Alarm);
								}
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
								{
									if (i < analog.packs[0].TemperatureNum - 2)
									{
										// Raw readings are tenths of a kelvin with 2730 as zero:
										// 2980 gives (2980 - 2730) * 0.1 = 25.0, and 2700 gives
										// -3.0.
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < tempAlarms.Count()) ? tempAlarms[i] : default(AlarmEnum)));
									}
									else if (i == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < tempAlarms.Count()) ? tempAlarms[i] : default(AlarmEnum)));
									}
									else if (i == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (i < tempAlarms.Count()) ? tempAlarms[i] : default(AlarmEnum)));
									}
								}
							}
							else
							{
								BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
								for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
								{
									if (i < analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 2)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
									else if (i == analog.packs[0].TemperatureNum - 1)
									{
										BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
									}
								}
							}
						});
					}
					// CurrentMonitoringData is pointed at the selected pack's entry. RestoreStatus
					// runs only for frames that passed the voltage check.
					BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
					GlobalMaster.RestoreStatus();
				}
				else
				{
					// A rejected frame leaves MonitoringData unchanged. errIndex counts it, and
					// the log line is written only when logging is switched on in SysConfig.
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
				}
				break;
			}
			// Reached when packs[0] is null. The frame is counted in errIndex the same way as a
			// failed voltage check.
			if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
			{
				LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
			}
			BootStrapper.Resolve<TaskManager>().errIndex++;
			break;
		}
		case 68:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// Case 68 applies the alarm reply. Any exception while parsing or applying it is
			// logged when logging is enabled and counted in errIndex, instead of leaving this
			// method.
			try
			{
				PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
				if (alarms == null || alarms.packs[0] == null)
				{
					if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
					{
						LogHelper.WriteLog("解析44命令失败,丢弃");
					}
					BootStrapper.Resolve<TaskManager>().errIndex++;
					break;
				}
				// The passive and active balancing flags are built from two state bytes each, and
				// are indexed by cell position below.
				BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
				bool[] balanced = BalancedStatus2Array(new byte[2]
				{
					alarms.packs[0].EqualisationStates1,
					alarms.packs[0].EqualisationStates2
				});
				bool[] activeBalanced = BalancedStatus2Array(new byte[2]
				{
					alarms.packs[0].ActiveEqualisationStates1,
					alarms.packs[0].ActiveEqualisationStates2
				});
				// Per-cell flags are applied only when the cell list built by the last 0x42 reply
				// has exactly as many entries as the alarm array, so the analog reply must arrive
				// first. On a mismatch the old flags stay. Both balancing arrays must be at least
				// that long as well.
				if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
				{
					for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = activeBalanced[i];
					}
				}
				// Temperature alarms follow the same rule against the Temperatures list.
				if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
				{
					for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
					{
						BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
					}
				}
				// Each flag is one bit of a status byte. With InstructionsStates 0x06 the charge
				// and discharge MOS states are on, while Limit (bit 0), ACin (0x20) and the heater
				// (0x80) are off. FullyCharge is bit 7 of ProtectStates2, and the Bluetooth and
				// WiFi states are bits 0 and 1 of ProtectStates3.
				BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 128;
				BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 1) == 1;
				BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 2) == 2;
				BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
				BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
				BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 128);
				BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 32;
				BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
				BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 64);
				// These two flags come from the sign of the current stored by the last 0x42 reply,
				// not from the alarm bytes. A current of exactly zero clears both.
				BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
				BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
				// LED alarm and limit are enabled when their bits are clear, while the beep alarm
				// is enabled when its bit is set. ControlStates 0x21 therefore gives LED alarm
				// off, limit on and beep on.
				BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 32);
				BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 16);
				BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
				// The three texts are kept per pack and then copied to the Current properties for
				// the selected pack.
				BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2, alarms.packs[0].ErrStates3);
				BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
				BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
				BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
				BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
				// DefaultStatus makes this a one-time copy. Bit 3 of ControlStates, inverted, is
				// written into the system config entry once, and the flag is then cleared, so
				// later alarm replies leave that entry unchanged.
				if (DefaultStatus)
				{
					GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
					DefaultStatus = false;
				}
				GlobalMaster.RestoreStatus();
			}
			catch (Exception ex)
			{
				if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
				{
					LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
				}
				BootStrapper.Resolve<TaskManager>().errIndex++;
			}
			break;
		}
		case 67:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// Case 67 decodes the system summary as 79 consecutive bytes read with one running
			// index. The order of reads defines the layout, so inserting or removing a read shifts
			// every later field. A shorter payload throws IndexOutOfRangeException from this
			// branch.
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			byte newPackNum = bytes[index++];
			BmsInstance.SummaryData.ModuleNum = newPackNum;
			// UpdatePackNum runs on the first summary or when the reported module count differs
			// from PACKNum, not on every reply.
			if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != newPackNum)
			{
				BootStrapper.Resolve<TaskManager>().IsInitPack = true;
				BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(newPackNum);
			}
			// C# evaluates operands left to right, so the first byte read is the high byte: 0x14
			// 0xB4 gives 5300.
			ushort systemVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.SystemVoltage = systemVoltage;
			// Four bytes form a signed 32-bit value because shifting the first byte by 24 reaches
			// the sign bit. FF FF FC 18 is -1000, stored as -10.0 after dividing by 100.
			int systemCurrent = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
			BmsInstance.SummaryData.SystemCurrent = (double)systemCurrent / 100.0;
			int remainCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
			// Capacities are sent in units of ten, so a raw 500 is stored as 5000.
			BmsInstance.SummaryData.SystemRemainCapacity = remainCapacity * 10;
			int fullyCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
			BmsInstance.SummaryData.SystemFullyCapacity = fullyCapacity * 10;
			int designCapacity = (bytes[index++] << 24) + (bytes[index++] << 16) + (bytes[index++] << 8) + bytes[index++];
			BmsInstance.SummaryData.SystemDesignCapacity = designCapacity * 10;
			// Requested currents are cast to short to keep their sign and are divided by 10, so FF
			// 9C gives -100 and then -10.0. Requested voltages are unsigned and multiplied by 100.
			short chgCurrent = (short)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.RequestCHGCurrent = (double)chgCurrent / 10.0;
			ushort chgVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.RequestCHGVoltage = chgVoltage * 100;
			short dsgCurrent = (short)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.RequestDSGCurrent = (double)dsgCurrent / 10.0;
			ushort dsgVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.RequestDSGVoltage = dsgVoltage * 100;
			// The two command bytes are combined into one text by GetChargeCMDStr.
			BmsInstance.SummaryData.InscByte = GetChargeCMDStr(bytes[index++], bytes[index++]);
			// Each extreme value is followed by the address of the module that reports it. The
			// SOC, SOH, cycle, MOS and environment addresses take one byte each.
			byte maxSoc = bytes[index++];
			BmsInstance.SummaryData.MAXSOC = maxSoc;
			byte maxSocAdr = bytes[index++];
			BmsInstance.SummaryData.MAXSOCAdr = maxSocAdr;
			byte minSoc = bytes[index++];
			BmsInstance.SummaryData.MINSOC = minSoc;
			byte minSocAdr = bytes[index++];
			BmsInstance.SummaryData.MINSOCAdr = minSocAdr;
			byte maxSoh = bytes[index++];
			BmsInstance.SummaryData.MAXSOH = maxSoh;
			byte maxSohAdr = bytes[index++];
			BmsInstance.SummaryData.MAXSOHAdr = maxSohAdr;
			byte minSoh = bytes[index++];
			BmsInstance.SummaryData.MINSOH = minSoh;
			byte minSohAdr = bytes[index++];
			BmsInstance.SummaryData.MINSOHAdr = minSohAdr;
			ushort maxCycles = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXCycles = maxCycles;
			byte maxCyclesAdr = bytes[index++];
			BmsInstance.SummaryData.MAXCyclesAdr = maxCyclesAdr;
			ushort minCycles = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINCycles = minCycles;
			byte minCyclesAdr = bytes[index++];
			BmsInstance.SummaryData.MINCyclesAdr = minCyclesAdr;
			// Temperatures are tenths of a kelvin: the value is divided by 10, rounded to one
			// decimal and reduced by 273, so 2981 gives about 25.1.
			ushort maxMosTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXMOSTemp = Math.Round((double)maxMosTemp / 10.0, 1) - 273.0;
			byte maxMosTempAdr = bytes[index++];
			BmsInstance.SummaryData.MAXMOSTempAdr = maxMosTempAdr;
			ushort minMosTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINMOSTemp = Math.Round((double)minMosTemp / 10.0, 1) - 273.0;
			byte minMosTempAdr = bytes[index++];
			BmsInstance.SummaryData.MINMOSTempAdr = minMosTempAdr;
			ushort maxEnvTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXENVTemp = Math.Round((double)maxEnvTemp / 10.0, 1) - 273.0;
			byte maxEnvTempAdr = bytes[index++];
			BmsInstance.SummaryData.MAXENVTempAdr = maxEnvTempAdr;
			ushort minEnvTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINENVTemp = Math.Round((double)minEnvTemp / 10.0, 1) - 273.0;
			byte minEnvTempAdr = bytes[index++];
			BmsInstance.SummaryData.MINENVTempAdr = minEnvTempAdr;
			ushort maxVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXVoltage = maxVoltage;
			// Cell voltage and cell temperature extremes carry two-byte addresses, unlike the
			// one-byte addresses above.
			ushort maxVoltageAdr = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXVoltageAdr = maxVoltageAdr;
			ushort minVoltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINVoltage = minVoltage;
			ushort minVoltageAdr = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINVoltageAdr = minVoltageAdr;
			ushort maxCellTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXCellTemp = Math.Round((double)maxCellTemp / 10.0, 1) - 273.0;
			ushort maxCellTempAdr = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MAXCellTempAdr = maxCellTempAdr;
			ushort minCellTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINCellTemp = Math.Round((double)minCellTemp / 10.0, 1) - 273.0;
			ushort minCellTempAdr = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.MINCellTempAdr = minCellTempAdr;
			byte averageSOC = bytes[index++];
			BmsInstance.SummaryData.AverageSOC = averageSOC;
			byte averageSOH = bytes[index++];
			BmsInstance.SummaryData.AverageSOH = averageSOH;
			ushort averageCellTemp = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SummaryData.AverageCellTemp = Math.Round((double)averageCellTemp / 10.0, 1) - 273.0;
			// The last four bytes are two protection bytes and two warning bytes, each converted
			// to text.
			BmsInstance.SummaryData.Protect1 = GetProtect1Str(bytes[index++]);
			BmsInstance.SummaryData.Protect2 = GetProtect2Str(bytes[index++]);
			BmsInstance.SummaryData.Warning1 = GetWarning1Str(bytes[index++]);
			BmsInstance.SummaryData.Warning2 = GetWarning2Str(bytes[index++]);
			break;
		}
		case 193:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 193 reads a fixed 20-byte ASCII version. A payload shorter than 20 bytes makes
			// GetString throw.
			string softwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
			BmsInstance.SoftWareVersion = softwareVersion;
			break;
		}
		case 198:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 198 treats the last 10 bytes as the hardware version and everything before them
			// as the software version, so a 30-byte payload splits at 20. A payload under 10 bytes
			// gives a negative length, and GetString throws.
			int versionLength = _rpack.Bytes.Length - 10;
			string paceSoftwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
			BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
			string hardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
			BmsInstance.HardwareVersion = hardwareVersion;
			break;
		}
		case 194:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 194 reads half of InfoLen characters: the first 20 form the BMS info and any
			// after them the pack info. With InfoLen 80 that is 40 characters, 20 for each; with
			// InfoLen 40 only BMSInfo is set and PACKInfo keeps its old value. Each character is
			// taken by position from an ASCII decoding of the whole payload, so the payload must
			// hold at least that many bytes.
			int count = _rpack.InfoLen / 2;
			bool hasPackInfo = false;
			string bmsInfo = string.Empty;
			string packInfo = string.Empty;
			for (int i = 0; i < count; i++)
			{
				if (i <= 19)
				{
					string bmsChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
					bmsInfo += bmsChar;
					continue;
				}
				hasPackInfo = true;
				int length = count - 20;
				if (i - 20 < length)
				{
					string packChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
					packInfo += packChar;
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
		case 161:
		{
			// Case 161 appends one stored board record per reply. A null or empty payload marks
			// the end of reading by clearing IsReadBoardRecords.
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
				byte[] recordBytes = _rpack.Bytes;
				SinglePackData record = new SinglePackData();
				record.PackNo = 1;
				int index = 0;
				string time = string.Empty;
				// The timestamp takes six bytes: the year offset from 2000, then month, day, hour,
				// minute and second. These are written without zero padding, unlike the clock
				// reply of case 177.
				time += (recordBytes[index++] + 2000).ToString();
				time += "-";
				time += recordBytes[index++];
				time += "-";
				time += recordBytes[index++];
				time += " ";
				time += recordBytes[index++];
				time += ":";
				time += recordBytes[index++];
				time += ":";
				time += recordBytes[index++];
				record.DataTime = time;
				// Index is the 1-based position the record will take, using BoardData's count at
				// the moment this reply is parsed.
				record.Index = BmsInstance.BoardData.Count() + 1;
				// A count byte precedes the cell voltages, each two bytes big-endian. The
				// temperature block below has the same count-then-values form.
				int cellCount = recordBytes[index++];
				for (int i = 0; i < cellCount; i++)
				{
					record.SingleBMSVoltages.Add(((recordBytes[index++] << 8) + recordBytes[index++]));
				}
				int tempCount = recordBytes[index++];
				for (int i = 0; i < tempCount; i++)
				{
					// Temperatures use the tenths-of-kelvin scale of the analog reply, so 2980
					// becomes 25.0.
					double temperature = ((double)((recordBytes[index++] << 8) + recordBytes[index++]) - 2730.0) / 10.0;
					record.Temperatures.Add(temperature);
				}
				// The current is signed and divided by 100, the total voltage is divided by 1000,
				// and both capacities are multiplied by 10. All four are two-byte fields.
				record.Current = (short)((recordBytes[index++] << 8) + recordBytes[index++]) / 100.0;
				record.TotalVoltage = ((double)((recordBytes[index++] << 8) + recordBytes[index++]) / 1000.0);
				record.RemainingCapacity = ((recordBytes[index++] << 8) + recordBytes[index++]) * 10;
				record.FullCapacity = ((recordBytes[index++] << 8) + recordBytes[index++]) * 10;
				// SOC is worked out from the two capacities rather than read: 4500 of 5000 gives
				// 90, and results are clamped to 0 to 100. A full capacity of zero gives infinity,
				// which clamps to 100; when both capacities are zero the result is NaN, which
				// neither clamp changes.
				double soc = Math.Round((double)record.RemainingCapacity / (double)record.FullCapacity * 100.0, 0);
				if (soc > 100.0)
				{
					soc = 100.0;
				}
				if (soc < 0.0)
				{
					soc = 0.0;
				}
				record.SOC = soc;
				// The first five status bytes are read unconditionally. The bytes after them are
				// read only while the payload still has data, and any that are missing stay 0.
				byte protect1 = recordBytes[index++];
				byte protect2 = recordBytes[index++];
				byte fault1 = recordBytes[index++];
				byte alarm1 = recordBytes[index++];
				byte alarm2 = recordBytes[index++];
				byte protect3 = 0;
				if (recordBytes.Count() >= index + 1)
				{
					protect3 = recordBytes[index++];
				}
				// These two positions are skipped without a length check. The reads after them
				// still test the length, so a record that ends here leaves fault2, fault3 and both
				// status bytes at 0.
				index++;
				index++;
				byte fault2 = 0;
				if (recordBytes.Count() >= index + 1)
				{
					fault2 = recordBytes[index++];
				}
				byte fault3 = 0;
				if (recordBytes.Count() >= index + 1)
				{
					fault3 = recordBytes[index++];
				}
				byte status1 = 0;
				if (recordBytes.Count() >= index + 1)
				{
					status1 = recordBytes[index++];
				}
				byte status2 = 0;
				if (recordBytes.Count() >= index + 1)
				{
					status2 = recordBytes[index++];
				}
				// Max and Min throw on a record with no cells. The catch below turns that, like
				// any other parse error, into the end of record reading.
				record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
				record.SingleMinVoltage = record.SingleBMSVoltages.Min();
				record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
				record.ErrMsg = GetFaultStr(fault1, fault2, fault3);
				record.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
				record.WarnningMsg = GetAlarmStr(alarm1, alarm2);
				record.RecordReason = GetStatusStr(status1, status2);
				// The column-layout message carries this record's cell and temperature counts. It
				// is sent only while isGenedSaveRecordsCloumn is false, and this branch never sets
				// that flag.
				if (!BmsInstance.isGenedSaveRecordsCloumn)
				{
					Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
				}
				// BoardData is changed only on the UI thread, and the scroll message is sent right
				// after the add.
				DispatcherHelper.CheckBeginInvokeOnUI(delegate
				{
					BmsInstance.BoardData.Add(record);
					Messenger.Default.Send(new object(), "ScrollLast1");
				});
			}
			catch (Exception)
			{
				// Any exception while parsing stops further record reading, and the partial record
				// is dropped.
				BmsInstance.IsReadBoardRecords = false;
			}
			break;
		}
		case 177:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] timeBytes = _rpack.Bytes;
			string time = string.Empty;
			// Case 177 shows the BMS clock. The year is offset from 2000, and the other fields are
			// padded to two digits with "D2", so 5 becomes "05". At least six bytes are needed.
			time += (timeBytes[0] + 2000).ToString();
			time += "-";
			time += timeBytes[1].ToString("D2");
			time += "-";
			time += timeBytes[2].ToString("D2");
			time += " ";
			time += timeBytes[3].ToString("D2");
			time += ":";
			time += timeBytes[4].ToString("D2");
			time += ":";
			time += timeBytes[5].ToString("D2");
			BmsInstance.BMSTime = time;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		// Cases 208 to 231, together with 160, 168, 174, 175, 181 and 182, form a fifteen-step
		// configuration exchange; each write acknowledgement or read reply sets ReadStatu to its
		// step. The step numbers don't follow command order: 212 and 213 are step 4, while 214 and
		// 215 are step 3. A non-zero num clears ShowExecuting and flashes ShowErr, but ReadStatu
		// is still advanced.
		case 208:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowExecuting = false;
					BmsInstance.ShowErr = true;
					Thread.Sleep(2000);
					BmsInstance.ShowErr = false;
				});
			}
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
			// Read replies keep parsing even after a non-zero num. The layout is an enable byte,
			// then warning, protect and recovery as two-byte values in thousandths, then a delay
			// byte in units of 100. So 0x0E 0x10 gives 3600 and "3.600", and a delay byte of 20
			// gives "2000". This reply fills FormCfg1[0]; cases 211, 213 and 215 fill entries 1, 2
			// and 3 with the same layout.
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[index++];
			BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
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
				Task.Factory.StartNew(delegate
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
		case 211:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[index++];
			BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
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
				Task.Factory.StartNew(delegate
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
		case 213:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[index++];
			BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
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
				Task.Factory.StartNew(delegate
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
		case 215:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
			byte delay = bytes[index++];
			BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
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
				Task.Factory.StartNew(delegate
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
		case 217:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 217 stores the two values unscaled in BmsCfgs[0], and the delay byte times 100.
			BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
			ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[0].Configs[0].SetValue(firstValue);
			ushort secondValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[0].Configs[1].SetValue(secondValue);
			byte delay = bytes[index++];
			BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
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
				Task.Factory.StartNew(delegate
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
		case 219:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 219 fills BmsCfgs[2], not BmsCfgs[1]. The two values are signed and stored as
			// magnitudes, so FF 38 is -200 and is stored as 200.
			BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
			short firstValue = (short)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstValue));
			short secondValue = (short)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondValue));
			byte delay = bytes[index++];
			BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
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
				Task.Factory.StartNew(delegate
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
		case 221:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 221 holds two temperature triples under one enable byte, with no delay. Each
			// value is tenths of a kelvin, rounded to two decimals and reduced by 273, so 3230
			// gives "50.00". The first triple goes to FormCfg2[0] and the second to FormCfg2[2],
			// which takes the same enable state.
			BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
			BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
			ushort otherWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)otherWarning / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)otherProtect / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)otherRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
				Task.Factory.StartNew(delegate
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
		case 223:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 223 has the layout of case 221 and fills FormCfg2[1] and FormCfg2[3].
			BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
			BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
			ushort otherWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)otherWarning / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)otherProtect / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)otherRecovery / 10.0, 2) - 273.0).ToString("F2"));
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
				Task.Factory.StartNew(delegate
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
		case 227:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 227 stores a signed value as its magnitude in Configs[3], and a factor byte
			// times 25 in Configs[4], so 4 becomes 100.
			short value = (short)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
			byte factor = bytes[index++];
			BmsInstance.BmsCfgs[2].Configs[4].SetValue(factor * 25);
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
				Task.Factory.StartNew(delegate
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
		case 229:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 229 carries only the factor byte, which is stored times 25 in Configs[5].
			byte factor = bytes[index];
			BmsInstance.BmsCfgs[2].Configs[5].SetValue(factor * 25);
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
				Task.Factory.StartNew(delegate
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
		case 160:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Voltages here are in thousandths (3650 gives 3.65), and the second field is stored
			// unscaled. Case 160 fills entries 2 and 3 of BmsCfgs[3], and case 182 fills entries 0
			// and 1.
			ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)voltage / 1000.0);
			ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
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
				Task.Factory.StartNew(delegate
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
		case 182:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)voltage / 1000.0);
			ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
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
				Task.Factory.StartNew(delegate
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
		case 175:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			ushort voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)voltage / 1000.0);
			ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
			// Case 175 adds a count byte after the voltage and value, stored as is in
			// BmsCfgs[1].Configs[2].
			byte count = bytes[index++];
			BmsInstance.BmsCfgs[1].Configs[2].SetValue(count);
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
				Task.Factory.StartNew(delegate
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
		case 225:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			// Case 225 is a single temperature triple for FormCfg2[4], scaled as in case 221.
			BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		case 230:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 230 is the last write acknowledgement: ShowExecuting is cleared at once and
			// ReadStatu is emptied, ending the step display.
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
			break;
		}
		case 231:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 231 is the last read. The first triple fills FormCfg2[6] and the second
			// FormCfg2[5], the reverse of the order in cases 221 and 223.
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
			BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
			ushort warning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
			ushort protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
			ushort recovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
			BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
			ushort otherWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)otherWarning / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)otherProtect / 10.0, 2) - 273.0).ToString("F2"));
			ushort otherRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)otherRecovery / 10.0, 2) - 273.0).ToString("F2"));
			break;
		}
		case 166:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 166 stores three two-byte values, each times 10, into SystemCfgs[5]. SetValue
			// is assigned here as a property, unlike the SetValue calls above.
			ushort firstValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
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
			break;
		}
		case 237:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 237 stores one unscaled two-byte value into SystemCfgs[3].
			ushort value = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		case 235:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 235 accepts exactly three bytes. Any other length sets all three settings to
			// -1.
			if (bytes.Length == 3)
			{
				BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
				BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
				BmsInstance.ProtocolSetting.Mode = bytes[index++];
			}
			else
			{
				BmsInstance.ProtocolSetting.CanProtocol = -1;
				BmsInstance.ProtocolSetting.RS485Protocol = -1;
				BmsInstance.ProtocolSetting.Mode = -1;
			}
			break;
		}
		case 96:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 96 lists the CAN protocol serials and then the RS485 ones, each list preceded
			// by its count. Items are appended to the existing lists, which this branch does not
			// clear.
			byte canCount = bytes[index++];
			BmsInstance.CANProtocolNumber = canCount;
			for (int i = 0; i < canCount; i++)
			{
				BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
			}
			byte rs485Count = bytes[index++];
			BmsInstance.RS485ProtocolNumber = rs485Count;
			for (int i = 0; i < rs485Count; i++)
			{
				BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
			}
			break;
		}
		case 97:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			byte count = bytes[index++];
			// PACKCOMMAND carries the request context. Element 0 selects ASCII names when it is 0;
			// element 1 selects the RS485 list when it is 1 and the CAN list otherwise; element 2
			// is the expected count. A reply whose count differs is ignored entirely.
			bool isAscii = _rpack.PACKCOMMAND[0] == 0;
			if (count == _rpack.PACKCOMMAND[2])
			{
				ObservableCollection<ProtocolItem> protocols = ((_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
				for (int i = 0; i < count; i++)
				{
					// Each entry is a serial byte followed by a NUL-terminated name. The name loop
					// stops at the end of the payload if the terminator is missing.
					byte protocolNumber = bytes[index++];
					string name = "";
					if (isAscii)
					{
						while (index < bytes.Length)
						{
							string ch = System.Text.Encoding.ASCII.GetString(bytes, index++, 1);
							if (ch == "\0")
							{
								break;
							}
							name += ch;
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
						// A non-ASCII name is decoded as UTF-8 when its first byte's high hex
						// digit is E, since the hex text then starts with "E", and as GB2312
						// otherwise. A first byte of 0xE5 picks UTF-8, and 0xC4 picks GB2312. An
						// empty name gives empty hex text and decodes to an empty string.
						name = ((!BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E")) ? System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray()) : System.Text.Encoding.UTF8.GetString(nameBytes.ToArray()));
					}
					// The name goes to the entry with this serial in the selected list, so
					// the list must have been filled by the protocol-count reply before the names
					// arrive.
					ProtocolItem protocolItem = protocols.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
					if (protocolItem != null)
					{
						protocolItem.ProtocolName = name;
					}
				}
			}
			break;
		}
		case 98:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			if (bytes.Length == 2)
			{
				// Case 98 turns the two current serials into positions in their lists for
				// ProtocolSetting. A serial not found in its list leaves the previous position in
				// place. Mode is set to -2 in both outcomes, whereas case 235 sets it from the
				// payload or to -1.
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
				for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
				{
					if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
					{
						BmsInstance.ProtocolSetting.RS485Protocol = i;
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
		case 100:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			// Case 100 resets the communication counter and sets Analysed before checking num, but
			// never calls RestoreStatus. Cases 102, 103, 128 and 107 start the same way.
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
			// A leading 1 means the data is present. Otherwise the same byte is tested: 0
			// shows "unsupported" and anything else shows an error.
			if (bytes[index++] == 1)
			{
				// The state byte picks a localized label; codes above 4 show the literal
				// "Unknown".
				byte state = bytes[index++];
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
				// Six bytes are shown as 12 uppercase hex digits without separators.
				byte[] macBytes = new byte[6];
				Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
				string macText = System.BitConverter.ToString(macBytes).Replace("-", "");
				BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macText;
				index += 6;
				// Four ASCII strings follow, each after its own length byte, with a plain number
				// byte between the second and third. The first three are trimmed, while the fourth
				// has every space removed. Each index advance must match the length just read, or
				// every later field shifts.
				byte firstLength = bytes[index++];
				string firstValue = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, firstLength).Replace("\0", "").Trim();
				BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firstValue;
				index += firstLength;
				byte secondLength = bytes[index++];
				string secondValue = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, secondLength).Replace("\0", "").Trim();
				BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = secondValue;
				index += secondLength;
				byte number = bytes[index++];
				BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = number.ToString();
				byte thirdLength = bytes[index++];
				string thirdValue = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, thirdLength).Replace("\0", "").Trim();
				BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = thirdValue;
				index += thirdLength;
				byte fourthLength = bytes[index++];
				string fourthValue = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, fourthLength).Replace("\0", "").Replace(" ", "");
				BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = fourthValue;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			else if (bytes[0] == 0)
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
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 102 uses the same leading flag byte as case 100 and holds one length-prefixed
			// ASCII string.
			if (bytes[index++] == 1)
			{
				byte length = bytes[index++];
				string value = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, length).Replace("\0", "").Replace(" ", "");
				BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = value;
				Task.Factory.StartNew(delegate
				{
					BmsInstance.ShowSuccess = true;
					Thread.Sleep(1000);
					BmsInstance.ShowSuccess = false;
				});
			}
			else if (bytes[0] == 0)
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
			byte[] bytes = _rpack.Bytes;
			// Case 103 checks byte 5 as a result code: 0 continues, 1 shows the unsupported flag,
			// and any other value flashes an error. Bytes 3 and 4 form a big-endian code that
			// picks the action below.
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
				// For these two codes, byte 8 is shown as a positive number with the "dbm*(-1)"
				// suffix. A zero byte instead shows an error text for the matching setting and
				// flashes ShowErr.
				case 3844:
					if (bytes[8] > 0)
					{
						BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
					if (bytes[8] > 0)
					{
						BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
				// Any code other than the three handled ones counts as an error.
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
			else if (bytes[5] == 1)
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
			byte[] bytes = _rpack.Bytes;
			int index = 0;
			// Case 128: each of the first two bytes is a flag, where non-zero gives the first
			// label. The operating time is a two-byte value shown unscaled.
			BmsInstance.MCUFreqClockType = ((bytes[index++] != 0) ? ResourceManager.Current.GetStringResourceByKey("internal") : ResourceManager.Current.GetStringResourceByKey("external"));
			BmsInstance.AbnormalStatusOfMCU = ((bytes[index++] != 0) ? ResourceManager.Current.GetStringResourceByKey("abnormal") : ResourceManager.Current.GetStringResourceByKey("normal"));
			ushort operatingTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
			BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		case 107:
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
			// Case 107 maps the first byte to a switch: 0 is off, and any other value is on.
			if (_rpack.Bytes[0] == 0)
			{
				BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
			}
			else
			{
				BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
			}
			Task.Factory.StartNew(delegate
			{
				BmsInstance.ShowSuccess = true;
				Thread.Sleep(1000);
				BmsInstance.ShowSuccess = false;
			});
			break;
		}
		case 255:
		{
			if (_rpack.Bytes == null)
			{
				break;
			}
			GlobalMaster.RestoreStatus();
			// Case 255 ignores replies with a non-zero num.
			if (_rpack.num != 0)
			{
				break;
			}
			byte[] reply = _rpack.Bytes;
			// The reply counts as success only when it is longer than 25 bytes and its first 25
			// bytes equal the fixed table. A reply that starts with 229 but differs flashes
			// ShowErr. One that is shorter, or starts with another byte, shows nothing.
			if (reply.Length > 25 && reply[0] == 229)
			{
				byte[] expected = new byte[25]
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
				if (reply.Take(25).SequenceEqual(expected))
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
			break;
		}
		default:
		{
			// Every other command is treated as a plain acknowledgement. With Bytes present, a
			// non-zero num flashes ShowErr for two seconds, and zero flashes ShowSuccess for one.
			if (_rpack.Bytes == null)
			{
				break;
			}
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
			break;
		}
		}
	}
}
