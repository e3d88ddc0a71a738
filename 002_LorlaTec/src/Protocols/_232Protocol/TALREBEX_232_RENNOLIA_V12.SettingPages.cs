/*
 * Builds the grouped BMS setting pages for this protocol, as an ordered collection of
 * SystemSettingPack groups. Each group holds SystemConfig rows, and a row or a whole group carries
 * RelayCommands for calibrate, reset, write or read. Almost every command follows one pattern:
 * resolve the BMS, ConfigManager, TaskManager and the CommunicationLink named by the selected
 * protocol at click time; do nothing unless the BMS is connected; then, on a background task, stop
 * polling, enqueue one SendPack, and resume polling. Reset and cycle-count commands reach values
 * by fixed indexes, so the order in which groups and rows are added matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class TALREBEX_232_RENNOLIA_V12 : RS232Protocal
	{
		/// <summary>
		/// Groups end up in the collection in the order they are added. Indexes used inside the
		/// commands count from that order: the current group is index 1 and the first cycle group
		/// is index 6.
		/// </summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			// Filled group by group below and returned at the end. Nothing is read from the device
			// while building.
			ObservableCollection<SystemSettingPack> observableCollection = new ObservableCollection<SystemSettingPack>();
			// Voltage group, index 0. Both of its rows only calibrate; neither has a write or read
			// command.
			SystemSettingPack item = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
			};
			SystemConfig systemConfig = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(delegate
				{
					// Services are resolved each time the command runs rather than captured when
					// the page is built. The CommunicationLink therefore follows whatever protocol
					// name is selected at the moment of the click.
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					// When disconnected the click does nothing and nothing is queued. The check
					// runs on the calling thread before any task is started.
					if (bMS.IsConnect)
					{
						// The exchange with the device runs off the calling thread. The command
						// returns at once and does not wait for the packet to be sent.
						Task.Factory.StartNew(delegate
						{
							// If StopPolling returns false, the packet is not built and
							// ContinuePolling is not called, so polling is left as it was.
							if (taskManager.StopPolling(true))
							{
								// The calibration packet is built from the whole BMS object, not
								// only the selected pack.
								SendPack sendPack = communicationLink.CalibrationReferenceVoltage(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								// Polling resumes only after the packet is enqueued. Enqueueing
								// does not wait for a reply, so the reply and the resumed polling
								// may overlap in the queue.
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item.Configs.Add(systemConfig);
			SystemConfig systemConfig2 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								SendPack sendPack = communicationLink.CalibrationTotalVoltage(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item.Configs.Add(systemConfig2);
			observableCollection.Add(item);
			// Current group, index 1. Its row order is charge current (row 0), zero current (row
			// 1) and discharge current (row 2); the Reset commands rely on that order.
			SystemSettingPack item2 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
			};
			SystemConfig systemConfig3 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								SendPack sendPack = communicationLink.CalibrationChargingCurrent(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				}),
				CanReset = true,
				Reset = new RelayCommand(delegate
				{
					// Reset resolves the same services as Calibration and is likewise guarded by
					// the connection check.
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// Index [1].Configs[0] is the charge-current row of this
								// collection: the second group added, row 0. Reordering either the
								// groups or the rows makes this write land on a different value.
								bMS.SystemCfgs[1].Configs[0].SetValue = 0.0;
								// Reset sends the same charging-current calibration packet as the
								// Calibration command, only after forcing the set value to 0.0
								// first.
								SendPack sendPack = communicationLink.CalibrationChargingCurrent(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item2.Configs.Add(systemConfig3);
			// Zero-current row: calibration only, with no Reset. It sits between the charge and
			// discharge rows, which is why the discharge reset uses row 2.
			SystemConfig systemConfig4 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// Uses its own zero-calibration packet rather than a charge or
								// discharge one.
								SendPack sendPack = communicationLink.CurrentZeroCalibration(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item2.Configs.Add(systemConfig4);
			SystemConfig systemConfig5 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				}),
				CanReset = true,
				Reset = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// Index [1].Configs[2] is the discharge-current row: the third row
								// added to the current group. The zero-current row at position 1
								// is left untouched.
								bMS.SystemCfgs[1].Configs[2].SetValue = 0.0;
								SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item2.Configs.Add(systemConfig5);
			observableCollection.Add(item2);
			// Battery-count group, index 2. It has a single writable row and no read command.
			SystemSettingPack item3 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
			};
			SystemConfig systemConfig6 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance)
			{
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// The packet is built from the whole BMS object.
								SendPack sendPack = communicationLink.SetNumberOfBattery(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item3.Configs.Add(systemConfig6);
			observableCollection.Add(item3);
			// Start-up current group, index 3. It mixes a row built through the resource manager
			// with a row built from a string key and GlobalMaster.
			SystemSettingPack item4 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
			};
			// Built with the constructor and then configured by separate assignments instead of an
			// initializer. The result is the same kind of row.
			SystemConfig systemConfig7 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
			// The values 1.0, 1.0 and 350.0 give this row its item source, as 75/1/96 and
			// 0/1/65535 do for later rows.
			systemConfig7.SetItemSource(1.0, 1.0, 350.0);
			systemConfig7.CanWrite = true;
			systemConfig7.IsTextBox = true;
			systemConfig7.Write = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// Write sends the current-limit parameters built from the whole BMS.
							SendPack sendPack = communicationLink.SetCurrentLimitParameters(bMS);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			systemConfig7.CanRead = true;
			systemConfig7.Read = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// Read asks only for the selected pack (bMS.SelectPack), unlike the
							// write, which takes the whole BMS.
							SendPack sendPack = communicationLink.ReadCurrentLimitParameters(bMS.SelectPack);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			item4.Configs.Add(systemConfig7);
			// Uses a different constructor, taking the key "0x99_0809" and a GlobalMaster label,
			// so this row can be looked up by that key in the Write command below.
			SystemConfig systemConfig8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
			systemConfig8.SetItemSource(5.0, 1.0, 100.0);
			// Shown as a check box, so its boolean value decides the command sent, not a numeric
			// value.
			systemConfig8.IsCheckBox = true;
			systemConfig8.CanWrite = true;
			systemConfig8.Write = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				// This command needs no ConfigManager or CommunicationLink. The packet is built by
				// this protocol's own ControlCommand.
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// Looks the row up again through GlobalMaster by its key and reads
							// BValue. For example, checked (true) sends LIMIT_CURRENT and
							// unchecked (false) sends NO_LIMIT_CURRENT.
							ControlCategory controlCategory = ((!GlobalMaster.GetSystemConfig("0x99_0809").BValue) ? ControlCategory.NO_LIMIT_CURRENT : ControlCategory.LIMIT_CURRENT);
							SendPack sendPack = ControlCommand(controlCategory, bMS.SelectPack);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			systemConfig8.CanRead = true;
			// Read does not stop polling and enqueues no packet. When connected, it only sets
			// DefaultStatus to true on a background task.
			systemConfig8.Read = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						DefaultStatus = true;
					});
				}
			});
			item4.Configs.Add(systemConfig8);
			observableCollection.Add(item4);
			// Intermittent charge group, index 4, with one combo-box row.
			SystemSettingPack item5 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
			};
			SystemConfig systemConfig9 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance)
			{
				IsComboBox = true
			};
			// The values 75.0, 1.0 and 96.0 give the combo box its item source.
			systemConfig9.SetItemSource(75.0, 1.0, 96.0);
			systemConfig9.CanWrite = true;
			systemConfig9.Write = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// Writes the capacity-release percentage built from the whole BMS.
							SendPack sendPack = communicationLink.SetCapacityReleasePercentage(bMS);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			item5.Configs.Add(systemConfig9);
			observableCollection.Add(item5);
			// Capacity group, index 5. Its three rows have no commands of their own; read and
			// write are attached to the group as a whole.
			SystemSettingPack item6 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
			};
			SystemConfig systemConfig10 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item6.Configs.Add(systemConfig10);
			SystemConfig systemConfig11 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item6.Configs.Add(systemConfig11);
			SystemConfig systemConfig12 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item6.Configs.Add(systemConfig12);
			// HasRead and HasWrite are set on the group together with Read and Write below, so one
			// command covers all three rows.
			item6.HasRead = true;
			item6.HasWrite = true;
			item6.Write = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// A single write builds one capacity-info packet from the whole BMS
							// for the group, not one packet per row.
							SendPack sendPack = communicationLink.SetPACKCapacityInfo(bMS);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			item6.Read = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// The group read asks for capacity info of the selected pack only.
							SendPack sendPack = communicationLink.GetPACKCapacityInfo(bMS.SelectPack);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			observableCollection.Add(item6);
			// Cycle group, index 6. The Write command below checks the value at
			// SystemCfgs[6].Configs[0], which is this group's only row.
			SystemSettingPack item7 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
			};
			SystemConfig systemConfig13 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
			// The 65535.0 passed here is also the bound that the Write check below enforces.
			systemConfig13.SetItemSource(0.0, 1.0, 65535.0);
			systemConfig13.IsTextBox = true;
			systemConfig13.CanWrite = true;
			systemConfig13.Write = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				// The value is sent only if it is at least 0 and strictly below 65535. For
				// example, 65534 and 0 are sent, while 65535 or -1 are silently dropped. This
				// check runs before the connection check.
				if (bMS.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bMS.SystemCfgs[6].Configs[0].SetValue >= 0.0)
				{
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// Sends the charge count built from the whole BMS.
								SendPack sendPack = communicationLink.SetNumberOfCharges(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				}
			});
			item7.Configs.Add(systemConfig13);
			observableCollection.Add(item7);
			// Product info group, index 7, with two text rows that are each written on their own.
			SystemSettingPack item8 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
			};
			SystemConfig systemConfig14 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								// The BMS and the PACK product information go out in separate
								// packets, one per row's Write.
								SendPack sendPack = communicationLink.SetBMSProductInformation(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item8.Configs.Add(systemConfig14);
			SystemConfig systemConfig15 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(delegate
				{
					BMS bMS = BootStrapper.Resolve<BMS>();
					ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
					if (bMS.IsConnect)
					{
						Task.Factory.StartNew(delegate
						{
							if (taskManager.StopPolling(true))
							{
								SendPack sendPack = communicationLink.SetPACKProductInformation(bMS);
								taskManager.Transfer_Enqueue(sendPack);
								taskManager.ContinuePolling(true);
							}
						});
					}
				})
			};
			item8.Configs.Add(systemConfig15);
			observableCollection.Add(item8);
			// Index 8 reuses the "SysConfig_Circle" title of group 6, so two groups share the same
			// heading. This one lists cycle counts per temperature band.
			SystemSettingPack item9 = new SystemSettingPack(BmsInstance)
			{
				Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
			};
			// Labels are a temperature range prefix followed by the localized cycle-count text.
			// The five rows cover -20℃ to 60℃ in adjacent bands.
			SystemConfig systemConfig16 = new SystemConfig("-20℃-0℃" + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item9.Configs.Add(systemConfig16);
			SystemConfig systemConfig17 = new SystemConfig("0℃-15℃" + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item9.Configs.Add(systemConfig17);
			SystemConfig systemConfig18 = new SystemConfig("15℃-35℃" + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item9.Configs.Add(systemConfig18);
			SystemConfig systemConfig19 = new SystemConfig("35℃-50℃" + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item9.Configs.Add(systemConfig19);
			SystemConfig systemConfig20 = new SystemConfig("50℃-60℃" + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
			{
				IsTextBox = true
			};
			item9.Configs.Add(systemConfig20);
			// Read-only group: HasWrite is not set and none of its rows has a command.
			item9.HasRead = true;
			item9.Read = new RelayCommand(delegate
			{
				BMS bMS = BootStrapper.Resolve<BMS>();
				ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
				if (bMS.IsConnect)
				{
					Task.Factory.StartNew(delegate
					{
						if (taskManager.StopPolling(true))
						{
							// One read for the selected pack fetches the data behind all five
							// temperature-band rows of this group.
							SendPack sendPack = communicationLink.GetSpecialPara(bMS.SelectPack);
							taskManager.Transfer_Enqueue(sendPack);
							taskManager.ContinuePolling(true);
						}
					});
				}
			});
			observableCollection.Add(item9);
			// Nine groups are returned in the order added, index 0 to 8.
			return observableCollection;
		}
	}
}
