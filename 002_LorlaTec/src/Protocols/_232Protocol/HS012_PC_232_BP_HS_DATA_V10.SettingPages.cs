/*
 * Builds the settings-page model for this protocol as an ordered collection of setting packs, each
 * holding setting entries with display flags and commands wired to the device. Most commands
 * follow the same path when invoked. They resolve the BMS model, the config manager, the task
 * manager and the communication link registered under the selected protocol name. If the BMS is
 * connected, they start a background task that stops polling, queues one frame and resumes
 * polling. A few frames are assembled here with GenCommand and GenB35CMD, and one pack writes to a
 * local SQLite table instead of the device. The handlers locate user input by fixed positions in
 * bms.SystemCfgs, so the order in which packs and entries are added is a contract that other code
 * in this method depends on.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ResourceManager = LorlaTec.Model.ResourceManager;


namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 0.12
    /// </summary>
    public partial class HS012_PC_232_BP_HS_DATA_V10 : RS232Protocal
    {


        /// <summary>
        /// Returns a new collection of fourteen packs on every call, in this order: voltage (0),
        /// current (1), battery count (2), current limit (3), intermittent charge (4), capacity
        /// (5), cycle count (6), product info (7), module info (8), module SN (9), Bluetooth (10),
        /// SSID (11), network connect (12) and balancing (13). The handlers below read
        /// bms.SystemCfgs[n] with these positions, so inserting, removing or reordering a pack
        /// shifts every later index they use.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are appended in order, and each pack's position here is the index that the
            // handlers later use.
            ObservableCollection<SystemSettingPack> systemCfgs = new ObservableCollection<SystemSettingPack>();

            // Pack 0 holds two calibration-only entries, base voltage at Configs[0] and total
            // voltage at Configs[1]. Neither entry has a Read or Write command.
            SystemSettingPack volConfig = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Every entry in this method except startUpCurrent2 uses this constructor: a localized
            // title, 0 and the shared BmsInstance.
            SystemConfig baseConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            baseConfig.IsTextBox = true;
            baseConfig.CanCalibration = true;
            // This is the calibration pattern that nearly every command below repeats. Only the
            // link method that builds the frame changes from one command to the next.
            baseConfig.Calibration = new RelayCommand(() =>
            {
                //校准
                var bms = BootStrapper.Resolve<BMS>();
                // Services are resolved each time the command runs, not when the page is built, so
                // the link always matches the protocol selected at click time.
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The CommunicationLink is resolved by the name held in
                // ConfigManager.SelectedProtocolName, so a different selected protocol yields a
                // different frame builder.
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                // When the BMS is not connected, the command does nothing and gives no notice to
                // the user.
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task, so the RelayCommand returns to the
                    // UI thread at once.
                    Task.Factory.StartNew(() =>
                    {
                        // Polling is stopped before the frame is queued and resumed after it. If
                        // StopPolling reports failure, the task ends without queueing anything and
                        // without calling ContinuePolling.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link builds the calibration frame from the bms model. Which values
                        // it reads is decided inside CalibrationReferenceVoltage.
                        var command = link.CalibrationReferenceVoltage(bms);
                        // The frame joins the task manager's transfer queue. Sending happens
                        // there, not in this task.
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            volConfig.Configs.Add(baseConfig);

            // This is Configs[1] of pack 0. It follows the same calibration sequence as the base
            // voltage, but its frame comes from CalibrationTotalVoltage.
            SystemConfig totalConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalConfig.IsTextBox = true;
            totalConfig.CanCalibration = true;
            totalConfig.Calibration = new RelayCommand(() =>
            {
                //校准
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            volConfig.Configs.Add(totalConfig);
            // The voltage pack becomes index 0 of the returned collection.
            systemCfgs.Add(volConfig);


            // Pack 1 holds charge current at Configs[0], zero current at Configs[1] and discharge
            // current at Configs[2]. The two Reset handlers below address their entries by exactly
            // these positions.
            SystemSettingPack currentConfig = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // The charge current entry has both calibration and reset, and both send the frame
            // from CalibrationChargingCurrent.
            SystemConfig chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargeCurrent.CanCalibration = true;
            chargeCurrent.IsTextBox = true;
            chargeCurrent.Calibration = new RelayCommand(() =>
            {
                //校准
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reset does not use a separate link method. It zeroes this entry's SetValue and then
            // sends the ordinary charge-current calibration frame, so the device receives a
            // calibration with value 0.
            chargeCurrent.CanReset = true;
            chargeCurrent.Reset = new RelayCommand(() =>
            {
                //复位
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] is the charge current entry only while pack 1
                        // stays second and chargeCurrent stays its first entry. The zero must be
                        // set before CalibrationChargingCurrent reads the model on the next line.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var command = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentConfig.Configs.Add(chargeCurrent);

            // Zero current is Configs[1] of pack 1. It has calibration only and no reset command.
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCurrent.IsTextBox = true;
            zeroCurrent.CanCalibration = true;
            zeroCurrent.Calibration = new RelayCommand(() =>
            {
                //校准
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentConfig.Configs.Add(zeroCurrent);

            // Discharge current is Configs[2] of pack 1. Like charge current, it offers
            // calibration and reset through the same link method.
            SystemConfig disChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disChargeCurrent.CanCalibration = true;
            disChargeCurrent.IsTextBox = true;
            disChargeCurrent.Calibration = new RelayCommand(() =>
            {
                //校准
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            disChargeCurrent.CanReset = true;
            disChargeCurrent.Reset = new RelayCommand(() =>
            {
                //复位
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // This index pair selects disChargeCurrent: pack 1, third entry. Its
                        // SetValue is zeroed before the discharge calibration frame is built from
                        // the model.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var command = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentConfig.Configs.Add(disChargeCurrent);
            // The current pack becomes index 1 of the returned collection.
            systemCfgs.Add(currentConfig);



            // Pack 2 has a single writable entry for the battery count. Its frame comes from
            // SetNumberOfBattery.
            SystemSettingPack bmsNumSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            SystemConfig battery_NUM_Setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            battery_NUM_Setting.IsTextBox = true;
            battery_NUM_Setting.CanWrite = true;
            // This is a write command rather than calibration, but it uses the same stop, queue
            // and resume sequence.
            battery_NUM_Setting.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var cmd = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            bmsNumSetting.Configs.Add(battery_NUM_Setting);
            systemCfgs.Add(bmsNumSetting);


            // Pack 3 holds two entries. The first is a numeric current-limit value with read and
            // write. The second is a checkbox that switches current limiting through
            // ControlCommand.
            SystemSettingPack chgCurSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            SystemConfig startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            // The write frame is built from the whole bms model by SetCurrentLimitParameters.
            startUpCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrent.CanRead = true;
            // The read frame is built only from bms.SelectPack, while the write frame above
            // receives the whole bms.
            startUpCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chgCurSetting.Configs.Add(startUpCurrent);

            // This entry uses a different constructor: the string key "0x99_0809", a title from
            // GlobalMaster, and 0. No BmsInstance is passed. The same key is looked up again
            // through GlobalMaster.GetSystemConfig when writing, so both strings must stay
            // identical.
            SystemConfig startUpCurrent2 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            startUpCurrent2.SetItemSource(5, 1, 100);
            // As a checkbox, this entry's state is read through BValue rather than SetValue.
            startUpCurrent2.IsCheckBox = true;
            startUpCurrent2.CanWrite = true;
            // This write command does not resolve ConfigManager or a CommunicationLink. Its frame
            // comes from this class's own ControlCommand.
            startUpCurrent2.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The checkbox state is read inside the background task, at send time.
                        // True selects the first ControlCategory member and false the second. Both
                        // go to bms.SelectPack.
                        var command = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.限流启用 : ControlCategory.限流禁用), bms.SelectPack);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrent2.CanRead = true;
            // Read does not contact the device and does not touch polling. When connected, it only
            // sets DefaultStatus to true from a background task.
            startUpCurrent2.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            chgCurSetting.Configs.Add(startUpCurrent2);
            // The current-limit pack becomes index 3 of the returned collection.
            systemCfgs.Add(chgCurSetting);

            // Pack 4 has one combo-box entry whose write frame comes from
            // SetCapacityReleasePercentage.
            SystemSettingPack intermit_chg_Setting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            SystemConfig intermit_chg_volLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This entry is marked as a combo box, and SetItemSource supplies its items.
            intermit_chg_volLimit.IsComboBox = true;
            intermit_chg_volLimit.SetItemSource(75, 1, 96);
            intermit_chg_volLimit.CanWrite = true;
            intermit_chg_volLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermit_chg_Setting.Configs.Add(intermit_chg_volLimit);
            systemCfgs.Add(intermit_chg_Setting);

            // Pack 5 groups remaining, full and design capacity as three entries at Configs[0..2].
            // Read and write are set on the pack itself through HasRead, HasWrite, Read and Write,
            // not per entry.
            var packInfoSetting = new SystemSettingPack(BmsInstance);
            packInfoSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainCapacity.IsTextBox = true;
            packInfoSetting.Configs.Add(remainCapacity);

            SystemConfig fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacity.IsTextBox = true;
            packInfoSetting.Configs.Add(fullCapacity);

            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            packInfoSetting.Configs.Add(designCapacity);

            // The pack-level flags expose one Read and one Write for all three capacity entries
            // together.
            packInfoSetting.HasRead = true;
            packInfoSetting.HasWrite = true;
            packInfoSetting.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetPACKCapacityInfo builds one frame from the bms model for the whole
                        // pack.
                        var command = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            packInfoSetting.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The capacity read, like the other reads, is addressed with
                        // bms.SelectPack.
                        var command = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemCfgs.Add(packInfoSetting);

            // Pack 6 has one writable cycle-count entry. Its handler checks the range before doing
            // anything else.
            SystemSettingPack circle = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var cir = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cir.SetItemSource(0, 1, ushort.MaxValue);
            cir.IsTextBox = true;
            cir.CanWrite = true;
            cir.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This check runs on the UI thread before the connection check. It reads the entry
                // through SystemCfgs[6].Configs[0], which is cir only while the circle pack stays
                // seventh. Values from 0 to 65534 pass. For example, 65535 or -1 make the command
                // return silently, with no notice and no frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= ushort.MaxValue || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                    return;


                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetNumberOfCharges builds the frame from the bms model, which includes
                        // the value that just passed the range check.
                        var command = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            circle.Configs.Add(cir);
            systemCfgs.Add(circle);

            // Pack 7 holds two text entries, each with its own write command. Neither has a read
            // command.
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            var productInfo1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // Entries marked IsText are the ones whose SetStrValue is read by the handlers in this
            // method. Numeric entries are read through SetValue or BValue.
            productInfo1.IsText = true;
            productInfo1.IsTextBox = true;
            productInfo1.CanWrite = true;
            productInfo1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetBMSProductInformation builds the frame from the bms model.
                        var command = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfo.Configs.Add(productInfo1);
            var productInfo2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            productInfo2.IsText = true;
            productInfo2.IsTextBox = true;
            productInfo2.CanWrite = true;
            productInfo2.CanWrite = true;
            productInfo2.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The second product-info entry writes through SetPACKProductInformation,
                        // which is a separate frame from the one above.
                        var command = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfo.Configs.Add(productInfo2);
            systemCfgs.Add(productInfo);

            var c = BootStrapper.Resolve<ConfigManager>();


            // Pack 8 is hidden. Its seven text entries are module status (0), MAC (1), firmware
            // (2), license (3), rssi (4), ssid (5) and password (6). Read fetches them from the
            // device, and Write stores entries 1 to 6 locally.
            SystemSettingPack saveData = new SystemSettingPack(BmsInstance);
            saveData.IsHide = true;
            saveData.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var ms1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            ms1.IsText = true;
            ms1.IsTextBox = true;
            saveData.Configs.Add(ms1);
            var ms2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            ms2.IsText = true;
            ms2.IsTextBox = true;
            saveData.Configs.Add(ms2);
            var ms3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            ms3.IsText = true;
            ms3.IsTextBox = true;
            saveData.Configs.Add(ms3);
            // These four titles are literal strings, not resource keys, so they are not localized.
            var ms4 = new SystemConfig("license", 0, BmsInstance);
            ms4.IsText = true;
            ms4.IsTextBox = true;
            saveData.Configs.Add(ms4);
            var ms5 = new SystemConfig("rssi", 0, BmsInstance);
            ms5.IsText = true;
            ms5.IsTextBox = true;
            saveData.Configs.Add(ms5);
            var ms6 = new SystemConfig("ssid", 0, BmsInstance);
            ms6.IsText = true;
            ms6.IsTextBox = true;
            saveData.Configs.Add(ms6);
            var ms7 = new SystemConfig("password", 0, BmsInstance);
            ms7.IsText = true;
            ms7.IsTextBox = true;
            saveData.Configs.Add(ms7);

            saveData.HasRead = true;
            saveData.HasWrite = true;
            // Read asks the device for all of this pack's values with one GetSpecialPara frame
            // addressed to bms.SelectPack.
            saveData.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var command = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write never contacts the device. It runs synchronously on the UI thread, with no
            // connection check and no polling pause. It saves the pack's current text values as
            // one row in a local SQLite table.
            saveData.Write = new RelayCommand(() =>
            {
                StringBuilder strCmd = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets every write run the same statement. The first
                // write creates the table, and later writes leave it as it is.
                strCmd.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                strCmd.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                strCmd.AppendLine("`date_time` DATE NOT NULL,");
                strCmd.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                strCmd.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                strCmd.AppendLine("`License` VARCHAR(80) NOT NULL,");
                strCmd.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                strCmd.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                strCmd.AppendLine("`Password` VARCHAR(80) NOT NULL");
                strCmd.AppendLine(");");


                // Only the INSERT result below decides which notice is shown.
                var rst1 = SQLiteHelper.ExecuteNonQuery(strCmd.ToString());
                StringBuilder strCmd2 = new StringBuilder();
                strCmd2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The row time is the local clock, formatted as a quoted literal. For example, a
                // write at 2:05:09 pm is stored as 'yyyy-MM-dd 14:05:09' with the current date.
                strCmd2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Each value goes through EscapeSqlText and is wrapped in single quotes.
                // Configs[1] to [6] map in order to MacAddress, FirmwareVersion, License, rssi,
                // ssid and Password. Configs[0], the module status, is not stored.
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                strCmd2.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                strCmd2.AppendLine(");");
                var result_msg = SQLiteHelper.ExecuteNonQuery(strCmd2.ToString());
                //保存到数据库
                if (result_msg > 0)
                {
                    // A positive affected-row count counts as success. Zero or a negative result
                    // shows the error notice. The notice is shown directly, because this command
                    // runs on the UI thread.
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            systemCfgs.Add(saveData);

            // Pack 9 is hidden and has one serial-number entry. It reads through GetCloudKey and
            // writes through SetCloudKey.
            SystemSettingPack savoData_Module = new SystemSettingPack(BmsInstance);
            savoData_Module.IsHide = true;
            savoData_Module.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var ms8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            ms8.IsText = true;
            ms8.IsTextBox = true;
            savoData_Module.Configs.Add(ms8);
            savoData_Module.HasRead = true;
            savoData_Module.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The read frame is addressed to bms.SelectPack. Filling the entry from
                        // the reply happens outside this handler.
                        var command = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            savoData_Module.HasWrite = true;
            savoData_Module.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length limit is checked before polling is stopped, so rejected input
                        // leaves polling running. For example, 13 characters pass and 14 show the
                        // LengthErr notice. The notice is dispatched to the UI thread, because
                        // this code runs on a worker task.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetCloudKey builds the frame from the bms model, which includes the
                        // serial-number text checked above.
                        var command = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemCfgs.Add(savoData_Module);

            // Pack 10 is hidden and holds a Bluetooth name (Configs[0]) and rssi (Configs[1]). Its
            // Read command sends the entered name to the device instead of only requesting data.
            SystemSettingPack blueTooth = new SystemSettingPack(BmsInstance);
            blueTooth.IsHide = true;
            blueTooth.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var bt1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            bt1.IsText = true;
            bt1.IsTextBox = true;
            blueTooth.Configs.Add(bt1);
            var bt2 = new SystemConfig("rssi", 0, BmsInstance);
            bt2.IsText = true;
            bt2.IsTextBox = true;
            blueTooth.Configs.Add(bt2);
            blueTooth.HasRead = true;
            blueTooth.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name shows a prompt on the UI thread and ends the task
                        // before polling is stopped.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // The frame is built in this class rather than by the link. The payload is
                        // a one-byte length followed by the ASCII name bytes. For example, "AB"
                        // gives {0x02, 0x41, 0x42}.
                        SendPack closecmd = new SendPack();
                        byte cmd = 0x67;
                        var bluetoothName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // ASCII encoding yields one byte per character, so the buffer of Length +
                        // 1 bytes fits the prefix plus every name byte.
                        byte[] data = new byte[bluetoothName.Length + 1];
                        data[0] = (byte)bluetoothName.Length;
                        var nameBytes = Encoding.ASCII.GetBytes(bluetoothName);
                        Array.Copy(nameBytes, 0, data, 1, nameBytes.Length);
                        // The payload is wrapped by GenB35CMD with 0x0F04 and then framed by
                        // GenCommand with the BMS address and command byte 0x67. Cmd records the
                        // same byte on the SendPack.
                        byte[] wrappedPayload = GenB35CMD(data, 0x0F04);
                        closecmd.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        closecmd.Cmd = cmd;
                        taskManager.Transfer_Enqueue(closecmd);
                        // Polling stays stopped for three seconds after queueing. This sleep
                        // blocks only the worker task, not the UI thread.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemCfgs.Add(blueTooth);

            // Pack 11 is hidden and mirrors the Bluetooth pack: SSID at Configs[0] and rssi at
            // Configs[1]. Its Read builds the same length-prefixed frame, but wraps it with
            // 0x0F05.
            SystemSettingPack forSsid = new SystemSettingPack(BmsInstance);
            forSsid.IsHide = true;
            forSsid.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var wifi1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            wifi1.IsText = true;
            wifi1.IsTextBox = true;
            forSsid.Configs.Add(wifi1);
            var wifi2 = new SystemConfig("rssi", 0, BmsInstance);
            wifi2.IsText = true;
            wifi2.IsTextBox = true;
            forSsid.Configs.Add(wifi2);
            forSsid.HasRead = true;
            forSsid.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The same empty-input guard applies here. The prompt uses the SSID title,
                        // and polling is untouched when the guard fails.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack closecmd = new SendPack();
                        byte cmd = 0x67;
                        var ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same layout as the Bluetooth frame. For example, "net" gives {0x03, 'n',
                        // 'e', 't'}.
                        byte[] data = new byte[ssid.Length + 1];
                        data[0] = (byte)ssid.Length;
                        var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(ssidBytes, 0, data, 1, ssidBytes.Length);
                        // The only difference from the Bluetooth read is the value 0x0F05 passed
                        // to GenB35CMD. The command byte and framing are the same.
                        byte[] wrappedPayload = GenB35CMD(data, 0x0F05);
                        closecmd.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        closecmd.Cmd = cmd;
                        taskManager.Transfer_Enqueue(closecmd);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            systemCfgs.Add(forSsid);

            // Pack 12 is hidden and has ssid (Configs[0]) and password (Configs[1]). It exposes a
            // Connect command instead of Read or Write, and its title and prompts are fixed
            // English text.
            SystemSettingPack connectToInternet = new SystemSettingPack(BmsInstance);
            connectToInternet.IsHide = true;
            connectToInternet.Title = "Connect Network";
            var wifi3 = new SystemConfig("ssid", 0, BmsInstance);
            wifi3.IsText = true;
            wifi3.IsTextBox = true;
            connectToInternet.Configs.Add(wifi3);
            var wifi4 = new SystemConfig("password", 0, BmsInstance);
            wifi4.IsText = true;
            wifi4.IsTextBox = true;
            connectToInternet.Configs.Add(wifi4);
            connectToInternet.HasConnect = true;
            connectToInternet.Connect = new RelayCommand(() =>
            {
                //连接wifi
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. The ssid is checked first, so when both
                        // are empty only the ssid prompt appears.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack closecmd = new SendPack();
                        byte cmd = 0x67;
                        var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload holds two length-prefixed ASCII fields back to back. For
                        // example, ssid "ab" and password "xyz" give 2 + 3 + 2 = 7 bytes: {2, 'a',
                        // 'b', 3, 'x', 'y', 'z'}.
                        byte[] data = new byte[ssid.Length + password.Length + 2];
                        data[0] = (byte)ssid.Length;
                        var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(ssidBytes, 0, data, 1, ssidBytes.Length);

                        // The password's length byte follows the last ssid byte, at index
                        // ssid.Length + 1, which is 3 in the example. Its characters start at
                        // ssid.Length + 2, which is 4.
                        data[ssid.Length + 1] = (byte)password.Length;
                        var passwordBytes = Encoding.ASCII.GetBytes(password);
                        Array.Copy(passwordBytes, 0, data, ssid.Length + 2, passwordBytes.Length);

                        // The combined payload is wrapped with 0x0F03 and sent with the same
                        // command byte 0x67 and the same three-second pause as the two reads
                        // above.
                        byte[] wrappedPayload = GenB35CMD(data, 0x0F03);
                        closecmd.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        closecmd.Cmd = cmd;
                        taskManager.Transfer_Enqueue(closecmd);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemCfgs.Add(connectToInternet);


            // Pack 13 is visible and holds one checkbox for balancing. Its write and read frames
            // are both built in this class.
            var equSet = new SystemSettingPack(BmsInstance)
            {
                IsHide = false,
                Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus")
            };
            var equ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, BmsInstance);
            equ.CanWrite = true;
            equ.IsCheckBox = true;
            // These are the checkbox captions for the false and true states.
            equ.CheckBoxLowContent = "Off";
            equ.CheckBoxHightContent = "On";
            equ.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack sd = new SendPack();
                        byte[] data = new byte[1];
                        // The one-byte payload is 0x01 when SystemCfgs[13].Configs[0] is checked
                        // and 0x00 otherwise. This index finds the checkbox only while the
                        // balancing pack stays at position 13.
                        data[0] = (byte)(bms.SystemCfgs[13].Configs[0].BValue ? 0x01 : 0x00);
                        byte cmd = 0x6a;
                        // The write frame uses command byte 0x6a and is addressed with bms.Adr.
                        sd.Command = GenCommand(data, bms.Adr, cmd);
                        sd.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            equ.CanRead = true;
            equ.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack cmd = new SendPack();
                        byte cmdIndex = 0x6b;
                        // The read sends an empty payload with command byte 0x6b. It passes
                        // bms.SelectPack as the address argument, where the write above passes
                        // bms.Adr.
                        var dataX = GenCommand(new byte[] { }, bms.SelectPack, cmdIndex);
                        cmd.Command = dataX;
                        cmd.Cmd = cmdIndex;
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            equSet.Configs.Add(equ);
            systemCfgs.Add(equSet);


            // The caller receives the packs in the order listed above. The index-based handlers
            // only find their entries if that order is preserved wherever the collection is
            // stored.
            return systemCfgs;
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal. Null becomes an empty string,
        /// and each single quote is doubled, so O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
