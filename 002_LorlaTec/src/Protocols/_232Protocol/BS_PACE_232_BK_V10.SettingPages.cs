/*
 * Builds the settings pages for this RS-232 protocol variant: a parameter list made by passing the
 * base class's list through a helper, and a system-settings list of calibration, write and read
 * entries grouped into titled packs. Nearly every entry carries a relay command that runs only
 * while the BMS is connected. It resolves the shared services when clicked, works on a background
 * task, pauses polling, enqueues a frame built by the communication link for the selected
 * protocol, then resumes polling. Packs and configs are added in a fixed order, and the reset and
 * cycle-count commands read bms.SystemCfgs by index positions that match that order. One entry is
 * registered under a string key and is looked up again through GlobalMaster by the same key.
 */
using System.Collections.ObjectModel;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BK_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：告警恢复帧 0xE8/0xE9 里的充电、放电过流告警恢复值（BmsCfgs[0] 的 3 项、[2] 的 6 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the list first; the wrapper receives that list and whatever it
            // returns is handed back unchanged.
            return WithCurrentWarningRecovery(base.GenSettingPack());
        }

        /// <summary>
        /// Each call builds a new collection of new command objects, so nothing is shared between
        /// calls. The order of Add calls below fixes each pack's position: voltage 0, current 1,
        /// battery count 2, current limit 3, intermittent charge 4, capacity 5, cycle count 6,
        /// product info 7.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Filled pack by pack and returned at the end; callers that index into the system
            // configs depend on this insertion order.
            var settingList = new ObservableCollection<SystemSettingPack>();

            #region 电压校准

            // Voltage calibration pack: two text-box entries, each with only a Calibrate command
            // and no read or write.
            var voltageSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Reference-voltage entry; its Calibrate command sends the communication link's
            // reference-voltage calibration frame built from the whole BMS object.
            var baseVoltageByPass = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Services are resolved inside the command, at click time, not when the page
                    // is built, so a protocol chosen after the page was generated is still
                    // honoured.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The communication link is looked up by the currently selected protocol name,
                    // so the frame comes from that protocol's implementation.
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing: no task is started and
                    // no frame is built.
                    if (bms.IsConnect)
                    {
                        // Work runs on a thread-pool task, so the UI thread is not held while
                        // polling is stopped and the frame is queued.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling must be stopped before the frame is queued. If StopPolling
                            // reports false the whole action is dropped, no frame is sent and this
                            // code does not call ContinuePolling.
                            if (!taskManager.StopPolling()) return;
                            // The frame is built from the BMS state at this moment, so the value
                            // typed into the entry has to be set on the BMS before the click.
                            var sendPack = commLink.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Resuming polling after the enqueue returns the link to its normal
                            // cycle; each command in this method uses the same stop, enqueue,
                            // continue sequence.
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            voltageSettingPack.Configs.Add(baseVoltageByPass);
            // Total-voltage entry; same flow as the reference entry but with the total-voltage
            // calibration frame.
            var currentVoltageByPass = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            voltageSettingPack.Configs.Add(currentVoltageByPass);
            // The voltage pack is added first, so it sits at index 0.
            settingList.Add(voltageSettingPack);

            #endregion

            #region 电流校准

            var currentSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charging-current entry with Calibrate and Reset, both of which build the same
            // charging calibration frame.
            var currentCharging = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Reset follows the same connection check and polling sequence as Calibrate;
                    // the only difference is the zeroed set value below.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Zeroes the set value before the frame is built, so reset sends a
                            // charging calibration with 0.0. Index 1 is the current pack (second
                            // added) and Configs[0] is this charging entry (first added to it);
                            // these indices must track the Add order in this method.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                            // Built after the zeroing, so the frame carries 0.0 instead of the
                            // user's value; swapping these two steps would send the old value.
                            var sendPack = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(currentCharging);
            // Zero-current entry; it has Calibrate only, with no Reset, and sends the zero-current
            // calibration frame.
            var currentZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(currentZero);
            // Discharging-current entry, third in the current pack, so its reset addresses
            // Configs[2].
            var currentDischarging = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Zeroes the discharging entry at SystemCfgs[1].Configs[2] before the
                            // frame is built; adding an entry ahead of it in the current pack
                            // would move this index.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                            var sendPack = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(currentDischarging);
            settingList.Add(currentSettingPack);

            #endregion

            #region 电池数量设置

            // Battery-count pack, at index 2, with one writable text box.
            var numOfBatterySetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var numOfBattery = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // The count frame is built from the whole BMS object, as with the
                            // other write commands here.
                            var sendPack = commLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            numOfBatterySetting.Configs.Add(numOfBattery);
            settingList.Add(numOfBatterySetting);
            #endregion

            #region 额定电流设置

            // Current-limit pack, at index 3: a rated-current entry with read and write, plus a
            // check-box entry registered by key.
            var cellCurrentLimit = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // Properties are set after construction instead of in an initializer; the result is
            // the same entry with read, write and text-box flags.
            var cellRatedCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), BmsInstance);
            cellRatedCurrent.SetItemSource(1, 1, 350);
            cellRatedCurrent.CanWrite = true;
            cellRatedCurrent.IsTextBox = true;
            cellRatedCurrent.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Write sends the current-limit parameters built from the whole BMS
                        // object.
                        var sendPack = commLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cellRatedCurrent.CanRead = true;
            cellRatedCurrent.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Read only passes the selected pack, so the request targets that one pack
                        // and not the whole BMS.
                        var sendPack = commLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cellCurrentLimit.Configs.Add(cellRatedCurrent);
            // This entry is built with a string key and a GlobalMaster resource string, not with
            // BmsInstance; the write command below looks it up again by the same key, so both
            // strings must stay identical.
            var defaultStatus = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"));
            defaultStatus.SetItemSource(5, 1, 100);
            defaultStatus.IsCheckBox = true;
            defaultStatus.CanWrite = true;
            // Write needs only the BMS and task manager; the frame comes from this protocol's own
            // ControlCommand, not from the communication link.
            defaultStatus.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The check-box state, read through the key lookup, picks the control
                        // category: checked sends BOOTLOADER, unchecked sends DATA_MODE, in both
                        // cases addressed to the selected pack.
                        var sendPack = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BOOTLOADER : ControlCategory.DATA_MODE
                            ), bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            defaultStatus.CanRead = true;
            // Read sends nothing and does not touch polling; it only sets a flag on this protocol
            // object, and only while connected.
            defaultStatus.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Set from a background task, so code that reacts to this property may run
                        // off the UI thread.
                        DefaultStatus = true;
                    });
                }
            });
            cellCurrentLimit.Configs.Add(defaultStatus);
            settingList.Add(cellCurrentLimit);

            #endregion

            #region 断续充电设置

            // Intermittent-charge pack, at index 4, with one combo-box entry that can only be
            // written.
            var intermitentChargeSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // Write sends the capacity-release percentage frame built from the whole BMS object.
            var intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            // The item source is set after the initializer, so the combo box gets its choices from
            // this call and not from the initializer.
            intermitentChargeLimit.SetItemSource(75, 1, 96);

            intermitentChargeSetting.Configs.Add(intermitentChargeLimit);
            settingList.Add(intermitentChargeSetting);
            #endregion

            #region 电量设置

            // Capacity pack, at index 5. Its read and write are on the pack, not on its entries,
            // so one click covers all three values at once.
            var electricitySetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // Remaining, full and design capacity are plain text boxes with no commands of their
            // own; they are handled only by the pack-level Read and Write.
            var rcap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), BmsInstance)
            {
                IsTextBox = true
            };
            electricitySetting.Configs.Add(rcap);
            var fcap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), BmsInstance)
            {
                IsTextBox = true
            };
            electricitySetting.Configs.Add(fcap);
            var dcap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), BmsInstance)
            {
                IsTextBox = true
            };
            electricitySetting.Configs.Add(dcap);

            // Both flags are set so the pack shows its own read and write actions; the commands
            // are assigned just after.
            electricitySetting.HasRead = true;
            electricitySetting.HasWrite = true;
            // Pack-level write: one capacity-info frame built from the whole BMS object carries
            // the values of the three entries above.
            electricitySetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var sendPack = commLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Pack-level read mirrors the write but sends a request for the selected pack only.
            electricitySetting.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Like the other reads, it passes bms.SelectPack instead of the BMS
                        // object.
                        var sendPack = commLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            settingList.Add(electricitySetting);
            #endregion

            #region 循环次数

            // Cycle-count pack, at index 6; its write command reads its own value back by that
            // index.
            var cycleSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            // Writable text box; unlike the other entries, its write checks the value range before
            // any service is touched.
            var numOfCharges = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), BmsInstance);
            numOfCharges.SetItemSource(0, 1, 65535);
            numOfCharges.IsTextBox = true;
            numOfCharges.CanWrite = true;
            numOfCharges.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is this entry (seventh pack, first config). Only values
                // from 0 to 65534 go on; for example 65535 or -1 fail the test and the click does
                // nothing, without any message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Only reached when the range test passed and the BMS is connected;
                            // the frame is built from the whole BMS object.
                            var sendPack = commLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });

            cycleSetting.Configs.Add(numOfCharges);
            settingList.Add(cycleSetting);
            #endregion

            #region 产品信息
            // Product-info pack, at index 7, with two free-text write-only entries.
            var productSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            // BMS product text; its Write sends the BMS product-information frame built from the
            // whole BMS object.
            var productInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            productSetting.Configs.Add(productInfo);
            // Pack product text; same flow as the BMS entry but it sends the pack
            // product-information frame.
            var productPackInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var sendPack = commLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            productSetting.Configs.Add(productPackInfo);
            settingList.Add(productSetting);
            #endregion

            // The caller receives the packs in the order they were added, which is the order the
            // index-based lookups above rely on.
            return settingList;
        }
    }
}
