/*
 * Builds the settings page for this serial battery-management protocol as a list of titled packs.
 * Each pack holds value entries and the commands that read, write, calibrate, reset or connect
 * them. Most commands look up the BMS, ConfigManager, TaskManager and the CommunicationLink for
 * the selected protocol when they run. If the BMS is connected, they move to a pool thread, pause
 * polling with StopPolling(enforce: true), queue one SendPack and then resume polling. Delegates
 * read entries back through BMS.SystemCfgs by pack and entry position, and hidden module packs
 * frame strings as length-prefixed ASCII or save module fields into a SQLite table.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class HS012_PC_232_BP_HS_DATA_V11 : RS232Protocal
	{
		/// <summary>
		/// Doubles every single quote so a value can sit inside a single-quoted SQL literal; for
		/// example it's becomes it''s. A null value becomes an empty string, so a missing field is
		/// stored as '' instead of failing in Replace.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}

		/// <summary>
		/// Creates new SystemSettingPack and SystemConfig objects on every call, all starting at
		/// 0.0. Nothing is sent to the device while the list is built; all traffic happens later
		/// inside the command delegates.
		/// </summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			ObservableCollection<SystemSettingPack> observableCollection = new ObservableCollection<SystemSettingPack>();
			SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
			// Titles and labels are read from ResourceManager once, at build time, and stored as
			// plain strings on the pack and entries.
			systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
			SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
			systemConfig.IsTextBox = true;
			systemConfig.CanCalibration = true;
			// The services are resolved when the button is pressed, not when the page is built, so
			// the link matches whichever protocol is selected at that moment. If IsConnect is
			// false, the command ends with no message. The rest runs on a pool thread so the UI
			// does not wait on StopPolling.
			systemConfig.Calibration = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inst = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance3 = BootStrapper.Resolve<CommunicationLink>(inst.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						// When StopPolling returns false, no frame is queued and ContinuePolling
						// is not called. When it succeeds, polling resumes right after the frame
						// is queued, without waiting for any reply.
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item2 = instance3.CalibrationReferenceVoltage(instance);
							taskManager.Transfer_Enqueue(item2);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack.Configs.Add(systemConfig);
			SystemConfig systemConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
			systemConfig2.IsTextBox = true;
			systemConfig2.CanCalibration = true;
			// Uses the same pause, queue and resume sequence as the base-voltage entry, but builds
			// the frame with CalibrationTotalVoltage.
			systemConfig2.Calibration = new RelayCommand(delegate
			{
				BMS instance2 = BootStrapper.Resolve<BMS>();
				ConfigManager inst2 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance = BootStrapper.Resolve<CommunicationLink>(inst2.SelectedProtocolName);
				if (instance2.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance.CalibrationTotalVoltage(instance2);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack.Configs.Add(systemConfig2);
			observableCollection.Add(systemSettingPack);
			SystemSettingPack systemSettingPack2 = new SystemSettingPack(BmsInstance);
			systemSettingPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
			// The charge-current entry is the first entry of the current pack. Its Reset command
			// reads it back by position as SystemCfgs[1].Configs[0].
			SystemConfig sysConfigSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
			sysConfigSetting.CanCalibration = true;
			sysConfigSetting.IsTextBox = true;
			sysConfigSetting.Calibration = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inst = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance3 = BootStrapper.Resolve<CommunicationLink>(inst.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item2 = instance3.CalibrationChargingCurrent(instance);
							taskManager.Transfer_Enqueue(item2);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			sysConfigSetting.CanReset = true;
			// Reset sends the same charge-current calibration frame, but only after forcing the
			// entry's SetValue to 0.
			sysConfigSetting.Reset = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instafd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instafd.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// Index 1 is the current pack, the second pack added here, and index 0
							// is its charge-current entry. The value is zeroed on the pool thread
							// before the frame is built, so anything the link reads from this
							// entry is 0. If packs or entries here are reordered, this index has
							// to be changed with them.
							instance.SystemCfgs[1].Configs[0].SetValue = 0.0;
							SendPack item = instance2.CalibrationChargingCurrent(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack2.Configs.Add(sysConfigSetting);
			SystemConfig systemConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
			systemConfig3.IsTextBox = true;
			systemConfig3.CanCalibration = true;
			// Zero-current calibration follows the same pause, queue and resume sequence, with
			// CurrentZeroCalibration building the frame.
			systemConfig3.Calibration = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instafb = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instafb.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.CurrentZeroCalibration(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack2.Configs.Add(systemConfig3);
			SystemConfig sysConfigSetting2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
			sysConfigSetting2.CanCalibration = true;
			sysConfigSetting2.IsTextBox = true;
			// The discharge-current entry is the third entry of the current pack, after charge
			// current and zero current.
			sysConfigSetting2.Calibration = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inst = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance4 = BootStrapper.Resolve<CommunicationLink>(inst.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item2 = instance4.CalibrationDisChargingCurrent(instance);
							taskManager.Transfer_Enqueue(item2);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			sysConfigSetting2.CanReset = true;
			sysConfigSetting2.Reset = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instaff = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance3 = BootStrapper.Resolve<CommunicationLink>(instaff.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// Configs[2] is the discharge-current entry. It is set to 0 before
							// CalibrationDisChargingCurrent builds the frame, matching the
							// charge-current Reset.
							instance.SystemCfgs[1].Configs[2].SetValue = 0.0;
							SendPack item = instance3.CalibrationDisChargingCurrent(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack2.Configs.Add(sysConfigSetting2);
			observableCollection.Add(systemSettingPack2);
			SystemSettingPack systemSettingPack3 = new SystemSettingPack(BmsInstance);
			systemSettingPack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
			SystemConfig systemConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
			systemConfig4.IsTextBox = true;
			systemConfig4.CanWrite = true;
			// Writes the battery count by passing the whole BMS to SetNumberOfBattery.
			systemConfig4.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instb = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instb.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetNumberOfBattery(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack3.Configs.Add(systemConfig4);
			observableCollection.Add(systemSettingPack3);
			SystemSettingPack systemSettingPack4 = new SystemSettingPack(BmsInstance);
			systemSettingPack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
			SystemConfig systemConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
			systemConfig5.SetItemSource(1.0, 1.0, 350.0);
			systemConfig5.CanWrite = true;
			systemConfig5.IsTextBox = true;
			// The write passes the whole BMS to SetCurrentLimitParameters. The read below passes
			// only instance.SelectPack to ReadCurrentLimitParameters.
			systemConfig5.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instc = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instc.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item2 = instance2.SetCurrentLimitParameters(instance);
							taskManager.Transfer_Enqueue(item2);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemConfig5.CanRead = true;
			systemConfig5.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instd.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// Read requests in this file give the link only SelectPack, while
							// writes give it the whole BMS object.
							SendPack item = instance2.ReadCurrentLimitParameters(instance.SelectPack);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack4.Configs.Add(systemConfig5);
			// This entry is built from the key "0x99_0809" and a GlobalMaster label instead of
			// BmsInstance. Its Write looks the entry up again by that same key, so the two strings
			// have to stay identical.
			SystemConfig systemConfig6 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
			systemConfig6.SetItemSource(5.0, 1.0, 100.0);
			systemConfig6.IsCheckBox = true;
			systemConfig6.CanWrite = true;
			systemConfig6.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// The checkbox state chooses the control: a true BValue sends
							// LIMITOPEN and a false one sends LIMITCLOSE. The frame is built by
							// this protocol's own ControlCommand for SelectPack, not through the
							// CommunicationLink.
							SendPack item = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LIMITOPEN : ControlCategory.LIMITCLOSE), instance.SelectPack);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemConfig6.CanRead = true;
			// This Read sends no frame and does not pause polling. When the BMS is connected it
			// only sets DefaultStatus to true on a pool thread.
			systemConfig6.Read = new RelayCommand(delegate
			{
				if (BootStrapper.Resolve<BMS>().IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						DefaultStatus = true;
					});
				}
			}, false);
			systemSettingPack4.Configs.Add(systemConfig6);
			observableCollection.Add(systemSettingPack4);
			SystemSettingPack systemSettingPack5 = new SystemSettingPack(BmsInstance);
			systemSettingPack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
			SystemConfig systemConfig7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
			systemConfig7.IsComboBox = true;
			systemConfig7.SetItemSource(75.0, 1.0, 96.0);
			systemConfig7.CanWrite = true;
			// Writes the intermittent-charge limit through SetCapacityReleasePercentage, using the
			// same pause, queue and resume sequence.
			systemConfig7.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inste = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(inste.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetCapacityReleasePercentage(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack5.Configs.Add(systemConfig7);
			observableCollection.Add(systemSettingPack5);
			SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance);
			systemSettingPack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
			SystemConfig systemConfig8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
			systemConfig8.IsTextBox = true;
			systemSettingPack6.Configs.Add(systemConfig8);
			SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
			systemConfig9.IsTextBox = true;
			systemSettingPack6.Configs.Add(systemConfig9);
			SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
			systemConfig10.IsTextBox = true;
			systemSettingPack6.Configs.Add(systemConfig10);
			// The capacity pack has no per-entry buttons. Its pack-level Write and Read commands
			// cover the remaining, full and design capacity entries together, through
			// SetPACKCapacityInfo and GetPACKCapacityInfo.
			systemSettingPack6.HasRead = true;
			systemSettingPack6.HasWrite = true;
			systemSettingPack6.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instf = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instf.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetPACKCapacityInfo(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack6.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instg = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instg.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.GetPACKCapacityInfo(instance.SelectPack);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			observableCollection.Add(systemSettingPack6);
			SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance);
			systemSettingPack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
			SystemConfig systemConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
			systemConfig11.SetItemSource(0.0, 1.0, 65535.0);
			systemConfig11.IsTextBox = true;
			systemConfig11.CanWrite = true;
			systemConfig11.Write = new RelayCommand(delegate
			{
				BMS instance2 = BootStrapper.Resolve<BMS>();
				// The guard reads the cycle-count entry at SystemCfgs[6].Configs[0] and lets only
				// values from 0 up to 65534 through. A value of 65535 or a negative value ends the
				// command silently: nothing is sent, no notice is shown and polling is not paused.
				// The check runs on the calling thread before the other services are resolved.
				if (instance2.SystemCfgs[6].Configs[0].SetValue < 65535.0 && instance2.SystemCfgs[6].Configs[0].SetValue >= 0.0)
				{
					ConfigManager instg = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink instance = BootStrapper.Resolve<CommunicationLink>(instg.SelectedProtocolName);
					if (instance2.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(enforce: true))
							{
								// Once the range check has passed, SetNumberOfCharges builds the
								// frame from the whole BMS.
								SendPack item = instance.SetNumberOfCharges(instance2);
								taskManager.Transfer_Enqueue(item);
								taskManager.ContinuePolling(enforce: true);
							}
						});
					}
				}
			}, false);
			systemSettingPack7.Configs.Add(systemConfig11);
			observableCollection.Add(systemSettingPack7);
			SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance);
			systemSettingPack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
			SystemConfig systemConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
			systemConfig12.IsText = true;
			systemConfig12.IsTextBox = true;
			systemConfig12.CanWrite = true;
			// The BMS and PACK product-information entries each have their own write:
			// SetBMSProductInformation here and SetPACKProductInformation below.
			systemConfig12.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager insth = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(insth.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetBMSProductInformation(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack8.Configs.Add(systemConfig12);
			SystemConfig systemConfig13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
			systemConfig13.IsText = true;
			systemConfig13.IsTextBox = true;
			systemConfig13.CanWrite = true;
			systemConfig13.CanWrite = true;
			systemConfig13.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager insti = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(insti.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetPACKProductInformation(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack8.Configs.Add(systemConfig13);
			observableCollection.Add(systemSettingPack8);
			ConfigManager instance5 = BootStrapper.Resolve<ConfigManager>();
			SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance);
			// Packs built from here to the Bluetooth, SSID and network packs are hidden with
			// IsHide. They are still added to the returned list, so they keep positions 8 to 12,
			// and the delegates below read them by those indexes.
			systemSettingPack9.IsHide = true;
			systemSettingPack9.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
			// Entries are added in this order: status, MAC, firmware, license, rssi, ssid,
			// password. The pack's Write reads them back in that order as Configs[0] to
			// Configs[6].
			SystemConfig systemConfig14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, BmsInstance);
			systemConfig14.IsText = true;
			systemConfig14.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig14);
			SystemConfig systemConfig15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, BmsInstance);
			systemConfig15.IsText = true;
			systemConfig15.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig15);
			SystemConfig systemConfig16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, BmsInstance);
			systemConfig16.IsText = true;
			systemConfig16.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig16);
			SystemConfig systemConfig17 = new SystemConfig("license", 0.0, BmsInstance);
			systemConfig17.IsText = true;
			systemConfig17.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig17);
			SystemConfig systemConfig18 = new SystemConfig("rssi", 0.0, BmsInstance);
			systemConfig18.IsText = true;
			systemConfig18.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig18);
			SystemConfig systemConfig19 = new SystemConfig("ssid", 0.0, BmsInstance);
			systemConfig19.IsText = true;
			systemConfig19.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig19);
			SystemConfig systemConfig20 = new SystemConfig("password", 0.0, BmsInstance);
			systemConfig20.IsText = true;
			systemConfig20.IsTextBox = true;
			systemSettingPack9.Configs.Add(systemConfig20);
			systemSettingPack9.HasRead = true;
			systemSettingPack9.HasWrite = true;
			// Reads the module fields by asking the link for GetSpecialPara on SelectPack.
			systemSettingPack9.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instu = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instu.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.GetSpecialPara(instance.SelectPack);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			// This Write does not talk to the device. It runs on the calling thread with no
			// IsConnect check and uses the BmsInstance field instead of resolving a BMS. It
			// creates the table if needed and then inserts one row built from the current entry
			// strings.
			systemSettingPack9.Write = new RelayCommand(delegate
			{
				StringBuilder stringBuilder = new StringBuilder();
				// CREATE TABLE IF NOT EXISTS lets repeated saves reuse the existing table. The
				// INSERT below depends on the column names declared here.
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
				StringBuilder stringBuilder2 = new StringBuilder();
				stringBuilder2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
				// The local time is inlined as a quoted literal in yyyy-MM-dd HH:mm:ss format.
				stringBuilder2.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
				// Configs[1] to Configs[6] fill MacAddress, FirmwareVersion, License, rssi, ssid
				// and Password in column order. Configs[0], the status entry, is not saved. Each
				// value passes through EscapeSqlText before being placed between quotes.
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
				stringBuilder2.AppendLine(");");
				// A positive affected-row count from ExecuteNonQuery shows the success notice. Any
				// other result shows the Fault notice, and both notices stay for 3 seconds.
				if (SQLiteHelper.ExecuteNonQuery(stringBuilder2.ToString()) > 0)
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Success);
				}
				else
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Error);
				}
			}, false);
			observableCollection.Add(systemSettingPack9);
			SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance);
			systemSettingPack10.IsHide = true;
			systemSettingPack10.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
			SystemConfig systemConfig21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, BmsInstance);
			systemConfig21.IsText = true;
			systemConfig21.IsTextBox = true;
			systemSettingPack10.Configs.Add(systemConfig21);
			systemSettingPack10.HasRead = true;
			// The serial-number pack reads with GetCloudKey and writes with SetCloudKey, both for
			// the entry at SystemCfgs[9].Configs[0].
			systemSettingPack10.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instab = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(instab.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.GetCloudKey(instance.SelectPack);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack10.HasWrite = true;
			systemSettingPack10.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inst2 = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink instance2 = BootStrapper.Resolve<CommunicationLink>(inst2.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						// Values up to 13 characters are accepted. A 14-character value shows the
						// LengthErr notice and nothing is sent. The check runs before StopPolling,
						// so rejected input never pauses polling.
						if (instance.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
						{
							// Notice.Show works with WPF UI elements, so from this pool thread it
							// is marshalled to the dispatcher through CheckBeginInvokeOnUI.
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else if (taskManager.StopPolling(enforce: true))
						{
							SendPack item = instance2.SetCloudKey(instance);
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			observableCollection.Add(systemSettingPack10);
			SystemSettingPack systemSettingPack11 = new SystemSettingPack(BmsInstance);
			systemSettingPack11.IsHide = true;
			systemSettingPack11.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
			SystemConfig systemConfig22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, BmsInstance);
			systemConfig22.IsText = true;
			systemConfig22.IsTextBox = true;
			systemSettingPack11.Configs.Add(systemConfig22);
			SystemConfig systemConfig23 = new SystemConfig("rssi", 0.0, BmsInstance);
			systemConfig23.IsText = true;
			systemConfig23.IsTextBox = true;
			systemSettingPack11.Configs.Add(systemConfig23);
			systemSettingPack11.HasRead = true;
			// The Bluetooth-name read builds its frame directly with GenB35CMD and GenCommand; the
			// link resolved here is not used to build it.
			systemSettingPack11.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instad = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(instad.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						// An empty or null Bluetooth name is rejected before polling is touched.
						if (string.IsNullOrEmpty(instance.SystemCfgs[10].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							if (!taskManager.StopPolling(enforce: true)) return;
							SendPack sendPack = new SendPack();
							// Command byte 103 is passed to GenCommand and also stored in
							// SendPack.Cmd.
							byte b = 103;
							string setStrValue = instance.SystemCfgs[10].Configs[0].SetStrValue;
							// The payload is one length byte followed by the ASCII bytes. For
							// example, "ABC" gives the 4 bytes [3, 0x41, 0x42, 0x43].
							// Encoding.ASCII turns non-ASCII characters into '?'. In an unchecked
							// context the byte cast keeps only the low eight bits, so a
							// 300-character name would record a length of 44.
							byte[] src2 = new byte[setStrValue.Length + 1];
							src2[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Buffer.BlockCopy(bytes, 0, src2, 1, bytes.Length);
							// GenB35CMD wraps the payload with the code 3844. GenCommand then adds
							// the BMS address and command byte 103 to form the final frame.
							byte[] content = GenB35CMD(src2, 3844);
							byte[] command = GenCommand(content, instance.Adr, b);
							sendPack.Command = command;
							sendPack.Cmd = b;
							taskManager.Transfer_Enqueue(sendPack);
							// Polling stays paused for three seconds after the frame is queued,
							// and this pool thread is blocked for that whole time.
							Thread.Sleep(3000);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			observableCollection.Add(systemSettingPack11);
			SystemSettingPack systemSettingPack12 = new SystemSettingPack(BmsInstance);
			systemSettingPack12.IsHide = true;
			systemSettingPack12.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
			SystemConfig systemConfig24 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, BmsInstance);
			systemConfig24.IsText = true;
			systemConfig24.IsTextBox = true;
			systemSettingPack12.Configs.Add(systemConfig24);
			SystemConfig systemConfig25 = new SystemConfig("rssi", 0.0, BmsInstance);
			systemConfig25.IsText = true;
			systemConfig25.IsTextBox = true;
			systemSettingPack12.Configs.Add(systemConfig25);
			systemSettingPack12.HasRead = true;
			systemSettingPack12.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager insac = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(insac.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						// The SSID read uses the same empty check, frame layout and three-second
						// pause as the Bluetooth read. It reads SystemCfgs[11] and uses the code
						// 3845.
						if (string.IsNullOrEmpty(instance.SystemCfgs[11].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							if (!taskManager.StopPolling(enforce: true)) return;
							SendPack sendPack = new SendPack();
							byte b = 103;
							string setStrValue = instance.SystemCfgs[11].Configs[0].SetStrValue;
							byte[] src2 = new byte[setStrValue.Length + 1];
							src2[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Buffer.BlockCopy(bytes, 0, src2, 1, bytes.Length);
							byte[] content = GenB35CMD(src2, 3845);
							byte[] command = GenCommand(content, instance.Adr, b);
							sendPack.Command = command;
							sendPack.Cmd = b;
							taskManager.Transfer_Enqueue(sendPack);
							Thread.Sleep(3000);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			observableCollection.Add(systemSettingPack12);
			SystemSettingPack systemSettingPack13 = new SystemSettingPack(BmsInstance);
			systemSettingPack13.IsHide = true;
			systemSettingPack13.Title = "Connect Network";
			SystemConfig systemConfig26 = new SystemConfig("ssid", 0.0, BmsInstance);
			systemConfig26.IsText = true;
			systemConfig26.IsTextBox = true;
			systemSettingPack13.Configs.Add(systemConfig26);
			SystemConfig systemConfig27 = new SystemConfig("password", 0.0, BmsInstance);
			systemConfig27.IsText = true;
			systemConfig27.IsTextBox = true;
			systemSettingPack13.Configs.Add(systemConfig27);
			systemSettingPack13.HasConnect = true;
			systemSettingPack13.Connect = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager insae = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(insae.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						// Both fields are required. An empty ssid is reported first; only when
						// ssid is filled is an empty password reported, each with its own notice.
						if (string.IsNullOrEmpty(instance.SystemCfgs[12].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3.0, MessageBoxIcon.Error);
							});
						}
						else if (string.IsNullOrEmpty(instance.SystemCfgs[12].Configs[1].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3.0, MessageBoxIcon.Error);
							});
						}
						else
						{
							if (!taskManager.StopPolling(enforce: true)) return;
							SendPack sendPack = new SendPack();
							byte b = 103;
							string setStrValue = instance.SystemCfgs[12].Configs[0].SetStrValue;
							string setStrValue2 = instance.SystemCfgs[12].Configs[1].SetStrValue;
							// The payload holds two length-prefixed strings back to back. For ssid
							// "ab" and password "xyz" it is 2+3+2 = 7 bytes:
							// [2,'a','b',3,'x','y','z']. The password length sits at index 3 and
							// its bytes start at index 4.
							byte[] src2 = new byte[setStrValue.Length + setStrValue2.Length + 2];
							src2[0] = (byte)setStrValue.Length;
							byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
							Buffer.BlockCopy(bytes, 0, src2, 1, bytes.Length);
							src2[setStrValue.Length + 1] = (byte)setStrValue2.Length;
							byte[] bytes2 = Encoding.ASCII.GetBytes(setStrValue2);
							Buffer.BlockCopy(bytes2, 0, src2, setStrValue.Length + 2, bytes2.Length);
							// The connect frame uses the code 3843, and the same three-second
							// pause follows the enqueue.
							byte[] content = GenB35CMD(src2, 3843);
							byte[] command = GenCommand(content, instance.Adr, b);
							sendPack.Command = command;
							sendPack.Cmd = b;
							taskManager.Transfer_Enqueue(sendPack);
							Thread.Sleep(3000);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			observableCollection.Add(systemSettingPack13);
			SystemSettingPack systemSettingPack14 = new SystemSettingPack(BmsInstance);
			// The equilibrium pack is visible and sits at position 13, which its commands read as
			// SystemCfgs[13].
			systemSettingPack14.IsHide = false;
			systemSettingPack14.Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus");
			SystemConfig systemConfig28 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0.0, BmsInstance);
			systemConfig28.CanWrite = true;
			systemConfig28.IsCheckBox = true;
			systemConfig28.CheckBoxLowContent = "Off";
			systemConfig28.CheckBoxHightContent = "On";
			systemConfig28.Write = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager instaf = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(instaf.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// The write uses command byte 106 with a one-byte payload: 1 when the
							// checkbox at SystemCfgs[13].Configs[0] is on, 0 when it is off. The
							// frame is addressed with instance.Adr.
							byte b = 106;
							SendPack item = new SendPack
							{
								Command = GenCommand(new byte[1]
								{
									(byte)(instance.SystemCfgs[13].Configs[0].BValue ? 1 : 0)
								}, instance.Adr, b)
							};
							item.Cmd = b;
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemConfig28.CanRead = true;
			systemConfig28.Read = new RelayCommand(delegate
			{
				BMS instance = BootStrapper.Resolve<BMS>();
				ConfigManager inse = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				BootStrapper.Resolve<CommunicationLink>(inse.SelectedProtocolName);
				if (instance.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(enforce: true))
						{
							// The read uses command byte 107 with an empty payload. It is
							// addressed with instance.SelectPack rather than instance.Adr.
							byte b = 107;
							SendPack item = new SendPack
							{
								Command = GenCommand(new byte[0], instance.SelectPack, b)
							};
							item.Cmd = b;
							taskManager.Transfer_Enqueue(item);
							taskManager.ContinuePolling(enforce: true);
						}
					});
				}
			}, false);
			systemSettingPack14.Configs.Add(systemConfig28);
			observableCollection.Add(systemSettingPack14);
			// Returns the 14 packs in the order they were added, which is the order the SystemCfgs
			// indexes above rely on.
			return observableCollection;
		}
	}
}
