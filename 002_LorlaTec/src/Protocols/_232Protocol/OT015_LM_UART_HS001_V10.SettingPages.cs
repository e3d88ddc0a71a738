/*
 * Builds the protocol's system-settings screen model: an ordered list of titled SystemSettingPack
 * groups. Each group holds SystemConfig entries whose labels come from string resources and whose
 * Calibration, Reset, Read, Write or Connect commands talk to the battery controller. Most
 * commands follow one pattern: resolve the BMS, the TaskManager and the CommunicationLink
 * registered under the selected protocol name, and do nothing unless the BMS is connected. They
 * then pause polling on a background task, enqueue one SendPack and resume polling. Handlers find
 * their inputs in BMS.SystemCfgs by fixed indices that line up with the order in which packs and
 * configs are added here, so that order and those indices must change together. The module-info
 * write stores values in SQLite and sends nothing, and the hidden Bluetooth, SSID and network
 * packs build length-prefixed ASCII frames inline.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;
using Aspose.Cells;
using System.Data.SQLite;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT015_LM_UART_HS001_V10 : RS232Protocal
	{
		/// <summary>
		/// Builds a new collection of fourteen packs on every call and keeps no cache. Most command
		/// bodies resolve BMS, ConfigManager, TaskManager and CommunicationLink from BootStrapper
		/// when the command fires rather than when this method runs. That way they use whichever
		/// protocol is selected at click time.
		/// </summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			// Pack order in this collection is significant: index 0 is voltage, 1 current, 2
			// battery count, 3 startup current, 4 intermittent charge, 5 capacity, 6 cycle count,
			// 7 product info, 8 module info, 9 SN, 10 Bluetooth name, 11 SSID, 12 network, 13 fan.
			ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();
			// Pack 0 holds the two voltage calibration entries; it has no pack-level Read or
			// Write, only per-entry Calibration commands.
			SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
			systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
			SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
			systemConfig.IsTextBox = true;
			systemConfig.CanCalibration = true;
			// Calibration template used throughout: the IsConnect check runs on the invoking
			// thread, while StopPolling, enqueueing and ContinuePolling run on a pool thread so
			// the caller does not wait for polling to stop. If StopPolling returns false, nothing
			// is sent, no message appears and ContinuePolling is not called.
			systemConfig.Calibration = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager2 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				// The link is looked up by the currently selected protocol name, so the frame
				// builder is whichever CommunicationLink is registered under that name when the
				// button is pressed.
				CommunicationLink communicationLink1 = BootStrapper.Resolve<CommunicationLink>(configManager2.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							// CalibrationReferenceVoltage receives the whole BMS rather than a
							// single value, so the frame reflects the BMS state at the moment the
							// pool task runs, not at click time.
							SendPack item2 = communicationLink1.CalibrationReferenceVoltage(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							// Polling resumes right after the frame is queued; this handler does
							// not wait for a reply before resuming.
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack.Configs.Add(systemConfig);
			SystemConfig systemConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
			systemConfig2.IsTextBox = true;
			systemConfig2.CanCalibration = true;
			// Same sequence as the base-voltage command; only the CommunicationLink builder
			// differs (CalibrationTotalVoltage).
			systemConfig2.Calibration = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager2 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink2 = BootStrapper.Resolve<CommunicationLink>(configManager2.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink2.CalibrationTotalVoltage(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack.Configs.Add(systemConfig2);
			result.Add(systemSettingPack);
			// Pack 1 adds charge, zero and discharge current entries in that order. The Reset
			// handlers below depend on it: charge is Configs[0] and discharge is Configs[2].
			SystemSettingPack systemSettingPack2 = new SystemSettingPack(BmsInstance);
			systemSettingPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
			SystemConfig systemConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
			systemConfig3.CanCalibration = true;
			systemConfig3.IsTextBox = true;
			systemConfig3.Calibration = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager3 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink5 = BootStrapper.Resolve<CommunicationLink>(configManager3.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink5.CalibrationChargingCurrent(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemConfig3.CanReset = true;
			// Reset reuses the charge-current calibration frame after forcing the entry's value to
			// 0, so a reset amounts to a calibration with zero as the target.
			systemConfig3.Reset = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager4 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink6 = BootStrapper.Resolve<CommunicationLink>(configManager4.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							// SystemCfgs[1].Configs[0] is the charge-current entry in the order
							// built above. The zero is written only after StopPolling succeeds, so
							// a refused stop leaves the entry's value unchanged.
							bMS2.SystemCfgs[1].Configs[0].SetValue = 0.0;
							SendPack item2 = communicationLink6.CalibrationChargingCurrent(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack2.Configs.Add(systemConfig3);
			SystemConfig systemConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
			systemConfig4.IsTextBox = true;
			systemConfig4.CanCalibration = true;
			// Zero-current calibration sends CurrentZeroCalibration; unlike the charge and
			// discharge entries, this entry has no Reset command.
			systemConfig4.Calibration = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager6 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink7 = BootStrapper.Resolve<CommunicationLink>(configManager6.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink7.CurrentZeroCalibration(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack2.Configs.Add(systemConfig4);
			SystemConfig systemConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
			systemConfig5.CanCalibration = true;
			systemConfig5.IsTextBox = true;
			systemConfig5.Calibration = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager6 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink10 = BootStrapper.Resolve<CommunicationLink>(configManager6.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink10.CalibrationDisChargingCurrent(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemConfig5.CanReset = true;
			// Mirrors the charge-current reset but targets the discharge entry and the discharge
			// calibration frame.
			systemConfig5.Reset = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager7 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager2 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink11 = BootStrapper.Resolve<CommunicationLink>(configManager7.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager2.StopPolling(checkLinkState: true))
						{
							// Index 2, not 1, because the zero-current entry sits between charge
							// and discharge in pack 1.
							bMS2.SystemCfgs[1].Configs[2].SetValue = 0.0;
							SendPack item2 = communicationLink11.CalibrationDisChargingCurrent(bMS2);
							taskManager2.Transfer_Enqueue(item2);
							taskManager2.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack2.Configs.Add(systemConfig5);
			result.Add(systemSettingPack2);
			// Pack 2, battery count: a single text entry with Write only, so this pack offers no
			// way to fetch the current value from the device.
			SystemSettingPack systemSettingPack3 = new SystemSettingPack(BmsInstance);
			systemSettingPack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
			SystemConfig systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
			systemConfig6.IsTextBox = true;
			systemConfig6.CanWrite = true;
			systemConfig6.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager8 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink12 = BootStrapper.Resolve<CommunicationLink>(configManager8.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							// SetNumberOfBattery takes the whole BMS and builds its frame from the
							// BMS state when the task runs.
							SendPack item2 = communicationLink12.SetNumberOfBattery(bMS2);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack3.Configs.Add(systemConfig6);
			result.Add(systemSettingPack3);
			// Pack 3 pairs the startup-current entry with the limit-gear checkbox; each entry has
			// its own Read and Write commands.
			SystemSettingPack systemSettingPack4 = new SystemSettingPack(BmsInstance);
			systemSettingPack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
			SystemConfig systemConfig7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
			systemConfig7.SetItemSource(1.0, 1.0, 350.0);
			systemConfig7.CanWrite = true;
			systemConfig7.IsTextBox = true;
			systemConfig7.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager9 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink13 = BootStrapper.Resolve<CommunicationLink>(configManager9.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink13.SetCurrentLimitParameters(bMS2);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemConfig7.CanRead = true;
			// Read commands pass only bMS2.SelectPack, while write commands pass the whole BMS
			// object; the same split appears in every pack below.
			systemConfig7.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager10 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink14 = BootStrapper.Resolve<CommunicationLink>(configManager10.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink14.ReadCurrentLimitParameters(bMS2.SelectPack);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack4.Configs.Add(systemConfig7);
			// Unlike the other entries, this one is built with an explicit key and
			// GlobalMaster-resolved label. Its Write handler finds it again by that key through
			// GlobalMaster instead of by position in SystemCfgs.
			SystemConfig systemConfig8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
			systemConfig8.SetItemSource(5.0, 1.0, 100.0);
			systemConfig8.IsCheckBox = true;
			systemConfig8.CanWrite = true;
			// Only BMS and TaskManager are resolved because the frame comes from this class's
			// ControlCommand, not from a CommunicationLink.
			systemConfig8.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							// Checkbox state selects the control code: BValue true sends
							// LimitGearOpen and false sends LimitGearClose, read when the pool
							// task runs rather than at click time.
							ControlCategory item2 = ((!GlobalMaster.GetSystemConfig("0x99_0809").BValue) ? ControlCategory.LimitGearClose : ControlCategory.LimitGearOpen);
							SendPack item3 = ControlCommand(item2, bMS2.SelectPack);
							taskManager3.Transfer_Enqueue(item3);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemConfig8.CanRead = true;
			// This Read sends nothing to the device and never pauses polling; it only sets
			// DefaultStatus to true on a pool thread.
			systemConfig8.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						DefaultStatus = true;
					});
				}
			});
			systemSettingPack4.Configs.Add(systemConfig8);
			result.Add(systemSettingPack4);
			// Pack 4 has one combo-box entry with Write only; SetCapacityReleasePercentage builds
			// its frame from the whole BMS.
			SystemSettingPack systemSettingPack5 = new SystemSettingPack(BmsInstance);
			systemSettingPack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
			SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
			systemConfig9.IsComboBox = true;
			systemConfig9.SetItemSource(75.0, 1.0, 96.0);
			systemConfig9.CanWrite = true;
			systemConfig9.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager10 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink16 = BootStrapper.Resolve<CommunicationLink>(configManager10.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink16.SetCapacityReleasePercentage(bMS2);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack5.Configs.Add(systemConfig9);
			result.Add(systemSettingPack5);
			// Pack 5's three capacity fields have no per-entry commands. HasRead and HasWrite on
			// the pack give one Read and one Write for the group, so all three go out in one
			// SetPACKCapacityInfo frame and come back from one GetPACKCapacityInfo request.
			SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance);
			systemSettingPack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
			systemSettingPack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			});
			systemSettingPack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			});
			systemSettingPack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			});
			systemSettingPack6.HasRead = true;
			systemSettingPack6.HasWrite = true;
			systemSettingPack6.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager11 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink17 = BootStrapper.Resolve<CommunicationLink>(configManager11.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item2 = communicationLink17.SetPACKCapacityInfo(bMS2);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack6.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager11 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink17 = BootStrapper.Resolve<CommunicationLink>(configManager11.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							// The read is addressed with SelectPack, matching the other read
							// handlers.
							SendPack item2 = communicationLink17.GetPACKCapacityInfo(bMS2.SelectPack);
							taskManager3.Transfer_Enqueue(item2);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack6);
			// Pack 6, cycle count: one text entry with Write only, guarded by a range check before
			// any service is resolved.
			SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance);
			systemSettingPack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
			SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
			systemConfig10.SetItemSource(0.0, 1.0, 65535.0);
			systemConfig10.IsTextBox = true;
			systemConfig10.CanWrite = true;
			systemConfig10.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				// The range check runs before connection and polling are touched. Values from 0
				// through 65534 are sent, while 65535 or any negative value makes the click do
				// nothing and shows no message. Example: 1200 is sent and 65535 is ignored.
				if (bMS2.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bMS2.SystemCfgs[6].Configs[0].SetValue >= 0.0)
				{
					ConfigManager configManager11 = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink18 = BootStrapper.Resolve<CommunicationLink>(configManager11.SelectedProtocolName);
					if (bMS2.IsConnect)
					{
						Task.Factory.StartNew((Action)delegate
						{
							if (taskManager3.StopPolling(checkLinkState: true))
							{
								SendPack item2 = communicationLink18.SetNumberOfCharges(bMS2);
								taskManager3.Transfer_Enqueue(item2);
								taskManager3.ContinuePolling(checkLinkState: true);
							}
						});
					}
				}
			});
			systemSettingPack7.Configs.Add(systemConfig10);
			result.Add(systemSettingPack7);
			// Pack 7 holds two text entries, BMS and pack product information, each with its own
			// Write and no Read.
			SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance);
			systemSettingPack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
			SystemConfig item = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand((Action)delegate
				{
					// Identical flow to the other write handlers; SetBMSProductInformation builds
					// the frame from the whole BMS.
					BMS bMS2 = BootStrapper.Resolve<BMS>();
					ConfigManager configManager12 = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink20 = BootStrapper.Resolve<CommunicationLink>(configManager12.SelectedProtocolName);
					if (bMS2.IsConnect)
					{
						Task.Factory.StartNew((Action)delegate
						{
							if (taskManager3.StopPolling(checkLinkState: true))
							{
								SendPack item2 = communicationLink20.SetBMSProductInformation(bMS2);
								taskManager3.Transfer_Enqueue(item2);
								taskManager3.ContinuePolling(checkLinkState: true);
							}
						});
					}
				})
			};
			systemSettingPack8.Configs.Add(item);
			SystemConfig item13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand((Action)delegate
				{
					// Same flow as the BMS product-info write, but the frame comes from
					// SetPACKProductInformation.
					BMS bMS2 = BootStrapper.Resolve<BMS>();
					ConfigManager configManager13 = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink21 = BootStrapper.Resolve<CommunicationLink>(configManager13.SelectedProtocolName);
					if (bMS2.IsConnect)
					{
						Task.Factory.StartNew((Action)delegate
						{
							if (taskManager3.StopPolling(checkLinkState: true))
							{
								SendPack item3 = communicationLink21.SetPACKProductInformation(bMS2);
								taskManager3.Transfer_Enqueue(item3);
								taskManager3.ContinuePolling(checkLinkState: true);
							}
						});
					}
				})
			};
			systemSettingPack8.Configs.Add(item13);
			result.Add(systemSettingPack8);
			// Hidden pack 8 holds seven text fields. The Write handler reads Configs[1] through
			// Configs[6] in the order MAC, firmware, license, rssi, ssid, password, which must
			// stay aligned with the INSERT column list. Configs[0], the module status, is
			// displayed but not stored.
			SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance);
			systemSettingPack9.IsHide = true;
			systemSettingPack9.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
			systemSettingPack9.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig("license", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig("rssi", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig("ssid", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.Configs.Add(new SystemConfig("password", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack9.HasRead = true;
			systemSettingPack9.HasWrite = true;
			// Read fills the pack through one GetSpecialPara request addressed to SelectPack.
			systemSettingPack9.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager14 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink23 = BootStrapper.Resolve<CommunicationLink>(configManager14.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item4 = communicationLink23.GetSpecialPara(bMS2.SelectPack);
							taskManager3.Transfer_Enqueue(item4);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			// Write never contacts the device and runs without the IsConnect check. It executes
			// synchronously on the thread that invokes the command and records the displayed
			// module values as one row in a local SQLite table.
			systemSettingPack9.Write = new RelayCommand((Action)delegate
			{
				StringBuilder stringBuilder = new StringBuilder();
				// CREATE TABLE IF NOT EXISTS lets this statement run on every click: the first
				// call creates the table and later calls leave it as is. The table must exist
				// before the INSERT below.
				stringBuilder.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
				stringBuilder.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
				stringBuilder.AppendLine("`date_time` DATE NOT NULL,");
				stringBuilder.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
				stringBuilder.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
				stringBuilder.AppendLine("`License` VARCHAR(80) NOT NULL,");
				stringBuilder.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
				stringBuilder.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
				stringBuilder.AppendLine("`Password` VARCHAR(80) NOT NULL");
				stringBuilder.AppendLine(");");
				SQLiteHelper.ExecuteNonQuery(stringBuilder.ToString());
				StringBuilder stringBuilder3 = new StringBuilder();
				stringBuilder3.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
				// Timestamp is local time as text in yyyy-MM-dd HH:mm:ss form, which fills the NOT
				// NULL date_time column.
				stringBuilder3.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
				// Each value passes through EscapeSqlText and is wrapped in single quotes. The
				// value order must match the column list: Configs[1] is MacAddress, and so on
				// through Configs[6] for Password.
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
				stringBuilder3.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
				stringBuilder3.AppendLine(");");
				// A positive row count from ExecuteNonQuery shows the success notice; zero shows
				// the Fault notice. The notices are called directly because this handler does not
				// leave the invoking thread.
				if (SQLiteHelper.ExecuteNonQuery(stringBuilder3.ToString()) > 0)
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Success);
				}
				else
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Error);
				}
			});
			result.Add(systemSettingPack9);
			// Hidden pack 9 holds one serial-number field. Read uses GetCloudKey on SelectPack,
			// and Write uses SetCloudKey on the whole BMS after a length check.
			SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance);
			systemSettingPack10.IsHide = true;
			systemSettingPack10.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
			systemSettingPack10.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			});
			systemSettingPack10.HasRead = true;
			systemSettingPack10.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager16 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink24 = BootStrapper.Resolve<CommunicationLink>(configManager16.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item3 = communicationLink24.GetCloudKey(bMS2.SelectPack);
							taskManager3.Transfer_Enqueue(item3);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack10.HasWrite = true;
			systemSettingPack10.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager17 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink25 = BootStrapper.Resolve<CommunicationLink>(configManager17.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						// The length check runs on the pool thread before polling is paused, so a
						// rejected value leaves polling running. A 13-character value is sent,
						// while a 14-character one only shows LengthErr, posted to the UI thread
						// through DispatcherHelper.
						if (bMS2.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else if (taskManager3.StopPolling(checkLinkState: true))
						{
							SendPack item3 = communicationLink25.SetCloudKey(bMS2);
							taskManager3.Transfer_Enqueue(item3);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack10);
			// Hidden pack 10 holds the Bluetooth-name field and an rssi field. Despite being wired
			// as a Read, its command sends the entered name in an inline frame.
			SystemSettingPack systemSettingPack11 = new SystemSettingPack(BmsInstance);
			systemSettingPack11.IsHide = true;
			systemSettingPack11.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
			SystemConfig item14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack11.Configs.Add(item14);
			SystemConfig item15 = new SystemConfig("rssi", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack11.Configs.Add(item15);
			systemSettingPack11.HasRead = true;
			systemSettingPack11.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager18 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(configManager18.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						// A null or empty name stops here with a PleaseInput notice on the UI
						// thread, before polling is paused.
						if (string.IsNullOrEmpty(bMS2.SystemCfgs[10].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							// StopPolling runs only after validation; if it returns false, the
							// task exits without sending or resuming polling.
							if (!taskManager3.StopPolling(checkLinkState: true)) return;
							SendPack item5 = default(SendPack);
							// The same frame id is passed to GenCommand and stored in
							// SendPack.Cmd; the SSID and network handlers use the same value.
							byte b = 103;
							string setStrValue = bMS2.SystemCfgs[10].Configs[0].SetStrValue;
							// Payload layout is one length byte followed by the ASCII bytes.
							// Example: the name ABC gives a 4-byte payload {3, 0x41, 0x42, 0x43}.
							// The length is a byte cast, so the prefix matches the text only for
							// names of up to 255 characters.
							byte[] payload = new byte[setStrValue.Length + 1];
							payload[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Array.Copy(bytes, 0, payload, 1, bytes.Length);
							// GenB35CMD wraps the payload with a command code (3844 here, 3845 for
							// SSID, 3843 for network), and GenCommand then builds the outer frame
							// from that result, bMS2.Adr and the frame id.
							byte[] value6 = GenB35CMD(payload, 3844);
							byte[] command7 = GenCommand(value6, bMS2.Adr, b);
							item5.Command = command7;
							item5.Cmd = b;
							taskManager3.Transfer_Enqueue(item5);
							// A fixed 3-second sleep keeps polling paused after enqueuing, unlike
							// the handlers that resume at once. The pool thread is blocked for
							// that time.
							Thread.Sleep(3000);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack11);
			// Hidden pack 11 is the SSID counterpart of pack 10: the same single-string frame
			// layout, but it reads SystemCfgs[11] and uses command code 3845.
			SystemSettingPack systemSettingPack12 = new SystemSettingPack(BmsInstance);
			systemSettingPack12.IsHide = true;
			systemSettingPack12.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
			SystemConfig item16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack12.Configs.Add(item16);
			SystemConfig item6 = new SystemConfig("rssi", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack12.Configs.Add(item6);
			systemSettingPack12.HasRead = true;
			systemSettingPack12.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager19 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager3 = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(configManager19.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						// Same empty check as the Bluetooth handler, applied to the SSID field at
						// SystemCfgs[11].Configs[0].
						if (string.IsNullOrEmpty(bMS2.SystemCfgs[11].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							if (!taskManager3.StopPolling(checkLinkState: true)) return;
							SendPack item7 = default(SendPack);
							byte b = 103;
							string setStrValue = bMS2.SystemCfgs[11].Configs[0].SetStrValue;
							byte[] payload = new byte[setStrValue.Length + 1];
							payload[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Array.Copy(bytes, 0, payload, 1, bytes.Length);
							byte[] value6 = GenB35CMD(payload, 3845);
							byte[] command7 = GenCommand(value6, bMS2.Adr, b);
							item7.Command = command7;
							item7.Cmd = b;
							taskManager3.Transfer_Enqueue(item7);
							Thread.Sleep(3000);
							taskManager3.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack12);
			// Hidden pack 12 takes a network name and password. Its title is a literal rather than
			// a resource key, and it exposes a Connect command instead of Read or Write.
			SystemSettingPack systemSettingPack13 = new SystemSettingPack(BmsInstance);
			systemSettingPack13.IsHide = true;
			systemSettingPack13.Title = "Connect Network";
			SystemConfig item17 = new SystemConfig("ssid", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack13.Configs.Add(item17);
			SystemConfig item8 = new SystemConfig("password", 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			systemSettingPack13.Configs.Add(item8);
			systemSettingPack13.HasConnect = true;
			systemSettingPack13.Connect = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				ConfigManager configManager20 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager4 = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(configManager20.SelectedProtocolName);
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						// ssid is checked before password; each missing value gets its own notice,
						// and nothing is sent until both are present.
						if (string.IsNullOrEmpty(bMS2.SystemCfgs[12].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3.0, MessageBoxIcon.Error);
							});
						}
						else if (string.IsNullOrEmpty(bMS2.SystemCfgs[12].Configs[1].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							if (!taskManager4.StopPolling(checkLinkState: true)) return;
							SendPack item10 = default(SendPack);
							byte b = 103;
							string setStrValue = bMS2.SystemCfgs[12].Configs[0].SetStrValue;
							string setStrValue2 = bMS2.SystemCfgs[12].Configs[1].SetStrValue;
							// Payload holds both strings, each with a one-byte length prefix:
							// [ssidLen][ssid][pwdLen][pwd]. Example: ssid ab and password xyz give
							// 2+3+2 = 7 bytes, {2,'a','b',3,'x','y','z'}. The password length
							// lands at index ssidLen+1 = 3, and its bytes start at ssidLen+2 = 4.
							byte[] payload = new byte[setStrValue.Length + setStrValue2.Length + 2];
							payload[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Array.Copy(bytes, 0, payload, 1, bytes.Length);
							payload[setStrValue.Length + 1] = (byte)setStrValue2.Length;
							bytes = Encoding.ASCII.GetBytes(setStrValue2);
							Array.Copy(bytes, 0, payload, setStrValue.Length + 2, bytes.Length);
							// After the payload is built, framing, enqueueing and the 3-second
							// pause follow the Bluetooth-name handler, with code 3843.
							byte[] value6 = GenB35CMD(payload, 3843);
							byte[] command7 = GenCommand(value6, bMS2.Adr, b);
							item10.Command = command7;
							item10.Cmd = b;
							taskManager4.Transfer_Enqueue(item10);
							Thread.Sleep(3000);
							taskManager4.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack13);
			// Pack 13 sets the fan's open and close temperature thresholds; the labels are
			// composed from several resource keys with ℃ appended.
			SystemSettingPack systemSettingPack14 = new SystemSettingPack(BmsInstance);
			systemSettingPack14.Title = GlobalMaster.GetStringResourceByKey("Fan", "Setting");
			SystemConfig item9 = new SystemConfig(GlobalMaster.GetStringResourceByKey("Fan", "Open", "Temperature") + "℃", 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			systemSettingPack14.Configs.Add(item9);
			SystemConfig item11 = new SystemConfig(GlobalMaster.GetStringResourceByKey("Fan", "Close", "Temperature") + "℃", 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			systemSettingPack14.Configs.Add(item11);
			systemSettingPack14.HasRead = true;
			systemSettingPack14.HasWrite = true;
			// Fan Read and Write use this class's GetFanTemperature and SetFanTemperature
			// directly, so neither ConfigManager nor a CommunicationLink is resolved.
			systemSettingPack14.Read = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				TaskManager taskManager5 = BootStrapper.Resolve<TaskManager>();
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager5.StopPolling(checkLinkState: true))
						{
							SendPack item12 = GetFanTemperature(bMS2.SelectPack);
							taskManager5.Transfer_Enqueue(item12);
							taskManager5.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			systemSettingPack14.Write = new RelayCommand((Action)delegate
			{
				BMS bMS2 = BootStrapper.Resolve<BMS>();
				TaskManager taskManager5 = BootStrapper.Resolve<TaskManager>();
				if (bMS2.IsConnect)
				{
					Task.Factory.StartNew((Action)delegate
					{
						if (taskManager5.StopPolling(checkLinkState: true))
						{
							SendPack item12 = SetFanTemperature(bMS2);
							taskManager5.Transfer_Enqueue(item12);
							taskManager5.ContinuePolling(checkLinkState: true);
						}
					});
				}
			});
			result.Add(systemSettingPack14);
			return result;
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a quoted SQL literal, and turns
		/// null into an empty string so the NOT NULL columns still get a value. Example: it's
		/// becomes it''s.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}
	}
}
