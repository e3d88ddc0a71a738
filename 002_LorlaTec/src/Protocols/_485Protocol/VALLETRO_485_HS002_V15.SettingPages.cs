/*
 * Builds the system-settings page for this RS-485 BMS protocol. It also passes the base parameter
 * page through one extra step. GenSystemSettingPack returns twelve groups of SystemConfig items,
 * and their buttons are RelayCommands run on demand. When the BMS is connected, each button that
 * talks to the device starts a task that calls StopPolling(true), enqueues one SendPack and then
 * calls ContinuePolling(true). Several write handlers read values back through
 * bms.SystemCfgs[group].Configs[item], so the order in which groups and items are added here fixes
 * which value each frame carries. Some frames come from CommunicationLink builders, and others are
 * framed here with GenCommand around a hand-packed big-endian payload.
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
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V15 : RS485Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答的第四个值过充延时（BmsCfgs[1] 的 3 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the parameter collection, and the result is handed to
            // WithOverChargeDelay before return. Callers of this override get only the collection
            // that method returns.
            return WithOverChargeDelay(base.GenSettingPack());
        }

        /// <summary>
        /// Each group added to systemCfgs gets the next index: 0 voltage, 1 current, 2 module
        /// count, 3 start-up current, 4 intermittent charge, 5 capacity, 6 cycle count, 7 product
        /// info, 8 temporary MOS, 9 record count, 10 high temperature, 11 heating. The hard-coded
        /// SystemCfgs[1], [6], [8] and [10] lookups below rely on exactly this order.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The insertion order into this collection is the index scheme the handlers use, so
            // new groups belong at the end unless every SystemCfgs index below is shifted to
            // match.
            ObservableCollection<SystemSettingPack> systemCfgs = new ObservableCollection<SystemSettingPack>();

            // 电压
            SystemSettingPack voltageSettingPack = new SystemSettingPack(BmsInstance);
            // Titles and item labels are looked up by resource key when the page is built, so they
            // reflect the language active at that moment.
            voltageSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Base-voltage item, Configs[0] of group 0. Its Calibration command sends a
            // reference-voltage calibration frame built from the current BMS state.
            SystemConfig v1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is clicked, not when the page is
                    // built, so the handler uses whatever BMS and task manager the container holds
                    // at click time.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is resolved by the selected protocol name, so the frame builder
                    // follows the protocol chosen in the configuration at click time.
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    // When the BMS is not connected the click does nothing and gives no feedback.
                    if (bms.IsConnect)
                    {
                        // The exchange runs as a separate task, so the wait inside
                        // StopPolling(true) does not hold up the command's caller.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the handler gives up before building a
                            // frame. ContinuePolling is then not called here either, so polling
                            // stays however StopPolling left it.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // CalibrationReferenceVoltage takes the whole BMS object and builds
                            // the frame from its current state.
                            SendPack sendPack = communicationLink.CalibrationReferenceVoltage(bms);
                            // The frame is queued while polling is paused, so it does not
                            // interleave with routine poll requests.
                            taskManager.Transfer_Enqueue(sendPack);

                            // Polling resumes as soon as the frame is enqueued. This does not wait
                            // for a reply.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Adding v1 first makes it Configs[0] of the voltage group.
            voltageSettingPack.Configs.Add(v1);

            // Total-voltage item, Configs[1] of group 0. It follows the same stop, enqueue, resume
            // sequence with a different frame builder.
            SystemConfig v2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // Only the frame builder differs from the base-voltage handler:
                            // CalibrationTotalVoltage.
                            SendPack sendPack = communicationLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            voltageSettingPack.Configs.Add(v2);

            // The voltage group becomes SystemCfgs[0].
            systemCfgs.Add(voltageSettingPack);

            // 电流
            SystemSettingPack currentSettingPack = new SystemSettingPack(BmsInstance);
            currentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // Charge-current item, Configs[0] of group 1. Its Reset handler writes to
            // SystemCfgs[1].Configs[0], which is this item only while it stays first in the
            // current group.
            SystemConfig c1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // Calibration sends whatever value the item holds at that moment
                            // through CalibrationChargingCurrent.
                            SendPack sendPack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // The zero is stored before the frame is built, so a builder that
                            // reads this item picks up 0. Moving this line after
                            // CalibrationChargingCurrent would send the old value instead.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack sendPack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(c1);

            // Zero-current item. It is added between charge and discharge current, which makes it
            // Configs[1] and pushes discharge current to Configs[2], the index its Reset relies
            // on.
            SystemConfig c3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // The zero-current frame comes from CurrentZeroCalibration. This item
                            // has no Reset.
                            SendPack sendPack = communicationLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(c3);

            // Discharge-current item, Configs[2] of group 1. It has the same Calibration and Reset
            // pair as charge current.
            SystemConfig c2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // Index 2 matches this item's position in the current group. The zero
                            // must be set before CalibrationDisChargingCurrent builds the frame.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(c2);
            // The current group becomes SystemCfgs[1], the group the two Reset handlers write
            // into.
            systemCfgs.Add(currentSettingPack);

            // BMS模组组数
            SystemSettingPack bmsBatteryNumSettingPack = new SystemSettingPack(BmsInstance);
            bmsBatteryNumSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            // Module-count item. It has a Write command only, which sends SetNumberOfBattery built
            // from the BMS state.
            SystemConfig bms_NUM_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack sendPack = communicationLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            bmsBatteryNumSettingPack.Configs.Add(bms_NUM_1);

            // The module-count group becomes SystemCfgs[2].
            systemCfgs.Add(bmsBatteryNumSettingPack);

            // 启动电流
            SystemSettingPack startUpCurrentSettingPack = new SystemSettingPack(BmsInstance);
            startUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            // Start-up current item. It is configured by property assignment after construction
            // rather than with an object initializer, and has both Write and Read.
            SystemConfig 启动电流1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            启动电流1.SetItemSource(1, 1, 230);
            启动电流1.CanWrite = true;
            启动电流1.IsTextBox = true;
            启动电流1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write builds its frame from the whole BMS through
                        // SetCurrentLimitParameters.
                        SendPack sendPack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            启动电流1.CanRead = true;
            启动电流1.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Read addresses only the selected pack, bms.SelectPack, rather than the
                        // whole BMS.
                        SendPack sendPack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(启动电流1);

            // This item uses a different constructor. It is keyed by a string instead of bound to
            // BmsInstance, and its label comes from GlobalMaster. The Write handler below finds it
            // again through the same key.
            SystemConfig 限电功能1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            限电功能1.SetItemSource(5, 1, 100);
            // A check box, so the handler reads its BValue rather than a numeric SetValue.
            限电功能1.IsCheckBox = true; // 复选框
            限电功能1.CanWrite = true;
            限电功能1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // Unlike most handlers, this one resolves no CommunicationLink. The frame comes
                // from this class's ControlCommand.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The checked state, looked up through the same key string, picks between
                        // the enable and disable limit-current control codes, and the frame
                        // targets the selected pack. Changing the key in only one of the two
                        // places would make this lookup miss the item.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? LorlaTec.Interface.ControlCategory.EnableLimitCurrent : LorlaTec.Interface.ControlCategory.DisableLimitCurrent, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            限电功能1.CanRead = true;
            // Read sends nothing and does not touch polling. When connected it only sets
            // DefaultStatus to true from a task.
            限电功能1.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(限电功能1);

            // The start-up current group, holding two items, becomes SystemCfgs[3].
            systemCfgs.Add(startUpCurrentSettingPack);


            //间歇充电设置
            SystemSettingPack Char = new SystemSettingPack(BmsInstance);
            Char.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            // Intermittent-charge limit, shown as a combo box. Its item source is set with the
            // arguments 75, 1 and 96.
            SystemConfig strSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            strSwitch.IsComboBox = true;
            strSwitch.SetItemSource(75, 1, 96);
            strSwitch.CanWrite = true;
            strSwitch.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // SetCapacityReleasePercentage builds the frame from the BMS state, which
                        // carries the value chosen in the combo box.
                        SendPack sendPack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            Char.Configs.Add(strSwitch);

            // The intermittent-charge group becomes SystemCfgs[4].
            systemCfgs.Add(Char);

            //电量信息
            SystemSettingPack Elec = new SystemSettingPack(BmsInstance);
            Elec.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            // The three capacity items have no commands of their own. The whole group is read and
            // written at once through the group-level Read and Write below.
            SystemConfig RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            Elec.Configs.Add(RemainingCapacity);

            SystemConfig FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            Elec.Configs.Add(FullyCapacity);

            SystemConfig DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            Elec.Configs.Add(DesignCapacity);

            // HasRead and HasWrite enable the group-level buttons, whose commands are assigned
            // next.
            Elec.HasRead = true;
            Elec.HasWrite = true;
            Elec.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // One frame carries the capacity information, built by SetPACKCapacityInfo
                        // from the BMS state.
                        SendPack sendPack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            Elec.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read request is addressed to the selected pack only.
                        SendPack sendPack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // The capacity group becomes SystemCfgs[5].
            systemCfgs.Add(Elec);

            //循环
            SystemSettingPack sa = new SystemSettingPack(BmsInstance);
            sa.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            // Cycle-count item, Configs[0] of group 6, which is the location the Write guard
            // reads.
            SystemConfig Circle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            Circle.SetItemSource(0, 1, 65535);
            Circle.IsTextBox = true;
            Circle.CanWrite = true;
            Circle.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 to 65534 pass. For example, 65535 or -1 is dropped silently
                // before the connection check, and nothing is sent.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfCharges builds the frame from the BMS state once the
                            // range check has passed.
                            SendPack sendPack = communicationLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            sa.Configs.Add(Circle);

            // The cycle group becomes SystemCfgs[6], matching the index checked in the guard
            // above.
            systemCfgs.Add(sa);

            //产品信息
            SystemSettingPack pro = new SystemSettingPack(BmsInstance);
            pro.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");


            // BMS product information is a string-valued item written with
            // SetBMSProductInformation.
            SystemConfig pro_BMS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true, // 字符串类型，及对应字符串类型的控件 string
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack sendPack = communicationLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pro.Configs.Add(pro_BMS);

            // Pack product information follows the same pattern, written with
            // SetPACKProductInformation.
            SystemConfig pro_PACE = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true, // 字符串类型，及对应字符串类型的控件 string
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack sendPack = communicationLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pro.Configs.Add(pro_PACE);

            // The product-info group becomes SystemCfgs[7], which places the temporary MOS group
            // at index 8.
            systemCfgs.Add(pro);

            //MOS临时设置
            SystemSettingPack Temporary = new SystemSettingPack(BmsInstance);
            Temporary.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_TemporarySetting");

            // The seven temporary-setting items are created first and given their control type
            // afterwards. Their position in the group, not their creation order, decides which
            // payload byte each one fills.
            SystemConfig TemporaryWitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("TemporarySwitch"), 0, BmsInstance);

            SystemConfig SOC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_SOC"), 0, BmsInstance);

            SystemConfig FDSOC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_SOC"), 0, BmsInstance);

            SystemConfig FDV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_Voltage"), 0, BmsInstance);

            SystemConfig V = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_Voltage"), 0, BmsInstance);

            SystemConfig HeatingTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("HeatingTime"), 0, BmsInstance);

            SystemConfig HeatingSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("HeatingSwitch"), 0, BmsInstance);

            #region 开关
            TemporaryWitch.IsCheckBox = true;
            TemporaryWitch.CheckBoxLowContent = "";
            TemporaryWitch.CheckBoxHightContent = "";

            HeatingSwitch.IsCheckBox = true;
            HeatingSwitch.CheckBoxLowContent = "";
            HeatingSwitch.CheckBoxHightContent = "";
            #endregion

            HeatingTime.IsTextBox = true;
            SOC.IsTextBox = true;
            FDSOC.IsTextBox = true;
            FDV.IsTextBox = true;
            V.IsTextBox = true;

            // Add order fixes the indices the Write payload uses: 0 switch, 1 charge SOC, 2
            // discharge SOC, 3 charge voltage, 4 discharge voltage, 5 heating time, 6 heating
            // switch.
            Temporary.Configs.Add(TemporaryWitch);
            Temporary.Configs.Add(SOC);
            Temporary.Configs.Add(FDSOC);
            Temporary.Configs.Add(FDV);
            Temporary.Configs.Add(V);
            Temporary.Configs.Add(HeatingTime);
            Temporary.Configs.Add(HeatingSwitch);

            Temporary.HasRead = true;
            // The group Read sends command 0xF2 with an empty payload. Any values it brings back
            // arrive through the normal reply handling, not here.
            Temporary.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = new SendPack();
                        const byte command = 0xF2;
                        // GenCommand wraps the payload with the device address and command code
                        // into the full frame.
                        byte[] cmd = GenCommand(new byte[0], bms.Adr, command);
                        sendPack.Command = cmd;
                        // Both the framed bytes and the bare command code are stored on the
                        // SendPack.
                        sendPack.Cmd = command;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            Temporary.HasWrite = true;
            Temporary.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = new SendPack();
                        const byte command = 0xF0;
                        // The 10-byte payload is laid out as: SOC byte, SOC byte, two 16-bit
                        // voltages, switch byte, 16-bit heating time, switch byte. All 16-bit
                        // fields are big-endian, high byte first.
                        byte[] plints = new byte[10];
                        // The SOC value is truncated to an int and then to a byte. In C#'s default
                        // unchecked context only the low 8 bits survive, so 300 would be sent as
                        // 44.
                        plints[0] = (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue;
                        plints[1] = (byte)(int)bms.SystemCfgs[8].Configs[2].SetValue;
                        // The voltage is truncated to an int and divided by 10 with integer
                        // division before splitting. For example, 54005 gives 5400 = 0x1518, sent
                        // as 0x15 then 0x18.
                        plints[2] = (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue / 10 >> 8);
                        plints[3] = (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue / 10); ;
                        plints[4] = (byte)((int)bms.SystemCfgs[8].Configs[4].SetValue / 10 >> 8);
                        plints[5] = (byte)((int)bms.SystemCfgs[8].Configs[4].SetValue / 10); ;
                        // Check-box states are sent as 1 for checked and 0 otherwise.
                        plints[6] = (byte)(bms.SystemCfgs[8].Configs[0].BValue == true ? 1 : 0);
                        // Heating time is sent unscaled as 16 bits. For example, 300 = 0x012C,
                        // sent as 0x01 then 0x2C.
                        plints[7] = (byte)(((int)(bms.SystemCfgs[8].Configs[5].SetValue) >> 8));
                        plints[8] = (byte)((int)(bms.SystemCfgs[8].Configs[5].SetValue));
                        plints[9] = (byte)((bms.SystemCfgs[8].Configs[6].BValue) == true ? 1 : 0);
                        // Write uses command 0xF0, while Read uses 0xF2.
                        byte[] cmd = GenCommand(plints, bms.Adr, command);
                        sendPack.Command = cmd;
                        sendPack.Cmd = command;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // The temporary group becomes SystemCfgs[8], the index the payload above reads from.
            systemCfgs.Add(Temporary);

            //记录次数
            SystemSettingPack record = new SystemSettingPack(BmsInstance);
            record.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum");

            // Record-count item. It is display only, filled through the group Read.
            SystemConfig recordNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum"), 0, BmsInstance)
            {
                IsTextBox = true
            };

            record.Configs.Add(recordNum);

            record.HasRead = true;
            record.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = new SendPack();
                        // The record count is requested with command 0xF3 and an empty payload.
                        const byte command = 0xF3;
                        byte[] cmd = GenCommand(new byte[0], bms.Adr, command);
                        sendPack.Command = cmd;
                        sendPack.Cmd = command;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // The record group becomes SystemCfgs[9].
            systemCfgs.Add(record);

            //高温警告及保护设置
            SystemSettingPack HightTemperature = new SystemSettingPack(BmsInstance);
            HightTemperature.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_HighTemperature");
            // Enable switch, Configs[0] of group 10, sent as the first payload byte of the 0xF4
            // write.
            SystemConfig HTenb = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IsEnable"), 0, BmsInstance);
            HTenb.IsCheckBox = true;
            HTenb.CheckBoxLowContent = "";
            HTenb.CheckBoxHightContent = "";
            SystemConfig TemperatureWarning = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighTemperatureWarning"), 0, BmsInstance);
            TemperatureWarning.IsTextBox = true;

            SystemConfig TemperatureProtection = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighTemperatureProtect"), 0, BmsInstance);
            TemperatureProtection.IsTextBox = true;

            // Order here fixes the indices the write uses: 0 enable, 1 warning threshold, 2
            // protection threshold.
            HightTemperature.Configs.Add(HTenb);
            HightTemperature.Configs.Add(TemperatureWarning);
            HightTemperature.Configs.Add(TemperatureProtection);
            HightTemperature.HasRead = true;
            HightTemperature.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = new SendPack();
                        // The high-temperature settings are read with command 0xF5 and an empty
                        // payload.
                        const byte command = 0xF5;
                        byte[] cmd = GenCommand(new byte[0], bms.Adr, command);
                        sendPack.Command = cmd;
                        sendPack.Cmd = command;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            HightTemperature.HasWrite = true;
            HightTemperature.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //点击按钮从配置参数全局变量读取
                        SendPack sendPack = new SendPack();
                        // The write uses command 0xF4 with a 5-byte payload: enable byte, then two
                        // big-endian 16-bit thresholds.
                        const byte command = 0xF4;
                        byte[] plint = new byte[5];
                        plint[0] = (byte)((bms.SystemCfgs[10].Configs[0].BValue) == true ? 1 : 0);

                        // Each threshold has 273.0 added, is multiplied by 10 and truncated. For
                        // example, 55 gives 3280 = 0x0CD0, sent as 0x0C then 0xD0, and 55.56 gives
                        // 3285.
                        plint[1] = (byte)(((int)((bms.SystemCfgs[10].Configs[1].SetValue + 273.0) * 10.0)) >> 8);
                        plint[2] = (byte)((int)((bms.SystemCfgs[10].Configs[1].SetValue + 273.0) * 10.0));
                        plint[3] = (byte)(((int)((bms.SystemCfgs[10].Configs[2].SetValue + 273.0) * 10.0)) >> 8);
                        plint[4] = (byte)((int)((bms.SystemCfgs[10].Configs[2].SetValue + 273.0) * 10.0));
                        byte[] cmd = GenCommand(plint, bms.Adr, command);
                        sendPack.Command = cmd;
                        sendPack.Cmd = command;
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The high-temperature group becomes SystemCfgs[10], the index the 0xF4 payload reads
            // from.
            systemCfgs.Add(HightTemperature);

            //加热
            SystemSettingPack heating = new SystemSettingPack(BmsInstance);
            heating.Title = ResourceManager.Current.GetStringResourceByKey("MO_Heating");
            // Open and close labels come from GlobalMaster, looked up with a second key argument,
            // and the enable label uses GlobalMaster too.
            SystemConfig open = new SystemConfig(GlobalMaster.GetStringResourceByKey("Open", "TemperatureHeader"), 0, BmsInstance);
            open.IsTextBox = true;
            SystemConfig close = new SystemConfig(GlobalMaster.GetStringResourceByKey("Close", "TemperatureHeader"), 0, BmsInstance);
            close.IsTextBox = true;
            SystemConfig enable = new SystemConfig(GlobalMaster.GetStringResourceByKey("IsEnable"), 0, BmsInstance);
            enable.IsCheckBox = true;
            enable.CheckBoxLowContent = "";
            enable.CheckBoxHightContent = "";
            // The items are added as enable, open, close, so the enable switch is Configs[0] of
            // this group even though it is created last.
            heating.Configs.Add(enable);
            heating.Configs.Add(open);
            heating.Configs.Add(close);
            heating.HasRead = true;
            // The heating handlers use the instance's BmsInstance directly instead of resolving a
            // BMS from the container.
            heating.Read = new RelayCommand(() =>
            {
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The request frame comes from GetHeating with just the device address.
                        SendPack sendPack = GetHeating(BmsInstance.Adr);
                        // ShowSuccess is raised for about one second on its own task. This runs
                        // alongside the enqueue and does not depend on any reply.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }

            });
            heating.HasWrite = true;
            heating.Write = new RelayCommand(() =>
            {
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // SetHeating builds the write frame from BmsInstance. Unlike the temporary
                        // and high-temperature writes, it does not pack a payload here.
                        SendPack sendPack = SetHeating(BmsInstance);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The heating group becomes SystemCfgs[11], the last group.
            systemCfgs.Add(heating);
            return systemCfgs;
        }


    }
}
