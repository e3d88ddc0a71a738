/*
 * Builds the settings-screen model for one RS485 protocol variant: an ordered list of titled
 * groups, each holding setting items, with calibrate, reset, write and read commands that exchange
 * packets with the battery management system. Every command resolves the BMS, the config manager,
 * the task manager and the communication link registered under the selected protocol name, and
 * acts only while the BMS is connected. Its work then runs on a separate task that pauses polling,
 * has the link build a packet, queues that packet and resumes polling. Several commands read or
 * change values through bms.SystemCfgs by group and item position, and those positions match the
 * order in which groups and items are added below. Beyond that pattern, the cycle-count write adds
 * a range check, the two resets zero a value first, and the cloud-key read queues its request
 * twice.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocals
{
    /// <summary>
    /// Adds no fields or state of its own; its only member is the GenSystemSettingPack override,
    /// which replaces the settings layout of the RS485Protocal base with the layout for this device
    /// variant.
    /// </summary>
    public class EM_PACE_RS485_NS_V1051 : RS485Protocal
    {
        /// <summary>
        /// 设置项集合
        /// 该通信方式下的设置集合
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in a fixed order, which gives these positions: voltage 0,
            // current 1, battery count 2, start-up current 3, intermittent charge 4, capacity 5,
            // cycle count 6, product info 7, IP 8, board send interval 9, satellite count 10,
            // mileage 11, cloud key 12 and small-current calibration 13. The hard-coded indexes
            // used inside the commands follow this numbering.
            var systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            // Voltage group holding two items that only calibrate: base voltage at item 0 and
            // total voltage at item 1.
            var voltp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            // Every SystemConfig in this method gets a title looked up through ResourceManager,
            // except the three board-interval items. It also gets 0 as the second constructor
            // argument and the BMSInstance supplied by the base class.
            var bv = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Services are resolved each time the command fires, not when the list is
                    // built. The link therefore follows whichever protocol name
                    // config.SelectedProtocolName holds at click time.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // When the BMS reports no connection, the command ends here. Nothing is
                    // queued, polling is untouched and nothing reports back to the user.
                    if (bms.IsConnect)
                    {
                        // Task.Factory.StartNew makes the handler return at once. Pausing polling
                        // and queuing the packet then happen off the thread that invoked the
                        // command.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling has to stop before the packet is queued so this frame goes
                            // out while routine polling is paused. If StopPolling returns false,
                            // the task exits without sending and without calling ContinuePolling.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Calibration and write builders receive the whole BMS object, while
                            // the read builders further down receive only its address, bms.Adr.
                            var sendPack = link.CalibrationReferenceVoltage(bms);
                            // The packet is only handed to the task manager's transfer queue here.
                            // No reply is awaited inside this method.
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling resumes straight after queuing. This call is skipped only on
                            // the early return above, so the stop and continue calls stay paired
                            // on the success path.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Total-voltage calibration uses the same stop, enqueue and continue sequence as the
            // base-voltage item. Only the link method differs: CalibrationTotalVoltage.
            var PV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var sendPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            // Add order fixes item indexes within the group: base voltage is item 0 and total
            // voltage is item 1.
            voltp.Configs.Add(bv);
            voltp.Configs.Add(PV);
            systemSettingPacks.Add(voltp);

            // Current group. Its items are charge current at index 0, zero current at index 1 and
            // discharge current at index 2, and the two reset commands below reach their values
            // through exactly these indexes.
            var curp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            // Charge-current item offers both Calibration and Reset. Both commands end up sending
            // the same CalibrationChargingCurrent packet.
            var ncc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BMSInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Sends a charge-current calibration built from whatever values the
                            // BMS model holds when the task runs.
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),

                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Reset has no packet of its own. It clears a stored value and then replays
                    // the charge-current calibration.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Group 1, item 0 matches this charge-current item in the order built
                            // here. Its SetValue is set to 0 on the background task after polling
                            // stops, and the following calibration packet is built from the BMS,
                            // so reset works as calibration with a value of 0. Moving this item or
                            // the current group would clear a different value.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            // Zero-current item at index 1 of the current group. It has Calibration but no Reset,
            // so neither reset command touches this position.
            var zc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Zero-current calibration goes through its own link method,
                            // CurrentZeroCalibration, and uses the same pause and resume sequence
                            // as the other calibrations.
                            var sendPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            // Discharge-current item at index 2. Like the charge-current item, it pairs a
            // calibration with a reset that reuses the same packet.
            var ndc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BMSInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // Group 1, item 2 matches this discharge-current item, which sits
                            // after charge current (0) and zero current (1). The value is zeroed
                            // before the ordinary discharge calibration packet is built, mirroring
                            // the charge-current reset.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            curp.Configs.Add(ncc);
            curp.Configs.Add(zc);
            curp.Configs.Add(ndc);
            systemSettingPacks.Add(curp);

            // Battery-count group with a single item that can only be written; it has no read
            // command.
            var bnp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            var bnc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfBattery gets the full BMS object, from which the link
                            // builds the write packet.
                            var sendPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            bnp.Configs.Add(bnc);
            systemSettingPacks.Add(bnp);

            // Start-up current group: a value item that can be read and written at index 0, and a
            // checkbox item that can only be written at index 1.
            var cslp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),

            };

            // This item has both a Write and a Read command. The write sends
            // SetCurrentLimitParameters from the BMS, and the read asks for the same parameters by
            // address.
            var sucu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BMSInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var sendPack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The read request carries only the device address. Any reply is
                            // handled by code outside this method, not here.
                            var sendPack = link.ReadCurrentLimitParameters(bms.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            sucu.SetItemSource(1, 1, 350);

            // Checkbox item. Its Write sends an enable or disable control command instead of a
            // numeric value.
            var sucg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0, BMSInstance)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Group 3, item 1 matches this checkbox by position. A BValue of true
                            // sends ControlCategory.enable and false sends
                            // ControlCategory.disable, addressed with bms.Adr. The flag is read
                            // when the task runs, not when the command was invoked.
                            var sendPack = link.ControlCommand(bms.SystemCfgs[3].Configs[1].BValue ? ControlCategory.enable : ControlCategory.disable, bms.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            sucg.SetItemSource(5, 1, 100);

            cslp.Configs.Add(sucu);
            cslp.Configs.Add(sucg);
            systemSettingPacks.Add(cslp);

            // Intermittent-charge group with one item that can only be written. Unlike most items,
            // it does not set IsTextBox.
            var icp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            var icl = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BMSInstance)
            {
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetCapacityReleasePercentage builds its packet from the whole BMS
                            // object.
                            var sendPack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            icl.SetItemSource(75, 1, 96);

            icp.Configs.Add(icl);
            systemSettingPacks.Add(icp);

            // Capacity group: remaining, full and design capacity at items 0, 1 and 2. None of
            // these items carries a command; reading and writing happen only through the group's
            // own commands.
            var recp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            var rclp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BMSInstance)
            {
                IsTextBox = true
            };

            var fclp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BMSInstance)
            {
                IsTextBox = true
            };

            var dclp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BMSInstance)
            {
                IsTextBox = true
            };

            recp.Configs.Add(rclp);
            recp.Configs.Add(fclp);
            recp.Configs.Add(dclp);
            // HasRead and HasWrite switch on group-level commands. One Write or Read therefore
            // covers all three capacity items at once, instead of a command per item.
            recp.HasRead = true;
            recp.HasWrite = true;
            recp.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // A single SetPACKCapacityInfo packet is built from the BMS for the whole
                        // group.
                        var sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            recp.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The group read asks for the capacity information by address in one
                        // request.
                        var sendPack = link.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(recp);

            // Cycle-count group with one item that can only be written.
            var crcp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var crct = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // The range check runs on the invoking thread, before the connection check and
                    // before any task starts. Group 6, item 0 matches this cycle-count item. For
                    // example, a SetValue of 300 passes and continues, while 65535 fails the upper
                    // bound and the command silently does nothing.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // SetNumberOfCharges is reached only when both the range check and
                                // the connection check passed.
                                var sendPack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
                })
            };
            crct.SetItemSource(0, 1, 65535);
            crcp.Configs.Add(crct);
            systemSettingPacks.Add(crcp);

            // Product-info group with a single item that can only be written.
            var pinfop = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            // Flagged IsText in addition to IsTextBox, like the IP address, port and cloud key
            // items.
            var pinfoc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BMSInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Besides the BMS, this call receives the config object at group 7,
                            // item 0, which is this product-info item by position. The link is
                            // handed the item object itself, not just a number.
                            var sendPack = link.SetPACKProductInformation(bms, bms.SystemCfgs[7].Configs[0]);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            pinfop.Configs.Add(pinfoc);
            systemSettingPacks.Add(pinfop);

            // IP parameter group: a checkbox at item 0, the address at item 1 and the port at item
            // 2. Reading and writing are handled only at group level.
            var ipp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("IPPara")
            };

            // This checkbox has no command of its own; its state travels with the group's
            // SetIPParameter write.
            var ipc1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0, BMSInstance)
            {
                IsCheckBox = true
            };
            ipc1.SetItemSource(5, 1, 100);

            var ipc2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, BMSInstance)
            {
                IsTextBox = true,
                IsText = true
            };

            var ipc3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, BMSInstance)
            {
                IsTextBox = true,
                IsText = true
            };

            ipp.Configs.Add(ipc1);
            ipp.Configs.Add(ipc2);
            ipp.Configs.Add(ipc3);
            ipp.HasRead = true;
            ipp.HasWrite = true;
            ipp.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // One SetIPParameter packet is built from the BMS for the whole group.
                        var sendPack = link.SetIPParameter(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            ipp.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read asks for all IP parameters by address in a single request.
                        var sendPack = link.GetIPParameter(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(ipp);

            // Board send-interval group with three items. Their titles are the literal strings
            // "Sport_HZ", "Static_HZ" and "Idle_HZ", passed as given instead of being looked up
            // through ResourceManager.
            var sbdp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard")
            };

            var sintime = new SystemConfig("Sport_HZ", 0, BMSInstance)
            {
                IsTextBox = true
            };

            var istime = new SystemConfig("Static_HZ", 0, BMSInstance)
            {
                IsTextBox = true
            };

            var idtime = new SystemConfig("Idle_HZ", 0, BMSInstance)
            {
                IsTextBox = true
            };

            sbdp.Configs.Add(sintime);
            sbdp.Configs.Add(istime);
            sbdp.Configs.Add(idtime);
            sbdp.HasRead = true;
            sbdp.HasWrite = true;
            sbdp.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetSendIntervalOfBoard writes the group from the BMS in one packet.
                        var sendPack = link.SetSendIntervalOfBoard(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sbdp.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read requests the send intervals by address.
                        var sendPack = link.GetSendIntervalOfBoard(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(sbdp);

            // Satellite-count group. The same resource key, "SatelliteNumOfBoard", titles both the
            // group and its only item.
            var snp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard")
            };

            // The item can only be read: it has a Read command and no Write.
            var sndp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // GetSatelliteNumOfBoard needs only the address. Like the other reads,
                            // it queues the request and resumes polling without waiting for an
                            // answer.
                            var sendPack = link.GetSatelliteNumOfBoard(bms.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            snp.Configs.Add(sndp);
            systemSettingPacks.Add(snp);

            // Mileage group; the same resource key titles both the group and its item.
            var mlp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("Mileage")
            };

            // The mileage item carries both Read and Write at item level, unlike the capacity and
            // IP groups, which use group-level commands.
            var mlc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, BMSInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reads mileage by address.
                            var sendPack = link.GetMileage(bms.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Writes mileage from the BMS object.
                            var sendPack = link.SetMileage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            mlp.Configs.Add(mlc);
            systemSettingPacks.Add(mlp);

            // Cloud key and password group: key at item 0 and password at item 1. Reading and
            // writing are handled only at group level.
            var kpp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword")
            };

            var kpck = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0, BMSInstance)
            {
                IsTextBox = true,
                IsText = true
            };

            var kpcp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0, BMSInstance)
            {
                IsTextBox = true,
                IsText = true
            };

            kpp.Configs.Add(kpck);
            kpp.Configs.Add(kpcp);
            kpp.HasRead = true;
            kpp.HasWrite = true;
            kpp.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetCloudKey builds one write packet from the BMS for both items.
                        var sendPack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            kpp.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The GetCloudKey request is built once, and the same packet object is
                        // queued here and again after the pause below.
                        var sendPack = link.GetCloudKey(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);

                        // The background task sleeps 1500 ms between the two enqueues. Polling
                        // therefore stays paused for at least 1.5 s, and the thread running the
                        // task is held for that time.
                        Thread.Sleep(1500);
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling resumes only after the second copy is queued.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(kpp);

            // Small-current calibration group. It can only be read: HasRead is set, while HasWrite
            // and a Write command are not.
            var cignp = new SystemSettingPack(BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent")
            };

            // The charge and discharge current items have no commands of their own and are filled
            // only through the group read.
            var cigncP = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0, BMSInstance)
            {
                IsTextBox = true
            };

            var cigncN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0, BMSInstance)
            {
                IsTextBox = true
            };

            cignp.Configs.Add(cigncP);
            cignp.Configs.Add(cigncN);
            cignp.HasRead = true;
            cignp.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetCalibrateSmallCurrent requests both small-current values by address
                        // in one packet.
                        var sendPack = link.GetCalibrateSmallCurrent(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(cignp);


            // Each call returns a newly built collection with new groups, items and command
            // objects. Two calls give independent lists that share nothing except the resolved
            // services and BMSInstance.
            return systemSettingPacks;
        }
    }
}
