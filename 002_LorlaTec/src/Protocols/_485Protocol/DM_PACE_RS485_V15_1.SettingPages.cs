/*
 * Builds the list of setting groups shown for this RS485 protocol, each a SystemSettingPack
 * holding SystemConfig entries with display flags and RelayCommands. Almost every command follows
 * one path: resolve the BMS, ConfigManager, TaskManager and the CommunicationLink for the selected
 * protocol name, return at once if the BMS is not connected, then in a started task stop polling,
 * build a SendPack through the link, enqueue it and continue polling. Some handlers reach back
 * into bMS.SystemCfgs by position, so the order in which groups and entries are added here is
 * load-bearing.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using Task = System.Threading.Tasks.Task;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class DM_PACE_RS485_V15_1 : RS485Protocal
    {


        /// <summary>
        /// Returns a new collection on each call; building it sends nothing, because every command
        /// only captures lambdas that run when invoked. Fourteen groups are added, at positions 0
        /// to 13 in this order: voltage, current, battery count, start-up current, intermittent
        /// charge, capacity, cycles, product info, IP, send interval, satellites, mileage, cloud
        /// key, small current. The variable suffixes (SystemSettingPack7, SystemSettingPack9 and so
        /// on) do not equal these positions.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The add order into this collection fixes each group's index. The Reset, cycle and
            // product-info handlers hard-code indexes such as [1], [6] and [7] that match this
            // order.
            ObservableCollection<SystemSettingPack> systemSettings = new ObservableCollection<SystemSettingPack>();
            //电压
            SystemSettingPack SystemSettingPack0 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")

            };
            // Entry titled by SysConfig_BaseVoltage. It is a text box with a calibration command
            // only and has no write or read, so pressing it sends whatever
            // CalibrationReferenceVoltage builds from the BMS.
            SystemConfig systemConfig00 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the list is
                    // built, so the handler always works on whatever instances the container holds
                    // at click time.
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by config.SelectedProtocolName at click time. The pack
                    // is therefore built by whichever protocol is selected then, which need not be
                    // this instance.
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // The connection check runs on the invoking thread before any task starts.
                    // When the BMS is disconnected the command returns and nothing is queued, with
                    // no message to the user.
                    if (bMS.IsConnect)
                    {
                        // Work moves into a task from Task.Factory.StartNew, so the command
                        // handler returns without waiting for polling to stop or for the pack to
                        // be built.
                        Task.Factory.StartNew(() =>
                        {
                            // Everything after this depends on StopPolling(true) returning true.
                            // On false, no pack is built, nothing is enqueued and ContinuePolling
                            // is not called by this handler.
                            if (taskManager.StopPolling(true))
                            {
                                // The pack is built only after polling has been stopped, so
                                // reading BMS state for it does not overlap the poll cycle managed
                                // by taskManager.
                                SendPack sendPack = link.CalibrationReferenceVoltage(bMS);
                                // Transfer_Enqueue only hands the pack to taskManager's transfer
                                // queue. This handler neither waits for nor checks a reply.
                                taskManager.Transfer_Enqueue(sendPack);
                                // ContinuePolling(true) comes after the enqueue, so the queued
                                // pack is ahead of any polling that resumes. If these two lines
                                // were swapped, polling could restart before the calibration pack
                                // was queued.
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            SystemSettingPack0.Configs.Add(systemConfig00);

            // Entry titled by SysConfig_TotalVoltage, index [0][1]. Same stop, build, enqueue,
            // continue sequence as the base-voltage entry, with the pack built by
            // CalibrationTotalVoltage.
            SystemConfig systemConfig01 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.CalibrationTotalVoltage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }

                })
            };
            SystemSettingPack0.Configs.Add(systemConfig01);

            systemSettings.Add(SystemSettingPack0);


            //电流
            SystemSettingPack SystemSettingPack1 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")

            };
            // Entry at index [1][0] (current group, first entry). It has both a Calibration and a
            // Reset command, and both build through CalibrationChargingCurrent. They differ only
            // in that Reset first forces this entry's SetValue to 0.
            SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.CalibrationChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Indexes [1][0] match this method's layout: group 1 is the
                                // current group and entry 0 is this charge-current entry. The
                                // value is zeroed before CalibrationChargingCurrent(bMS) runs, so
                                // any value that call takes from this entry is 0. Moving this
                                // entry or its group breaks the match.
                                bMS.SystemCfgs[1].Configs[0].SetValue = 0;
                                SendPack sendPack = link.CalibrationChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            SystemSettingPack1.Configs.Add(systemConfig10);

            // Entry at index [1][1], between charge and discharge current. It has calibration
            // only, with the pack built by CurrentZeroCalibration. Its position is why the
            // discharge Reset below uses Configs[2].
            SystemConfig systemConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.CurrentZeroCalibration(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }

                })
            };

            SystemSettingPack1.Configs.Add(systemConfig11);

            // Entry at index [1][2]. Like the charge-current entry, it has Calibration and Reset,
            // and both build through CalibrationDisChargingCurrent.
            SystemConfig systemConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        // System.Threading.Tasks.Task is the same type the Task alias at the top
                        // names, so this behaves like the other StartNew calls.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.CalibrationDisChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {

                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Configs[2] is this discharge entry because the zero-current
                                // entry sits at index 1. As with charge current, SetValue is set
                                // to 0 before the pack is built and only after polling has
                                // stopped.
                                bMS.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack sendPack = link.CalibrationDisChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            SystemSettingPack1.Configs.Add(systemConfig12);
            systemSettings.Add(SystemSettingPack1);




            //电池组数
            SystemSettingPack SystemSettingPack2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // Battery-count entry, the only entry of group 2. It has a Write command only, with
            // the pack built by SetNumberOfBattery from the whole BMS object.
            SystemConfig systemConfig20 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance)
            {
                IsTextBox=true,
                CanWrite = true,
                Write=new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.SetNumberOfBattery(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }
                )}
               
                ;
            SystemSettingPack2.Configs.Add(systemConfig20);
            systemSettings.Add(SystemSettingPack2);


            //启均流检测电流设定
            SystemSettingPack SystemSettingPack3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // Start-up current entry, index [3][0]. Write builds through
            // SetCurrentLimitParameters(bMS), while Read builds through
            // ReadCurrentLimitParameters. Any data coming back is handled outside this method,
            // since Read only enqueues the request.
            SystemConfig systemConfig30 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox=true,
                Write = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.SetCurrentLimitParameters(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {

                                // Read builders get only bMS.Adr, while write builders get the
                                // whole BMS. This pattern repeats for every read in this method.
                                SendPack sendPack = link.ReadCurrentLimitParameters(bMS.Adr);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })


            };
            systemConfig30.SetItemSource(1, 1, 350);
            SystemSettingPack3.Configs.Add(systemConfig30);

            //启均流检测电流档位
            SystemConfig systemConfig31 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // This Write differs from the others. It resolves no ConfigManager or
                    // CommunicationLink and builds its pack with this class's own ControlCommand,
                    // so it always uses this protocol instance regardless of the selected protocol
                    // name.
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The key "0x99_0809" here must equal the key given to this
                                // entry's constructor, or the lookup reads a different config.
                                // BValue is read inside the task at send time: true sends
                                // ControlCategory.上大, false sends ControlCategory.上小, always
                                // addressed to bMS.Adr.
                                SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.上大 : ControlCategory.上小, bMS.Adr);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // This Read sends nothing and does not stop polling. When connected, it only
                    // sets DefaultStatus to true from a started task, so any effect depends on
                    // code that watches DefaultStatus.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })

            };
            systemConfig31.SetItemSource(5, 1, 100);
            SystemSettingPack3.Configs.Add(systemConfig31);
            systemSettings.Add(SystemSettingPack3);




            //间歇充电设定
            SystemSettingPack SystemSettingPack4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // Intermittent-charge entry shown as a combo box, index [4][0]. It has Write only,
            // with the pack built by SetCapacityReleasePercentage from the BMS, and there is no
            // read command.
            SystemConfig systemConfig40 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack sendPack = link.SetCapacityReleasePercentage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })


            };
            systemConfig40.SetItemSource(75, 1, 96);
            SystemSettingPack4.Configs.Add(systemConfig40);
            systemSettings.Add(SystemSettingPack4);






            //电池电量
            SystemSettingPack SystemSettingPack5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // The three capacity entries (remaining, full, design) have no commands of their own.
            // Reading and writing happen at group level through the group's Read and Write set
            // below.
            SystemConfig systemConfigA0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true

            };
            SystemConfig systemConfigA1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true

            };
            SystemConfig systemConfigA2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance)
            {
                IsTextBox = true

            };

            SystemSettingPack5.Configs.Add(systemConfigA0);
            SystemSettingPack5.Configs.Add(systemConfigA1);
            SystemSettingPack5.Configs.Add(systemConfigA2);
            // HasRead and HasWrite are set together with the group-level Read and Write commands.
            // A group that sets a flag without assigning its command, or the reverse, would leave
            // its button without a working action.
            SystemSettingPack5.HasRead = true;
            SystemSettingPack5.HasWrite = true;
            // One write sends all three capacity values at once: SetPACKCapacityInfo receives the
            // whole BMS rather than a single entry.
            SystemSettingPack5.Write = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetPACKCapacityInfo(bMS);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // The group-level read enqueues GetPACKCapacityInfo for the BMS address. It follows
            // the same stop and continue polling bracket as the writes.
            SystemSettingPack5.Read = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.GetPACKCapacityInfo(bMS.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettings.Add(SystemSettingPack5);

            //充放电循环
            SystemSettingPack SystemSettingPack7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            // Cycle-count entry, the only entry of group 6 even though its variables are named
            // SystemSettingPack7 and systemConfigB0. It is the one handler that validates the
            // value before doing anything else.
            SystemConfig systemConfigB0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance)
            {
                IsTextBox=true,
                CanWrite =true,
                Write = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    // The range check reads this entry through SystemCfgs[6].Configs[0] and
                    // accepts 0 through 65534. For example, 1200 passes, while -1 or 65535 fails
                    // and the command silently returns. The check runs before services are
                    // resolved and before the connection test.
                    if (bMS.SystemCfgs[6].Configs[0].SetValue < 65535 && bMS.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (taskManager.StopPolling(true))
                                {
                                    // Reached only when the value is in range, the BMS is
                                    // connected and StopPolling succeeded. SetNumberOfCharges then
                                    // builds from the BMS.
                                    SendPack sendPack = link.SetNumberOfCharges(bMS);
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                }
                            });
                        }
                    }
                })
            };
            systemConfigB0.SetItemSource(0, 1, 65535);
         

            SystemSettingPack7.Configs.Add(systemConfigB0);
            systemSettings.Add(SystemSettingPack7);



            //产品信息
            SystemSettingPack SystemSettingPack9 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // Product-info entry at index [7][0], a text box with IsText set, so its content is a
            // string. Write only.
            SystemConfig systemConfigB2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Besides the BMS, SetPACKProductInformation receives the entry
                                // itself via SystemCfgs[7].Configs[0]. Index 7 is the product-info
                                // group here because six groups come before the cycle group at 6.
                                // Inserting a group earlier in this method shifts it.
                                SendPack sendPack = link.SetPACKProductInformation(bMS, bMS.SystemCfgs[7].Configs[0]);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            SystemSettingPack9.Configs.Add(systemConfigB2);
            systemSettings.Add(SystemSettingPack9);


            //IP参数
            SystemSettingPack SystemSettingPackIP = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("IPPara")
            };
            // IP group, index 8: a check box entry plus address and port text entries. None of
            // them has its own command; everything goes through the group's Read and Write.
            SystemConfig systemConfigIP = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0.0, BmsInstance)
            {
                IsCheckBox=true,
            };
            systemConfigIP.SetItemSource(5, 1, 100);
            SystemConfig systemConfigIPAddr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                IsText = true
            };
            SystemConfig systemConfigIPPort = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                IsText = true
            };
            SystemSettingPackIP.Configs.Add(systemConfigIP);
            SystemSettingPackIP.Configs.Add(systemConfigIPAddr);
            SystemSettingPackIP.Configs.Add(systemConfigIPPort);
            SystemSettingPackIP.HasRead = true;
            SystemSettingPackIP.HasWrite = true;
            // Write sends all IP fields together by passing the whole BMS to SetIPParameter.
            SystemSettingPackIP.Write = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetIPParameter(bMS);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // Read enqueues GetIPParameter for the BMS address. Nothing here copies a reply into
            // the three entries.
            SystemSettingPackIP.Read = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.GetIPParameter(bMS.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettings.Add(SystemSettingPackIP);




            //发板采样间隔
            SystemSettingPack SystemSettingPack10 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard"),
            };
            // These three entries pass literal strings as titles instead of resource lookups like
            // the other entries. They carry no commands; group 9 reads and writes them together.
            SystemConfig systemConfig90 = new SystemConfig("Sport_HZ", 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig systemConfig91 = new SystemConfig("Static_HZ", 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig systemConfig92 = new SystemConfig("Idle_HZ", 0.0, BmsInstance)
            {
                IsTextBox = true
            };

            SystemSettingPack10.Configs.Add(systemConfig90);
            SystemSettingPack10.Configs.Add(systemConfig91);
            SystemSettingPack10.Configs.Add(systemConfig92);
            SystemSettingPack10.HasRead = true;
            SystemSettingPack10.HasWrite = true;
            // Group-level write. SetSendIntervalOfBoard gets the whole BMS, so all three interval
            // entries travel in one pack.
            SystemSettingPack10.Write = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetSendIntervalOfBoard(bMS);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            // Group-level read through GetSendIntervalOfBoard(bMS.Adr), bracketed by StopPolling
            // and ContinuePolling like the others.
            SystemSettingPack10.Read = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.GetSendIntervalOfBoard(bMS.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettings.Add(SystemSettingPack10);


            //板子卫星个数
            SystemSettingPack SystemSettingPack11 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard")
            };

            // Satellite-count entry, the same resource key as its group title. It is read-only,
            // with no write command at entry or group level.
            SystemConfig systemConfig100 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {


                                SendPack sendPack = link.GetSatelliteNumOfBoard(bMS.Adr);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };


            SystemSettingPack11.Configs.Add(systemConfig100);

            systemSettings.Add(SystemSettingPack11);

            //公里数
            SystemSettingPack SystemSettingPack12 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("Mileage")
            };
            // Mileage entry, index [11][0], with both entry-level Read (GetMileage by address) and
            // Write (SetMileage from the BMS). Unlike the capacity or IP groups, the group itself
            // has no HasRead or HasWrite.
            SystemConfig systemConfig101 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {

                                SendPack sendPack = link.GetMileage(bMS.Adr);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {

                                SendPack sendPack = link.SetMileage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };


            SystemSettingPack12.Configs.Add(systemConfig101);

            systemSettings.Add(SystemSettingPack12);




            //云key
            SystemSettingPack SystemSettingPack14 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword")
            };
            // Cloud key and password are text entries without their own commands. Group 12 reads
            // and writes them as a pair.
            SystemConfig systemConfig140 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                IsText = true
            };
            SystemConfig systemConfig141 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0.0, BmsInstance)
            {
                IsTextBox = true,
                IsText = true
            };

            SystemSettingPack14.Configs.Add(systemConfig140);
            SystemSettingPack14.Configs.Add(systemConfig141);
            SystemSettingPack14.HasRead = true;
            SystemSettingPack14.HasWrite = true;
            // Group write sends both values through SetCloudKey(bMS) in one pack.
            SystemSettingPack14.Write = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetCloudKey(bMS);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // This read differs from every other handler: it enqueues the same pack twice with a
            // pause between.
            SystemSettingPack14.Read = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {


                            SendPack sendPack = link.GetCloudKey(bMS.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Thread.Sleep blocks the task's thread for 1500 ms between the two
                            // enqueues. Polling stays stopped for at least that long, because
                            // ContinuePolling is called only after the second enqueue.
                            System.Threading.Thread.Sleep(1500);
                            // The same SendPack instance is queued a second time rather than a new
                            // one being built, so both sends carry identical content.
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettings.Add(SystemSettingPack14);


            //校正小电流
            SystemSettingPack SystemSettingPack15 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent"),
            };
            // Charge and discharge small-current entries with no commands of their own, read
            // through the group.
            SystemConfig systemConfig150 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0.0, BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig systemConfig151 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0.0, BmsInstance)
            {
                IsTextBox = true
            };

            SystemSettingPack15.Configs.Add(systemConfig150);
            SystemSettingPack15.Configs.Add(systemConfig151);
            // Only HasRead is set and no Write is assigned, so this group offers reading only.
            SystemSettingPack15.HasRead = true;

            // Reads through GetCalibrateSmallCurrent for the BMS address. No handler in this
            // method writes the small-current values.
            SystemSettingPack15.Read = new RelayCommand(() =>
            {
                BMS bMS = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {

                            SendPack sendPack = link.GetCalibrateSmallCurrent(bMS.Adr);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettings.Add(SystemSettingPack15);





            // The caller receives the fully built collection. Its order must stay in step with the
            // hard-coded SystemCfgs indexes used above.
            return systemSettings;
        }
    }
}
