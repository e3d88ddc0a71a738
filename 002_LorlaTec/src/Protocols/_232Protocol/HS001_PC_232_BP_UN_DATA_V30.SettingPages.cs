/*
 * Builds the settings screen for this RS-232 protocol as an ordered list of setting packs, each
 * holding display configs and the read, write, calibrate, reset or connect commands the UI binds
 * to. Nearly every command has the same shape: it resolves the BMS, ConfigManager, TaskManager and
 * the CommunicationLink named by the selected protocol when clicked, and does nothing unless the
 * BMS is connected. It then pauses polling on a worker task, queues one frame and resumes polling.
 * Frames come either from the link or are built here with GenB35CMD and GenCommand. Handlers read
 * user input back through BMS.SystemCfgs by position, so they depend on the packs and configs
 * keeping the exact order written here, and one handler writes module test data to a local SQLite
 * table instead of the device.
 */
namespace LorlaTec.Protocols._232Protocol
{
	using GalaSoft.MvvmLight.Command;
	using GalaSoft.MvvmLight.Threading;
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
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>The hs001 pc 232 bp un data v 30.</summary>
	public partial class HS001_PC_232_BP_UN_DATA_V30 : RS232Protocal
	{
		/// <summary>
		/// Codes of the B35 module frames wrapped by GenB35CMD, as the other HS001 versions write them.
		/// </summary>
		public enum B35CmdNames
		{
			Connect = 0x0F03,
			BlueToothName = 0x0F04,
			SSID = 0x0F05,
		}

