/*
 * Builds the list of setting groups that the system settings page shows for this RS-232 battery
 * protocol, and attaches the device commands behind each entry. Each group is a SystemSettingPack
 * with a localized title and a list of SystemConfig entries. Flags on each entry pick its editor
 * and which buttons it offers (calibrate, reset, read, write). Almost every command follows one
 * path: resolve the services at click time, check the connection, then on a background task pause
 * polling, build a SendPack, enqueue it and resume polling. The order in which groups and entries
 * are added matters, because some handlers read values back by position from bms.SystemCfgs.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using System.Threading.Tasks;
using LorlaTec.Model;
using System.Windows;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// LiBS储能协议
    /// </summary>
    public partial class BS_PACE_232_GX_V10:RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call; no state is cached here, and each entry's
        /// commands do their work only when the user runs them. The groups are added in this order:
        /// voltage, current, cell count, start-up, intermittent charge, capacity, cycle count and
        /// product info.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The position of each group in this collection is the first index that the Reset and
            // cycle-count handlers below use on bms.SystemCfgs.
            ObservableCollection<SystemSettingPack> res = new ObservableCollection<SystemSettingPack>();
            // Voltage group, with two calibration-only entries and no read or write buttons.
            var VoltageSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            //电压配置
            var SysConfig_BaseVoltage_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage");
            // The 0.0 passed here is the initial value. The entry offers a text box and a
            // Calibrate button but no Write, so a typed value reaches the device only through the
            // calibration frame.
            var SysConfig_BaseVoltage = new SystemConfig(SysConfig_BaseVoltage_Label, 0.0, BmsInstance)
            {
                IsTextBox = true,//基础配置支持文本框
                CanCalibration = true,//电压基础配置支持校准
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built. The link used is therefore the one registered under the protocol
                    // selected at that moment.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    // CommunicationLink is looked up by configManager.SelectedProtocolName, so
                    // each protocol can register its own frame builders under its name.
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // When the BMS is not connected the command silently does nothing: no frame,
                    // no message and no change to polling.
                    if (bms.IsConnect)
                    {
                        // The serial exchange runs on a thread-pool task so the UI thread is not
                        // blocked. The returned Task is not kept, so nothing awaits it or observes
                        // its result.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling must be paused before the frame is queued. If
                            // StopPolling(true) reports false, the task returns early without
                            // sending anything and without calling ContinuePolling.
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // The frame is built from the bms instance, so it carries whatever
                            // value the user last entered in the bound entry.
                            SendPack send = communicationLink.CalibrationReferenceVoltage(bms);
                            tm.Transfer_Enqueue(send);
                            // Polling is resumed only on this successful path, after the frame has
                            // been enqueued. Every send-style handler below repeats this same
                            // stop, enqueue, continue sequence.
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            // Base voltage is Configs[0] of the voltage group; total voltage is added next as
            // Configs[1].
            VoltageSetting.Configs.Add(SysConfig_BaseVoltage);
            //电压校准
            var SysConfig_TotalVoltage_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage");
            // Same calibration pattern as base voltage, but it sends the total-voltage calibration
            // frame. The initial value is the integer 0 here rather than 0.0.
            var SysConfig_TotalVoltage = new SystemConfig(SysConfig_TotalVoltage_Label, 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,//电压可重新校准
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = communicationLink.CalibrationTotalVoltage(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            // The voltage group is complete only after both entries are added. It becomes index 0
            // of the result.
            VoltageSetting.Configs.Add(SysConfig_TotalVoltage);
            res.Add(VoltageSetting);
            
            //电流差分校准
            var SysConfig_ChargeCurrent_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent");
            // Current group, becoming index 1 of the result. Its entries are charge current as
            // Configs[0], zero point as Configs[1] and discharge current as Configs[2]. The two
            // Reset handlers depend on these positions.
            var CurrentSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };
            // Charge current offers both Calibrate and Reset. Both commands send the same
            // charging-current calibration frame and differ only in the value written first.
            var SysConfig_ChargeCurrent = new SystemConfig(SysConfig_ChargeCurrent_Label, 0.0, BmsInstance)//充电电流
            {
                CanCalibration = true,//充电电流支持校准
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => 
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = communicationLink.CalibrationChargingCurrent(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() => 
                {
                    // Reset sends the same charging-current calibration frame as Calibrate, but
                    // forces the stored value to 0 first, so the device is calibrated with zero.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // Index [1] is the current group and [0] is charge current, matching
                            // the build order above. The zero is written only after polling has
                            // stopped and before the frame is built from bms. Reordering the
                            // groups or entries would make this line clear a different setting.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack send = communicationLink.CalibrationChargingCurrent(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            CurrentSetting.Configs.Add(SysConfig_ChargeCurrent);
            //零点
            var SysConfig_ZeroCurrent_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent");
            // The zero-point entry has calibration only, with no Reset. It sits at Configs[1],
            // between the two current entries that the Reset handlers address by index.
            var SysConfig_ZeroCurrent = new SystemConfig(SysConfig_ZeroCurrent_Label, 0.0, BmsInstance)//零点
            {
                IsTextBox = true,//零点支持文本框
                CanCalibration = true,//零点支持校准
                Calibration = new RelayCommand(() => 
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => 
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // Uses the zero-calibration frame rather than a charge or discharge
                            // frame.
                            SendPack send = communicationLink.CurrentZeroCalibration(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            CurrentSetting.Configs.Add(SysConfig_ZeroCurrent);
            var SysConfig_DisChargeCurrent_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent");
            // Discharge current mirrors charge current, with Calibrate and Reset, but uses the
            // discharging-current calibration frame.
            var SysConfig_DisChargeCurrent = new SystemConfig(SysConfig_DisChargeCurrent_Label, 0.0, BmsInstance)//放电电流
            {
                CanCalibration = true,//支持校准
                IsTextBox = true,
                Calibration = new RelayCommand(() => 
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            SendPack send = communicationLink.CalibrationDisChargingCurrent(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,//支持重置
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // Index [1] with [2] is discharge current, the third entry of the
                            // current group. Setting it to 0 before building the frame turns this
                            // Reset into a zero-value discharge calibration.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack send = communicationLink.CalibrationDisChargingCurrent(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            CurrentSetting.Configs.Add(SysConfig_DisChargeCurrent);
            // The current group is added after all three of its entries, so it lands at index 1 of
            // the result.
            res.Add(CurrentSetting);
            //电池串数设置
            var NumberOfBattery = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            //电池串数参数
            var SysConfig_Battery_NUM_Setting_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting");
            // Cell-count entry, which is write-only: a text box and a Write button, with no
            // read-back command. The group lands at index 2 of the result.
            var SysConfig_Battery_NUM_Setting = new SystemConfig(SysConfig_Battery_NUM_Setting_Label, 0.0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfBattery builds its frame from bms, so the value typed
                            // into this entry must be committed before Write is pressed.
                            SendPack send = communicationLink.SetNumberOfBattery(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                })
            };
            NumberOfBattery.Configs.Add(SysConfig_Battery_NUM_Setting);//添加参数
            res.Add(NumberOfBattery);
            //启动设置         
            var StartUpCurrentSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            //启动电流限制参数
            var SysConfig_StartUpCurrentLabel = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent");
            // Start-up group entries are configured with property setters after construction, not
            // with an object initializer; the effect is the same. The group lands at index 3 of
            // the result.
            var SysConfig_StartUpCurrent = new SystemConfig(SysConfig_StartUpCurrentLabel, 0.0, BmsInstance);
            SysConfig_StartUpCurrent.SetItemSource(1, 1, 350);
            SysConfig_StartUpCurrent.CanWrite = true;//支持启动电流限制设置
            SysConfig_StartUpCurrent.IsTextBox = true;
            SysConfig_StartUpCurrent.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        // Writes the start-up current limit from the values held on bms.
                        SendPack send = communicationLink.SetCurrentLimitParameters(bms);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });

            SysConfig_StartUpCurrent.CanRead = true;//支持读取
            // Read does not pass the whole bms object, only bms.SelectPack, so the request targets
            // the currently selected pack. The reply is handled elsewhere, not by this command.
            SysConfig_StartUpCurrent.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });
            // Start-up current is Configs[0] of this group; the limit-gear checkbox follows as
            // Configs[1].
            StartUpCurrentSetting.Configs.Add(SysConfig_StartUpCurrent);
            //默认状态参数，自带Check效果
            var SysConfig_LimitGear_SN = "0x99_0809";
            var SysConfig_LimitGear_Label = GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear");
            // The label comes from GlobalMaster rather than ResourceManager.Current, as does the
            // later lookup of this entry.
            var SysConfig_LimitGear = new SystemConfig(SysConfig_LimitGear_SN, SysConfig_LimitGear_Label, 0.0);
            SysConfig_LimitGear.SetItemSource(5, 1, 100);
            // Shown as a checkbox, so its boolean BValue, not a numeric value, decides which
            // command is sent.
            SysConfig_LimitGear.IsCheckBox = true;
            SysConfig_LimitGear.CanWrite = true;
            // Write needs no CommunicationLink. It builds the frame with this protocol's own
            // ControlCommand instead.
            SysConfig_LimitGear.Write = new RelayCommand(() => 
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        // A checked box sends ControlCategory.开启限制档位 and an unchecked one sends
                        // ControlCategory.解除限制档位, both addressed to bms.SelectPack. The state is
                        // read from the entry that GlobalMaster returns for the identifier, not
                        // from the local variable.
                        SendPack send = ControlCommand(GlobalMaster.GetSystemConfig(SysConfig_LimitGear_SN).BValue ? ControlCategory.开启限制档位 : ControlCategory.解除限制档位, bms.SelectPack);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });
            SysConfig_LimitGear.CanRead = true;
            // Read sends no frame and does not touch polling. When connected it only sets
            // DefaultStatus to true on a background task, and only if the BMS is connected at
            // click time.
            SysConfig_LimitGear.Read = new RelayCommand(() => 
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            StartUpCurrentSetting.Configs.Add(SysConfig_LimitGear);//添加配置
            
            // Start-up group added as index 3.
            res.Add(StartUpCurrentSetting);

            //间歇充电设置         
            var IntermitentChargeSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            //间歇充电容量限制参数
            var SysConfig_IntermitentChargeLimitLabel = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit");
            // Intermittent-charge group, which lands at index 4 of the result. Its single entry is
            // a combo box and has write-only support.
            var SysConfig_IntermitentChargeLimitSetting = new SystemConfig(SysConfig_IntermitentChargeLimitLabel, 0.0, BmsInstance);
            SysConfig_IntermitentChargeLimitSetting.IsComboBox = true;//间歇充电和放电容量限制
            // The item source is set on a combo box here, unlike the text-box entries, so the
            // choices offered are fixed by these three arguments.
            SysConfig_IntermitentChargeLimitSetting.SetItemSource(75, 1, 96);
            SysConfig_IntermitentChargeLimitSetting.CanWrite = true;//支持间歇充电放电容量限制写入
            SysConfig_IntermitentChargeLimitSetting.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        // Sends the selected value through SetCapacityReleasePercentage, built
                        // from bms.
                        SendPack send = communicationLink.SetCapacityReleasePercentage(bms);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });
            IntermitentChargeSetting.Configs.Add(SysConfig_IntermitentChargeLimitSetting);
            res.Add(IntermitentChargeSetting);
            //组参数设置
            var GroupSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            //剩余容量
            var SysConfig_RemainingCapacity_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity");
            // Capacity group, which lands at index 5 of the result. Its three entries are plain
            // text boxes with no commands of their own, and reading and writing happen for the
            // group as a whole.
            var SysConfig_RemainingCapacity = new SystemConfig(SysConfig_RemainingCapacity_Label,0.0, BmsInstance)
            {
                IsTextBox = true,
            };
            GroupSetting.Configs.Add(SysConfig_RemainingCapacity);//剩余容量参数
            //满充容量
            var SysConfig_FullyCapacity_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity");
            var SysConfig_FullyCapacity = new SystemConfig(SysConfig_FullyCapacity_Label, 0.0, BmsInstance)
            {
                IsTextBox = true,
            };
            GroupSetting.Configs.Add(SysConfig_FullyCapacity);//满充容量
            //设计容量
            var SysConfig_DesignCapacity_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity");
            var SysConfig_DesignCapacity = new SystemConfig(SysConfig_DesignCapacity_Label, 0.0, BmsInstance)
            {
                IsTextBox = true,//电池组设计容量可调整
            };
            GroupSetting.Configs.Add(SysConfig_DesignCapacity);//设计容量
            // HasRead and HasWrite are set on the pack, not on the entries, so one Read and one
            // Write button cover remaining, full-charge and design capacity together.
            GroupSetting.HasRead = true;
            GroupSetting.HasWrite = true;
            // Write sends every capacity value in one frame built by SetPACKCapacityInfo from bms.
            GroupSetting.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = communicationLink.SetPACKCapacityInfo(bms);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });

            // Read asks the selected pack for its capacity info; like the other reads, it passes
            // bms.SelectPack instead of bms.
            GroupSetting.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        // The reply is handled outside this method, which only queues the request.
                        SendPack send = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });
            res.Add(GroupSetting);
            //循环次数
            var CycleSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            var SysConfig_CircleTimes_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes");
            // Cycle-count group, which lands at index 6 of the result. This entry is Configs[0] of
            // that group, the position the Write check below reads.
            var SysConfig_CircleTimes = new SystemConfig(SysConfig_CircleTimes_Label, 0.0, BmsInstance);
            SysConfig_CircleTimes.SetItemSource(0, 1, 65535);
            SysConfig_CircleTimes.IsTextBox = true;//循环次数支持调整
            SysConfig_CircleTimes.CanWrite = true;//循环次数支持修改
            SysConfig_CircleTimes.Write = new RelayCommand(() => 
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs on the UI thread before anything else, even before the
                // connection check. It accepts 0 through 65534. For example, 65534 passes, while
                // 65535 or -1 return at once without any frame being sent.
                if (!(bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0))
                {
                    return;
                }
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // After the range check passes, the usual connected, stop, enqueue, continue
                // sequence follows.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                        {
                            return;
                        }
                        // The charge count is sent through SetNumberOfCharges, built from bms.
                        SendPack send = communicationLink.SetNumberOfCharges(bms);
                        tm.Transfer_Enqueue(send);
                        tm.ContinuePolling(true);
                    });
                }
            });
            CycleSetting.Configs.Add(SysConfig_CircleTimes);//添加循环次数
            res.Add(CycleSetting);
                        
            //设备信息
            var SysConfig_ProduceInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            var SysConfig_BMS_ProductInfo_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo");
            // IsText marks this entry as holding text rather than a number, even though it is
            // constructed with 0.0 like the others.
            var SysConfig_BMS_ProductInfo = new SystemConfig(SysConfig_BMS_ProductInfo_Label, 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // Writes the BMS product information from bms.
                            SendPack send = communicationLink.SetBMSProductInformation(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            SysConfig_ProduceInfo.Configs.Add(SysConfig_BMS_ProductInfo);
            //PACK信息
            var SysConfig_PACE_ProductInfo_Label = ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo");
            // The pack product information is a separate entry with its own frame, so each of the
            // two texts can be written on its own.
            var SysConfig_PACE_ProductInfo = new SystemConfig(SysConfig_PACE_ProductInfo_Label, 0.0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                            {
                                return;
                            }
                            // Uses SetPACKProductInformation, the pack counterpart of the BMS
                            // frame above.
                            SendPack send = communicationLink.SetPACKProductInformation(bms);
                            tm.Transfer_Enqueue(send);
                            tm.ContinuePolling(true);
                        });
                    }
                }),
            };
            SysConfig_ProduceInfo.Configs.Add(SysConfig_PACE_ProductInfo);
            res.Add(SysConfig_ProduceInfo);
            // Returns eight groups in the fixed order listed above. Code that indexes
            // bms.SystemCfgs by position relies on this order.
            return res;
        }
    }




}
