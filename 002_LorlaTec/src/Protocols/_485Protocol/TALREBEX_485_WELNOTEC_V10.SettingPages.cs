/*
 * Builds the settings pages for this RS485 protocol: one list of temperature rows for a form, and
 * an ordered list of setting packs whose rows carry read, write, calibrate or reset commands. Each
 * command follows the same path. It resolves the shared BMS model and task manager from
 * BootStrapper and does nothing unless the BMS reports a connection. On a background task it then
 * stops polling, enqueues one SendPack and resumes polling. Several handlers read typed values
 * back by position from bMS.SystemCfgs, and those indices line up with the order packs and rows
 * are added here, so that order must be kept.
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

namespace LorlaTec.Protocols._485Protocol {
    public partial class TALREBEX_485_WELNOTEC_V10 : RS485Protocal {
        /// <summary>
        /// 温度行：AnalyseData 的注释：0xDD 为电池高温、MOS管高温，0xDF 为电池低温、MOS管低温，0xE1 为电池温度传感器故障（未给高低，检查同 base），0xE7 为电池低温、
        /// MOS管低温。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Passes seven (title, flag) pairs to TemperatureRows in this order; the flag is true
            // for the UTP and low-guard entries and false for the others, and GroupTitle(0xE7, …)
            // appears twice with different arguments, so both rows are produced.
            return TemperatureRows((Text("Cell", "OTP"), false), (Text("Cell", "UTP"), true), (Text("MOS_HIGH_TEMP_GUARD"), false),
                (GroupTitle(0xDF, 2, "MOS_LOW_TEMP_GUARD"), true), (GroupTitle(0xE1, 0), false), (GroupTitle(0xE7, 2, "MOS_LOW_TEMP_GUARD"), true),
                (GroupTitle(0xE7, 1, "Cell", "UTP"), true));
        }

        /// <summary>
        /// Builds a fresh collection on every call; the packs are added in a fixed order: voltage,
        /// current, battery count, start-up limit, intermittent charge, capacity, cycle, product
        /// info and SOC thresholds, which is index 0 to 8.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack() {
            // Position in this collection is the only link between a pack and the SystemCfgs
            // indices used by the reset, cycle and SOC handlers below, so inserting a pack ahead
            // of them shifts every one of those lookups.
            var result = new ObservableCollection<SystemSettingPack>();

            #region 校准 - 电压
            // Pack 0 holds two calibration rows, reference voltage and total voltage, and neither
            // has read or write commands.
            var system_Voltage = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                Configs = {
                     new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"),0,BmsInstance) {
                        IsTextBox = true,
                        CanCalibration = true,
                        Calibration = new RelayCommand(()=>{
                            // Services are resolved when the button is pressed, not when the page
                            // is built, so the command always acts on whatever BMS, task manager
                            // and link are registered at click time.
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            // The communication link is looked up by the protocol name selected at
                            // click time, so switching protocols changes which link builds the
                            // calibration frame.
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            // The connection check runs on the calling thread before any task
                            // starts; when disconnected the click does nothing and gives no
                            // feedback.
                            if (bMS.IsConnect)
                            {
                                // The exchange runs off the calling thread so that stopping and
                                // resuming the poller does not block the command's caller.
                                Task.Factory.StartNew(() => {
                                    // If polling cannot be stopped the handler returns before
                                    // sending anything, and it also skips ContinuePolling, so the
                                    // poller's state is left to whatever StopPolling did.
                                    if (!taskManager.StopPolling(true)) return;
                                    // The link builds the frame from the whole BMS model, so the
                                    // value typed into this row must already be stored in the
                                    // model when the task runs.
                                    SendPack send = commnuication.CalibrationReferenceVoltage(bMS);
                                    // The frame is only queued here; actual transmission and any
                                    // reply handling happen in the task manager while polling is
                                    // paused.
                                    taskManager.Transfer_Enqueue(send);
                                    // Polling resumes right after queuing and does not wait for a
                                    // reply.
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),

                    },
                     new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"),0,BmsInstance) {
                        IsTextBox = true,
                        CanCalibration = true,
                        Calibration = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Same sequence as the reference-voltage row, except that the
                                    // frame comes from CalibrationTotalVoltage.
                                    SendPack send = commnuication.CalibrationTotalVoltage(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                    },
                }
            };
            result.Add(system_Voltage);
            #endregion

            #region 校准 - 电流
            // Pack 1 holds, in order, charge current (row 0), zero current (row 1) and discharge
            // current (row 2); the two reset handlers write to rows 0 and 2 by index, so this row
            // order must not change.
            var system_Current = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
                Configs = {
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"),0,BmsInstance) {
                        CanCalibration = true,
                        IsTextBox = true,
                        Calibration = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Calibrates the charge current from the value held in the
                                    // model for this row.
                                    SendPack send = commnuication.CalibrationChargingCurrent(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),

                        CanReset = true,
                        Reset = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Reset is calibration with the value forced to 0:
                                    // SystemCfgs[1].Configs[0] is this charge-current row, so
                                    // zeroing it and then sending the ordinary calibration frame
                                    // sends a zero calibration value.
                                    bMS.SystemCfgs[1].Configs[0].SetValue = 0;
                                    // Uses the same frame builder as Calibration above, so the
                                    // reset differs only by the zero written on the previous line.
                                    SendPack send = commnuication.CalibrationChargingCurrent(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false)
                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"),0,BmsInstance) {
                         IsTextBox = true,
                         CanCalibration = true,
                         Calibration = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Zero-current calibration only offers a calibrate command and
                                    // has no reset.
                                    SendPack send = commnuication.CurrentZeroCalibration(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false)

                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"),0,BmsInstance) {
                        CanCalibration = true,
                        IsTextBox = true,
                        Calibration = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Calibrates the discharge current, row 2 of pack 1, from its
                                    // model value.
                                    SendPack send = commnuication.CalibrationDisChargingCurrent(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),

                        CanReset =true,
                        Reset = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<Model.BMS>();
                            var configManager = BootStrapper.Resolve<Model.ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // SystemCfgs[1].Configs[2] is the discharge-current row, the
                                    // third row added to the current pack, so this reset zeroes
                                    // its own row before sending the calibration frame.
                                    bMS.SystemCfgs[1].Configs[2].SetValue = 0;
                                    SendPack send = commnuication.CalibrationDisChargingCurrent(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                    }
                }
            };

            result.Add(system_Current);
            #endregion
            #region BMS、簇数设定
            // Pack 2 has a single write-only row for the battery count; there is no read command,
            // so the shown value only changes when the user edits it.
            var system_BMS = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
                Configs = {
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"),0,BmsInstance) {
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // The link reads the count from the BMS model when building
                                    // the frame.
                                    SendPack send = commnuication.SetNumberOfBattery(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false)
                    }
                }
            };
            result.Add(system_BMS);
            #endregion BMS、簇数设定

            #region 启动限流设定
            // Pack 3 is filled line by line rather than with an initializer; startUpCurrent
            // becomes row 0 and limitGear becomes row 1 of this pack.
            var system_StartUpLimitCurrent = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            var startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"),0,BmsInstance);
            // SetItemSource is given 1, 1 and 350 for this row; the write handler itself does no
            // range check, so any limit on the value is left to SetItemSource and the input
            // control.
            startUpCurrent.SetItemSource(1,1,350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            startUpCurrent.Write = new RelayCommand(()=>{
                var bMS = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // The write frame is built from the whole BMS model.
                        SendPack send = commnuication.SetCurrentLimitParameters(bMS);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            startUpCurrent.CanRead = true;
            startUpCurrent.Read = new RelayCommand(()=>{
                var bMS = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // The read frame is built from bMS.SelectPack rather than the whole model,
                        // so it targets whichever pack is selected when the button is pressed.
                        SendPack send = commnuication.ReadCurrentLimitParameters(bMS.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            system_StartUpLimitCurrent.Configs.Add(startUpCurrent);

            // Unlike the other rows, this one is created with a string key and GlobalMaster text
            // instead of BmsInstance; the same key is used in the write handler to look the row up
            // again, so both strings must match.
            var limitGear = new SystemConfig("0x99_0809",GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"),0);
            limitGear.SetItemSource(5,1,100);
            // The check box state becomes BValue, which picks the command sent by the write
            // handler.
            limitGear.IsCheckBox =true;
            limitGear.CanWrite = true;
            limitGear.Write = new RelayCommand(()=>{
                // No ConfigManager or link is resolved here because the frame is built by this
                // protocol class itself through ControlCommand.
                var bMS = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // The checked state is read back through GlobalMaster at run time: when
                        // BValue is true the frame enables the limiting gear, otherwise it
                        // disables it, and either way it is addressed to the selected pack.
                        SendPack send =ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.EnableLimitingGear:ControlCategory.DisableLimitingGear, bMS.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            limitGear.CanRead = true;
            // Read sends no frame and does not touch polling; on a connected BMS it only sets
            // DefaultStatus to true on a background task.
            limitGear.Read = new RelayCommand(()=>{
                var bMS = BootStrapper.Resolve<BMS>();
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        DefaultStatus=true;
                    });
                }

            },false);
            system_StartUpLimitCurrent.Configs.Add(limitGear);
            result.Add(system_StartUpLimitCurrent);

            #endregion


            // Pack 4, intermittent charging, has one write-only combo box row and no read command.
            var intermittenceChargingSetting = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            var intermittenceChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"),0,BmsInstance);
            intermittenceChargeLimit.IsComboBox = true;
            // The combo box choices come from SetItemSource with 75, 1 and 96, so the write
            // handler only receives values picked from that source.
            intermittenceChargeLimit.SetItemSource(75,1,96);
            intermittenceChargeLimit.CanWrite = true;
            intermittenceChargeLimit.Write = new RelayCommand(()=>{
                var bMS = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bMS.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // The link takes the selected value from the BMS model when building the
                        // frame.
                        SendPack send = commnuication.SetCapacityReleasePercentage(bMS);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            intermittenceChargingSetting.Configs.Add(intermittenceChargeLimit);
            result.Add(intermittenceChargingSetting);

            #region 容量信息
            // Pack 5 shows remaining, full and design capacity in three rows with no commands of
            // their own; reading and writing are done once for the whole pack through the
            // pack-level Read and Write below.
            var electricity = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
                Configs = {
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"),0,BmsInstance) {
                        IsTextBox = true
                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"),0,BmsInstance) {
                        IsTextBox = true
                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"),0,BmsInstance) {
                        IsTextBox = true
                    },
                },
                HasRead = true,
                HasWrite = true,
                Write = new RelayCommand(() => {
                    // One write sends a single frame built from the BMS model rather than one
                    // frame per row.
                    var bMS = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack send = commnuication.SetPACKCapacityInfo(bMS);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                },false),
                Read = new RelayCommand(()=>{
                    var bMS = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true)) return;
                            // Reading asks for the capacity of the selected pack, bMS.SelectPack,
                            // and the frame is queued like every other command.
                            SendPack send = commnuication.GetPACKCapacityInfo(bMS.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                },false)
            }; 
            result.Add(electricity);
            #endregion


            // Pack 6 has one row, the cycle count, which the write handler later reads back as
            // SystemCfgs[6].Configs[0].
            var cycle = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            var cycleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"),0,BmsInstance);
            // SetItemSource gets 0, 1 and 65535; the write handler adds its own range check below.
            cycleTimes.SetItemSource(0,1,65535);
            cycleTimes.IsTextBox = true;
            cycleTimes.CanWrite = true;
            cycleTimes.Write =new RelayCommand(()=>{
                var bMS = BootStrapper.Resolve<BMS>();
                // The range check runs before the connection check and accepts 0 to 65534 only
                // because of the strict less-than; for example 70000 or 65535 makes the click do
                // nothing, and so does -1.
                if (bMS.SystemCfgs[6].Configs[0].SetValue<65535 && bMS.SystemCfgs[6].Configs[0].SetValue>=0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true)) return;
                            // The link reads the count from the BMS model, so the value checked
                            // above is the one sent.
                            SendPack send = commnuication.SetNumberOfCharges(bMS);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            },false);
            cycle.Configs.Add(cycleTimes);
            result.Add(cycle);
            #region 产品信息
            // Pack 7 holds two write-only text rows, BMS and PACK product information, each
            // sending its own frame.
            var productInfo = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                Configs = {
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"),0,BmsInstance) {
                        // IsText is set together with IsTextBox, and the value is entered as text
                        // rather than only as a number.
                        IsText = true,
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // The BMS product information frame is built from the model.
                                    SendPack send = commnuication.SetBMSProductInformation(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"),0,BmsInstance) {
                        IsText = true,
                        IsTextBox = true,
                        CanWrite = true,
                        Write = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // The PACK product information frame is built from the model
                                    // in the same way.
                                    SendPack send = commnuication.SetPACKProductInformation(bMS);
                                    taskManager.Transfer_Enqueue(send);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                    },
                }
            };
            result.Add(productInfo);
            #endregion
            #region SOC阈值
            // Pack 8 is the last pack; row 0 is the low SOC threshold and row 1 the high one, and
            // the write handlers read them as SystemCfgs[8].Configs[0] and [1], so this pack must
            // stay at index 8.
            var thresholdSoc = new SystemSettingPack(BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold"),
                Configs = {
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold1"),0,BmsInstance) {
                        IsTextBox = true,
                        CanRead  =true,
                        Read =new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    // Unlike the rows above, these handlers build the frame
                                    // themselves with GenCommand instead of asking the
                                    // communication link, which is resolved but not used here.
                                    var sendPack = new SendPack();
                                    var cmd = 0x92;
                                    // A read frame has an empty payload and carries only the BMS
                                    // address and the command code.
                                    var command = GenCommand(new byte[] { }, bMS.Adr, (byte)cmd);
                                    sendPack.Command = command;
                                    // Cmd is stored next to the full frame so that whatever
                                    // handles the queued pack can tell which command was sent.
                                    sendPack.Cmd = (byte)cmd;
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                        CanWrite = true,
                        Write = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    var sendPack = new SendPack();
                                    // Each threshold uses a pair of codes, one for read and the
                                    // next for write: 0x92 with 0x93 here, and 0x94 with 0x95 for
                                    // the high threshold.
                                    var cmd = 0x93;
                                    // The payload is one byte. The cast first truncates to int,
                                    // then keeps the low 8 bits in the default unchecked context,
                                    // so 20.7 is sent as 20 and 300 wraps to 44, with no range
                                    // check first.
                                    byte[] val = new byte[] { (byte)(int)bMS.SystemCfgs[8].Configs[0].SetValue };
                                    var command = GenCommand(val, bMS.Adr, (byte)cmd);
                                    sendPack.Command = command;
                                    sendPack.Cmd = (byte)cmd;
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false)
                    },
                    new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold1"),0,BmsInstance) {
                        IsTextBox = true,
                        CanRead  =true,
                        Read =new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    var sendPack = new SendPack();
                                    // Same empty-payload read as the low threshold, using the high
                                    // threshold's read code.
                                    var cmd = 0x94;
                                    var command = GenCommand(new byte[] { }, bMS.Adr, (byte)cmd);
                                    sendPack.Command = command;
                                    sendPack.Cmd = (byte)cmd;
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false),
                        CanWrite = true,
                        Write = new RelayCommand(()=>{
                            var bMS = BootStrapper.Resolve<BMS>();
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var commnuication = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                Task.Factory.StartNew(() => {
                                    if (!taskManager.StopPolling(true)) return;
                                    var sendPack = new SendPack();
                                    var cmd = 0x95;
                                    // Reads row 1 of pack 8, the high threshold, and packs it into
                                    // one byte the same way as the low threshold, so values above
                                    // 255 wrap.
                                    byte[] val = new byte[] { (byte)(int)bMS.SystemCfgs[8].Configs[1].SetValue };
                                    var command = GenCommand(val, bMS.Adr, (byte)cmd);
                                    sendPack.Command = command;
                                    sendPack.Cmd = (byte)cmd;
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        },false)
                    },
                }
            };
            result.Add(thresholdSoc);
            #endregion
            // The caller gets the packs in the order added above, and the index-based handlers
            // depend on that order.
            return result;
        }
    }
}
