/*
 * Builds the settings pages for a battery management device driven over a serial (RS232) protocol.
 * The parameter page comes from the base protocol with an extra charge-overcurrent entry. The
 * system page is a collection of groups covering calibration, address, start-up current,
 * intermittent charge, capacity, cycle count, production info and several hidden wireless-module
 * groups. Most button commands resolve their services when clicked, check the connection, then on
 * a background task pause polling, enqueue a frame and resume polling. Other code reaches these
 * groups and items through SystemCfgs by position, and those indexes line up with the order in
 * which groups and items are added here.
 */
using Autofac;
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
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base pages are built first so the helper has the charge-overcurrent group to
            // extend. Callers receive whatever collection WithChargeCurrentProtect2 returns.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// Each call builds a new collection with new commands. The order of systems.Add calls sets
        /// each group's position (0 voltage, 1 current, 2 address, 3 start-up current, 4
        /// intermittent charge, 5 capacity, 6 cycles, 7 production, 8 to 12 hidden module groups).
        /// The hard-coded SystemCfgs indexes in the commands below match these positions, so
        /// inserting or reordering groups or items shifts what those indexes reach.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts empty and is filled strictly in the order below, so a group's position equals
            // the number of groups added before it.
            ObservableCollection<SystemSettingPack> systems = new ObservableCollection<SystemSettingPack>();

            #region 电压
            // Group 0 has two calibration-only text boxes: base voltage, then total voltage.
            var system1 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // Base voltage item: no read or write button, only a calibration command that asks the
            // link for a reference-voltage calibration frame.
            var item1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is pressed, not when the page is
                    // built, so the command always uses the current container instances.
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is a named registration keyed by
                    // ConfigManager.SelectedProtocolName, so the frame builder follows whichever
                    // protocol is selected at click time.
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    // The connection is checked on the calling thread. When disconnected, the
                    // click does nothing and shows no message.
                    if (bms.IsConnect)
                    {
                        // Stopping polling and enqueueing run on a thread-pool task, so a slow
                        // StopPolling does not block the UI thread.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the command gives up without
                            // enqueueing anything and without calling ContinuePolling.
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // The link builds the calibration frame from the whole bms object
                            // instead of taking a value passed in here.
                            var sendpack = link.CalibrationReferenceVoltage(bms);

                            // The frame is queued while polling is paused, then polling resumes.
                            // Most device commands in this method follow this stop, enqueue,
                            // resume order.
                            taskManager.Transfer_Enqueue(sendpack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system1.Configs.Add(item1);
            // Total voltage uses the same pattern as base voltage; only the link method that
            // builds the frame differs.
            var item2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var sendpack = link.CalibrationTotalVoltage(bms);

                            taskManager.Transfer_Enqueue(sendpack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system1.Configs.Add(item2);
            systems.Add(system1);
            #endregion
            #region 电流
            // Group 1 holds charge current (item 0), zero current (item 1) and discharge current
            // (item 2). The two Reset commands below address items 0 and 2 by these positions.
            var system2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),

            };

            // Charge current has both a calibration and a reset command. Both end in the same link
            // call.
            var item3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.CalibrationChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // Configs[0] of SystemCfgs[1] lines up with this charge current item.
                            // Setting it to 0 before calling CalibrationChargingCurrent makes a
                            // reset a charging calibration with value 0. The assignment happens
                            // inside the task after polling stops, so it is skipped when
                            // StopPolling fails.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var send = link.CalibrationChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system2.Configs.Add(item3);
            // Zero current has calibration only, built by CurrentZeroCalibration.
            var item4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.CurrentZeroCalibration(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system2.Configs.Add(item4);
            // Discharge current mirrors charge current, with its own calibration and reset and a
            // different link method.
            var item5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.CalibrationDisChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // Configs[2] lines up with the discharge item, the third item added to
                            // the current group. Zeroing it and then calibrating turns the reset
                            // into a discharge calibration with value 0.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var send = link.CalibrationDisChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system2.Configs.Add(item5);
            systems.Add(system2);
            #endregion
            #region 地址
            // Group 2 holds one writable text box whose value the link turns into a frame through
            // SetNumberOfBattery.
            var system3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var item6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // The link reads the value from bms itself, so the text box must
                            // already hold the new value when Write is pressed.
                            var send = link.SetNumberOfBattery(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system3.Configs.Add(item6);
            systems.Add(system3);
            #endregion
            #region 启动电流
            // Group 3 has two items: the start-up current text box (item 0) and a gear checkbox
            // (item 1).
            var system4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            var item7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // Writing and reading use the same current-limit parameter family on
                            // the link: the write takes the whole bms, the read only the selected
                            // pack.
                            var send = link.SetCurrentLimitParameters(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // Read only queues the request. Any reply is handled outside this
                            // method, by whatever processes incoming frames.
                            var send = link.ReadCurrentLimitParameters(bms.SelectPack);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            // The item source is attached after the commands are set. The write command itself
            // does not re-check the value against these numbers.
            item7.SetItemSource(1, 1, 350);
            system4.Configs.Add(item7);
            // This item uses a different constructor: a key string and GlobalMaster text, with no
            // BmsInstance. The key is how the Write command finds this same item again.
            var item8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Unlike the other commands, no ConfigManager or link is resolved, because the
                    // frame comes from this class's own ControlCommand.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // A ticked checkbox (BValue true) sends CloseCharge, otherwise
                            // CloseDischarge. The choice is read inside the task, so it reflects
                            // the checkbox state when the task runs.
                            var sendpack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CloseCharge : ControlCategory.CloseDischarge, bms.SelectPack);

                            taskManager.Transfer_Enqueue(sendpack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends no frame. When connected, it only sets DefaultStatus to true on a
                    // background task, and polling is left untouched.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            item8.SetItemSource(5, 1, 100);
            system4.Configs.Add(item8);
            systems.Add(system4);
            #endregion
            #region 间歇性充电
            // Group 4 holds one combo box whose selected value goes out through
            // SetCapacityReleasePercentage.
            var system5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // There is no Read command, so the combo box shows only what the user picks or what
            // other code sets.
            var item9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.SetCapacityReleasePercentage(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
            };
            // The combo box's source is set to 75, 1, 96 after the item is built.
            item9.SetItemSource(75, 1, 96);
            system5.Configs.Add(item9);
            systems.Add(system5);
            #endregion

            #region 电量
            // Group 5 (the variable is system7) holds three capacity text boxes. Read and write
            // are attached to the group, not to each item, so one press covers all three values.
            var system7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // Remaining, full and design capacity are items 0, 1 and 2 of this group and have no
            // commands of their own.
            var item12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            system7.Configs.Add(item12);
            var item13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            system7.Configs.Add(item13);
            var item14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            system7.Configs.Add(item14);
            // The flags are set alongside the group-level Read and Write commands assigned just
            // below.
            system7.HasRead = true;
            system7.HasWrite = true;
            system7.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // A single frame built from bms carries the capacity values. The three
                        // items are not sent one by one.
                        var send = link.SetPACKCapacityInfo(bms);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            system7.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The read request needs only the selected pack, not the whole bms.
                        var send = link.GetPACKCapacityInfo(bms.SelectPack);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(system7);
            #endregion
            #region 循环
            // Group 6 holds the cycle count, the only item here whose write is range-checked
            // before anything is queued.
            var system8 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var item15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // SystemCfgs[6].Configs[0] lines up with item15. Only values 0 to 65534 pass:
                    // for example 65534 is sent, while 65535 or -1 is dropped silently with no
                    // notice. The check happens on the UI thread before the connection test.
                    if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue < 65535 && BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue >= 0)
                    {

                        var bms = BootStrapper.Resolve<BMS>();
                        var configs = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling())
                                {
                                    return;
                                }
                                // Inside the task the link rebuilds the frame from bms, so it uses
                                // the value current at that moment, not the one checked above.
                                var send = link.SetNumberOfCharges(bms);

                                taskManager.Transfer_Enqueue(send);
                                taskManager.ContinuePolling();
                            });
                        }

                    }
                })
            };
            // The item source here spans 0 to 65535, while the write accepts only up to 65534.
            item15.SetItemSource(0, 1, 65535);
            system8.Configs.Add(item15);
            systems.Add(system8);
            #endregion
            #region 生产信息
            // Group 7 holds two free-text items, BMS and pack production info, each written by its
            // own link method.
            var system10 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText marks the value as a string; the link reads it from bms when building the
            // frame.
            var item21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.SetBMSProductInformation(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system10.Configs.Add(item21);
            var item22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            var send = link.SetPACKProductInformation(bms);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            system10.Configs.Add(item22);
            systems.Add(system10);
            #endregion
            #region B35模块信息
            var config_ = BootStrapper.Resolve<ConfigManager>();
            // Group 8 is hidden and has seven text items in fixed positions: status 0, MAC 1,
            // firmware 2, license 3, rssi 4, ssid 5, password 6. The Write command reads positions
            // 1 to 6 by index.
            var system_033 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")

            };
            // Position 0 is shown but is not among the values the Write command stores.
            var item801 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item801);
            var item802 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item802);
            var item803 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item803);
            // The last four labels are literal strings, not resource keys, so they are not
            // translated.
            var item804 = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item804);
            var item805 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item805);
            var item806 = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item806);
            var item807 = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            system_033.Configs.Add(item807);
            system_033.HasRead = true;
            system_033.HasWrite = true;
            // One GetSpecialPara request for the selected pack fills the group. The reply is
            // processed elsewhere.
            system_033.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        var send = link.GetSpecialPara(bms.SelectPack);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Write does not talk to the device. It logs the shown module values to a local SQLite
            // table, runs directly on the calling thread without a task, and does not check
            // IsConnect, so it also works when disconnected.
            system_033.Write = new RelayCommand(() =>
            {
                StringBuilder sb = new StringBuilder();
                // IF NOT EXISTS lets every press run this statement safely. The table is created
                // on the first write and reused afterwards.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");
                // The table is created first so the INSERT below always has a target.
                SQLiteHelper.ExecuteNonQuery(sb.ToString());

                StringBuilder sb2 = new StringBuilder();
                // The column list and value order must match: MAC, firmware, license, rssi, ssid,
                // password come from Configs[1] to Configs[6] of group 8, after the timestamp.
                sb2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local time formatted as text in year-month-day
                // hour:minute:second order and quoted as a string literal.
                sb2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Each value is passed through EscapeSql and wrapped in single quotes. Every value
                // except the last is followed by a comma, so the statement stays valid SQL.
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sb2.AppendLine(");");
                // A positive affected-row count shows a success notice, and anything else shows an
                // error notice. Both notices use 3 as the display argument.
                if (SQLiteHelper.ExecuteNonQuery(sb2.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            // The group's Connect button is reused with the caption Reset.
            system_033.HasConnect = true;
            system_033.ConnectTitle = "Reset";
            system_033.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The Reset caption sends the B35_Wifi_Disable control category through
                        // the link for the selected pack.
                        var send = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(system_033);
            #endregion
            #region B35模块序列号
            // Group 9 is hidden and holds one serial-number text item that is read and written as
            // a whole group.
            var systems_04 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            var item81 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systems_04.Configs.Add(item81);
            systems_04.HasRead = true;
            systems_04.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The read asks the link for the cloud key of the selected pack. The reply
                        // fills the item elsewhere.
                        var send = link.GetCloudKey(bms.SelectPack);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems_04.HasWrite = true;
            systems_04.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Length is checked before polling stops, so rejected input leaves polling
                        // running. A 14-character value is refused with a notice, while 13 or
                        // fewer go on. The notice is marshalled to the UI thread because this runs
                        // on a task.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The link builds the write frame from bms, picking up the value just
                        // checked.
                        var send = link.SetCloudKey(bms);

                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(systems_04);
            #endregion
            #region 蓝牙名称

            // Group 10 is hidden: item 0 is the Bluetooth name and item 1 is an rssi text box.
            // Read sends the name typed in item 0.
            var systems_06 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };
            var item91 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText =true,
                IsTextBox = true
            };
            systems_06.Configs.Add(item91);
            var item92 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systems_06.Configs.Add(item92);
            systems_06.HasRead = true;
            systems_06.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty name shows an error on the UI thread and returns before polling
                        // is touched, so nothing is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // From here on, the frame is built in this class instead of by the link.
                        taskManager.StopPolling();
                        SendPack sendpack = new SendPack();
                        // The command byte is kept in a variable because it is written both into
                        // the frame and into SendPack.Cmd.
                        var cmd = (byte)0x67;
                        var data = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a length byte followed by the name bytes. For example,
                        // "ABC" gives 4 bytes: 3, 0x41, 0x42, 0x43. In an unchecked context, a
                        // name longer than 255 characters keeps only the low 8 bits of its length,
                        // so 300 becomes 44.
                        var datas = new byte[data.Length + 1];
                        datas[0] = (byte)data.Length;
                        // ASCII encoding replaces characters outside ASCII with '?', so the module
                        // receives '?' for them.
                        var s = Encoding.ASCII.GetBytes(data);
                        Array.Copy(s, 0, datas, 1, s.Length);
                        // Two layers of framing: GenB35CMD wraps the payload with the 0x0F04 code,
                        // then GenCommand wraps that with the device address and command byte
                        // 0x67.
                        var xx = GenB35CMD(datas, 0x0F04);
                        var send = GenCommand(xx, bms.Adr, cmd);
                        // Both the full frame and its command byte are set on the SendPack.
                        sendpack.Command = send;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // The background thread keeps polling paused for three seconds after
                        // enqueueing, then resumes it.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(systems_06);
            #endregion
            #region SSID

            // Group 11 is hidden and works like the Bluetooth name group: item 0 holds the SSID
            // sent in the request and item 1 is an rssi text box.
            var systems_07 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };
            var item101 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText=true,
                IsTextBox = true
            };
            systems_07.Configs.Add(item101);
            var item102 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systems_07.Configs.Add(item102);
            systems_07.HasRead = true;
            systems_07.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID is refused on the UI thread before polling stops.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        taskManager.StopPolling();
                        SendPack sendpack = new SendPack();
                        var cmd = (byte)0x67;
                        var data = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the ASCII SSID bytes, the
                        // same layout as the Bluetooth name payload.
                        var datas = new byte[data.Length + 1];
                        datas[0] = (byte)data.Length;
                        var s = Encoding.ASCII.GetBytes(data);
                        Array.Copy(s, 0, datas, 1, s.Length);
                        // The same framing as the Bluetooth read, but with the 0x0F05 code.
                        var xx = GenB35CMD(datas, 0x0F05);
                        var send = GenCommand(xx, bms.Adr, cmd);
                        sendpack.Command = send;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // Polling stays paused for three seconds after the request, as in the
                        // Bluetooth read.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(systems_07);
            #endregion
            #region 通知模块密码及SSID

            // Group 12 is hidden, titled with a literal string, and has ssid at position 0 and
            // password at position 1. It offers only a Connect command.
            var systems_08 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network"
            };
            var item111 = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systems_08.Configs.Add(item111);
            var item112 = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systems_08.Configs.Add(item112);
            systems_08.HasConnect = true;
            systems_08.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty and the SSID is checked first, so when
                        // both are blank only the ssid message appears.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        taskManager.StopPolling();
                        
                        SendPack sendpack = new SendPack();
                        var cmd = (byte)0x67;
                        var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload holds two length-prefixed fields back to back. For example,
                        // ssid "ab" and password "xyz" give 7 bytes: 2, 'a', 'b', 3, 'x', 'y',
                        // 'z'.
                        var datas = new byte[ssid.Length + password.Length + 2];
                        datas[0] = (byte)ssid.Length;
                        var s = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(s, 0, datas, 1, s.Length);
                        // The password length sits right after the SSID bytes, at index
                        // ssid.Length + 1 (3 in the example), and the password bytes start at
                        // ssid.Length + 2.
                        datas[ssid.Length + 1] = (byte)password.Length;
                        var p = Encoding.ASCII.GetBytes(password);
                        Array.Copy(p, 0, datas, ssid.Length + 2, p.Length);
                        // The same two-layer framing as the other module requests, using the
                        // 0x0F03 code and command byte 0x67.
                        var xx = GenB35CMD(datas, 0x0F03);
                        var send = GenCommand(xx, bms.Adr, cmd);
                        sendpack.Command = send;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // Polling stays paused for three seconds after the credentials are queued,
                        // then resumes.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systems.Add(systems_08);
            #endregion
            // The collection is returned in the order built, which fixes the group positions the
            // index-based commands rely on.
            return systems;
        }

        /// <summary>
        /// Turns a value into text that can sit inside a single-quoted SQLite literal: each '
        /// becomes '', so "it's" is written as 'it''s'. Null becomes an empty string, which gives
        /// '' and satisfies the NOT NULL columns.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
