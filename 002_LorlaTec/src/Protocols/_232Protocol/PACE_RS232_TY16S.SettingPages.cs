/*
 * Builds the settings page model for this RS232 protocol. It is an observable list of titled
 * setting groups, and each group holds entries whose Calibration, Reset, Write or Read commands
 * talk to the connected BMS. Nearly every command has the same shape: resolve the BMS, the task
 * manager and the communication link for the selected protocol, and give up if the BMS is not
 * connected. Otherwise it starts a background task that stops live polling, builds a SendPack,
 * enqueues it and resumes polling. Packets come from the link, except the current-limit switch,
 * which uses this class's own ControlCommand. The Reset commands and the cycle-count Write reach
 * into BMS.SystemCfgs by fixed position, and those positions match the order in which groups and
 * entries are added here.
 */
using LorlaTec.Abstract;
using System.Linq.Expressions;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Model.Setting;
using LorlaTec.Model;
using LorlaTec.Interface;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class PACE_RS232_TY16S : RS232Protocal
    {

        /// <summary>
        /// 生成系统配置参数包
        /// </summary>
        /// <returns>配置参数包</returns>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are added in this order, giving these indexes in the result: voltage 0,
            // current 1, battery count 2, startup current 3, intermittent charge 4, capacity 5,
            // cycle count 6, product info 7.
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> packs = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();
            // Voltage group holds two text-box entries, reference voltage and total voltage, and
            // each has only a Calibration command.
            SystemSettingPack calibration = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            //添加参考电压
            SystemConfig config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {


                    // Services are resolved each time the command runs, not when this page model
                    // is built.
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by ConfigManager's selected protocol name at click
                    // time, so it follows the protocol chosen then.
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        // Without a connection the command does nothing: no task is started and
                        // polling is left untouched.
                        return;
                    }
                    // The task is started and discarded, so the command returns to its caller at
                    // once and nothing here waits for the packet or reports its outcome.
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Stopping happens inside the task, so any wait for the poll loop does not
                        // hold the thread that ran the command. If StopPolling returns false the
                        // task leaves at once: no packet is built and ContinuePolling is not
                        // called.
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // The link builds the calibration packet from the BMS object; the lambda
                        // passes no value of its own.
                        SendPack pack = link.CalibrationReferenceVoltage(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        // The packet is enqueued before polling is resumed, so it is already
                        // queued when polling restarts.
                        taskManager.ContinuePolling(true);
                    });
                }),
            };
            calibration.Configs.Add(config);

            //电池总压
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Same flow as the reference-voltage calibration; only the link method that
                    // builds the packet differs.
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        SendPack pack = link.CalibrationTotalVoltage(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };
            calibration.Configs.Add(config);

            // The voltage group becomes index 0 of the result.
            packs.Add(calibration);
            // Current group, index 1, holds charge current, zero current and discharge current in
            // that order. The Reset commands below depend on those positions.
            SystemSettingPack electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };


            // Charge current is entry 0 of the current group and has both a Calibration and a
            // Reset command.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        SendPack pack = link.CalibrationChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),

                CanReset = true,
                Reset = new RelayCommand(()=>
                {
                    // Reset runs the calibration flow, but first writes zero into the model and
                    // then sends the same charge-current calibration packet.
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // SystemCfgs[1].Configs[0] matches the charge-current entry's place in the
                        // build order (group 1, entry 0). The zero is set on the background thread
                        // after polling has stopped and before the packet is built from BMS.
                        BMS.SystemCfgs[1].Configs[0].SetValue = 0.00;
                        SendPack pack = link.CalibrationChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };

            electricity.Configs.Add(config);

            // Zero current is entry 1. It has only a Calibration command and no Reset.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // Uses CurrentZeroCalibration, and no value is written into the model
                        // first.
                        SendPack pack = link.CurrentZeroCalibration(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };

            electricity.Configs.Add(config);

            // Discharge current is entry 2 and mirrors charge current, with its own calibration
            // packet and a Reset.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        SendPack pack = link.CalibrationDisChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(()=>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // Configs[2] is the discharge entry because zero current sits at 1,
                        // between charge and discharge. Inserting an entry earlier in the current
                        // group would shift this position.
                        BMS.SystemCfgs[1].Configs[2].SetValue = 0.00;
                        SendPack pack = link.CalibrationDisChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };

            electricity.Configs.Add(config);
            packs.Add(electricity);
            // Battery count group, index 2, with a single writable text box.
            SystemSettingPack battery = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };

            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(()=>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // SetNumberOfBattery builds its packet from BMS; nothing is taken from the
                        // entry inside this task.
                        SendPack packet = link.SetNumberOfBattery(BMS);
                        taskManager.Transfer_Enqueue(packet);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };
            battery.Configs.Add(config);

            packs.Add(battery);

            // Startup-current group, index 3, holds a writable and readable current value, then
            // the current-limit switch.
            SystemSettingPack Limite = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            config.SetItemSource(1, 1, 350);
            config.CanWrite = true;
            config.IsTextBox = true;
            config.Write = new RelayCommand(()=>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // Write hands the whole BMS to SetCurrentLimitParameters.
                    SendPack packet = link.SetCurrentLimitParameters(BMS);
                    taskManager.Transfer_Enqueue(packet);
                    taskManager.ContinuePolling(true);
                });
            });

            config.CanRead = true;
            // Read follows the same stop, enqueue and resume flow as Write. The only difference is
            // the packet it builds.
            config.Read = new RelayCommand(() =>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // Unlike Write, the read packet is built from BMS.SelectPack rather than the
                    // whole BMS.
                    SendPack pack = link.ReadCurrentLimitParameters(BMS.SelectPack);
                    taskManager.Transfer_Enqueue(pack);
                    taskManager.ContinuePolling(true);
                });
            });

            Limite.Configs.Add(config);

            // The limit switch uses a different constructor, keyed by the string "0x99_0809" with
            // its label from GlobalMaster. The Write below looks the entry up by that same key, so
            // the two strings must stay identical.
            config = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            config.SetItemSource(5, 1, 100);
            config.IsCheckBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(()=>
            {
                // Only BMS and TaskManager are resolved, because the packet comes from this
                // class's ControlCommand rather than a link.
                BMS BMS = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                //采用异步形式轮询
                if (BMS.IsConnect)
                {
                    // Here the connection test wraps the task instead of returning early; the
                    // behaviour is the same, and nothing happens when not connected.
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        // The box state picks the command: checked sends EnableCurrentLimit,
                        // unchecked sends DisEnableCurrentLimit, addressed to BMS.SelectPack. The
                        // state is looked up through GlobalMaster when the task runs, not captured
                        // from config.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.EnableCurrentLimit : ControlCategory.DisEnableCurrentLimit, BMS.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            config.CanRead = true;
            // Read sends no packet and does not touch polling; when connected it only sets
            // DefaultStatus to true on a background task.
            config.Read = new RelayCommand(()=>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });

            Limite.Configs.Add(config);
            packs.Add(Limite);

            // Intermittent-charge group, index 4, with one combo-box entry.
            SystemSettingPack SelfCirculation = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // The combo box gets its items from SetItemSource(75, 1, 96), and its Write sends
            // SetCapacityReleasePercentage.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            config.IsComboBox = true;
            config.SetItemSource(75, 1, 96);
            config.CanWrite = true;
            config.Write = new RelayCommand(()=>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // The packet is built from BMS after polling has stopped, like the other
                    // writes.
                    SendPack packet = link.SetCapacityReleasePercentage(BMS);
                    taskManager.Transfer_Enqueue(packet);
                    taskManager.ContinuePolling(true);
                });
            });
            SelfCirculation.Configs.Add(config);
            packs.Add(SelfCirculation);


            // Capacity group, index 5, holds remaining, full and design capacity text boxes. These
            // entries have no commands of their own.
            SystemSettingPack powerInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerInfo.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerInfo.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerInfo.Configs.Add(config);
            // HasRead and HasWrite are set on the group, so one Read and one Write serve all three
            // entries together.
            powerInfo.HasRead = true;
            powerInfo.HasWrite = true;
            powerInfo.Write = new RelayCommand(() =>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // One packet carries the capacity info, built from BMS.
                    SendPack packet = link.SetPACKCapacityInfo(BMS);
                    taskManager.Transfer_Enqueue(packet);
                    taskManager.ContinuePolling(true);
                });
            });

            powerInfo.Read = new RelayCommand(() =>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // Read asks only for the capacity info of BMS.SelectPack.
                    SendPack pack = link.GetPACKCapacityInfo(BMS.SelectPack);
                    taskManager.Transfer_Enqueue(pack);
                    taskManager.ContinuePolling(true);
                });
            });
            packs.Add(powerInfo);

            // Cycle-count group, index 6, with one writable text box.
            SystemSettingPack round = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            config.SetItemSource(0, 1, 65535);
            config.IsTextBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(()=>
            {
                BMS BMS = BootStrapper.Resolve<BMS>();
                // The value is checked before anything else is resolved and is accepted only when
                // 0 <= SetValue < 65535. For example, 65534 and 0 pass, while 65535 and -1 return
                // without sending. A NaN fails both comparisons and is dropped too.
                // SystemCfgs[6].Configs[0] matches this entry's position in the build order.
                if (!(BMS.SystemCfgs[6].Configs[0].SetValue < 65535 && BMS.SystemCfgs[6].Configs[0].SetValue >= 0))
                {
                    return;
                }
                // Only after the range test are the remaining services resolved and the connection
                // checked.
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                //采用异步形式轮询
                if (!BMS.IsConnect)
                {
                    return;
                }
                _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                    {
                        return;
                    }
                    // SetNumberOfCharges builds the packet from BMS, after polling has stopped.
                    SendPack packet = link.SetNumberOfCharges(BMS);
                    taskManager.Transfer_Enqueue(packet);
                    taskManager.ContinuePolling(true);
                });
            });
            round.Configs.Add(config);

            packs.Add(round);

            // Product info group, index 7, with two text entries for BMS and pack product
            // information.
            SystemSettingPack sysInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            // Write sends SetBMSProductInformation, built from BMS through the usual stop, enqueue
            // and resume flow.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(()=>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        SendPack pack = link.SetBMSProductInformation(BMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };
            sysInfo.Configs.Add(config);
            // Same as the BMS product entry, except that it sends SetPACKProductInformation.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(()=>
                {
                    BMS BMS = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                    //采用异步形式轮询
                    if (!BMS.IsConnect)
                    {
                        return;
                    }
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//下发指令则停止实时数据轮询  等待轮询实线停止
                        {
                            return;
                        }
                        SendPack pack1 = link.SetPACKProductInformation(BMS);
                        taskManager.Transfer_Enqueue(pack1);
                        taskManager.ContinuePolling(true);
                    });
                }),
            };
            sysInfo.Configs.Add(config);
            packs.Add(sysInfo);

            // Nothing is sent while the collection is built; packets go out only when one of its
            // commands runs.
            return packs;
        }
    }
}
