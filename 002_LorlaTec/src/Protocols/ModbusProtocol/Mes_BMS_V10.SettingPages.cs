/*
 * Builds the settings page for this BMS protocol and attaches device commands to its entries. Each
 * group is a SystemSettingPack that holds SystemConfig entries. Most commands run the same
 * sequence. They resolve BMS, ConfigManager, TaskManager and the CommunicationLink named by the
 * selected protocol, then check that the BMS is connected. On a background task they stop polling,
 * build a SendPack, enqueue it and resume polling. Several commands read values through fixed
 * indices into BMS.SystemCfgs that match the positions of the groups added here, so the order of
 * the Add calls matters. The last groups build their frames locally with GenB35CMD and GenCommand,
 * and one group writes its values to a SQLite table instead of to the device.
 */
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

namespace LorlaTec.Protocols.ModbusProtocol
{
    public partial class Mes_BMS_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call. The commands are closures created now but run
        /// later, when the page invokes them, so any SetValue or SetStrValue they read is the value
        /// present at that moment. The group order is: voltage, current, battery count, current
        /// limit, intermittent charge, capacity, cycle count, product info, then five groups
        /// flagged IsHide.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in a fixed order, and their positions 0 to 12 are what lookups
            // such as SystemCfgs[1], SystemCfgs[6] and SystemCfgs[8] to SystemCfgs[12] further
            // down refer to.
            var systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            // Voltage group at position 0. It has two text-box entries that carry only a
            // calibration command, with no read or write.
            var baseVoltage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };

            // Calibration sends link.CalibrationReferenceVoltage built from the whole BMS object,
            // so the entry's value is taken from bms by the link rather than passed in by this
            // command.
            var baseVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Services are resolved when the command runs, not when the page is built, so
                    // the link follows whatever protocol name ConfigManager holds at the time of
                    // the click.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    // If the BMS is not connected, the command returns silently and nothing is
                    // queued.
                    if (bms.IsConnect)
                    {
                        // StartNew moves the exchange off the calling thread, and the command
                        // returns before the frame is queued.
                        Task.Factory.StartNew(() =>
                        {
                            // When StopPolling returns false, nothing is sent and ContinuePolling
                            // is not called, so polling is left in whatever state StopPolling
                            // produced.
                            if (!taskManager.StopPolling()) return;
                            var senPack = link.CalibrationReferenceVoltage(bms);
                            // The frame is queued only while polling is halted. ContinuePolling
                            // runs as soon as Transfer_Enqueue returns.
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            // Inside a group, the Add order sets each entry's Configs index.
            baseVoltage.Configs.Add(baseVoltageConfig);

            // Total-voltage calibration follows the same sequence as the reference voltage. It
            // differs only in calling CalibrationTotalVoltage.
            var totalVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // The link builds the frame from bms, so the total-voltage value must
                            // already be in the entry before the click.
                            var senPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            baseVoltage.Configs.Add(totalVoltageConfig);


            // The voltage group takes position 0 of SystemCfgs-style indexing.
            systemSettingPacks.Add(baseVoltage);

            // Current group at position 1. Its entries are charging current (config 0), zero
            // current (config 1) and discharging current (config 2), and the Reset commands below
            // rely on exactly these positions.
            var current = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charging current has both Calibration and Reset. Both end in
            // CalibrationChargingCurrent; the only difference is whether SetValue is first forced
            // to 0.
            var ChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Calibration sends the value currently typed into the
                            // charging-current entry, as read by the link from bms.
                            var senPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Reset is calibration with a value of zero. It overwrites the entry's
                    // SetValue and then sends the same frame that Calibration would.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Writes 0 into pack 1, config 0, which is the charging-current entry
                            // in this list, before the frame is built. CalibrationChargingCurrent
                            // then reads 0 instead of the typed value. The overwrite happens only
                            // after StopPolling succeeds, and it persists after the command
                            // finishes.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var senPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            current.Configs.Add(ChargingCurrent);
            // Zero-current entry at config 1. It has calibration only, through
            // CurrentZeroCalibration, which also receives the whole BMS.
            var ZeroCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var senPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            current.Configs.Add(ZeroCurrentConfig);
            // Discharging current mirrors charging current at config 2, with both Calibration and
            // Reset using CalibrationDisChargingCurrent.
            var DisChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var senPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Same zero-then-calibrate sequence as the charging Reset, applied to the
                    // discharging entry.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Index 2 reaches the discharging entry only because it is the third
                            // Add in this group. Inserting another entry before it would make this
                            // line zero a different config.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var senPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            current.Configs.Add(DisChargingCurrent);

            // The current group lands at position 1, matching the SystemCfgs[1] used by both Reset
            // commands.
            systemSettingPacks.Add(current);


            // Battery-count group at position 2. It has one writable text box, sent with
            // SetNumberOfBattery.
            var bmsNumOfSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var bmsNumOfConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // The count is taken from bms by the link, and this command applies no
                            // range check of its own.
                            var senPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            bmsNumOfSet.Configs.Add(bmsNumOfConfig);
            systemSettingPacks.Add(bmsNumOfSet);





            // Current-limit group at position 3. It holds a start-up current value with read and
            // write, and a checkbox for the limit gear.
            var limitCurrentSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // The entry is configured with separate statements after construction rather than an
            // initializer, and SetItemSource is applied before the flags and commands are set.
            var limitCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            limitCurrentConfig.SetItemSource(1, 1, 350);
            limitCurrentConfig.CanWrite = true;
            limitCurrentConfig.IsTextBox = true;
            limitCurrentConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Write passes the whole BMS to SetCurrentLimitParameters.
                        var senPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            limitCurrentConfig.CanRead = true;
            limitCurrentConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Read passes only bms.SelectPack to ReadCurrentLimitParameters. The
                        // command only queues the request and does not itself update the entry
                        // with any reply.
                        var senPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            limitCurrentSet.Configs.Add(limitCurrentConfig);
            // Uses the SystemConfig overload whose first argument is the key string "0x99_0809",
            // without BmsInstance. The Write command finds this entry again by that key through
            // GlobalMaster.GetSystemConfig, so the two strings must stay identical.
            var limitGearConfig = new SystemConfig("0x99_0809", ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            limitGearConfig.SetItemSource(5, 1, 100);
            // A checkbox entry: its boolean BValue, not a numeric SetValue, decides what Write
            // sends.
            limitGearConfig.IsCheckBox = true;
            limitGearConfig.CanWrite = true;
            // Does not go through the CommunicationLink. The frame comes from this class's
            // ControlCommand instead, so no ConfigManager or link is resolved.
            limitGearConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;

                        // The checkbox state is read after polling has stopped, so it reflects the
                        // value at that moment.
                        var bValue = GlobalMaster.GetSystemConfig("0x99_0809").BValue;
                        // Checked maps to ControlCategory.limit_current_LOW and unchecked to
                        // limit_current_NORMAL. Either way the frame targets bms.SelectPack.
                        var senPack = ControlCommand(bValue ? ControlCategory.limit_current_LOW : ControlCategory.limit_current_NORMAL, bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            limitGearConfig.CanRead = true;
            // Read sends no frame and leaves polling running. On a background task it only sets
            // DefaultStatus to true, and only when connected.
            limitGearConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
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
            limitCurrentSet.Configs.Add(limitGearConfig);
            systemSettingPacks.Add(limitCurrentSet);



            // Intermittent-charge group at position 4. It has one writable entry sent with
            // SetCapacityReleasePercentage. Unlike most entries, it sets CanWrite without
            // IsTextBox.
            var CapacityReleasePercentageset = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            var CapacityReleasePercentageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            // The range arguments given here are not rechecked by the Write command below, which
            // forwards whatever the link reads from bms.
            CapacityReleasePercentageConfig.SetItemSource(75, 1, 96);
            CapacityReleasePercentageConfig.CanWrite = true;
            CapacityReleasePercentageConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var senPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            CapacityReleasePercentageset.Configs.Add(CapacityReleasePercentageConfig);
            systemSettingPacks.Add(CapacityReleasePercentageset);


            // Capacity group at position 5. Its three text boxes have no commands of their own;
            // reading and writing happen at group level through HasRead and HasWrite.
            var electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            var remainingCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            electricity.Configs.Add(remainingCapacityConfig);
            var FullyCapacityconfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            electricity.Configs.Add(FullyCapacityconfig);

            var DesignCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            electricity.Configs.Add(DesignCapacityConfig);
            // Enabling HasRead and HasWrite together with the Read and Write commands below gives
            // the group one pair of buttons for all its entries.
            electricity.HasRead = true;
            electricity.HasWrite = true;
            // Group Write sends one frame built by SetPACKCapacityInfo from the whole BMS, rather
            // than one frame per entry.
            electricity.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {

                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var senPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Group Read requests capacity data with GetPACKCapacityInfo for bms.SelectPack only.
            electricity.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var senPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPacks.Add(electricity);

            // Cycle-count group at position 6. It has one writable text box sent with
            // SetNumberOfCharges.
            var circle = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var circleTimesConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            circleTimesConfig.SetItemSource(0, 1, 65535);
            circleTimesConfig.IsTextBox = true;
            circleTimesConfig.CanWrite = true;
            circleTimesConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs before the connection check and outside the task, on pack
                // 6, config 0, the cycle-count entry added just below. Values 0 to 65534 continue.
                // A value of 65535 or above, or a negative value, makes the command return with no
                // message. For example, 65535 sends nothing, while 65534 is queued.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Past the range check, the sequence matches the other link-based
                            // writes.
                            if (!taskManager.StopPolling()) return;
                            var senPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });
            circle.Configs.Add(circleTimesConfig);
            systemSettingPacks.Add(circle);


            // Product-info group at position 7. It has two writable text entries marked IsText,
            // sent with SetBMSProductInformation and SetPACKProductInformation.
            var productInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            var bms_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Both product writes pass the whole BMS, so the link picks the
                            // matching entry's string itself.
                            var senPack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };

            productInfo.Configs.Add(bms_info);
            var PACK_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var senPack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };

            productInfo.Configs.Add(PACK_info);

            // Product info takes position 7. The hidden module groups that follow occupy positions
            // 8 to 12.
            systemSettingPacks.Add(productInfo);

            var cfg1 = BootStrapper.Resolve<ConfigManager>();
            
              

            // Module-info group at position 8, flagged IsHide. Configs 0 to 6 are current status,
            // MAC address, firmware version, license, rssi, ssid and password. Read fetches them
            // with GetSpecialPara; Write stores configs 1 to 6 in a local SQLite table.
            var B35ModuleInfo = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            var B35ModuleCurrentStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            B35ModuleInfo.Configs.Add(B35ModuleCurrentStatus);
            var B35ModuleMacAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            B35ModuleInfo.Configs.Add(B35ModuleMacAddress);

            var B35ModuleFirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            B35ModuleInfo.Configs.Add(B35ModuleFirmwareVersion);

            // These entries use literal labels instead of resource keys, so they show the same
            // text in every language.
            var B35Modulelicense = new SystemConfig("license", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            B35ModuleInfo.Configs.Add(B35Modulelicense);

            var B35Modulersssi = new SystemConfig("rssi", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35ModuleInfo.Configs.Add(B35Modulersssi);

            var B35Modulessid = new SystemConfig("ssid", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35ModuleInfo.Configs.Add(B35Modulessid);

            var B35ModuleGetPassword = new SystemConfig("password", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35ModuleInfo.Configs.Add(B35ModuleGetPassword);

            B35ModuleInfo.HasRead = true;
            B35ModuleInfo.HasWrite = true;
            // A local named BmsInstance is declared inside this lambda and shadows the class
            // member, so the read uses the BMS resolved from the container.
            B35ModuleInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Same guard as elsewhere: a failed stop aborts the read before anything
                        // is queued.
                        if (taskManager.StopPolling() == false) return;
                        // GetSpecialPara receives only the selected pack.
                        LorlaTec.Interface.SendPack sendPack = link.GetSpecialPara(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Write does not contact the device. It runs directly in the command rather than on a
            // task and skips the IsConnect check. No local BmsInstance is declared in this lambda,
            // so it reads the class member.
            B35ModuleInfo.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                System.Text.StringBuilder stringBuilder_sql = new System.Text.StringBuilder();
                // CREATE TABLE IF NOT EXISTS runs on every write and has no effect after the
                // first, so the table always exists before the INSERT. Every data column is NOT
                // NULL, which is why null values are turned into empty strings below.
                stringBuilder_sql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                stringBuilder_sql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                stringBuilder_sql.AppendLine("`date_time` DATE NOT NULL,");
                stringBuilder_sql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                stringBuilder_sql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                stringBuilder_sql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                stringBuilder_sql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                stringBuilder_sql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                stringBuilder_sql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                stringBuilder_sql.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(stringBuilder_sql.ToString());

                // quote wraps a value in single quotes and doubles any quote inside it, and null
                // becomes ''. For example, ab'c becomes 'ab''c', so an embedded quote cannot end
                // the SQL literal early.
                Func<string, string> quote = value => "'" + (value ?? string.Empty).Replace("'", "''") + "'";
                System.Text.StringBuilder stringBuilder_sql_insert = new System.Text.StringBuilder();
                stringBuilder_sql_insert.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time as yyyy-MM-dd HH:mm:ss on a 24-hour clock, already
                // wrapped in quotes. Passing the interpolated result through string.Format leaves
                // it unchanged because it contains no braces.
                stringBuilder_sql_insert.AppendLine(string.Format($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',"));
                // Configs 1 to 6 of pack 8 map in order to MacAddress, FirmwareVersion, License,
                // rssi, ssid and Password. Config 0, the current status, is not stored.
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + ",");
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + ",");
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + ",");
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + ",");
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + ",");
                // The last value has no trailing comma because it closes the VALUES list.
                stringBuilder_sql_insert.AppendLine(quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue));
                stringBuilder_sql_insert.AppendLine(");");

                // Any result above zero counts as a successful insert. Zero or less shows the
                // Fault notice instead.
                var flag = SQLiteHelper.ExecuteNonQuery(stringBuilder_sql_insert.ToString()) > 0;
                if (flag)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            systemSettingPacks.Add(B35ModuleInfo);
            // Module-SN group at position 9, flagged IsHide. It has one text value read with
            // GetCloudKey and written with SetCloudKey.
            var B35ModuleSN = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            var B35ModuleSNValue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            B35ModuleSN.Configs.Add(B35ModuleSNValue);
            B35ModuleSN.HasRead = true;
            B35ModuleSN.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false) return;
                        // Read sends only SelectPack.
                        LorlaTec.Interface.SendPack sendPack = link.GetCloudKey(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            B35ModuleSN.HasWrite = true;
            B35ModuleSN.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Write resolves its own BMS instance, shadowing the class member like Read does.
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Values longer than 13 characters are rejected before polling is stopped,
                        // so polling keeps running. A 13-character value passes and a 14-character
                        // value does not. The notice is sent to the UI thread through
                        // DispatcherHelper because this code runs on a task.
                        if (BmsInstance.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (taskManager.StopPolling() == false) return;
                        // SetCloudKey receives the whole BMS and takes the string from pack 9,
                        // config 0 itself.
                        LorlaTec.Interface.SendPack sendPack = link.SetCloudKey(BmsInstance);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPacks.Add(B35ModuleSN);

            // Bluetooth-name group at position 10, flagged IsHide. It has a name text box and
            // rssi. There is only a Read command, and it sends the name typed into config 0 to the
            // device.
            var BMSForBlueToothName = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };
            var BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSForBlueToothName.Configs.Add(BlueToothName);
            var rssi = new SystemConfig("rssi", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSForBlueToothName.Configs.Add(rssi);
            BMSForBlueToothName.HasRead = true;
            BMSForBlueToothName.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // The class member BmsInstance is shadowed here by the resolved instance, and the
                // name is read from that instance.
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name is rejected before polling stops, so the early
                        // return leaves polling running.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        // The StopPolling result is not checked here, so the frame is queued
                        // whether or not polling actually stopped.
                        taskManager.StopPolling();

                        // The frame is built locally instead of by the link: 0x67 is the cmd byte
                        // given to GenCommand, and 0x0F04 is the code given to GenB35CMD.
                        LorlaTec.Interface.SendPack senPack = new SendPack();
                        byte cmd = (byte)0x67;
                        string name = BmsInstance.SystemCfgs[10].Configs[0].SetStrValue;
                        // Layout: one length byte followed by the ASCII bytes of the name. "AB"
                        // gives 3 bytes: 2, 0x41, 0x42. The (byte) cast keeps only the low 8 bits,
                        // so a 300-character name would be recorded as 44.
                        byte[] frame = new byte[name.Length + 1];
                        frame[0] = (byte)name.Length;
                        // Encoding.ASCII never produces more bytes than characters, and Array.Copy
                        // copies bytes.Length, so the copy stays inside frame after the length
                        // byte.
                        byte[] bytes = Encoding.ASCII.GetBytes(name);
                        Array.Copy(bytes, 0, frame, 1, bytes.Length);

                        // The payload is wrapped in two steps: GenB35CMD adds the 0x0F04 code,
                        // then GenCommand adds the device address BmsInstance.Adr and cmd. The
                        // SendPack carries both the full Command bytes and the Cmd byte.
                        byte[] databody = GenB35CMD(frame, 0x0F04);
                        byte[] command = GenCommand(databody, BmsInstance.Adr, cmd);
                        senPack.Command = command;
                        senPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(senPack);
                        // Polling stays halted for 3000 ms after queuing, while the task thread
                        // blocks. The link-based commands resume polling immediately instead.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPacks.Add(BMSForBlueToothName);
            // SSID group at position 11, flagged IsHide. It builds the same length-prefixed frame
            // from config 0, using code 0x0F05.
            var BMSForSSID = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };
            var SSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSForSSID.Configs.Add(SSID);

            var Brssi = new SystemConfig("rssi", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSForSSID.Configs.Add(Brssi);
            BMSForSSID.HasRead = true;
            BMSForSSID.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID is rejected before polling stops, leaving polling
                        // untouched.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        // As in the Bluetooth-name read, the StopPolling result is ignored before
                        // the frame is queued.
                        taskManager.StopPolling();

                        LorlaTec.Interface.SendPack senPack = new SendPack();
                        byte cmd = (byte)0x67;
                        string ssidValue = BmsInstance.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] frame = new byte[ssidValue.Length + 1];
                        // One length byte followed by the ASCII bytes. For "net" the frame is 4
                        // bytes: 3 and then the three characters.
                        frame[0] = (byte)ssidValue.Length;
                        byte[] bytes = Encoding.ASCII.GetBytes(ssidValue);
                        Array.Copy(bytes, 0, frame, 1, bytes.Length);

                        byte[] databody = GenB35CMD(frame, 0x0F05);
                        byte[] command = GenCommand(databody, BmsInstance.Adr, cmd);
                        senPack.Command = command;
                        senPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(senPack);
                        // Same 3000 ms hold with polling stopped as the Bluetooth-name command.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPacks.Add(BMSForSSID);
            // Connect-network group at position 12, flagged IsHide, with a literal title. Config 0
            // is ssid and config 1 is password. It uses the group-level Connect command, enabled
            // by HasConnect, instead of Read or Write.
            var BMSConnectNetwork = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network"
            };
            var ssid = new SystemConfig("ssid", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSConnectNetwork.Configs.Add(ssid);
            var pwd = new SystemConfig("password", 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BMSConnectNetwork.Configs.Add(pwd);
            BMSConnectNetwork.HasConnect=true;
            BMSConnectNetwork.Connect = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                LorlaTec.Model.BMS BmsInstance = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var configManager = BootStrapper.Resolve<LorlaTec.Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                var link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. The checks run in order, so when both are
                        // empty only the ssid notice appears.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        // Reached only after both strings passed, and the result of StopPolling is
                        // not checked.
                        taskManager.StopPolling();

                        LorlaTec.Interface.SendPack senPack = new SendPack();
                        byte cmd = (byte)0x67;
                        string ssidValue = BmsInstance.SystemCfgs[12].Configs[0].SetStrValue;
                        string pwdValue = BmsInstance.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length-prefixed fields. With ssid "ab" and password "xyz" the frame
                        // is 7 bytes: 2, 'a', 'b', 3, 'x', 'y', 'z'.
                        byte[] frame = new byte[ssidValue.Length + pwdValue.Length + 2];
                        frame[0] = (byte)ssidValue.Length;
                        byte[] bytes1 = Encoding.ASCII.GetBytes(ssidValue);
                        Array.Copy(bytes1, 0, frame, 1, bytes1.Length);
                        // The password's length byte sits right after the ssid bytes, at
                        // ssidValue.Length + 1, and its bytes start at ssidValue.Length + 2, which
                        // leaves exactly pwdValue.Length bytes free.
                        frame[ssidValue.Length + 1] = (byte)pwdValue.Length;
                        byte[] bytes2 = Encoding.ASCII.GetBytes(pwdValue);
                        Array.Copy(bytes2, 0, frame, ssidValue.Length + 2, bytes2.Length);
                        // Same two-step wrapping as the other hidden-group frames, with code
                        // 0x0F03 and cmd 0x67.
                        byte[] databody = GenB35CMD(frame, 0x0F03);
                        byte[] command = GenCommand(databody, BmsInstance.Adr, cmd);
                        senPack.Command = command;
                        senPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(senPack);
                        // Polling stays halted for three seconds after the connect frame is
                        // queued.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();               
                    });
                }
            });

            systemSettingPacks.Add(BMSConnectNetwork);


            // The collection holds 13 groups, five of them flagged IsHide, in the order the index
            // lookups above expect.
            return systemSettingPacks;
        }
    }
}
