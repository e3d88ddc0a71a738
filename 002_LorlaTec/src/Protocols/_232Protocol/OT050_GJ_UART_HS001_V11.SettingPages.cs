/*
 * Builds the groups of BMS setting entries that the settings screen shows for this RS232 protocol:
 * voltage and current calibration, battery count, startup current and limit gear, intermittent
 * charge, capacity, cycle count, product info and three compensation groups. Each group is a
 * SystemSettingPack holding SystemConfig entries, and a group or entry may carry RelayCommands for
 * Calibration, Reset, Write or Read. Most commands follow one path: resolve the BMS view model,
 * the task manager and the selected protocol, check the connection, then pause polling on a
 * background task, enqueue one SendPack and resume polling. The compensation groups instead pass
 * packs built by this class straight to GlobalMaster.CheckConnect2TransferEnqueue.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V11 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, so commands are bound to fresh SystemConfig
        /// objects each time. Groups are added in a fixed order: voltage 0, current 1, battery
        /// count 2, startup current 3, intermittent charge 4, capacity 5, cycle count 6, product
        /// info 7, then compensation values 1 to 3. The Reset and cycle-count commands index
        /// VM.SystemCfgs by position. If that collection is this return value, reordering the
        /// groups or their entries here moves those indexes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups go in by insertion order, and that order is the position used by the
            // index-based lookups further down.
            var pks = new ObservableCollection<SystemSettingPack>();

            #region 电压校准
            {
                // Voltage group, position 0. It has two entries, and each one only offers a
                // Calibration command.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                };
                #region 基准电压
                {
                    // Entries built this way take a localized title, an initial value of 0 and the
                    // BMS instance. Unlike the keyed constructor used later, they have no lookup
                    // key.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                        CanCalibration = true,
                        Calibration = new RelayCommand(() =>
                        {
                            // Dependencies are resolved when the command runs, not when the page
                            // is built, so the command always uses the current view model and the
                            // protocol selected at that moment.
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            // The protocol object is looked up by the configured name, which may
                            // differ from this instance. The calibration pack is built by that
                            // protocol.
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            // When the view model is not connected, the click does nothing and
                            // gives no feedback.
                            if (VM.IsConnect)
                            {
                                // The serial work runs on a thread-pool task, so the UI thread
                                // returns at once. Nothing awaits the task or reports its errors.
                                Task.Factory.StartNew(() => {
                                    // If polling cannot be stopped, the task returns before
                                    // anything is enqueued, and ContinuePolling is not called on
                                    // this path.
                                    if (!taskManager.StopPolling())
                                        return;
                                    // Builds the reference-voltage calibration frame from the view
                                    // model. Because polling is paused, the frame is enqueued
                                    // without poll traffic mixed in.
                                    SendPack pack = protocol.CalibrationReferenceVoltage(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    // Polling resumes only after the frame has been enqueued, so
                                    // the stop/enqueue/continue order must be kept whenever a step
                                    // is added.
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion

                #region 总电压
                {
                    // Total-voltage entry. Its command follows the same sequence as the
                    // base-voltage command but builds the frame with CalibrationTotalVoltage.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                        CanCalibration = true,
                        Calibration = new RelayCommand(() =>
                        {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    SendPack pack = protocol.CalibrationTotalVoltage(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                // The voltage group lands at position 0 of the result.
                pks.Add(pack);
            }
            #endregion

            #region 电流校准
            {
                // Current group, position 1. Its entry order is charge 0, zero 1, discharge 2,
                // which the Reset commands below rely on.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
                };
                #region 充电电流
                {
                    // Charge-current entry offers both Calibration and Reset, and both send the
                    // CalibrationChargingCurrent frame.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0,BmsInstance)
                    {
                        CanCalibration = true,
                        IsTextBox = true,
                        Calibration = new RelayCommand(() =>
                        {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    SendPack pack = protocol.CalibrationChargingCurrent(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        }),
                        CanReset = true,
                        Reset = new RelayCommand(() =>
                        {
                            // Reset resolves the same services as Calibration and checks the
                            // connection the same way.
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // Writes 0 into SystemCfgs[1].Configs[0], which is the current
                                    // group's charge entry by the order above, before building the
                                    // same frame as Calibration. The only difference from
                                    // Calibration is that value. The write happens on the
                                    // background task after polling has stopped.
                                    VM.SystemCfgs[1].Configs[0].SetValue = 0;
                                    SendPack pack = protocol.CalibrationChargingCurrent(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion

                #region 零点电流
                {
                    // Zero-current entry has Calibration only and sends the CurrentZeroCalibration
                    // frame.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                        CanCalibration = true,
                        Calibration = new RelayCommand(() =>
                        {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    SendPack pack = protocol.CurrentZeroCalibration(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion

                #region 放电电流
                {
                    // Discharge-current entry mirrors the charge entry, with both Calibration and
                    // Reset sending CalibrationDisChargingCurrent.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0,BmsInstance)
                    {
                        CanCalibration = true,
                        IsTextBox = true,
                        Calibration = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    SendPack pack = protocol.CalibrationDisChargingCurrent(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        }),
                        CanReset = true,
                        Reset = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // Index 2 is the discharge entry of group 1. If a group is
                                    // inserted before the current group, or an entry before this
                                    // one, the value will be cleared on a different entry.
                                    VM.SystemCfgs[1].Configs[2].SetValue = 0;
                                    SendPack pack = protocol.CalibrationDisChargingCurrent(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                // The current group lands at position 1.
                pks.Add(pack);
            }
            #endregion

            #region BMS组数设置
            {
                // Battery-count group, position 2. It has a single text entry with a Write
                // command.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
                };
                #region 组数设置
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // SetNumberOfBattery builds the frame from the whole view
                                    // model, not from a selected pack.
                                    SendPack pack = protocol.SetNumberOfBattery(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pks.Add(pack);
            }
            #endregion

            #region 启动电流设置
            {
                // Startup-current group, position 3. It has a text entry with Write and Read, and
                // a limit-gear check box.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
                };
                #region 启动电流者
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0,BmsInstance)
                    {
                        CanWrite = true,
                        IsTextBox = true,
                        Write = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // Write passes the whole view model to
                                    // SetCurrentLimitParameters.
                                    SendPack pack = protocol.SetCurrentLimitParameters(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        }),
                        CanRead = true,
                        Read = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // Read passes only VM.SelectPack, so the reply is requested
                                    // for the currently selected pack.
                                    SendPack pack = protocol.ReadCurrentLimitParameters(VM.SelectPack);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    // Gives the entry the item source arguments 1, 1 and 350.
                    cfgs.SetItemSource(1, 1, 350);
                    pack.Configs.Add(cfgs);
                }
                #endregion
                #region 限流档
                {
                    // Uses the keyed constructor. The key "0x99_0809" is the same string the Write
                    // command passes to GlobalMaster.GetSystemConfig, so this entry's BValue is
                    // what drives the command. The title comes from GlobalMaster rather than
                    // ResourceManager.
                    var cfgs = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
                    {
                        IsCheckBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            // Unlike the other commands, no protocol is resolved here, because the
                            // frame is built by this instance's ControlCommand.
                            var VM = BootStrapper.Resolve<BMS>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // The check box state picks the category. If BValue is true it
                                    // sends ControlCategory.自动工作, otherwise ControlCategory.自动休眠,
                                    // targeted at VM.SelectPack.
                                    SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.自动工作 : ControlCategory.自动休眠, VM.SelectPack);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        }),
                        CanRead = true,
                        Read = new RelayCommand(() => {
                            // Read returns at once when there is no connection.
                            if(!BootStrapper.Resolve<BMS>().IsConnect)
                            {
                                return;
                            }
                            // Read sends no frame. It only sets DefaultStatus to true on a
                            // background task, without pausing polling.
                            Task.Factory.StartNew(() => { DefaultStatus = true; });
                        })
                    };
                    // The check box entry still receives item source arguments 5, 1 and 100.
                    cfgs.SetItemSource(5, 1, 100);
                    pack.Configs.Add(cfgs);
                }
                #endregion
                // The startup-current group lands at position 3.
                pks.Add(pack);
            }
            #endregion

            #region 间歇充电设置
            {
                // Intermittent-charge group, position 4. It has one combo box entry with a Write
                // command.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
                };
                #region 容量百分比
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0,BmsInstance)
                    {
                        IsComboBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // SetCapacityReleasePercentage builds the frame from the view
                                    // model, which holds the chosen combo value.
                                    SendPack pack = protocol.SetCapacityReleasePercentage(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    // Item source arguments for the combo are 75, 1 and 96.
                    cfgs.SetItemSource(75, 1, 96);
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pks.Add(pack);
            }
            #endregion

            #region 电量
            {
                // Capacity group, position 5. Its three text entries (remaining, full-charge and
                // design capacity) have no commands of their own, and one Read or Write covers all
                // of them.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
                };
                #region 剩余容量
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                #region 满充容量
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                #region 设计容量
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                // The flags set here on the pack turn on the group-level buttons that use the Read
                // and Write commands assigned below.
                pack.HasRead = true;
                pack.HasWrite = true;
                pack.Write = new RelayCommand(() => {
                    var VM = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (VM.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling())
                                return;
                            // A single SetPACKCapacityInfo frame carries the capacity values,
                            // built from the whole view model.
                            SendPack pack = protocol.SetPACKCapacityInfo(VM);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                pack.Read = new RelayCommand(() => {
                    var VM = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (VM.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling())
                                return;
                            // Read asks for capacity info of VM.SelectPack only.
                            SendPack pack = protocol.GetPACKCapacityInfo(VM.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                pks.Add(pack);
            }
            #endregion

            #region 循环充电
            {
                // Cycle-count group, position 6. It has one text entry whose Write checks its
                // range first.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                };
                #region 循环次数
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0,BmsInstance)
                    {
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            // Reads SystemCfgs[6].Configs[0], which is this entry if the groups
                            // keep the order above. Only values from 0 to 65534 pass. For example
                            // 65535 or 70000 are dropped silently, with no message, and -1 is
                            // dropped too. The connection check comes after this range check.
                            if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue < 65535 && BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue >= 0)
                            {
                                var VM = BootStrapper.Resolve<BMS>();
                                var cfg = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                                if (VM.IsConnect)
                                {
                                    Task.Factory.StartNew(() => {
                                        if (!taskManager.StopPolling())
                                            return;
                                        // SetNumberOfCharges builds the frame from the view model
                                        // once the value is in range.
                                        SendPack pack = protocol.SetNumberOfCharges(VM);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }
                            }
                        })
                    };
                    // Item source arguments are 0, 1 and 65535. The Write check above still
                    // rejects 65535.
                    cfgs.SetItemSource(0, 1, 65535);
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pks.Add(pack);
            }
            #endregion

            #region 产品信息
            {
                // Product-info group, position 7. It has separate Write commands for BMS info and
                // PACK info.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                };
                #region BMS产品信息
                {
                    // IsText is set together with IsTextBox on both product entries, unlike the
                    // numeric entries above.
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0,BmsInstance)
                    {
                        IsText = true,
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // SetBMSProductInformation builds the BMS product frame from
                                    // the view model.
                                    SendPack pack = protocol.SetBMSProductInformation(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                #region PACK产品信息
                {
                    var cfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0,BmsInstance)
                    {
                        IsText = true,
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(() => {
                            var VM = BootStrapper.Resolve<BMS>();
                            var cfg = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var protocol = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                            if (VM.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling())
                                        return;
                                    // The PACK entry sends its own frame through
                                    // SetPACKProductInformation, independent of the BMS entry.
                                    SendPack pack = protocol.SetPACKProductInformation(VM);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling();
                                });
                            }
                        })
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pks.Add(pack);
            }
            #endregion

            #region 补偿值
            {
                // First compensation group, titled with the localized "CompensationValue" text
                // plus "1". Each compensation group pairs a cell combo box with a resistance text
                // box.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "1",
                };
                #region 补偿值1
                {
                    // Keyed entries use the keys "CompensationValue1Cell" and
                    // "CompensationValue1Resistance". The number in each key must match the group,
                    // because the three groups differ only in these keys and their frame builders.
                    var cfgs = new SystemConfig("CompensationValue1Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0)
                    {
                        IsComboBox = true,
                    };
                    // Cell choices get item source arguments 1, 1 and 16, the same in all three
                    // groups.
                    cfgs.SetItemSource(1, 1, 16);
                    pack.Configs.Add(cfgs);
                    // The cfgs variable is reused for the second entry of the group, after the
                    // first entry has already been added.
                    cfgs = new SystemConfig("CompensationValue1Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pack.HasRead = true;
                // Read builds C_0xF0H(null) on the thread that runs the command and hands it to
                // GlobalMaster.CheckConnect2TransferEnqueue. This path does not read VM.IsConnect
                // or call StopPolling itself.
                pack.Read = new RelayCommand(() => {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF0H(null));
                });
                pack.HasWrite = true;
                pack.Write = new RelayCommand(() => {
                    // Write uses C_0xF1H, so group 1 reads with F0 and writes with F1.
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF1H(null));
                });
                pks.Add(pack);
            }
            #endregion

            #region 补偿值2
            {
                // Second compensation group, built like the first with "2" keys.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "2",
                };
                #region 补偿值2
                {
                    var cfgs = new SystemConfig("CompensationValue2Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0)
                    {
                        IsComboBox = true,
                    };
                    cfgs.SetItemSource(1, 1, 16);
                    pack.Configs.Add(cfgs);
                    cfgs = new SystemConfig("CompensationValue2Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pack.HasRead = true;
                pack.Read = new RelayCommand(() => {
                    // Group 2 reads with C_0xF2H and writes with C_0xF3H.
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF2H(null));
                });
                pack.HasWrite = true;
                pack.Write = new RelayCommand(() => {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF3H(null));
                });
                pks.Add(pack);
            }
            #endregion

            #region 补偿值3
            {
                // Third compensation group, built like the first with "3" keys.
                var pack = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "3",
                };
                #region 补偿值3
                {
                    var cfgs = new SystemConfig("CompensationValue3Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0)
                    {
                        IsComboBox = true,
                    };
                    cfgs.SetItemSource(1, 1, 16);
                    pack.Configs.Add(cfgs);
                    cfgs = new SystemConfig("CompensationValue3Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0)
                    {
                        IsTextBox = true,
                    };
                    pack.Configs.Add(cfgs);
                }
                #endregion
                pack.HasRead = true;
                pack.Read = new RelayCommand(() => {
                    // Group 3 reads with C_0xF4H and writes with C_0xF5H.
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF4H(null));
                });
                pack.HasWrite = true;
                pack.Write = new RelayCommand(() => {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xF5H(null));
                });
                pks.Add(pack);
            }
            #endregion

            // Returns ten groups in the order they were added.
            return pks;
        }

    }
}
