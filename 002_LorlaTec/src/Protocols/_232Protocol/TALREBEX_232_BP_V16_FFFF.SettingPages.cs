/*
 * Builds the system-settings page for this RS-232 protocol as an ordered list of titled groups.
 * The groups cover voltage and current calibration, battery count, charge current limit,
 * intermittent-charge limit, capacity, cycle count and product information. Nearly every button
 * command follows one path: at click time it resolves the BMS, the task manager and the
 * communication link for the selected protocol, and does nothing when the BMS is not connected.
 * Otherwise it runs a background task that stops polling, enqueues one SendPack and resumes
 * polling. Some commands reach entry values through fixed group and entry indices, so the order in
 * which groups and entries are added matters.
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
	public partial class TALREBEX_232_BP_V16_FFFF : RS232Protocal
	{
		/// <summary>
		/// Returns a new collection on each call. Group positions are 0 voltage, 1 current, 2
		/// battery count, 3 charge current limit, 4 intermittent charge, 5 capacity, 6 cycles and 7
		/// product info. The indices used by the reset and cycle-count commands below match these
		/// positions.
		/// </summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			var setting = new ObservableCollection<SystemSettingPack>();
			//电压标定
			var packVoltage = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
			};
			var voltageBase = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					// Services are resolved inside the command rather than when the page is built,
					// so each click uses the BMS, task manager and link registered at that moment.
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					// The link is looked up by the selected protocol name, so a protocol change
					// alters which CommunicationLink builds the frame without rebuilding this
					// page.
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					// When the BMS is disconnected the click is ignored and no message is shown.
					if (_bms.IsConnect)
					{
						// The exchange runs on a background task, so the command returns at once
						// while polling is paused and the frame is queued.
						Task.Factory.StartNew(() =>
						{
							// If polling cannot be stopped, the task exits before building a frame
							// and without calling ContinuePolling. No frame is sent, and polling
							// stays in whatever state StopPolling left it.
							if (!_taskIns.StopPolling(true)) return;
							SendPack calibration = _linkIns.CalibrationReferenceVoltage(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							// Polling resumes right after the frame is queued. Each command in
							// this method that sends a frame uses the same stop, enqueue, resume
							// order.
							_taskIns.ContinuePolling(true);
						});
					}
				})
			};
			packVoltage.Configs.Add(voltageBase);
			// Follows the same flow as the base voltage entry, but the link builds the
			// total-voltage calibration frame from the whole BMS object.
			var totalVoltageBase = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack calibration = _linkIns.CalibrationTotalVoltage(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				})
			};
			packVoltage.Configs.Add(totalVoltageBase);
			setting.Add(packVoltage);

			//电流
			var packCurrent = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
			};
			// This is entry 0 of group 1, and the charge-current reset below refers to it by that
			// position. Unlike the voltage entries, it has both a calibration and a reset command,
			// and both send the same kind of frame.
			var currBase = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack calibration = _linkIns.CalibrationChargingCurrent(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				}),
				CanReset = true,
				Reset = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							// Sets the value at _bms.SystemCfgs group 1, entry 0, which matches
							// this charge-current entry's position here, to 0. It then sends the
							// ordinary charge-current calibration frame, so a reset is a
							// calibration with a value of 0. Inserting a group before the current
							// group, or an entry before this one, would make the reset clear a
							// different setting.
							_bms.SystemCfgs[1].Configs[0].SetValue = 0;
							SendPack calibration = _linkIns.CalibrationChargingCurrent(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				}),
			};
			packCurrent.Configs.Add(currBase);
			// This is entry 1 of group 1 and has no reset. Adding another entry ahead of the
			// discharge entry would shift the index its reset uses.
			var currFlat = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack calibration = _linkIns.CurrentZeroCalibration(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				})
			};
			packCurrent.Configs.Add(currFlat);
			var currPlace = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack calibration = _linkIns.CalibrationDisChargingCurrent(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				}),
				CanReset = true,
				Reset = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							// Same reset scheme as for charge current: entry 2 of group 1 is the
							// discharge-current entry built here. It is set to 0 before the
							// discharge-current calibration frame is built.
							_bms.SystemCfgs[1].Configs[2].SetValue = 0;
							SendPack calibration = _linkIns.CalibrationDisChargingCurrent(_bms);
							_taskIns.Transfer_Enqueue(calibration);

							_taskIns.ContinuePolling(true);
						});
					}
				}),
			};
			packCurrent.Configs.Add(currPlace);
			setting.Add(packCurrent);

			//电池组参数设置
			var cfgs = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
			// Uses a Write command instead of Calibration. The link's SetNumberOfBattery builds
			// the frame from the whole BMS object.
			var numberOfBattery = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				 {
					 var _bms = BootStrapper.Resolve<BMS>();
					 var _cfg = BootStrapper.Resolve<ConfigManager>();
					 var _taskIns = BootStrapper.Resolve<TaskManager>();
					 var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					 if (_bms.IsConnect)
					 {
						 Task.Factory.StartNew(() =>
						 {
							 if (!_taskIns.StopPolling(true)) return;
							 SendPack calibration = _linkIns.SetNumberOfBattery(_bms);
							 _taskIns.Transfer_Enqueue(calibration);

							 _taskIns.ContinuePolling(true);
						 });
					 }
				 })
			};

			cfgs.Configs.Add(numberOfBattery);
			setting.Add(cfgs);


			//充电电流限流参数
			var cfg9 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
			// This entry is configured with property setters after construction instead of an
			// object initializer, and it carries both write and read commands.
			var siddC6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
			siddC6.SetItemSource(1, 1, 350);
			siddC6.CanWrite = true;
			siddC6.IsTextBox = true;
			siddC6.Write = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _cfg = BootStrapper.Resolve<ConfigManager>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;
						SendPack write = _linkIns.SetCurrentLimitParameters(_bms);
						_taskIns.Transfer_Enqueue(write);
						_taskIns.ContinuePolling(true);
					});
				}
			});
			siddC6.CanRead = true;
			siddC6.Read = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _cfg = BootStrapper.Resolve<ConfigManager>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;
						// Reads pass only the selected pack, while the write above passes the
						// whole BMS object.
						SendPack read = _linkIns.ReadCurrentLimitParameters(_bms.SelectPack);
						_taskIns.Transfer_Enqueue(read);
						_taskIns.ContinuePolling(true);
					});
				}
			});
			cfg9.Configs.Add(siddC6);
			// Built with a different constructor that takes the string key "0x99_0809" and a label
			// from GlobalMaster, with no BMS instance. The write command looks the entry up again
			// by that same key, so both strings must stay identical.
			var siddC7 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
			siddC7.SetItemSource(5, 1, 100);
			siddC7.IsCheckBox = true;
			siddC7.CanWrite = true;
			siddC7.Write = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;//停止轮询
						// The checkbox state (BValue) picks the control category: checked sends
						// 自动Nonzero and unchecked sends 自动Zero. The frame comes from this
						// protocol's own ControlCommand rather than from the link.
						var control = (GlobalMaster.GetSystemConfig("0x99_0809").BValue) ? ControlCategory.自动Nonzero : ControlCategory.自动Zero;
						SendPack calibration = ControlCommand(control, _bms.SelectPack);
						_taskIns.Transfer_Enqueue(calibration);
						_taskIns.ContinuePolling(true);     //继续轮询
					});
				}
			});
			siddC7.CanRead = true;
			siddC7.Read = new RelayCommand(() =>
			{
				// Read sends no frame and does not pause polling. When the BMS is connected it
				// only sets DefaultStatus to true on a background task.
				if (BootStrapper.Resolve<BMS>().IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						DefaultStatus = true;
					});
				}
			});
			cfg9.Configs.Add(siddC7);
			setting.Add(cfg9);

			#region 充电器断开电量百分比设置
			var cfg11 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
			// This is a write-only combo-box entry. The link's SetCapacityReleasePercentage builds
			// its frame from the whole BMS object.
			var siddC8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
			{
				IsComboBox = true,
			};
			siddC8.SetItemSource(75, 1, 96);
			siddC8.CanWrite = true;
			siddC8.Write = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _cfg = BootStrapper.Resolve<ConfigManager>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;
						SendPack write = _linkIns.SetCapacityReleasePercentage(_bms);
						_taskIns.Transfer_Enqueue(write);
						_taskIns.ContinuePolling(true);
					});
				}
			});
			cfg11.Configs.Add(siddC8);
			setting.Add(cfg11);
			#endregion
			#region 电量
			var cfg12 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
			// The three capacity entries have no commands of their own. The group-level Read and
			// Write assigned below act on the group as a whole.
			var siddC9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
			{
				IsTextBox = true,
			};
			cfg12.Configs.Add(siddC9);
			var siddD1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
			{
				IsTextBox = true,
			};
			cfg12.Configs.Add(siddD1);
			var cDesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
			{
				IsTextBox = true,
			};
			cfg12.Configs.Add(cDesignCapacity);
			// Flags the group as readable and writable at group level, which is where the two
			// commands that follow are attached.
			cfg12.HasRead = true;
			cfg12.HasWrite = true;
			cfg12.Write = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _cfg = BootStrapper.Resolve<ConfigManager>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;
						SendPack write = _linkIns.SetPACKCapacityInfo(_bms);
						_taskIns.Transfer_Enqueue(write);
						_taskIns.ContinuePolling(true);
					});
				}
			});
			cfg12.Read = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				var _cfg = BootStrapper.Resolve<ConfigManager>();
				var _taskIns = BootStrapper.Resolve<TaskManager>();
				var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
				if (_bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!_taskIns.StopPolling(true)) return;
						// The capacity read takes only the selected pack, as the
						// charge-current-limit read does, while the capacity write above takes the
						// whole BMS object.
						SendPack write = _linkIns.GetPACKCapacityInfo(_bms.SelectPack);
						_taskIns.Transfer_Enqueue(write);
						_taskIns.ContinuePolling(true);
					});
				}
			});
			setting.Add(cfg12);
			#endregion

			#region 循环
			var cfg13 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
			var siddD3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
			// This cycle-count entry's write command checks the value itself before anything is
			// sent.
			siddD3.SetItemSource(0, 1, 65535);
			siddD3.IsTextBox = true;
			siddD3.CanWrite = true;
			siddD3.Write = new RelayCommand(() =>
			{
				var _bms = BootStrapper.Resolve<BMS>();
				// Checks group 6, entry 0, which by position is this cycle-count entry, before
				// resolving the other services. Only values from 0 through 65534 pass. For
				// example, a value of 65535 or a negative value fails the check, and the click
				// then does nothing and shows no message.
				if (_bms.SystemCfgs[6].Configs[0].SetValue < 65535 && _bms.SystemCfgs[6].Configs[0].SetValue >= 0)
				{
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack write = _linkIns.SetNumberOfCharges(_bms);
							_taskIns.Transfer_Enqueue(write);
							_taskIns.ContinuePolling(true);
						});
					}
				}
			});
			cfg13.Configs.Add(siddD3);
			setting.Add(cfg13);
			#endregion
			#region 产品信息
			var cfg14 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
			// Both product-information entries are text fields (IsText and IsTextBox) with write
			// commands only. BMS information and pack information are sent as separate frames
			// built by the link.
			var bmsInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack write = _linkIns.SetBMSProductInformation(_bms);
							_taskIns.Transfer_Enqueue(write);
							_taskIns.ContinuePolling(true);
						});
					}
				}),
			};
			cfg14.Configs.Add(bmsInfo);
			var packInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					var _bms = BootStrapper.Resolve<BMS>();
					var _cfg = BootStrapper.Resolve<ConfigManager>();
					var _taskIns = BootStrapper.Resolve<TaskManager>();
					var _linkIns = BootStrapper.Resolve<CommunicationLink>(_cfg.SelectedProtocolName);
					if (_bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!_taskIns.StopPolling(true)) return;
							SendPack write = _linkIns.SetPACKProductInformation(_bms);
							_taskIns.Transfer_Enqueue(write);
							_taskIns.ContinuePolling(true);
						});
					}
				}),
			};
			cfg14.Configs.Add(packInfo);
			setting.Add(cfg14);
			#endregion
			// The groups are returned without any values read from the device. Each entry was
			// created with 0 as its initial value.
			return setting;
		}
	}
}
