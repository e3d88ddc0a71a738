/*
 * Builds the settings-page model for the BS_PACE V1.0 RS232 protocol as eight titled
 * SystemSettingPack groups of SystemConfig entries, attaching RelayCommands that calibrate, reset,
 * read or write device values. Most commands follow one sequence: resolve BMS, TaskManager and the
 * CommunicationLink for the protocol ConfigManager has selected, do nothing unless the BMS is
 * connected, then on a background task pause polling, enqueue one SendPack built from the current
 * BMS state, and resume polling. Some handlers reach entries by position in bms.SystemCfgs, so the
 * order in which groups and entries are added here is part of the contract.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// For BS_PACE通讯协议V1.0
    /// </summary>
    public partial class BS_PACE_232_BP_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a fresh collection on each call. Groups are added in a fixed order from 0 to 7,
        /// and entries in order inside each group. The reset handlers and the cycle-count handler
        /// index bms.SystemCfgs by these positions. The commands created here run only when a bound
        /// control invokes them.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> tempPackCollection = new ObservableCollection<SystemSettingPack>();
            #region 0. 电压标定
            // Group 0 holds two calibration entries. Neither has a reset or read command.
            SystemSettingPack syspack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Each entry starts at 0d and takes its value from a text box. CanCalibration enables
            // the Calibration command assigned below.
            SystemConfig config0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0d, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            // This is the pattern most commands in this method repeat. Only the CommunicationLink
            // method differs, and the group-1 resets also zero an entry before sending.
            config0.Calibration = new RelayCommand(new Action(() =>
            {
                // Services are resolved when the command runs, not when the page is built, so the
                // link matches whichever protocol ConfigManager has selected at click time.
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected the command returns without sending anything and
                // gives no feedback.
                if (bms.IsConnect)
                {
                    // Runs on a background task so that waiting inside StopPolling does not block
                    // the thread that invoked the command.
                    Task.Factory.StartNew(() =>
                    {
                        // The frame is sent only when StopPolling reports success. On false,
                        // nothing is enqueued and this handler does not call ContinuePolling.
                        if (taskManager.StopPolling(true))
                        {
                            // The frame is built from the BMS state at this moment, so it carries
                            // whatever value the user has entered by then.
                            SendPack pack = communicationLink.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            // Polling resumes only after the calibration frame is already in the
                            // transfer queue.
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack.Configs.Add(config0);
            // Second entry of group 0. It uses the same flow but builds its frame with
            // CalibrationTotalVoltage.
            SystemConfig config1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0d, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            config1.Calibration = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = communicationLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }

                    });
                }
            }));
            syspack.Configs.Add(config1);
            tempPackCollection.Add(syspack);
            #endregion
            #region 1. 电流零点
            // Group 1 sits at index 1. The reset handlers below write into bms.SystemCfgs[1] and
            // depend on this position.
            SystemSettingPack syspack1 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // This is entry 0 of group 1, which the charge reset targets as
            // SystemCfgs[1].Configs[0].
            SystemConfig config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0d, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };
            config.Calibration = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            }));
            // Enables the Reset command so that this entry offers calibration and reset.
            config.CanReset = true;
            // Reset runs the same connect, pause, send and resume flow as Calibration.
            config.Reset = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Writes 0 into this same entry (group 1, entry 0) before building the
                            // CalibrationChargingCurrent frame, so a reset is a calibration sent
                            // with value 0. Whatever value the user had entered is overwritten.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }), false);
            syspack1.Configs.Add(config);
            // Entry 1 of group 1. It only calibrates, using CurrentZeroCalibration, and has no
            // reset.
            SystemConfig config2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0d, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            config2.Calibration = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = communicationLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack1.Configs.Add(config2);
            // Entry 2 of group 1, which the discharge reset targets as SystemCfgs[1].Configs[2].
            // Adding an entry before it would shift that index.
            SystemConfig config3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0d, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };
            config3.Calibration = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            config3.CanReset = true;
            config3.Reset = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Like the charge reset, this zeroes entry 2 of group 1 and then sends
                            // CalibrationDisChargingCurrent, so the device receives a calibration
                            // with value 0.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }), false);
            syspack1.Configs.Add(config3);
            tempPackCollection.Add(syspack1);
            #endregion
            #region 2. BMS Number Setting
            // Group 2 has one writable entry and no read command.
            SystemSettingPack syspack2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            SystemConfig config4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0d, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true
            };
            config4.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // SetNumberOfBattery is given the whole BMS and takes the entered
                            // value from it.
                            SendPack pack = communicationLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack2.Configs.Add(config4);
            tempPackCollection.Add(syspack2);
            #endregion
            #region 3. Start Up Current Parameters Setting
            // Group 3 mixes two kinds of entry: one served through CommunicationLink and one keyed
            // through GlobalMaster.
            SystemSettingPack syspack3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            SystemConfig config5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0d, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true
            };
            config5.SetItemSource(1, 1, 350);
            config5.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Write passes the whole BMS, whereas Read below passes only
                            // bms.SelectPack.
                            SendPack pack = communicationLink.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            config5.CanRead = true;
            config5.Read = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // This handler only enqueues a read request for the selected pack and
                            // does not assign config5 a value itself.
                            SendPack pack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack3.Configs.Add(config5);
            // Uses a different constructor that takes a key string and a GlobalMaster resource and
            // no BmsInstance. The entry is a check box that is both readable and writable.
            SystemConfig config6 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0d)
            {
                IsCheckBox = true,
                CanWrite = true,
                CanRead = true
            };
            config6.SetItemSource(5, 1, 100);
            // Resolves only BMS and TaskManager, because the frame comes from this protocol's own
            // ControlCommand rather than from CommunicationLink.
            config6.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Looks the entry up again through GlobalMaster by the same key. A
                            // checked box (BValue true) sends ControlCategory.功能开_8, and an
                            // unchecked one sends 功能关_9, both for the selected pack.
                            SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.功能开_8 : ControlCategory.功能关_9, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            // Read sends nothing and does not pause polling. When connected, it only sets this
            // protocol's DefaultStatus to true on a background task.
            config6.Read = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            }));
            syspack3.Configs.Add(config6);
            tempPackCollection.Add(syspack3);
            #endregion
            #region 4. Intermittent Charge Setting
            // Group 4 has one combo-box entry with only a write command.
            SystemSettingPack syspack4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            SystemConfig config7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0d, BmsInstance)
            {
                IsComboBox = true
            };
            config7.SetItemSource(75, 1, 96);
            config7.CanWrite = true;
            // CanWrite is set just before the command is attached, after SetItemSource. This
            // matches the flag-in-initializer style of the other entries.
            config7.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // SetCapacityReleasePercentage builds its frame from the BMS state,
                            // including the value chosen in the combo box.
                            SendPack pack = communicationLink.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack4.Configs.Add(config7);
            tempPackCollection.Add(syspack4);
            #endregion
            #region 5. 容量几组
            // Group 5 holds three capacity entries with no commands of their own. Reading and
            // writing happen at group level.
            SystemSettingPack syspack5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // Entries 8 to 10 set only IsTextBox, so none of them gets a per-entry button.
            SystemConfig config8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0d, BmsInstance)
            {
                IsTextBox = true,
            };
            syspack5.Configs.Add(config8);
            SystemConfig config9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0d, BmsInstance)
            {
                IsTextBox = true,
            };
            syspack5.Configs.Add(config9);
            SystemConfig config10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0d, BmsInstance)
            {
                IsTextBox = true,
            };
            syspack5.Configs.Add(config10);
            // Sets both group flags in one chained assignment. The group-level Write and Read
            // below act on all three entries together.
            syspack5.HasRead = syspack5.HasWrite = true;
            syspack5.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // A single SetPACKCapacityInfo frame is built from the whole BMS and
                            // covers every entry of this group.
                            SendPack pack = communicationLink.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }

                    });
                }
            }));
            syspack5.Read = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Requests capacity information for the selected pack only. Nothing
                            // here assigns the three entries directly.
                            SendPack pack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            tempPackCollection.Add(syspack5);
            #endregion
            #region 6. CircleTimes
            // Group 6 sits at index 6, which the write guard below reads as
            // SystemCfgs[6].Configs[0].
            SystemSettingPack syspack6 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig config11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0d, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true
            };
            // The item source is set up before the Write command that range-checks the entered
            // value.
            config11.SetItemSource(0, 1, 65535);
            config11.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs before any service is resolved or the connection is
                // checked. A SetValue of 65534 passes, while -1 or 70000 skips the whole command
                // with no message and no frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // SetNumberOfCharges reads the validated value from the BMS when
                                // it builds the frame.
                                SendPack pack = communicationLink.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }
            }));
            syspack6.Configs.Add(config11);
            tempPackCollection.Add(syspack6);
            #endregion
            #region 7. Info
            // Group 7 holds two product-information entries, each with only a write command.
            SystemSettingPack syspack7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText is set together with IsTextBox on both entries of this group and on no other
            // entry in this method.
            SystemConfig config12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0d, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true
            };
            config12.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The BMS product information is written through
                            // SetBMSProductInformation, which builds its frame from the BMS state.
                            SendPack pack = communicationLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack7.Configs.Add(config12);
            // Second entry of group 7. It follows the same flow but writes pack product
            // information instead.
            SystemConfig config13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0d, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true
            };
            config13.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // SetPACKProductInformation is given the whole BMS, matching the other
                            // write commands in this method.
                            SendPack pack = communicationLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            syspack7.Configs.Add(config13);
            tempPackCollection.Add(syspack7);
            #endregion
            // The caller receives the groups in the order built above, which is the order the
            // index-based handlers expect.
            return tempPackCollection;
        }
    }
}
