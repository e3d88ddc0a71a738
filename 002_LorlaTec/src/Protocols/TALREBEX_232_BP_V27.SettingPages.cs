/*
 * Builds this protocol's system settings page as an ordered list of setting groups. Each group
 * holds entries whose calibrate, reset, read and write commands talk to the connected battery
 * system. Most commands follow one path: resolve the BMS, the task manager and the communication
 * link registered under the selected protocol name, and do nothing unless the BMS is connected.
 * Then, on a task started with Task.Factory.StartNew, they stop polling, build a request, enqueue
 * it and resume polling. Some handlers index bms.SystemCfgs by position, and those indexes match
 * the order in which groups and entries are added here, so the two must change together.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols
{
	/// <summary>
	/// 232 心跳发包(v2.7)
	/// </summary>
	public partial class TALREBEX_232_BP_V27 : RS232Protocal
	{
		#region System Configs

		/// <summary>
		/// Returns a new collection on each call. Groups are added in a fixed order, indexes 0 to
		/// 9: voltage, current, battery number, start-up current, intermittent charge, capacity,
		/// cycle count, product information, module information and module serial. The positional
		/// lookups in the handlers below depend on this order.
		/// </summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			var packs = new ObservableCollection<SystemSettingPack>();

			#region BMS电压

			// Group 0 holds two calibration-only entries, each sending its own calibration
			// request.
			var dPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
			};

			// This command captures no value here. The BMS and the services are resolved each time
			// it runs, so the request reflects the BMS state at that moment.
			var baseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					// Services are resolved per click, not when the page is built, so a change of
					// selected protocol between building and clicking is honoured.
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					// The link is a named registration looked up by cmd.SelectedProtocolName, so
					// the selected protocol decides which builder produces the request.
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					// When the BMS is not connected the command does nothing and shows no message.
					if (bms.IsConnect)
					{
						// The exchange runs off the calling thread, so the command returns before
						// the request is queued.
						Task.Factory.StartNew(() =>
						{
							// If polling cannot be stopped, the request is dropped and
							// ContinuePolling is not called on this path.
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							// The request is built and queued between the stop and the resume. The
							// same three steps repeat in every device command below.
							var package = link.CalibrationReferenceVoltage(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			dPack.Configs.Add(baseVoltage);

			var packVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.CalibrationTotalVoltage(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			dPack.Configs.Add(packVoltage);
			packs.Add(dPack);
			#endregion

			#region BMS 电流设置
			// Group 1, with three entries in the fixed order charge, zero and discharge current.
			var currentPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
			};

			// This is entry 0 of group 1; the reset handler below zeroes the value at that
			// position.
			var chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.CalibrationChargingCurrent(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false),
				CanReset = true,
				Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true) == false)
                            {
                                return;
                            }
                            // Zeroes the charge current entry (group 1, entry 0) before building
                            // the request. It then sends the same calibration request as the
                            // Calibrate command, so a reset is a calibration carried out after the
                            // value is set to 0.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var package = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(package);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
			};
			currentPack.Configs.Add(chargeCurrent);

			// Entry 1 of group 1. It offers calibration only, with no reset.
			var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanCalibration = true,
				Calibration = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.CurrentZeroCalibration(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			currentPack.Configs.Add(zeroCurrent);

			// Entry 2 of group 1, the position the reset handler below zeroes.
			var disChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
			{
				CanCalibration = true,
				IsTextBox = true,
				Calibration = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.CalibrationDisChargingCurrent(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false),
				CanReset = true,
				Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true) == false)
                            {
                                return;
                            }
                            // Follows the same reset path as charge current, aimed at entry 2.
                            // Moving zeroCurrent or this entry would change which value gets
                            // zeroed.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var package = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(package);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
			};
			currentPack.Configs.Add(disChargeCurrent);
			packs.Add(currentPack);
			#endregion

			#region BMS编号设置
			var batteryNumSetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
			};

			// Offers only a write command; there is no read for the battery number.
			var batteryNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
			{
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.SetNumberOfBattery(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			batteryNumSetPack.Configs.Add(batteryNum);
			packs.Add(batteryNumSetPack);
			#endregion

			#region 开机电流设置
			// Group 3 pairs a numeric entry with read and write, and a check box whose write sends
			// a control command.
			var initCurrentSetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
			};

			var initCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
			// Unlike the entries above, this one gets a value source through SetItemSource and
			// offers both read and write.
			initCurrent.SetItemSource(1.0, 1.0, 350.0);
			initCurrent.CanWrite = true;
			initCurrent.IsTextBox = true;
			initCurrent.Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							// The write passes the whole BMS, while the read below passes only
							// bms.SelectPack.
							var package = link.SetCurrentLimitParameters(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false);
			initCurrent.CanRead = true;
			initCurrent.Read = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							// Reads are addressed by the selected pack alone, not by the whole BMS
							// object.
							var package = link.ReadCurrentLimitParameters(bms.SelectPack);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false);
			initCurrentSetPack.Configs.Add(initCurrent);

			// Uses the other SystemConfig constructor, whose first argument is a key. The write
			// handler finds this entry again through GlobalMaster.GetSystemConfig with the same
			// literal, so the two strings must match. It takes no BmsInstance, and its title comes
			// from GlobalMaster rather than ResourceManager.
			var limitGear = new SystemConfig("0x99_0809",GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0);
			limitGear.SetItemSource(5.0, 1.0, 100.0);
			// Shown as a check box; its BValue decides which control command the write sends.
			limitGear.IsCheckBox = true;
			limitGear.CanWrite = true;
			limitGear.Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					// Needs no ConfigManager or link, because the request comes from this
					// protocol's own ControlCommand.
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							// Checked sends CurrentLimitEnable and unchecked sends
							// CurrentLimitDisEnable, both addressed to the selected pack.
							var package = this.ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CurrentLimitEnable : ControlCategory.CurrentLimitDisEnable, bms.SelectPack);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false);
			limitGear.CanRead = true;
			// The read sends nothing to the device and does not stop polling. It only sets
			// DefaultStatus to true on a background task, and only while connected.
			limitGear.Read = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							DefaultStatus = true;
						});
					}
				}, false);
            initCurrentSetPack.Configs.Add(limitGear);
            packs.Add(initCurrentSetPack);
			#endregion

            #region 间歇充电设置 
            #region 充电截止容量
            var intermitentChargeSetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
			};

			// A combo box entry. Its item source is set after the initializer but before the entry
			// is added to the group.
			var intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
			{
				IsComboBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.SetCapacityReleasePercentage(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
            // Convert.ToInt32(96) simply yields the integer 96.
            intermitentChargeLimit.SetItemSource(75.0, 1.0, Convert.ToInt32(96));
            intermitentChargeSetPack.Configs.Add(intermitentChargeLimit);
			packs.Add(intermitentChargeSetPack);
            #endregion
            #endregion

            #region 电量设置
            // The entries in this group have no commands of their own; reading and writing are
            // done once for the whole group.
            var electricitySetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
			};

			var remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
			{
				IsTextBox = true
			};
			electricitySetPack.Configs.Add(remainingCapacity);

			var fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
			{
				IsTextBox = true
			};
			electricitySetPack.Configs.Add(fullCapacity);

			var designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
			{
				IsTextBox = true
			};
			electricitySetPack.Configs.Add(designCapacity);

			// The group-level flags and the Read and Write commands belong to the group, not to
			// any of its three capacity entries.
			electricitySetPack.HasRead = true;
			electricitySetPack.HasWrite = true;
			electricitySetPack.Write = new RelayCommand(() =>
			{
				BMS bms = BootStrapper.Resolve<BMS>();
				ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (taskManager.StopPolling(true) == false)
						{
							return;
						}
						// The write passes the whole BMS; the read below passes only the selected
						// pack.
						var package = link.SetPACKCapacityInfo(bms);
						taskManager.Transfer_Enqueue(package);
						taskManager.ContinuePolling(true);
					});
				}
			}, false);
			electricitySetPack.Read = new RelayCommand(() =>
			{
				BMS bms = BootStrapper.Resolve<BMS>();
				ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (taskManager.StopPolling(true) == false)
						{
							return;
						}
						var package = link.GetPACKCapacityInfo(bms.SelectPack);
						taskManager.Transfer_Enqueue(package);
						taskManager.ContinuePolling(true);
					});
				}
			}, false);
			packs.Add(electricitySetPack);
			#endregion

			#region 循环次数设置
			var circleSetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
			};

			// This is entry 0 of group 6, the position the write handler validates.
			var circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
			circleTimes.SetItemSource(0.0, 1.0, 65535.0);
			circleTimes.IsTextBox = true;
			circleTimes.CanWrite = true;
			circleTimes.Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					// Validation runs on the calling thread, before the connection check and
					// before any other service is resolved. The value must be at least 0 and
					// strictly below 65535, so 65534 proceeds while 65535 makes the command
					// silently do nothing.
					if ((bms.SystemCfgs[6].Configs[0].SetValue < UInt16.MaxValue) && (bms.SystemCfgs[6].Configs[0].SetValue >= 0))
					{
						ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
						TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
						CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
						if (bms.IsConnect)
						{
							Task.Factory.StartNew(() =>
							{
								if (taskManager.StopPolling(true) == false)
								{
									return;
								}
								var package = link.SetNumberOfCharges(bms);
								taskManager.Transfer_Enqueue(package);
								taskManager.ContinuePolling(true);
							});
						}
					}
				}, false);
			circleSetPack.Configs.Add(circleTimes);
			packs.Add(circleSetPack);
			#endregion

			#region 产品信息设置
			var productSetPack = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
			};

			// Both product entries are write-only, and each sends its own request built from the
			// whole BMS.
			var bmsProductTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.SetBMSProductInformation(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			productSetPack.Configs.Add(bmsProductTime);

			var packProductTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true,
				CanWrite = true,
				Write = new RelayCommand(() =>
				{
					BMS bms = BootStrapper.Resolve<BMS>();
					ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
					TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
					CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (taskManager.StopPolling(true) == false)
							{
								return;
							}
							var package = link.SetPACKProductInformation(bms);
							taskManager.Transfer_Enqueue(package);
							taskManager.ContinuePolling(true);
						});
					}
				}, false)
			};
			productSetPack.Configs.Add(packProductTime);
			packs.Add(productSetPack);
			#endregion

			#region B35模组信息
			// Group 8 has IsHide set. Its entries are added in the order status, MAC address,
			// firmware, license, rssi, ssid, password, which the write handler reads as entries 1
			// to 6.
			var b35ModuleInfoSetPack = new SystemSettingPack(BmsInstance)
			{
				IsHide = true,
				Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
			};

			var moduleCurrentState = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(moduleCurrentState);
			var moduleMACAddr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(moduleMACAddr);

			var moduleSoftVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(moduleSoftVersion);

			var license = new SystemConfig("license", 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(license);

			var rssi = new SystemConfig("rssi", 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(rssi);

			var ssid = new SystemConfig("ssid", 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(ssid);

			var password = new SystemConfig("password", 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			b35ModuleInfoSetPack.Configs.Add(password);

			b35ModuleInfoSetPack.HasRead = true;
			b35ModuleInfoSetPack.HasWrite = true;

			// The read asks the device for these values with GetSpecialPara on the selected pack,
			// following the usual stop, enqueue and resume steps.
			b35ModuleInfoSetPack.Read = new RelayCommand(() =>
			{
				BMS bms = BootStrapper.Resolve<BMS>();
				ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (taskManager.StopPolling(true) == false)
						{
							return;
						}
						var package = link.GetSpecialPara(bms.SelectPack);
						taskManager.Transfer_Enqueue(package);
						taskManager.ContinuePolling(true);
					});
				}
			}, false);
			// This write does not contact the device or check the connection. It runs on the
			// thread that executes the command, records the shown values in a local SQLite table
			// and reports the outcome with a notice.
			b35ModuleInfoSetPack.Write = new RelayCommand(() =>
			{
				StringBuilder sstr = new StringBuilder();
				// IF NOT EXISTS lets this statement run on every write: it creates the table on
				// first use and does nothing afterwards.
				sstr.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
				sstr.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
				sstr.AppendLine("`date_time` DATE NOT NULL,");
				sstr.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
				sstr.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
				sstr.AppendLine("`License` VARCHAR(80) NOT NULL,");
				sstr.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
				sstr.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
				sstr.AppendLine("`Password` VARCHAR(80) NOT NULL");
				sstr.AppendLine(");");
				SQLiteHelper.ExecuteNonQuery(sstr.ToString());

				StringBuilder str = new StringBuilder();
				// Entry 0, the module status, is not stored; the six value columns take entries 1
				// to 6 of group 8 in order.
				str.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
				// Uses local time, formatted as text with a 24-hour clock.
				str.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
				// Each value is escaped and wrapped in single quotes. A null value concatenates as
				// an empty string, so the literal becomes '' and the NOT NULL column still accepts
				// it.
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
				str.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
				str.AppendLine(");");
				// Counts as success only when at least one row is affected; any other count shows
				// the fault notice.
				if (SQLiteHelper.ExecuteNonQuery(str.ToString()) > 0)
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3d, MessageBoxIcon.Success);
				}
				else
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3d, MessageBoxIcon.Error);
				}
			}, false);
			packs.Add(b35ModuleInfoSetPack);
			#endregion

			#region B35模组SN
			// Group 9 has IsHide set and holds a single entry, which the write handler reads as
			// group 9, entry 0.
			var moduleSnPack = new SystemSettingPack(BmsInstance)
			{
				IsHide = true,
				Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
			};
			var moduleSn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
			{
				IsText = true,
				IsTextBox = true
			};
			moduleSnPack.Configs.Add(moduleSn);
			moduleSnPack.HasRead = true;
			moduleSnPack.Read = new RelayCommand(() =>
			{
				BMS bms = BootStrapper.Resolve<BMS>();
				ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (taskManager.StopPolling(true) == false)
						{
							return;
						}
						// The serial is read with the cloud key request for the selected pack.
						var package = link.GetCloudKey(bms.SelectPack);
						taskManager.Transfer_Enqueue(package);
						taskManager.ContinuePolling(true);
					});
				}
			}, false);
			moduleSnPack.HasWrite = true;
			moduleSnPack.Write = new RelayCommand(() =>
			{
				BMS bms = BootStrapper.Resolve<BMS>();
				ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
				TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
				CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						// Checked before polling is touched, so a rejected value leaves polling
						// running. 13 characters pass, while 14 or more are refused.
						if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
						{
							// The notice is marshalled to the UI thread because this code runs on
							// the background task.
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3d, MessageBoxIcon.Error);
							});
							return;
						}
						if (taskManager.StopPolling(true) == false)
						{
							return;
						}
						var package = link.SetCloudKey(bms);
						taskManager.Transfer_Enqueue(package);
						taskManager.ContinuePolling(true);
					});
				}
			}, false);
			packs.Add(moduleSnPack);
			#endregion

			// Every group has now been added in its fixed position.
			return packs;
		}
		#endregion

		/// <summary>
		/// Doubles each single quote so the value can sit inside a single-quoted SQLite literal;
		/// for example, a'b becomes a''b. A null input returns null, and the caller's string
		/// concatenation then treats it as empty.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
