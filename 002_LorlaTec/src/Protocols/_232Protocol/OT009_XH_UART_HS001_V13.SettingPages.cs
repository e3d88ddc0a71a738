/*
 * Builds the system-settings pages for this serial protocol: voltage and current calibration,
 * battery count, current limit, intermittent charge, capacity, cycle count, production info, and
 * several hidden module, Bluetooth and WiFi pages. Each page is a SystemSettingPack holding
 * SystemConfig fields, with RelayCommand actions attached to fields or to the whole pack. Most
 * actions resolve the BMS, TaskManager and the CommunicationLink of the selected protocol at click
 * time; if connected, they pause polling on a background task, queue one frame and resume polling.
 * Handlers read user input back through bms.SystemCfgs by position, so the order in which packs
 * are added fixes those indices. The hidden module-info write is the exception: it stores the
 * entered values in a local SQLite table and sends nothing.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading;
using Panuon.UI.Silver;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V13 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the parameter list first, and that list is passed to
            // WithChargeCurrentProtect2, whose result is returned unchanged.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// Returns a new collection on every call, with thirteen packs added in a fixed order. The
        /// handlers index bms.SystemCfgs by the position packs get here: 1 is current calibration,
        /// 6 is cycle count, 8 is module info, 9 is module SN, 10 is Bluetooth name, 11 is WiFi and
        /// 12 is Connect Network. Inserting, removing or reordering a pack shifts these positions,
        /// so every hard-coded index below must be changed with it.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();

            #region 电压测量标定

            // The voltage group is added first, so it sits at position 0. Its two fields only
            // offer calibration; neither has read, write or reset.
            SystemSettingPack pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
            // Fields are built with object initializers, and the command is stored on the field.
            // The lambda runs only when the user clicks Calibrate, not when the page is built.
            SystemConfig config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved inside the command rather than captured when the page
                    // is built. A click therefore acts on whatever BMS instance and task manager
                    // the container holds at that moment.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by the protocol name selected in ConfigManager at
                    // click time, so the frame builder always matches the current protocol choice.
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    // When no device is connected the click does nothing and shows no message.
                    // This connection check comes before every device action in this file.
                    if (bms.IsConnect)
                    {
                        // The exchange runs on a thread-pool task, so the command returns at once
                        // while StopPolling and queueing happen off the calling thread.
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) must succeed before a frame is queued. If it
                            // returns false, the task exits: nothing is sent and ContinuePolling
                            // is not called, so polling stays as StopPolling left it.
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link builds the calibration frame from the whole BMS object,
                            // taking whatever value the user entered in this field.
                            var sendPack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling resumes only on the success path, after the frame has been
                            // handed to Transfer_Enqueue. This stop, enqueue, continue sequence is
                            // repeated for every device action below.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            // Total-voltage calibration follows the same pattern as reference voltage; only the
            // link method that builds the frame differs.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var sendPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            // Adds the voltage group as entry 0 of the result.
            result.Add(pack);

            #endregion 电压测量标定

            #region 电流测量标定

            // The current group becomes position 1. Its fields are added in the order charge (0),
            // zero (1) and discharge (2), and the Reset handlers depend on that order.
            pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            // Charge-current calibration is the only field here besides discharge that also has a
            // Reset command.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Reset is a calibration with zero. It overwrites the charge-current
                            // value the user typed (SystemCfgs[1].Configs[0]) with 0 and then
                            // sends the same CalibrationChargingCurrent frame the Calibrate button
                            // uses. The overwrite happens on the background task, and only after
                            // polling has stopped.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            // Zero-current calibration has only a Calibrate command and sits at position 1 of the
            // current group.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Uses the link's zero-point frame builder rather than one of the
                            // charge or discharge calibration builders.
                            var sendPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Index 2 is discharge current because zero current sits between it
                            // and charge current. Setting it to 0 before sending turns this
                            // Calibrate frame into a reset.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            // The current group is added as entry 1, which the Reset handlers above rely on.
            result.Add(pack);

            #endregion 电流测量标定

            #region 电池数设置

            // Battery count is a single write-only text field, placed at position 2.
            pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link reads the entered count from the BMS object when it builds
                            // the frame.
                            var sendPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            result.Add(pack);

            #endregion 电池数设置

            #region 限流设置

            // The current-limit group sits at position 3. Its first field is built with property
            // assignments instead of an initializer, but behaves the same way.
            pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            config.SetItemSource(1, 1, 350);
            config.CanWrite = true;
            config.IsTextBox = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config.CanRead = true;
            config.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read frames are built from bms.SelectPack, while write frames take the
                        // whole BMS. This split holds for every link read and write in this file,
                        // so reads address only the currently selected pack.
                        var sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            // This field uses a different constructor: it gets a lookup key and a label from
            // GlobalMaster instead of a BmsInstance. The key "0x99_0809" must stay identical to
            // the one passed to GetSystemConfig in the Write handler below.
            config = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            config.SetItemSource(5, 1, 100);
            // As a checkbox, this field holds its state in BValue, which decides the control
            // command that is sent.
            config.IsCheckBox = true;
            config.CanWrite = true;
            // This Write resolves no ConfigManager or link. It builds the frame with this
            // protocol's own ControlCommand, whatever protocol is selected.
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Only a BValue equal to true sends Switch_Limit_Current_ON; any other
                        // value sends Switch_Limit_Current_OFF.
                        var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue == true ? ControlCategory.Switch_Limit_Current_ON : ControlCategory.Switch_Limit_Current_OFF, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config.CanRead = true;
            // Read for this checkbox sends no frame and does not touch polling. While connected,
            // it only sets DefaultStatus to true on a background task.
            config.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            pack.Configs.Add(config);
            result.Add(pack);

            #endregion 限流设置

            #region 间歇充电

            // The intermittent-charge group sits at position 4 and has one combo-box field that
            // can only be written.
            pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            config.IsComboBox = true;
            config.SetItemSource(75, 1, 96);
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link reads the selected combo value from the BMS object when it
                        // builds the frame.
                        var sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            result.Add(pack);

            #endregion 间歇充电

            #region 电量控制

            // The capacity group sits at position 5. Its three fields (remaining, full and design
            // capacity) have no commands of their own; one pack-level Read and one pack-level
            // Write cover all of them at once.
            pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            pack.Configs.Add(config);
            pack.HasRead = true;
            pack.HasWrite = true;
            pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // One write frame carries all three capacity values as the link takes them
                        // from the BMS object.
                        var sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // One read request returns the capacity info for the selected pack.
                        var sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(pack);

            #endregion 电量控制

            #region 循环次数

            // The cycle-count group sits at position 6, which the range check in its Write handler
            // relies on.
            pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            config.SetItemSource(0, 1, 65535);
            config.IsTextBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The value is checked before any service is resolved, and only 0 to 65534 passes.
                // For example, 65534 is sent, while 65535 or -1 does nothing and shows no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            pack.Configs.Add(config);
            result.Add(pack);

            #endregion 循环次数

            #region 生产信息

            // The production-info group sits at position 7, with separate text fields and Write
            // commands for BMS and PACK information.
            pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link builds the BMS production-info frame from the text the user
                            // entered.
                            var sendPack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            config.IsText = true;
            config.IsTextBox = true;
            config.CanWrite = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Same flow as the BMS field above, but the frame is built by
                        // SetPACKProductInformation.
                        var sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            result.Add(pack);

            #endregion 生产信息

            #region Test start

            BootStrapper.Resolve<ConfigManager>();

            #region 获取模组信息

            // The module-info pack sits at position 8 and is marked IsHide. Its fields are added
            // in the order status (0), MAC (1), firmware (2), license (3), rssi (4), ssid (5) and
            // password (6), and the SQLite insert below depends on that order.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            // The last four labels are literal strings, not resource keys, so they are not
            // translated.
            config = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true

            };
            pack.Configs.Add(config);
            config = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            config = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            config = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            pack.Configs.Add(config);
            pack.HasRead = true;
            pack.HasWrite = true;
            // Read asks the selected pack for the module data with GetSpecialPara. Filling the
            // fields from the reply happens elsewhere.
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write stores data locally and sends nothing to the device. It runs directly inside
            // the command, with no background task and no IsConnect check, so it works even when
            // disconnected.
            pack.Write = new RelayCommand(() =>
            {
                var sql = new StringBuilder();
                // Because of IF NOT EXISTS, the table is created on the first write, and every
                // later write just reuses it.
                sql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sql.AppendLine("`date_time` DATE NOT NULL,");
                sql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sql.AppendLine(");");
                // The return value of the CREATE statement is ignored; only the INSERT result
                // below decides which notice is shown.
                SQLiteHelper.ExecuteNonQuery(sql.ToString());
                var insert = new StringBuilder();
                insert.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local clock, formatted as text such as 2000-01-31 13:05:09,
                // and is stored in the date_time column.
                insert.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Fields 1 through 6 map in order to the MacAddress, FirmwareVersion, License,
                // rssi, ssid and Password columns, so field 0 (status) is never stored. Each value
                // is quote-escaped. A null value is concatenated as an empty string, so the NOT
                // NULL columns receive an empty string.
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                insert.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                insert.AppendLine(");");
                // A row count above zero means the insert succeeded; any other result shows the
                // error notice.
                if (SQLiteHelper.ExecuteNonQuery(insert.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            // The pack's Connect button is labelled "Reset". It sends the B35_Wifi_Disable control
            // command to the selected pack through the link.
            pack.HasConnect = true;
            pack.ConnectTitle = "Reset";
            pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(pack);

            #endregion 获取模组信息

            #region 模组SN

            // The module-SN pack sits at position 9 and has one hidden text field that can be read
            // and written.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            pack.Configs.Add(config);
            pack.HasRead = true;
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Reads the key from the selected pack; the SN field is filled from the
                        // reply elsewhere.
                        var sendPack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.HasWrite = true;
            pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Length is checked on the background task before polling stops, so bad
                        // input never interrupts polling. For example, 13 characters are sent but
                        // 14 are rejected.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is sent back to the UI thread with CheckBeginInvokeOnUI
                            // because this code runs on a pool thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link builds the SN write frame from the BMS object.
                            var sendPack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            result.Add(pack);

            #endregion 模组SN

            #region Ble名称

            // The Bluetooth-name pack sits at position 10. Its Read button sends a frame that
            // carries the entered name instead of just requesting data, and it fails early if the
            // name is empty.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            pack.Configs.Add(config);
            config = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            pack.Configs.Add(config);
            pack.HasRead = true;
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name only shows a notice on the UI thread. Polling is
                        // not stopped and nothing is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            // The same 0x67 value is used as the command code passed to GenCommand
                            // and as SendPack.Cmd.
                            byte cmd = 0x67;
                            var setData = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // Payload layout is one length byte followed by the name bytes. For
                            // example, "AB" gives a 3-byte array: 0x02, 0x41, 0x42.
                            byte[] ByteData = new byte[setData.Length + 1];
                            // The cast keeps only the low eight bits, so a name longer than 255
                            // characters gets a wrapped length byte.
                            ByteData[0] = (byte)(setData.Length);
                            // ASCII encoding turns each non-ASCII character into '?', so those
                            // characters are sent as '?' bytes.
                            byte[] Ascii = Encoding.ASCII.GetBytes(setData);
                            Array.Copy(Ascii, 0, ByteData, 1, Ascii.Length);
                            // GenB35CMD wraps the payload with sub-code 0xF04. GenCommand then
                            // builds the outer frame for the device address with command 0x67.
                            var b35Cmd = GenB35CMD(ByteData, 0xF04);
                            var send = GenCommand(b35Cmd, bms.Adr, cmd);
                            sendPack.Command = send;
                            sendPack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling stays paused for three seconds after queueing, and this pool
                            // thread blocks for that time before it resumes polling.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            result.Add(pack);

            #endregion Ble名称

            #region Wifi

            // The WiFi pack sits at position 11 and works like the Bluetooth-name pack, but it
            // reads SystemCfgs[11] and uses sub-code 0xF05.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            pack.Configs.Add(config);
            config = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            pack.Configs.Add(config);
            pack.HasRead = true;
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID stops here with a notice, before polling is
                        // paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            byte cmd = 0x67;
                            var setData = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            // Same one-length-byte-then-ASCII layout as the Bluetooth frame. For
                            // example, "net" gives 0x03 followed by three bytes.
                            byte[] ByteData = new byte[setData.Length + 1];
                            ByteData[0] = (byte)(setData.Length);
                            byte[] Ascii = Encoding.ASCII.GetBytes(setData);
                            Array.Copy(Ascii, 0, ByteData, 1, Ascii.Length);
                            // Sub-code 0xF05 is what separates this frame from the Bluetooth one
                            // built with the same helpers.
                            var b35Cmd = GenB35CMD(ByteData, 0xF05);
                            var send = GenCommand(b35Cmd, bms.Adr, cmd);
                            sendPack.Command = send;
                            sendPack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            // Keeps polling paused for three seconds after the frame is queued, as
                            // the Bluetooth handler does.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            result.Add(pack);

            #endregion Wifi

            #region Connect Network

            // The Connect Network pack sits at position 12 and has only a Connect button. Its two
            // fields, ssid (0) and password (1), are sent together in one frame.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = "Connect Network";
            config = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            pack.Configs.Add(config);
            config = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            pack.Configs.Add(config);
            pack.HasConnect = true;
            pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked first, then the password. Only the first empty field
                        // gets a notice, and neither check pauses polling.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            byte cmd = 0x67;
                            var setData = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            var setData2 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // Two length-prefixed strings share one buffer. For example, ssid "ab"
                            // and password "xyz" give 2 + 3 + 2 = 7 bytes: 2, 'a', 'b', 3, 'x',
                            // 'y', 'z'.
                            byte[] ByteData = new byte[setData.Length + setData2.Length + 2];
                            ByteData[0] = (byte)(setData.Length);
                            byte[] Ascii = Encoding.ASCII.GetBytes(setData);
                            Array.Copy(Ascii, 0, ByteData, 1, Ascii.Length);
                            // The password length byte goes right after the SSID bytes, at index
                            // SSID length + 1. In the example above that is index 3, so the
                            // password bytes start at index 4.
                            ByteData[setData.Length + 1] = (byte)(setData2.Length);
                            byte[] Ascii2 = Encoding.ASCII.GetBytes(setData2);
                            Array.Copy(Ascii2, 0, ByteData, setData.Length + 2, Ascii2.Length);
                            // Sub-code 0xF03 marks this combined SSID and password payload.
                            var b35Cmd = GenB35CMD(ByteData, 0xF03);
                            var send = GenCommand(b35Cmd, bms.Adr, cmd);
                            sendPack.Command = send;
                            sendPack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            // As in the other hidden frames, polling stays paused for three
                            // seconds after queueing.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            result.Add(pack);

            #endregion Connect Network

            #endregion Test end

            // Returns the packs in the order they were added, the order the SystemCfgs indices
            // above depend on.
            return result;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL string literal by doubling each single
        /// quote. For example, it's becomes it''s. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
