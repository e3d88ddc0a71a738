/*
 * Builds the settings-page model for this RS485 protocol. GenSystemSettingPack returns titled
 * SystemSettingPack groups in a fixed order: voltage, current, battery count, start-up current,
 * intermittent charge, capacity, cycles and product info. Each group holds SystemConfig entries
 * whose Calibration, Reset, Read or Write RelayCommands send one frame to the BMS. Nearly every
 * command follows one path: resolve BMS, ConfigManager, TaskManager and a CommunicationLink for
 * the selected protocol from BootStrapper when it runs, and do nothing unless the BMS is
 * connected. It then, on a background task, stops polling, enqueues the frame and resumes polling.
 * Two Reset commands and the cycle-count Write reach into bms.SystemCfgs by fixed indexes that
 * match the order in which packs and configs are added here.
 */
namespace LorlaTec.Protocols._485Protocol
{
    using Common;
    using GalaSoft.MvvmLight.Command;
    using Model;
    using Protocols;
    using Interface;
    using Abstract;
    using Service;
    using System.Threading.Tasks;

    public partial class BS_PACE_485_KY_V10 : RS485Protocal
    {
        /// <summary>
        /// Builds a fresh collection on every call by creating each pack, adding its configs and
        /// then adding the pack, so insertion order sets each index. The current pack lands at
        /// index 1 with charge, zero and discharge current at config indexes 0, 1 and 2. The cycle
        /// pack lands at index 6 with cycle times at config 0. Closures below address those entries
        /// by number, so reordering or inserting packs or configs ahead of them changes which value
        /// they overwrite or check.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<Model.Setting.SystemSettingPack> GenSystemSettingPack()
        {
            System.Collections.ObjectModel.ObservableCollection<Model.Setting.SystemSettingPack> obss = new System.Collections.ObjectModel.ObservableCollection<Model.Setting.SystemSettingPack>();
            // Every SystemConfig on this page except the limit-gear entry is created with a
            // starting value of 0.0 and bound to base.BmsInstance; its title comes from the
            // current ResourceManager by key.
            Model.Setting.SystemSettingPack voltagePack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            voltagePack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            Model.Setting.SystemConfig baseVoltageConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, base.BmsInstance);
            baseVoltageConfig.IsTextBox = true;
            baseVoltageConfig.CanCalibration = true;
            // The trailing false is MvvmLight's keepTargetAlive argument, left at its default;
            // every command in this method passes the same value.
            baseVoltageConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Services are resolved each time the command executes, not when the page is
                // built, so the CommunicationLink used is the one registered for whatever
                // SelectedProtocolName holds at click time.
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                // When the BMS is not connected the click is dropped silently: no task starts, no
                // frame is built and polling is untouched.
                if (bms.IsConnect)
                {
                    // The work runs on a thread-pool task, so the command returns to the caller at
                    // once and the frame is queued later on another thread.
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        // Polling must stop before the frame is queued; if StopPolling returns
                        // false the task exits without sending and without calling
                        // ContinuePolling, leaving polling as StopPolling left it.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The builder receives the whole BMS object, so the frame reflects the BMS
                        // model's values at the moment the task runs, not when the button was
                        // pressed.
                        Interface.SendPack cmd = communicationLink.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        // Polling is resumed only after the frame is in the transfer queue; every
                        // command in this method that stops polling keeps this stop, enqueue,
                        // resume order.
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            // Base voltage is added first, so it is config 0 of the voltage pack, which in turn
            // becomes pack 0 of the collection.
            voltagePack.Configs.Add(baseVoltageConfig);
            // Same shape as the base-voltage entry; only the frame builder differs,
            // CalibrationTotalVoltage instead of CalibrationReferenceVoltage.
            Model.Setting.SystemConfig totalVoltageConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, base.BmsInstance);
            totalVoltageConfig.IsTextBox = true;
            totalVoltageConfig.CanCalibration = true;
            totalVoltageConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        Interface.SendPack cmd = communicationLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            voltagePack.Configs.Add(totalVoltageConfig);
            // Voltage pack is added first and sits at index 0.
            obss.Add(voltagePack);
            // Added second, this pack is index 1 of the collection; its configs go in as charge
            // (0), zero (1) and discharge (2), the positions the Reset closures below rely on.
            Model.Setting.SystemSettingPack currentPack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            currentPack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            Model.Setting.SystemConfig chargeCurrentConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, base.BmsInstance);
            chargeCurrentConfig.CanCalibration = true;
            chargeCurrentConfig.IsTextBox = true;
            chargeCurrentConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        Interface.SendPack cmd = communicationLink.CalibrationChargingCurrent(bms);
                        // Charging-current calibration frame built from the current BMS state and
                        // queued between stop and resume of polling.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            // Reset reuses the charging-current calibration frame but first forces the stored
            // value to zero, so there is no separate reset frame builder.
            chargeCurrentConfig.CanReset = true;
            chargeCurrentConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Relies on bms.SystemCfgs following this method's order: pack 1 is
                        // current, config 0 is charge current. The value is set to 0.0 before
                        // CalibrationChargingCurrent reads the BMS, so the frame carries zero; a
                        // shown value of 12.5 becomes 0.0 and stays 0.0 in the model after the
                        // send.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                        Interface.SendPack cmd = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            currentPack.Configs.Add(chargeCurrentConfig);
            // The zero-current entry has Calibration only, no Reset, and uses its own builder,
            // CurrentZeroCalibration, rather than either current-calibration frame.
            Model.Setting.SystemConfig zeroCurrentConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, base.BmsInstance);
            zeroCurrentConfig.IsTextBox = true;
            zeroCurrentConfig.CanCalibration = true;
            zeroCurrentConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        Interface.SendPack cmd = communicationLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            // Added between charge and discharge, which is what puts discharge current at config
            // index 2.
            currentPack.Configs.Add(zeroCurrentConfig);
            // Discharge current mirrors the charge entry: a calibration command plus a Reset that
            // zeroes the value first.
            Model.Setting.SystemConfig dischargeCurrentConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, base.BmsInstance);
            dischargeCurrentConfig.CanCalibration = true;
            dischargeCurrentConfig.IsTextBox = true;
            dischargeCurrentConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        Interface.SendPack cmd = communicationLink.CalibrationDisChargingCurrent(bms);
                        // Discharging-current calibration frame, built from the BMS after polling
                        // has stopped.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            dischargeCurrentConfig.CanReset = true;
            dischargeCurrentConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Index 2 is discharge current only because zero current sits at index 1;
                        // inserting a config before it in the current pack would make this Reset
                        // zero a different entry, and it would still send the discharge frame.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                        Interface.SendPack cmd = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            currentPack.Configs.Add(dischargeCurrentConfig);
            // Current pack is added second, index 1.
            obss.Add(currentPack);
            // Third pack, index 2; its single entry is written with SetNumberOfBattery rather than
            // calibrated.
            Model.Setting.SystemSettingPack batteryNumPack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            batteryNumPack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            Model.Setting.SystemConfig batteryNumConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, base.BmsInstance);
            batteryNumConfig.IsTextBox = true;
            batteryNumConfig.CanWrite = true;
            batteryNumConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The battery count goes out in a frame built from the whole BMS,
                        // following the same stop, enqueue, resume order.
                        Interface.SendPack cmd = communicationLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            batteryNumPack.Configs.Add(batteryNumConfig);
            // Battery-count pack added at index 2.
            obss.Add(batteryNumPack);
            // Fourth pack, index 3, holds the start-up current entry and the limit-gear check box.
            Model.Setting.SystemSettingPack startUpCurrentPack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            startUpCurrentPack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            Model.Setting.SystemConfig startUpCurrentConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, base.BmsInstance);
            startUpCurrentConfig.SetItemSource(1.0, 1.0, 350.0);
            startUpCurrentConfig.CanWrite = true;
            startUpCurrentConfig.IsTextBox = true;
            startUpCurrentConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write builds its frame from the whole BMS, so the value sent is whatever
                        // the model holds when the task runs.
                        Interface.SendPack cmd = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            startUpCurrentConfig.CanRead = true;
            // Read is a separate command on the same entry and shares the stop, enqueue, resume
            // order with Write.
            startUpCurrentConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // A read request is built from the address bms.Adr alone; no setting
                        // values go into it.
                        Interface.SendPack cmd = communicationLink.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            startUpCurrentPack.Configs.Add(startUpCurrentConfig);
            // Unlike the other entries, this one is keyed by the string "0x99_0809" and titled
            // through GlobalMaster with a default value of 0.0 and no BmsInstance. The Write
            // command looks that same key up again, so the key must stay identical in both places.
            Model.Setting.SystemConfig limitGearConfig = new Model.Setting.SystemConfig("0x99_0809", Common.GlobalMaster.GetStringResourceByKey(new string[]
            {
                "SysConfig_LimitGear"
            }), 0.0);
            limitGearConfig.SetItemSource(5.0, 1.0, 100.0);
            // Shown as a check box; its boolean value, BValue, chooses which control command Write
            // sends.
            limitGearConfig.IsCheckBox = true;
            limitGearConfig.CanWrite = true;
            // Resolves only BMS and TaskManager, since the frame comes from this protocol's own
            // ControlCommand, not from a CommunicationLink.
            limitGearConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // State is read through GlobalMaster.GetSystemConfig at execution time,
                        // not from the captured limitGearConfig. Checked (BValue true) sends
                        // SetPowerOn and unchecked sends SetPowerOff, both addressed to bms.Adr.
                        Interface.SendPack cmd = base.ControlCommand((Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.SetPowerOn : ControlCategory.SetPowerOff), bms.Adr);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            limitGearConfig.CanRead = true;
            // This Read sends no frame and does not stop or resume polling; when connected it only
            // sets the protocol's DefaultStatus flag to true on a background task.
            limitGearConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        base.DefaultStatus = true;
                    });
                }
            },false);
            startUpCurrentPack.Configs.Add(limitGearConfig);
            // Start-up current pack added at index 3.
            obss.Add(startUpCurrentPack);
            // Fifth pack, index 4, with a single combo-box entry whose Write sends
            // SetCapacityReleasePercentage.
            Model.Setting.SystemSettingPack intermittentChargePack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            intermittentChargePack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            Model.Setting.SystemConfig intermittentChargeLimitConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, base.BmsInstance);
            intermittentChargeLimitConfig.IsComboBox = true;
            intermittentChargeLimitConfig.SetItemSource(75.0, 1.0, 96.0);
            intermittentChargeLimitConfig.CanWrite = true;
            intermittentChargeLimitConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The percentage chosen in the combo box reaches the frame only through
                        // the BMS model passed here.
                        Interface.SendPack cmd = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            intermittentChargePack.Configs.Add(intermittentChargeLimitConfig);
            // Intermittent-charge pack added at index 4.
            obss.Add(intermittentChargePack);
            // Sixth pack, index 5. Its three capacity entries have no commands of their own;
            // HasRead and HasWrite put Read and Write on the pack, so one frame covers all three
            // values.
            Model.Setting.SystemSettingPack capacityPack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            capacityPack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            Model.Setting.SystemConfig remainingCapacityConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, base.BmsInstance);
            remainingCapacityConfig.IsTextBox = true;
            capacityPack.Configs.Add(remainingCapacityConfig);
            Model.Setting.SystemConfig fullCapacityConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, base.BmsInstance);
            fullCapacityConfig.IsTextBox = true;
            capacityPack.Configs.Add(fullCapacityConfig);
            Model.Setting.SystemConfig designCapacityConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, base.BmsInstance);
            designCapacityConfig.IsTextBox = true;
            capacityPack.Configs.Add(designCapacityConfig);
            // Pack-level flags; without them the pack's Read and Write commands set below are the
            // only ones for these values and would have no entry-level fallback.
            capacityPack.HasRead = true;
            capacityPack.HasWrite = true;
            capacityPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // One write carries the whole capacity set, built from the BMS, rather
                        // than one frame per entry.
                        Interface.SendPack cmd = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            capacityPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The capacity read request is built from the address only, like the other
                        // Read commands here.
                        Interface.SendPack cmd = communicationLink.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            // Capacity pack added at index 5.
            obss.Add(capacityPack);
            // Seventh pack, index 6; its first and only config is cycle times, the entry the Write
            // guard below reads by index.
            Model.Setting.SystemSettingPack cyclePack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            cyclePack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            Model.Setting.SystemConfig cycleTimesConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, base.BmsInstance);
            cycleTimesConfig.SetItemSource(0.0, 1.0, 65535.0);
            cycleTimesConfig.IsTextBox = true;
            cycleTimesConfig.CanWrite = true;
            cycleTimesConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                // Range check runs on the calling thread before the connection check and reads the
                // value through bms.SystemCfgs[6].Configs[0], which assumes this method's pack and
                // config order. A value from 0 to 65534 passes; 65535 or a negative value makes
                // the click do nothing, with no message and no frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bms.SystemCfgs[6].Configs[0].SetValue >= 0.0)
                {
                    ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                    {
                        configManager.SelectedProtocolName
                    });
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Cycle count frame built from the BMS after the range check has
                            // passed and polling has stopped.
                            Interface.SendPack cmd = communicationLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            },false);
            cyclePack.Configs.Add(cycleTimesConfig);
            // Cycle pack added at index 6.
            obss.Add(cyclePack);
            // Eighth and last pack, index 7: BMS and pack product information as text entries,
            // plus the device address.
            Model.Setting.SystemSettingPack productInfoPack = new Model.Setting.SystemSettingPack(base.BmsInstance);
            productInfoPack.Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            Model.Setting.SystemConfig bmsProductInfoConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, base.BmsInstance);
            bmsProductInfoConfig.IsText = true;
            bmsProductInfoConfig.IsTextBox = true;
            bmsProductInfoConfig.CanWrite = true;
            bmsProductInfoConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // BMS product information goes out through SetBMSProductInformation, built
                        // from the whole BMS.
                        Interface.SendPack cmd = communicationLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            productInfoPack.Configs.Add(bmsProductInfoConfig);
            Model.Setting.SystemConfig packProductInfoConfig = new Model.Setting.SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, base.BmsInstance);
            packProductInfoConfig.IsText = true;
            packProductInfoConfig.IsTextBox = true;
            packProductInfoConfig.CanWrite = true;
            packProductInfoConfig.CanWrite = true;
            packProductInfoConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                ConfigManager configManager = Service.BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<CommunicationLink>(new object[]
                {
                    configManager.SelectedProtocolName
                });
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Pack product information uses its own builder,
                        // SetPACKProductInformation, but otherwise matches the BMS
                        // product-information write.
                        Interface.SendPack cmd = communicationLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            productInfoPack.Configs.Add(packProductInfoConfig);
            // Titled with the literal "Adr" rather than a resource lookup, unlike every other
            // entry on this page.
            Model.Setting.SystemConfig addressConfig = new Model.Setting.SystemConfig("Adr", 0.0, base.BmsInstance);
            addressConfig.SetItemSource(0.0, 1.0, 256.0);
            addressConfig.IsTextBox = true;
            addressConfig.CanWrite = true;
            addressConfig.CanRead = true;
            addressConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetAddress and GetAddress are this protocol's own frame builders, so
                        // neither command resolves ConfigManager or CommunicationLink.
                        Interface.SendPack cmd = SetAddress(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            addressConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = Service.BootStrapper.Resolve<BMS>();
                TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read request targets the address currently held in bms.Adr.
                        Interface.SendPack cmd = GetAddress(bms.Adr);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            productInfoPack.Configs.Add(addressConfig);
            // Product-info pack added last, at index 7.
            obss.Add(productInfoPack);
            // Returns the newly built collection; each call creates new packs, configs and
            // commands, and nothing is cached between calls.
            return obss;
        }
    }
}