		/// <summary>设置项目配置</summary>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			// Packs are appended in a fixed order, and the SystemCfgs[n].Configs[m] indexes used
			// below match it: 0 voltage, 1 current, 2 battery count, 3 start-up current, 4
			// intermittent charge, 5 capacity, 6 cycle count, 7 product info, 8 B35 module info, 9
			// B35 module SN, 10 Bluetooth name, 11 SSID, 12 network connect, 13 balancing status.
			// Adding, removing or reordering a pack, or a config inside one, shifts those indexes.
			var cfgs = new ObservableCollection<SystemSettingPack>();
			SystemSettingPack pack = new SystemSettingPack(this.BmsInstance);
			pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
			SystemConfig vol = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
			vol.IsTextBox = true;
			vol.CanCalibration = true;
			// The services are resolved inside the command rather than when the pack is built, so
			// the link used is the one for the protocol selected at the moment of the click.
			vol.Calibration = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				// When the BMS is not connected the click has no effect and shows no notice.
				if (bms.IsConnect)
				{
					// The exchange runs on a worker task so the UI thread is not held while
					// polling is paused.
					Task.Factory.StartNew(() =>
					{
						// Polling must be paused before a frame is queued; if StopPolling returns
						// false nothing is sent and ContinuePolling is not called by this handler.
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.CalibrationReferenceVoltage(bms);
						tm.Transfer_Enqueue(cmd);

						// ContinuePolling is called straight after enqueueing, without waiting for
						// any reply to the calibration frame.
						tm.ContinuePolling();
					});
				}
			});
			pack.Configs.Add(vol);
			SystemConfig volvol = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
			volvol.IsTextBox = true;
			volvol.CanCalibration = true;
			volvol.Calibration = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// Same sequence as the base-voltage calibration; only the link method that
						// builds the frame differs.
						var cmd = link.CalibrationTotalVoltage(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			pack.Configs.Add(volvol);
			cfgs.Add(pack);

			SystemSettingPack cpack = new SystemSettingPack(this.BmsInstance);
			cpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
			SystemConfig cur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
			cur.CanCalibration = true;
			cur.IsTextBox = true;
			cur.Calibration = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.CalibrationChargingCurrent(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			// Charge current has both a calibrate and a reset command; the zero-current entry
			// below has calibrate only.
			cur.CanReset = true;
			cur.Reset = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// SystemCfgs[1] is the current pack and Configs[0] its charge-current
						// entry, so a reset writes 0 into that entry and then sends the ordinary
						// charge calibration frame; reset is calibration with value 0. The zeroing
						// happens only after polling has been paused.
						bms.SystemCfgs[1].Configs[0].SetValue = 0;

						var cmd = link.CalibrationChargingCurrent(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cpack.Configs.Add(cur);
			SystemConfig disCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
			disCur.IsTextBox = true;
			disCur.CanCalibration = true;
			disCur.Calibration = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// Zero-current calibration takes no value from a reset path; it sends
						// whatever the link builds from the BMS state.
						var cmd = link.CurrentZeroCalibration(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cpack.Configs.Add(disCur);

			SystemConfig discur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
			discur.CanCalibration = true;
			discur.IsTextBox = true;
			discur.Calibration = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.CalibrationDisChargingCurrent(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			discur.CanReset = true;
			discur.Reset = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// Configs[2] is the discharge-current entry (charge is at 0, zero current
						// at 1); it is set to 0 before the discharge calibration frame is built
						// from it.
						bms.SystemCfgs[1].Configs[2].SetValue = 0;
						var cmd = link.CalibrationDisChargingCurrent(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cpack.Configs.Add(discur);
			cfgs.Add(cpack);

			SystemSettingPack spack = new SystemSettingPack(this.BmsInstance);
			spack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
			SystemConfig bmsNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
			bmsNum.IsTextBox = true;
			bmsNum.CanWrite = true;
			bmsNum.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// The battery count is taken from the BMS by the link's
						// SetNumberOfBattery, not from this config object directly.
						var cmd = link.SetNumberOfBattery(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});

			spack.Configs.Add(bmsNum);
			cfgs.Add(spack);

			SystemSettingPack limitSettings = new SystemSettingPack(this.BmsInstance);
			limitSettings.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
			SystemConfig curLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
			curLimit.SetItemSource(1, 1, 350);
			curLimit.CanWrite = true;
			curLimit.IsTextBox = true;
			curLimit.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.SetCurrentLimitParameters(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			curLimit.CanRead = true;
			curLimit.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// Reads are addressed with bms.SelectPack, while writes pass the whole BMS
						// to the link.
						var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			limitSettings.Configs.Add(curLimit);
			// Unlike the other entries, this config is built with the key "0x99_0809" through
			// GlobalMaster and is not bound to BmsInstance; the write handler looks it up again by
			// the same key.
			SystemConfig is004Gear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
			is004Gear.SetItemSource(5, 1, 100);
			is004Gear.IsCheckBox = true;
			is004Gear.CanWrite = true;
			is004Gear.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var tm = BootStrapper.Resolve<TaskManager>();
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// A checked box selects ControlCategory.UnLock01 and an unchecked one
						// UnLock12; the frame comes from this protocol's ControlCommand rather
						// than from the link.
						var cmd = this.ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.UnLock01 : ControlCategory.UnLock12, bms.SelectPack);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			is004Gear.CanRead = true;
			is004Gear.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				if (bms.IsConnect)
				{
					// Reading this entry sends no frame and does not pause polling; it only sets
					// DefaultStatus to true on a worker task.
					Task.Factory.StartNew(() => { this.DefaultStatus = true; });
				}
			});
			limitSettings.Configs.Add(is004Gear);
			cfgs.Add(limitSettings);
			SystemSettingPack ip = new SystemSettingPack(this.BmsInstance);
			ip.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
			// Shown as a combo box, and written through SetCapacityReleasePercentage on the link.
			SystemConfig ips = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
			ips.IsComboBox = true;
			ips.SetItemSource(75, 1, 96);
			ips.CanWrite = true;
			ips.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.SetCapacityReleasePercentage(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			ip.Configs.Add(ips);
			cfgs.Add(ip);

			SystemSettingPack csp = new SystemSettingPack(this.BmsInstance);
			csp.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
			SystemConfig rc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
			rc.IsTextBox = true;
			csp.Configs.Add(rc);

			SystemConfig fc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
			fc.IsTextBox = true;
			csp.Configs.Add(fc);

			SystemConfig dc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
			dc.IsTextBox = true;
			csp.Configs.Add(dc);

			// The three capacity entries have no commands of their own; they are read and written
			// together through the pack-level Read and Write below.
			csp.HasRead = true;
			csp.HasWrite = true;
			csp.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.SetPACKCapacityInfo(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			csp.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// Capacity is read for the selected pack, while the write above passes the
						// full BMS.
						var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cfgs.Add(csp);
			SystemSettingPack SettingPack = new SystemSettingPack(this.BmsInstance);
			SettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
			SystemConfig circle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
			circle.SetItemSource(0, 1, 65535);
			circle.IsTextBox = true;
			circle.CanWrite = true;
			circle.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				// SystemCfgs[6].Configs[0] is the cycle-count entry. Only values from 0 through
				// 65534 are sent; for example 65535 or -1 return at once without a notice and
				// without touching polling.
				if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
				{
					var cm = BootStrapper.Resolve<ConfigManager>();
					var tm = BootStrapper.Resolve<TaskManager>();
					var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
					if (bms.IsConnect)
					{
						Task.Factory.StartNew(() =>
						{
							if (!tm.StopPolling())
							{
								return;
							}

							var cmd = link.SetNumberOfCharges(bms);
							tm.Transfer_Enqueue(cmd);

							tm.ContinuePolling();
						});
					}
				}
			});
			SettingPack.Configs.Add(circle);
			cfgs.Add(SettingPack);
			SystemSettingPack timepack = new SystemSettingPack(this.BmsInstance);
			timepack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
			SystemConfig bmsProduct = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
			bmsProduct.IsText = true;
			bmsProduct.IsTextBox = true;
			bmsProduct.CanWrite = true;
			bmsProduct.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.SetBMSProductInformation(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			timepack.Configs.Add(bmsProduct);

			// Written through SetPACKProductInformation, as the BMS product entry above is through
			// SetBMSProductInformation.
			SystemConfig pacepro = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
			pacepro.IsText = true;
			pacepro.IsTextBox = true;
			pacepro.CanWrite = true;
			pacepro.CanWrite = true;
			pacepro.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.SetPACKProductInformation(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			timepack.Configs.Add(pacepro);
			cfgs.Add(timepack);
			BootStrapper.Resolve<ConfigManager>();
			SystemSettingPack newTestExcel = new SystemSettingPack(this.BmsInstance);
			newTestExcel.IsHide = true;
			// The module-info pack and the following B35, Bluetooth, SSID and connect packs are
			// flagged IsHide; the balancing pack at the end sets IsHide to false.
			newTestExcel.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
			SystemConfig moduleCurrentStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance);
			moduleCurrentStatus.IsText = true;
			moduleCurrentStatus.IsTextBox = true;
			newTestExcel.Configs.Add(moduleCurrentStatus);
			SystemConfig mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance);
			mac.IsText = true;
			mac.IsTextBox = true;
			newTestExcel.Configs.Add(mac);
			SystemConfig fireVer = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance);
			fireVer.IsText = true;
			fireVer.IsTextBox = true;
			newTestExcel.Configs.Add(fireVer);
			// These labels are literal strings, not resource keys, so they are not translated.
			SystemConfig license = new SystemConfig("license", 0, this.BmsInstance);
			license.IsText = true;
			license.IsTextBox = true;
			newTestExcel.Configs.Add(license);
			SystemConfig rssi = new SystemConfig("rssi", 0, this.BmsInstance);
			rssi.IsText = true;
			rssi.IsTextBox = true;
			newTestExcel.Configs.Add(rssi);
			SystemConfig ssid = new SystemConfig("ssid", 0, this.BmsInstance);
			ssid.IsText = true;
			ssid.IsTextBox = true;
			newTestExcel.Configs.Add(ssid);
			SystemConfig password = new SystemConfig("password", 0, this.BmsInstance);
			password.IsText = true;
			password.IsTextBox = true;
			newTestExcel.Configs.Add(password);
			newTestExcel.HasRead = true;
			newTestExcel.HasWrite = true;
			newTestExcel.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						// A single GetSpecialPara request for the selected pack stands for the
						// whole pack's read.
						var cmd = link.GetSpecialPara(bms.SelectPack);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			// This write does not talk to the device: it runs on the thread that invokes the
			// command and checks no connection. It creates the table when it is missing, then
			// inserts one row.
			newTestExcel.Write = new RelayCommand(() =>
			{
				StringBuilder stringBuilder = new StringBuilder();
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
				// The timestamp is the local time formatted as year-month-day and 24-hour time,
				// quoted as a text literal.
				stringBuilder2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
				// Configs[1] to Configs[6] are MAC, firmware, license, rssi, ssid and password, in
				// the same order as the column list; Configs[0], the module status, is not stored.
				// Each value has its single quotes doubled by EscapeSqlText, and a null value
				// becomes '' because C# string concatenation treats null as empty.
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
				stringBuilder2.AppendLine("'" + EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
				stringBuilder2.AppendLine(");");
				// A success notice is shown only if ExecuteNonQuery reports at least one affected
				// row.
				if (SQLiteHelper.ExecuteNonQuery(stringBuilder2.ToString()) > 0)
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
				}
				else
				{
					Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
				}
			});
			cfgs.Add(newTestExcel);
			SystemSettingPack cloudKey = new SystemSettingPack(this.BmsInstance);
			cloudKey.IsHide = true;
			cloudKey.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
			SystemConfig cloudKeyVal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance);
			cloudKeyVal.IsText = true;
			cloudKeyVal.IsTextBox = true;
			cloudKey.Configs.Add(cloudKeyVal);
			cloudKey.HasRead = true;
			cloudKey.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						var cmd = link.GetCloudKey(bms.SelectPack);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cloudKey.HasWrite = true;
			cloudKey.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						// SystemCfgs[9].Configs[0] is the module SN entry. A 13-character value
						// passes and a 14-character one is rejected before polling is paused, so
						// polling is left untouched; the notice is marshalled to the UI thread
						// because this code runs on a worker task.
						if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
						{
							DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error); });
							return;
						}

						if (!tm.StopPolling())
						{
							return;
						}

						// SetCloudKey builds the frame from the BMS, so the SN that passed the
						// length check is the one sent.
						var cmd = link.SetCloudKey(bms);
						tm.Transfer_Enqueue(cmd);

						tm.ContinuePolling();
					});
				}
			});
			cfgs.Add(cloudKey);
			SystemSettingPack blueToothName = new SystemSettingPack(this.BmsInstance);
			blueToothName.IsHide = true;
			blueToothName.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
			SystemConfig mBName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance);
			mBName.IsText = true;
			mBName.IsTextBox = true;
			blueToothName.Configs.Add(mBName);
			SystemConfig bmrssi = new SystemConfig("rssi", 0, this.BmsInstance);
			bmrssi.IsText = true;
			bmrssi.IsTextBox = true;
			blueToothName.Configs.Add(bmrssi);
			blueToothName.HasRead = true;
			blueToothName.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						// SystemCfgs[10].Configs[0] holds the Bluetooth name; an empty or null
						// name shows a prompt and ends the task before polling is paused.
						if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
							return;
						}

						// Here the result of StopPolling is not checked, so the frame is queued
						// whether it returns true or false.
						tm.StopPolling();
						SendPack sendPack = new SendPack();
						byte wcmd = 0x067;
						string str = bms.SystemCfgs[10].Configs[0].SetStrValue;
						// The payload is one length byte followed by the ASCII bytes of the name:
						// "HS01" gives [4, 'H', 'S', '0', '1'], five bytes. The length byte is the
						// character count cast to byte, so it wraps for names longer than 255
						// characters.
						byte[] data = new byte[str.Length + 1];
						data[0] = (byte)str.Length;
						byte[] buffer = Encoding.ASCII.GetBytes(str);
						Array.Copy(buffer, 0, data, 1, buffer.Length);
						// GenB35CMD wraps the payload with the B35 frame code, then GenCommand
						// wraps that into the RS-232 frame addressed to bms.Adr with command byte
						// wcmd; sendPack.Cmd carries the same byte.
						var cmdBuff = this.GenB35CMD(data, (int)B35CmdNames.BlueToothName);
						byte[] b = this.GenCommand(cmdBuff, bms.Adr, wcmd);
						sendPack.Command = b;
						sendPack.Cmd = wcmd;
						tm.Transfer_Enqueue(sendPack);
						// The thread waits 3 seconds after queueing, so polling stays paused for
						// at least that long before it resumes.
						Thread.Sleep(3000);
						tm.ContinuePolling();
					});
				}
			});
			cfgs.Add(blueToothName);

			SystemSettingPack sSID = new SystemSettingPack(this.BmsInstance);
			sSID.IsHide = true;
			sSID.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
			SystemConfig bmsSSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance);
			bmsSSID.IsText = true;
			bmsSSID.IsTextBox = true;
			sSID.Configs.Add(bmsSSID);
			SystemConfig bmsssidrssi = new SystemConfig("rssi", 0, this.BmsInstance);
			bmsssidrssi.IsText = true;
			bmsssidrssi.IsTextBox = true;
			sSID.Configs.Add(bmsssidrssi);
			sSID.HasRead = true;
			sSID.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						// Same flow as the Bluetooth name read, using the SSID entry at
						// SystemCfgs[11] and the SSID frame code.
						if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
							return;
						}

						tm.StopPolling();
						SendPack sendPack = new SendPack();
						byte wcmd = 0x067;
						string str = bms.SystemCfgs[11].Configs[0].SetStrValue;
						byte[] data = new byte[str.Length + 1];
						data[0] = (byte)str.Length;
						byte[] buffer = Encoding.ASCII.GetBytes(str);
						Array.Copy(buffer, 0, data, 1, buffer.Length);
						var cmdBuff = this.GenB35CMD(data, (int)B35CmdNames.SSID);
						byte[] b = this.GenCommand(cmdBuff, bms.Adr, wcmd);
						sendPack.Command = b;
						sendPack.Cmd = wcmd;
						tm.Transfer_Enqueue(sendPack);
						Thread.Sleep(3000);
						tm.ContinuePolling();
					});
				}
			});
			cfgs.Add(sSID);

			SystemSettingPack connect = new SystemSettingPack(this.BmsInstance);
			connect.IsHide = true;
			connect.Title = "Connect Network";
			SystemConfig bmsssidconnect = new SystemConfig("ssid", 0, this.BmsInstance);
			bmsssidconnect.IsText = true;
			bmsssidconnect.IsTextBox = true;
			connect.Configs.Add(bmsssidconnect);
			SystemConfig bmpasswordsid = new SystemConfig("password", 0, this.BmsInstance);
			bmpasswordsid.IsText = true;
			bmpasswordsid.IsTextBox = true;
			connect.Configs.Add(bmpasswordsid);
			connect.HasConnect = true;
			connect.Connect = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						// Both the ssid at SystemCfgs[12].Configs[0] and the password at
						// Configs[1] are required; each is checked on its own so the prompt names
						// the missing field.
						if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
							return;
						}

						if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error); });
							return;
						}

						tm.StopPolling();
						SendPack sendPack = new SendPack();
						byte wcmd = 0x067;
						string strssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
						string strpassword = bms.SystemCfgs[12].Configs[1].SetStrValue;
						// The payload is two length-prefixed ASCII fields back to back. With ssid
						// "ab" and password "xyz" it is 2 + 3 + 2 = 7 bytes: [2, 'a', 'b', 3, 'x',
						// 'y', 'z'], the password length landing at index strssid.Length + 1 = 3
						// and its text starting at index 4.
						byte[] data = new byte[strssid.Length + strpassword.Length + 2];
						data[0] = (byte)strssid.Length;
						byte[] buffer1 = Encoding.ASCII.GetBytes(strssid);
						Array.Copy(buffer1, 0, data, 1, buffer1.Length);
						data[strssid.Length + 1] = (byte)strpassword.Length;
						byte[] buffer2 = Encoding.ASCII.GetBytes(strpassword);
						Array.Copy(buffer2, 0, data, strssid.Length + 2, buffer2.Length);
						var cmdBuff = this.GenB35CMD(data, (int)B35CmdNames.Connect);
						byte[] b = this.GenCommand(cmdBuff, bms.Adr, wcmd);
						sendPack.Command = b;
						sendPack.Cmd = wcmd;
						tm.Transfer_Enqueue(sendPack);
						Thread.Sleep(3000);
						tm.ContinuePolling();
					});
				}
			});
			cfgs.Add(connect);
			SystemSettingPack equilibriumState = new SystemSettingPack(this.BmsInstance);
			equilibriumState.IsHide = false;
			equilibriumState.Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus");
			SystemConfig projectName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, this.BmsInstance);
			projectName.CanWrite = true;
			projectName.IsCheckBox = true;
			projectName.CheckBoxLowContent = "Off";
			projectName.CheckBoxHightContent = "On";
			projectName.Write = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						SendPack sendPack = new SendPack();
						// SystemCfgs[13].Configs[0] is the balancing checkbox; checked sends the
						// single byte 1, unchecked sends 0.
						byte[] cmdBuff = new byte[] { (bms.SystemCfgs[13].Configs[0].BValue ? (byte)1 : (byte)00) };
						// 0x63 + 0x07 = 0x6A, the command byte for this write; the frame is built
						// here with GenCommand rather than through the link.
						byte wcmd = 0x63 + 0x07;
						sendPack.Command = this.GenCommand(cmdBuff, bms.Adr, wcmd);
						sendPack.Cmd = wcmd;
						SendPack cmd = sendPack;
						tm.Transfer_Enqueue(cmd);
						tm.ContinuePolling();
					});
				}
			});
			projectName.CanRead = true;
			projectName.Read = new RelayCommand(() =>
			{
				var bms = BootStrapper.Resolve<BMS>();
				var cm = BootStrapper.Resolve<ConfigManager>();
				var tm = BootStrapper.Resolve<TaskManager>();
				var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
				if (bms.IsConnect)
				{
					Task.Factory.StartNew(() =>
					{
						if (!tm.StopPolling())
						{
							return;
						}

						SendPack sendPack = new SendPack();
						// 0x63 + 0x08 = 0x6B. The read frame has an empty payload and is addressed
						// to bms.SelectPack, while the write above uses bms.Adr.
						byte wriCmd = 0x63 + 0x08;
						byte[] cmdBuff = this.GenCommand(new byte[] { }, bms.SelectPack, (byte)wriCmd);
						sendPack.Command = cmdBuff;
						sendPack.Cmd = wriCmd;
						SendPack cmd = sendPack;
						tm.Transfer_Enqueue(cmd);
						tm.ContinuePolling();
					});
				}
			});
			equilibriumState.Configs.Add(projectName);
			cfgs.Add(equilibriumState);

			return cfgs;
		}

		/// <summary>
		/// Doubles each single quote so a value can sit inside a quoted SQL text literal, for
		/// example it's becomes it''s; a null value returns null.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
