/*
 * Builds the settings page for this protocol as nine titled groups of entries, in a fixed order:
 * voltage calibration, current calibration and reset, battery count, start-up current and limit
 * gear, intermittent charge limit, capacity, cycle count, product info and SOC stop thresholds.
 * Each entry or group carries RelayCommands that share one pattern. At click time the command
 * resolves the BMS, TaskManager and the CommunicationLink registered under the selected protocol
 * name, and does nothing unless the BMS is connected. On a background task it stops polling,
 * builds a SendPack from the current BMS state, enqueues it, and resumes polling. Some handlers
 * look entries up by position in bms.SystemCfgs, so that lookup depends on the order in which
 * groups and entries are added here.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Creates a fresh collection on every call. Labels come from ResourceManager keys at build
        /// time, so the language active at that moment is fixed into the returned objects. Each
        /// SystemConfig starts at 0.0 and is tied to base.BmsInstance. The group order below is
        /// what the index lookups further down rely on.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Result list. Each group is added only after its entries are attached, so every group
            // is complete when it is inserted.
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> obj = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();
            // Group 0 is voltage calibration. It has two calibration-only entries and no read or
            // write commands.
            SystemSettingPack systemSettingPack = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // The base voltage entry is a text box with a Calibration command and nothing else.
            // The value sent is whatever CalibrationReferenceVoltage takes from the BMS when the
            // task runs.
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the command runs, not when the page is built.
                    // This lets the CommunicationLink follow a protocol selection made after the
                    // page was created.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by SelectedProtocolName, so the frame builder used
                    // matches whatever protocol is selected at click time.
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    // When disconnected the click is dropped silently. No task starts and polling
                    // is left untouched.
                    if (!bms.IsConnect)
                    {
                        return;
                    }

                    // The stop, send and resume sequence runs off the calling thread, so the
                    // command returns at once while StopPolling waits.
                    Task.Factory.StartNew(delegate
                    {
                        // If polling cannot be stopped, nothing is sent. ContinuePolling is also
                        // skipped on this path, so this code does not resume polling after a
                        // failed stop.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The frame is built only after polling is halted, from the BMS values at
                        // that moment.
                        SendPack send = commLink.CalibrationReferenceVoltage(bms);
                        // Queued for the transfer loop while polling is stopped. The enqueue must
                        // come before ContinuePolling so the request is already waiting when
                        // polling restarts.
                        taskManager.Transfer_Enqueue(send);
                        // Reached only on the success path, after exactly one frame has been
                        // queued.
                        taskManager.ContinuePolling(true);
                    });
                })
            };
            // The total voltage entry follows the same calibration-only pattern as the base
            // voltage entry, but builds its frame with CalibrationTotalVoltage.
            SystemConfig systemConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (!bms.IsConnect)
                    {
                        return;
                    }

                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // This is the only difference from the base voltage handler.
                        SendPack send = commLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                })
            };
            // Insertion order makes base voltage item 0 and total voltage item 1 of group 0.
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.Configs.Add(systemConfig2);
            obj.Add(systemSettingPack);
            SystemSettingPack systemSettingPack2 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge current is item 0 of group 1. It has both Calibration and Reset, and the
            // Reset handler finds this entry as SystemCfgs[1].Configs[0].
            SystemConfig systemConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, base.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    // Same connection guard written in positive form. The behaviour when
                    // disconnected is identical: nothing runs.
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset resolves the same services and uses the same stop, send and resume
                    // sequence as Calibration.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reset is a calibration with the value forced to zero. It writes 0.0
                            // into the charge current entry, then sends the same
                            // CalibrationChargingCurrent frame. The write happens on the
                            // background task after polling stops, so the frame is built from the
                            // zeroed value.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                            SendPack send = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Zero current is item 1 of group 1. It only calibrates and has no Reset, so it takes
            // no index lookup.
            SystemConfig systemConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (!bms.IsConnect)
                    {
                        return;
                    }

                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Uses CurrentZeroCalibration instead of a charge or discharge frame.
                        SendPack send = commLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                })
            };
            // Discharge current is item 2 of group 1. It mirrors charge current, with calibration
            // plus a reset that zeroes its own value first.
            SystemConfig systemConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, base.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (!bms.IsConnect)
                    {
                        return;
                    }

                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = commLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Index check: group 1 is the current group and its items are charge
                            // (0), zero (1) and discharge (2). Index 2 therefore hits this entry
                            // only if the three adds below keep that order.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                            SendPack send = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // The three adds fix the positions 0, 1 and 2 used by the two reset handlers above.
            systemSettingPack2.Configs.Add(systemConfig3);
            systemSettingPack2.Configs.Add(systemConfig4);
            systemSettingPack2.Configs.Add(systemConfig5);
            // Group 1 goes in second, after the voltage group, which gives it the SystemCfgs index
            // 1 used by the resets.
            obj.Add(systemSettingPack2);
            // Group 2 holds a single write-only entry for the battery count.
            SystemSettingPack systemSettingPack3 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // Write only. There is no Read command here, and the value goes out through
            // SetNumberOfBattery built from the whole BMS.
            SystemConfig configs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The frame is built from the BMS object as a whole, not from the
                            // selected pack.
                            SendPack send = commLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            systemSettingPack3.Configs.Add(configs);
            obj.Add(systemSettingPack3);
            // Group 3 holds the start-up current, which can be written and read, and the limit
            // gear checkbox.
            SystemSettingPack systemSettingPack4 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // Unlike most entries, this one is configured through property assignments after
            // construction, because SetItemSource is called before the commands are attached.
            SystemConfig systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, base.BmsInstance);
            // The arguments 1.0, 1.0 and 350.0 follow the same three-number pattern as the cycle
            // count's 0.0, 1.0 and 65535.0.
            systemConfig6.SetItemSource(1.0, 1.0, 350.0);
            systemConfig6.CanWrite = true;
            systemConfig6.IsTextBox = true;
            systemConfig6.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write sends SetCurrentLimitParameters built from the whole BMS. The Read
                        // below uses only bms.SelectPack.
                        SendPack send = commLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig6.CanRead = true;
            // Read follows the same stop, send and resume sequence. The reply is not handled here.
            systemConfig6.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read request is addressed to the selected pack.
                        SendPack send = commLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Uses another constructor: a key string, a label from GlobalMaster instead of
            // ResourceManager, and no BmsInstance. The same key is passed to
            // GlobalMaster.GetSystemConfig in the Write handler to find this entry's checkbox
            // state.
            SystemConfig systemConfig7 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            // Given 5.0, 1.0 and 100.0 even though the entry is shown as a checkbox.
            systemConfig7.SetItemSource(5.0, 1.0, 100.0);
            systemConfig7.IsCheckBox = true;
            systemConfig7.CanWrite = true;
            // This Write needs no CommunicationLink. The frame comes from this class's own
            // ControlCommand, so only the BMS and TaskManager are resolved.
            systemConfig7.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        // Positive form of the StopPolling guard. When the stop fails nothing is
                        // sent and polling is not resumed.
                        if (taskManager.StopPolling(true))
                        {
                            // The checkbox value is read when the task runs. A ticked box (BValue
                            // true) sends ControlCategory.EFFECTIVE to the selected pack, and an
                            // unticked one sends CANCEL.
                            SendPack send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.EFFECTIVE : ControlCategory.CANCEL, bms.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            systemConfig7.CanRead = true;
            // This Read sends no frame and does not touch polling. When connected, it only sets
            // DefaultStatus to true on a background task.
            systemConfig7.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        // This is the whole effect of the Read command.
                        DefaultStatus = true;
                    });
                }
            });
            // Start-up current becomes item 0 and limit gear item 1 of group 3.
            systemSettingPack4.Configs.Add(systemConfig6);
            systemSettingPack4.Configs.Add(systemConfig7);
            obj.Add(systemSettingPack4);
            // Group 4 holds the intermittent charge limit, the only combo-box entry on this page.
            SystemSettingPack systemSettingPack5 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // IsComboBox is set instead of IsTextBox. Its SetItemSource values are 75.0, 1.0 and
            // 96.0.
            SystemConfig systemConfig8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, base.BmsInstance)
            {
                IsComboBox = true
            };
            systemConfig8.SetItemSource(75.0, 1.0, 96.0);
            systemConfig8.CanWrite = true;
            systemConfig8.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write only. The chosen value goes out through
                        // SetCapacityReleasePercentage, built from the whole BMS.
                        SendPack send = commLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack5.Configs.Add(systemConfig8);
            obj.Add(systemSettingPack5);
            // Group 5 holds the capacity figures. Read and write live on the group, not on the
            // entries.
            SystemSettingPack systemSettingPack6 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // The three capacity entries have no commands of their own. The group's Read and Write
            // cover all of them with one request each.
            SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig systemConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack6.Configs.Add(systemConfig9);
            systemSettingPack6.Configs.Add(systemConfig10);
            systemSettingPack6.Configs.Add(systemConfig11);
            // HasRead and HasWrite are set together with the group-level commands assigned just
            // below.
            systemSettingPack6.HasRead = true;
            systemSettingPack6.HasWrite = true;
            // A group write sends a single SetPACKCapacityInfo frame built from the BMS, rather
            // than one frame per entry.
            systemSettingPack6.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = commLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // A group read sends one GetPACKCapacityInfo request to the selected pack. Filling the
            // three entries from the reply is not done here.
            systemSettingPack6.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = commLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            obj.Add(systemSettingPack6);
            // Group 6 holds the cycle count, which is the index 6 checked in its Write handler.
            SystemSettingPack systemSettingPack7 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            // Configured after construction like the start-up current. SetItemSource gets 0.0, 1.0
            // and 65535.0.
            SystemConfig systemConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, base.BmsInstance);
            systemConfig12.SetItemSource(0.0, 1.0, 65535.0);
            systemConfig12.IsTextBox = true;
            systemConfig12.CanWrite = true;
            // This is the only handler that checks the entered value before sending anything.
            systemConfig12.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The value must satisfy 0 <= v < 65535. For example, 0 and 65534 pass, while
                // 65535 and -1 are dropped with no message. The check runs on the calling thread,
                // before the connection check and before any task starts. SystemCfgs[6].Configs[0]
                // is this entry only while the cycle group is the seventh group and its sole item.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bms.SystemCfgs[6].Configs[0].SetValue >= 0.0)
                {
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reached only for an in-range value on a connected BMS after polling
                            // stops. The frame is built with SetNumberOfCharges from the whole
                            // BMS.
                            SendPack send = commLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSettingPack7.Configs.Add(systemConfig12);
            obj.Add(systemSettingPack7);
            // Group 7 holds two write-only product information text entries, one for the BMS and
            // one for the pack.
            SystemSettingPack systemSettingPack8 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText is set alongside IsTextBox, unlike the numeric entries above. The write sends
            // SetBMSProductInformation.
            SystemConfig systemConfig13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = commLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Same form as the BMS product entry, but sends SetPACKProductInformation.
            SystemConfig systemConfig14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = commLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            systemSettingPack8.Configs.Add(systemConfig13);
            systemSettingPack8.Configs.Add(systemConfig14);
            obj.Add(systemSettingPack8);
            // Group 8 holds the low and high SOC stop thresholds, each with its own Read and
            // Write.
            SystemSettingPack systemSettingPack9 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SOCThreshold")
            };
            // Low threshold. Read asks the selected pack with GetLowBatteryCutOffParameters, and
            // Write sends SetLowBatteryCutOffParameters built from the whole BMS.
            SystemConfig systemConfig15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LowSOCStopThreshold"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // As with the other reads, only the request is queued here.
                            SendPack send = commLink.GetLowBatteryCutOffParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = commLink.SetLowBatteryCutOffParameters(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // High threshold. It has the same shape as the low one, using the High variants of the
            // get and set frames.
            SystemConfig systemConfig16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("HighSOCStopThreshold"), 0.0, base.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = commLink.GetHighBatteryCutOffParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bootStrapper = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(bootStrapper.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Built from the BMS state after polling stops, like every other write
                            // on this page.
                            SendPack send = commLink.SetHighBatteryCutOffParameters(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Low becomes item 0 and high item 1 of group 8.
            systemSettingPack9.Configs.Add(systemConfig15);
            systemSettingPack9.Configs.Add(systemConfig16);
            obj.Add(systemSettingPack9);
            // The nine groups are returned in the order added: voltage, current, battery count,
            // start-up current, intermittent charge, capacity, cycle, product info and SOC
            // threshold.
            return obj;
        }
    }
}
