/*
 * Builds the settings-page model for this RS232 protocol: one method adds extra rows to the
 * inherited BMS parameter groups, and the other builds the ordered list of system-setting groups,
 * each holding SystemConfig rows wired to RelayCommand handlers. Most handlers follow the same
 * pattern: resolve the BMS, ConfigManager, TaskManager and the CommunicationLink for the selected
 * protocol from BootStrapper, then do nothing unless the BMS is connected. Otherwise they start a
 * background task that stops polling, builds a frame, queues it and resumes polling. Several
 * handlers read user input by position (SystemCfgs[n].Configs[m]). Those positions follow the
 * order in which groups and rows are added here, so adding or reordering groups shifts them. One
 * hidden group writes to a local SQLite table instead of the device.
 */
namespace LorlaTec.Protocols._232Protocol
{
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

    /// <summary>
    /// Ot013_akS_UART_HS001-V1.0规约类，继承RS232Protocal
    /// </summary>
    public partial class OT013_AKS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xD9、0xDB 应答末尾的第四个值，接在充电过流组（BmsCfgs[0] 的 3 项）、放电过流组（[2] 的 6 项）后。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // base.GenSettingPack() builds the inherited groups first. The inner AddBmsRows adds
            // the charge-current frame rows to group 0 and passes its result to the outer call,
            // which adds the discharge-current rows to group 2. Both additions therefore land in
            // the single collection that is returned.
            return AddBmsRows(AddBmsRows(base.GenSettingPack(), 0, FrameRows("ParaConfig_ChargeCurrent", 0xD9, 4, 1)), 2, FrameRows("ParaConfig_DisChargeCurrent", 0xDB, 4, 1));
        }

        /// <summary>
        /// Returns the groups in a fixed order, and handlers elsewhere in this method depend on it:
        /// 0 voltage, 1 current, 2 battery count, 3 start-up current, 4 intermittent discharge, 5
        /// capacity, 6 cycle count, 7 product info, 8 module info, 9 module SN, 10 Bluetooth, 11
        /// SSID, 12 network connect.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            //电压
            ObservableCollection<SystemSettingPack> systemSettingPack = new ObservableCollection<SystemSettingPack>();
            // Group 0 holds two calibration-only rows. They have no read or write command, only
            // Calibration.
            SystemSettingPack energyPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };

            // Each Calibration command sends a calibration frame built by the CommunicationLink
            // from the whole BMS object, so the value typed into this text box reaches the device
            // only through that link method.
            SystemConfig baseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The CommunicationLink is resolved by the protocol name currently selected in
                    // ConfigManager, so the frame comes from whichever link is registered under
                    // that name at click time.
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // Without a connection the click is ignored silently, with no notice shown.
                    if (bms.IsConnect)
                    {
                        // The serial exchange runs on a background task, so the UI thread that
                        // invoked the RelayCommand is not held while polling is stopped and the
                        // frame is queued.
                        Task.Factory.StartNew(() => {
                            // If polling cannot be stopped, the handler returns before building or
                            // queuing anything, and it also skips ContinuePolling.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The frame is built and queued between StopPolling and
                            // ContinuePolling. The same three-step order is repeated in every
                            // device handler below.
                            var pack = comLink.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Same calibration pattern as the base-voltage row, but it builds the total-voltage
            // calibration frame.
            SystemConfig totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            energyPack.Configs.Add(baseVoltage);
            energyPack.Configs.Add(totalVoltage);

            systemSettingPack.Add(energyPack);

            // Group 1 rows are added in the order charge, zero, discharge. The Reset handlers
            // below address charge as Configs[0] and discharge as Configs[2].
            SystemSettingPack currentPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            //额定电流
            SystemConfig chargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reset writes 0.0 into this group's charge row (group 1, row 0)
                            // before building the frame. Reset is therefore a charge-current
                            // calibration sent with a zero value, and it overwrites whatever the
                            // user had typed into that row.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                            var pack = comLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            //零点
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            //额定电流
            SystemConfig dischargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Index 2 is the discharge row because it was the third row added to
                            // group 1. The input is set to 0.0 so the calibration frame carries
                            // zero.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                            var pack = comLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            currentPack.Configs.Add(chargingCurrent);
            currentPack.Configs.Add(zeroCurrent);
            currentPack.Configs.Add(dischargingCurrent);
            // Adding the current group second makes it SystemCfgs[1], which the two Reset handlers
            // above rely on.
            systemSettingPack.Add(currentPack);

            #region BMS电池数量设置
            SystemSettingPack bmsPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            
            // Write-only row. SetNumberOfBattery builds its frame from the BMS object, not from
            // this row directly.
            SystemConfig numOfBattery = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            bmsPack.Configs.Add(numOfBattery);
            systemSettingPack.Add(bmsPack);
            #endregion
            #region 启动电流
            SystemSettingPack startUp = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            // Start-up current can be read and written. Write builds its frame from the whole BMS,
            // while Read passes only bms.SelectPack to the link.
            SystemConfig startUpCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The read request goes to the selected pack rather than the whole
                            // BMS, so the reply handling decides where the returned value lands.
                            var pack = comLink.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // SetItemSource takes three numbers here (1, 1, 350). The same call form is used below
            // with other ranges for the limit-gear, intermittent-discharge and cycle-count rows.
            startUpCurrentSetting.SetItemSource(1, 1, 350);
            startUp.Configs.Add(startUpCurrentSetting);

            // 此处为客户特殊需求
            SystemConfig limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    // This handler resolves only the BMS and TaskManager, because the frame comes
                    // from this class's own ControlCommand rather than a CommunicationLink.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The checkbox state picks the control category: a checked box (BValue
                            // true) sends KeepWorking and an unchecked one sends KeepStop, both
                            // addressed to the selected pack.
                            var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.KeepWorking : ControlCategory.KeepStop, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    // Read does not stop polling or send a frame. When connected it only sets
                    // DefaultStatus to true on a background task.
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            // Reuses the three-number SetItemSource form with 5, 1 and 100.
            limitGear.SetItemSource(5, 1, 100);
            startUp.Configs.Add(limitGear);
            
            // The start-up group holds both the current row and the limit-gear checkbox, and
            // becomes SystemCfgs[3].
            systemSettingPack.Add(startUp);
            #endregion
            #region 间歇放电最大容量百分比
            SystemSettingPack CapacityReleasePercentage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),

            };
            // Shown as a combo box whose choices come from the SetItemSource call below. Write
            // sends the link's capacity-release frame built from the BMS.
            SystemConfig capacityReleasePercentage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Combo box source set with 75, 1 and 96.
            capacityReleasePercentage.SetItemSource(75, 1, 96);
            CapacityReleasePercentage.Configs.Add(capacityReleasePercentage);
            systemSettingPack.Add(CapacityReleasePercentage);
            #endregion
            #region 电池参数
            // The capacity group is read and written as a whole through the group-level Read and
            // Write commands below. Its three text boxes have no per-row commands.
            SystemSettingPack battery = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            battery.Configs.Add(remainingCapacity);
            battery.Configs.Add(fullyCapacity);
            battery.Configs.Add(designCapacity);
            // HasRead and HasWrite enable the group-level commands assigned next. Without them
            // those commands would not be offered for this group.
            battery.HasRead = true;
            battery.HasWrite = true;
            battery.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetPACKCapacityInfo builds one frame from the BMS object, covering the
                        // capacity values together rather than row by row.
                        var pack = comLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            battery.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Reading the capacity values targets bms.SelectPack, matching the other
                        // read handlers in this method.
                        var pack = comLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Add(battery);
            #endregion
            #region 循环次数
            SystemSettingPack cycle = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            // Cycle count is write-only. Its input lives at SystemCfgs[6].Configs[0] because the
            // cycle group is the seventh added and this is its only row.
            SystemConfig numOfCycle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    // Range check before anything else, including the connection check:
                    // out-of-range input returns silently. For example, 65535 or -1 is dropped,
                    // while 65534 and 0 go on to be sent.
                    if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                    {
                        return;
                    }
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Item source set with 0, 1 and 65535. The 65535 here is the same bound that the Write
            // handler above refuses as a value.
            numOfCycle.SetItemSource(0, 1, 65535);
            cycle.Configs.Add(numOfCycle);
            systemSettingPack.Add(cycle);
            #endregion
            #region 制造商相关
            // Product-information group. Both rows are free-text (IsText) and write-only.
            SystemSettingPack bioteconomy = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };

            SystemConfig bmsInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The BMS and PACK product information are sent by separate link
                            // methods, so each row's Write sends only its own frame.
                            var pack = comLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            SystemConfig packInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = comLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            bioteconomy.Configs.Add(bmsInfo);
            bioteconomy.Configs.Add(packInfo);
            systemSettingPack.Add(bioteconomy);
            #endregion

            BootStrapper.Resolve<ConfigManager>();

            #region 特殊需求
            // Hidden group that becomes SystemCfgs[8]. Its Read fills the seven rows from the
            // device, and its Write stores rows 1–6 in a local SQLite table.
            SystemSettingPack refresh = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            SystemConfig moduleStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(moduleStatus);

            SystemConfig MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(MACAddress);

            SystemConfig firmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(firmwareVersion);

            // These rows use literal labels ("license", "rssi", "ssid", "password") rather than
            // resource keys, so they show the same text in every language.
            SystemConfig license = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(license);

            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(rssi);

            SystemConfig ssidInfo = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(ssidInfo);

            SystemConfig passwordInfo = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            refresh.Configs.Add(passwordInfo);

            // Both group-level commands are enabled, but only Read talks to the device. Write
            // works only on the local database.
            refresh.HasRead = true;
            refresh.HasWrite = true;
            refresh.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetSpecialPara requests the module fields for the selected pack. The
                        // replies are expected to fill this group's text boxes.
                        var pack = comLink.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write runs directly in the command with no Task, StopPolling or connection check.
            // The SQL runs and the notice is shown on the thread that invoked the command.
            refresh.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                StringBuilder newT = new StringBuilder();
                // The table is created on every Write. IF NOT EXISTS makes repeat calls harmless
                // and lets the first save work on an empty database.
                newT.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                newT.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                newT.AppendLine("`date_time` DATE NOT NULL,");
                newT.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                newT.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                newT.AppendLine("`License` VARCHAR(80) NOT NULL,");
                newT.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                newT.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                newT.AppendLine("`Password` VARCHAR(80) NOT NULL");
                newT.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(newT.ToString());

                StringBuilder sql = new StringBuilder();
                // Columns are listed explicitly so that Id is filled by AUTOINCREMENT. The value
                // order must match: date, then group 8 rows 1–6 (MAC, firmware, license, rssi,
                // ssid, password).
                sql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Local time is formatted as yyyy-MM-dd HH:mm:ss inside quotes.
                sql.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Each text value is wrapped in single quotes after EscapeSqlText. A null value
                // concatenates as an empty string, giving '' rather than SQL NULL, so the NOT NULL
                // columns still accept it.
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql.AppendLine(");");

                // Success is reported when the insert affects more than zero rows. Any other count
                // shows the Fault notice under the same WriteParameter title.
                if (SQLiteHelper.ExecuteNonQuery(sql.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            systemSettingPack.Add(refresh);


            // Hidden group that becomes SystemCfgs[9]. Its single text row holds the module SN,
            // read with GetCloudKey and written with SetCloudKey.
            SystemSettingPack cloudKey = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };

            SystemConfig cloudK = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            cloudKey.Configs.Add(cloudK);
            cloudKey.HasRead = true;
            cloudKey.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = comLink.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cloudKey.HasWrite = true;
            cloudKey.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        // Length is checked before polling is stopped, so an over-long value never
                        // interrupts polling. A 13-character value passes and a 14-character one
                        // is refused.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this check runs
                            // inside the background task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = comLink.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Add(cloudKey);


            // Hidden group that becomes SystemCfgs[10]. The typed Bluetooth name is sent as the
            // request, and the rssi row is left for the reply to fill.
            SystemSettingPack forBluetooth = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };
            SystemConfig bluetooth = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            forBluetooth.Configs.Add(bluetooth);
            SystemConfig rssi1 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            forBluetooth.Configs.Add(rssi1);
            forBluetooth.HasRead = true;
            forBluetooth.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        // An empty or null name shows a notice and returns before polling is
                        // stopped.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // The frame is built here from this class's GenB35CMD and GenCommand
                        // instead of through the CommunicationLink.
                        var pack = new SendPack();
                        byte cmd = 0x67;
                        string name = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // Payload layout: one length byte followed by the ASCII name bytes. For
                        // example, "AB" gives a 3-byte buffer [2, 0x41, 0x42].
                        byte[] buffer = new byte[name.Length + 1];
                        buffer[0] = (byte)name.Length;
                        // For ASCII text, Encoding.ASCII produces one byte per character, so the
                        // copied byte count matches the length written in buffer[0].
                        byte[] buff_name = Encoding.ASCII.GetBytes(name);
                        Array.Copy(buff_name, 0, buffer, 1, buff_name.Length);

                        // The payload is wrapped with the sub-code 0x0F04 and then framed with the
                        // BMS address and command 0x67. pack.Cmd is set to the same 0x67.
                        var dataField = GenB35CMD(buffer, 0x0F04);
                        var sendFrame = GenCommand(dataField, bms.Adr, cmd);
                        pack.Command = sendFrame;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // Unlike the link-based handlers, polling stays stopped for three seconds
                        // after queuing before it is resumed.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Add(forBluetooth);


            // Hidden group that becomes SystemCfgs[11]. It has the same layout and flow as the
            // Bluetooth group, but sends the SSID with sub-code 0x0F05.
            SystemSettingPack forSSID = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };
            SystemConfig ssid_read = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            forSSID.Configs.Add(ssid_read);
            SystemConfig rssi2 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            forSSID.Configs.Add(rssi2);
            forSSID.HasRead = true;
            forSSID.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        // Empty input is refused with a notice before polling is touched, as in
                        // the Bluetooth handler.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var pack = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same one-byte length prefix and ASCII bytes as the Bluetooth request.
                        // For example, "net" gives [3, 'n', 'e', 't'].
                        byte[] buffer = new byte[ssid.Length + 1];
                        buffer[0] = (byte)ssid.Length;
                        byte[] buff_ssid = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(buff_ssid, 0, buffer, 1, buff_ssid.Length);

                        var dataField = GenB35CMD(buffer, 0x0F05);
                        var sendFrame = GenCommand(dataField, bms.Adr, cmd);
                        pack.Command = sendFrame;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // Polling stays stopped for three seconds after queuing, as in the
                        // Bluetooth read.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Add(forSSID);


            // Hidden group that becomes SystemCfgs[12]. Its rows 0 and 1 are the SSID and password
            // the Connect command reads.
            SystemSettingPack connect = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network",
            };
            SystemConfig ssid_connect = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            connect.Configs.Add(ssid_connect);
            SystemConfig password_connect = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            connect.Configs.Add(password_connect);
            // The group exposes a Connect command instead of Read or Write, enabled by HasConnect.
            connect.HasConnect = true;
            connect.Connect = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        // SSID and password are checked in that order, and each has its own
                        // notice. Either one missing stops the handler before polling is stopped.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var pack = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The buffer holds two length-prefixed fields, so its size is both lengths
                        // plus two prefix bytes.
                        byte[] buffer = new byte[ssid.Length + password.Length + 2];

                        buffer[0] = (byte)ssid.Length;
                        byte[] buff_ssid = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(buff_ssid, 0, buffer, 1, buff_ssid.Length);
                        // The password's length byte sits right after the SSID bytes. For SSID
                        // "ab" and password "xyz" the 7-byte buffer is [2, a, b, 3, x, y, z], with
                        // the password starting at index 4 (ssid.Length + 2).
                        buffer[ssid.Length + 1] = (byte)password.Length;
                        byte[] buff_password = Encoding.ASCII.GetBytes(password);
                        Array.Copy(buff_password, 0, buffer, ssid.Length + 2, buff_password.Length);

                        // The paired fields are wrapped with sub-code 0x0F03 and sent as command
                        // 0x67, like the other hand-built module frames.
                        var dataField = GenB35CMD(buffer, 0x0F03);
                        var sendFrame = GenCommand(dataField, bms.Adr, cmd);
                        pack.Command = sendFrame;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Add(connect);
            #endregion

            // The caller receives the groups in insertion order, and that order is what the
            // index-based lookups above rely on.
            return systemSettingPack;
        }

        /// <summary>
        /// Prepares text for the quoted SQL literals above by doubling each single quote, so ab'c
        /// becomes ab''c and is stored as ab'c. Null is returned unchanged.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
