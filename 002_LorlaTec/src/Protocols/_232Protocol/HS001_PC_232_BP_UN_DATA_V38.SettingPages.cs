/*
 * Builds the setting groups shown for this battery protocol. Each group is a SystemSettingPack of
 * SystemConfig entries, and their RelayCommands send frames to the connected battery or, in one
 * case, store module data in a local SQLite table. Most handlers resolve the BMS, the
 * ConfigManager, the TaskManager and the CommunicationLink registered under the selected protocol
 * name. Then, on a separate task, they stop polling, enqueue one SendPack and resume polling.
 * Several handlers read user input back through bms.SystemCfgs[n].Configs[m], so those indices
 * rely on the order in which groups and entries are added here. The B35 module handlers assemble
 * their own payloads with GenB35CMD and GenCommand.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Task = System.Threading.Tasks.Task;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 电池管理协议
    /// </summary>
    public partial class HS001_PC_232_BP_UN_DATA_V38:RS232Protocal
    {
        /// <summary>
        /// Codes of the B35 module frames wrapped by GenB35CMD, as the other HS001 versions write them.
        /// </summary>
        public enum B35Cmd
        {
            /// <summary>
            /// Each member is cast to int and passed to GenB35CMD: Connect_Network by the Connect
            /// Network group, Write_WIFIName by the Bluetooth name group and Write_WIFISSID by the
            /// WIFI group. Changing a value changes the frame those handlers put on the line.
            /// </summary>
            Connect_Network = 0x0F03,
            Write_WIFIName = 0x0F04,
            Write_WIFISSID = 0x0F05,
        }

        /// <summary>
        /// 获取Bms系统设置集合
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            //系统设置/Wifi模块设置
            var result = new ObservableCollection<SystemSettingPack>();
            #region //电量校准

            // This group is the first added to result, so it sits at index 0 of the returned
            // collection. Its two entries expose only Calibration commands, and no handler reads
            // them back by index.
            var voltageSettings = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            //电芯电压校准
            var sysConfig_BaseVoltage = new  SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    // Services are resolved each time the command runs rather than when the list
                    // is built. The CommunicationLink that builds the frame is therefore whichever
                    // one is registered under SelectedProtocolName at click time, which need not
                    // be the object that built this list.
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    // When the battery is not connected the command does nothing at all: no task
                    // is started and no notice is shown.
                    if (bms.IsConnect)
                    {
                        // The stop/enqueue/resume sequence runs on a task started with
                        // Task.Factory.StartNew, so the RelayCommand returns to the caller without
                        // waiting for polling to stop.
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) gates the whole exchange. When it returns false
                            // the task ends without building a frame and without calling
                            // ContinuePolling, so polling stays in whatever state StopPolling left
                            // it.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling resumes right after the frame is queued. The battery's reply
                            // is not awaited or checked by this handler.
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            voltageSettings.Configs.Add(sysConfig_BaseVoltage);
            //电池组电压校准
            var sysConfig_TotalVoltage = new  SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            voltageSettings.Configs.Add(sysConfig_TotalVoltage);
            // The voltage group is complete at this point. Adding it here fixes its position at
            // index 0, before the current group at index 1.
            result.Add(voltageSettings);
            #endregion
            #region //电流校准与重置
            // This group becomes index 1 of the returned collection. Its entries are added in the
            // order charge current (Configs[0]), zero current (Configs[1]) and discharge current
            // (Configs[2]), which the Reset handlers below address as bms.SystemCfgs[1].Configs[0]
            // and Configs[2].
            var currentSettings = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };
            //充电电流AD采样值
            var sysConfig_ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance) {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var sendPack = selectedProtocol.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            // Added first, so this entry is Configs[0] of the current group; inserting another
            // entry before it would shift the index the Reset handler writes to.
            currentSettings.Configs.Add(sysConfig_ChargeCurrent);
            //充电电流零点校准
            var sysConfig_ChargeCurrentZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var pwd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(pwd.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            
                            //发送校准命令
                            var sendPack = selectedProtocol.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            // Added second, so this entry is Configs[1]. It sits between the two entries the Reset
            // handlers address by index.
            currentSettings.Configs.Add(sysConfig_ChargeCurrentZero);
            //放电电流AD采样值
            var sysConfig_DischargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
                {
                    CanCalibration = true,
                    IsTextBox = true,
                    Calibration = new RelayCommand(() =>
                    {
                        //当电池已连接，并且不处于固件升级状态，则可以校准
                        var bms = BootStrapper.Resolve<BMS>();
                        var let = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                //发送校准命令
                                var sendPack = selectedProtocol.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);

                                taskManager.ContinuePolling(true);
                                return;
                            });
                        }
                    }),
                    CanReset = true,
                    Reset = new RelayCommand(() =>
                    {
                        //当电池已连接，并且不处于固件升级状态，则可以校准
                        var bms = BootStrapper.Resolve<BMS>();
                        var let = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //发送校准命令
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                var sendPack = selectedProtocol.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);

                                taskManager.ContinuePolling(true);
                                return;
                            });
                        }
                    })
                };
            
            currentSettings.Configs.Add(sysConfig_DischargeCurrent);
            // Adding the current group here makes it index 1, which the two Reset handlers depend
            // on.
            result.Add(currentSettings);
            #endregion
            #region //电池串数设定
            // This group becomes index 2 and holds one entry whose only command is Write. There is
            // no Read, so the box shows what the user typed, not a value fetched from the battery.
            var setNumofBMS = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            //电池串数设定
            var setBMSNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var tcs = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(tcs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送串数设定命令
                            var sendPack = selectedProtocol.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            setNumofBMS.Configs.Add(setBMSNum);
            result.Add(setNumofBMS);
            #endregion
            #region //启动电流设定
            // Index 3 group. It holds the startup current entry and a checkbox entry built through
            // GlobalMaster rather than with BmsInstance.
            var setStartCurrent = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            //电池启动电流设定
            var setBMSstartCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Properties here are assigned after construction instead of through an object
            // initializer, with the same result. The Write handler does not compare the entered
            // value against the numbers given to SetItemSource before sending.
            setBMSstartCurrent.SetItemSource(1, 1, 350);
            setBMSstartCurrent.CanWrite = true;
            setBMSstartCurrent.IsTextBox = true;
            setBMSstartCurrent.Write = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                });
            setBMSstartCurrent.CanRead = true;
            setBMSstartCurrent.Read = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var acin = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(acin.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                });
            setStartCurrent.Configs.Add(setBMSstartCurrent);
            // This entry is constructed with the string key "0x99_0809" and a GlobalMaster
            // resource title. The Write handler looks the entry up again through
            // GlobalMaster.GetSystemConfig with the same key, so the two strings must stay
            // identical.
            var config = new SystemConfig("0x99_0809"
                , GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            config.SetItemSource(5, 1, 100);
            // The entry is a checkbox, and its BValue is what the Write handler turns into an open
            // or close control frame.
            config.IsCheckBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // BValue true selects ControlCategory.BCONNET_Limit_Gear_Open and
                            // false selects BCONNET_Limit_Gear_Close. The frame comes from this
                            // class's own ControlCommand, not from the resolved CommunicationLink,
                            // and targets bms.SelectPack.
                            var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BCONNET_Limit_Gear_Open : ControlCategory.BCONNET_Limit_Gear_Close, bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                });
            config.CanRead = true;
            // Unlike the other Read handlers, this one sends no frame and never touches polling.
            // When connected it only sets DefaultStatus to true from a separate task.
            config.Read = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                });
            setStartCurrent.Configs.Add(config);
            result.Add(setStartCurrent);
            #endregion
            #region //充电间歇设定
            //满容量充电间歇开启阈值
            var intermittentSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            // Index 4 group. Its single entry is a combo box fed by SetItemSource(75, 1, 96), and
            // its only command is Write.
            var intermittentLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermittentLimit.IsComboBox = true;
            intermittentLimit.SetItemSource(75, 1, 96);
            intermittentLimit.CanWrite = true;
            intermittentLimit.Write = new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                });
            intermittentSetting.Configs.Add(intermittentLimit);
            result.Add(intermittentSetting);
            #endregion
            #region //电量参数
            // Index 5 group. Its three text entries, remaining, full and design capacity, have no
            // commands of their own. Read and Write are set on the group through HasRead and
            // HasWrite and move all three values in one frame.
            var ElectricitySetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            //剩余容量
            var sysConfig_RemainingCapacity = new  SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            ElectricitySetting.Configs.Add(sysConfig_RemainingCapacity);
            //满容量
            var sysConfig_FullyCapacity = new  SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            ElectricitySetting.Configs.Add(sysConfig_FullyCapacity);
            //设计容量
            var sysConfig_DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            ElectricitySetting.Configs.Add(sysConfig_DesignCapacity);
            ElectricitySetting.HasRead = true;
            ElectricitySetting.HasWrite = true;
            ElectricitySetting.Write= new RelayCommand(() =>
                {
                    //当电池已连接，并且不处于固件升级状态，则可以校准
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                });
            ElectricitySetting.Read = new RelayCommand(() =>
            {
                //当电池已连接，并且不处于固件升级状态，则可以校准
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //发送校准命令
                        var sendPack = selectedProtocol.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            result.Add(ElectricitySetting);
            #endregion
            #region //循环设置
            //循环设置
            var cisrSettings = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                };
            // Index 6 group, holding only the cycle count entry. The Write handler reads it back
            // as bms.SystemCfgs[6].Configs[0].
            var sysConfig_CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            sysConfig_CircleTimes.SetItemSource(0, 1, 65535);
            sysConfig_CircleTimes.IsTextBox = true;
            sysConfig_CircleTimes.CanWrite = true;
            sysConfig_CircleTimes.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        // This range check runs on the calling thread, before the connection check
                        // and before any task is started. Values 0 to 65534 pass, while 65535 and
                        // anything negative return silently with no notice. For example, 65534 is
                        // sent and 65535 is dropped.
                        if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 ||
                            bms.SystemCfgs[6].Configs[0].SetValue < 0)
                            return;
                        var let = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //发送校准命令
                                var sendPack = selectedProtocol.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(sendPack);

                                taskManager.ContinuePolling(true);
                                return;
                            });
                        }
                    });
            cisrSettings.Configs.Add(sysConfig_CircleTimes);
            result.Add(cisrSettings);
            #endregion
            #region //产品信息
            // Index 7 group with two text entries, BMS and PACK product information, each with its
            // own Write and no Read.
            var productInfoSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            var sysConfig_ProductInfo_BMS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                    CanWrite = true,
                    Write= new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
                };
            productInfoSetting.Configs.Add(sysConfig_ProductInfo_BMS);
            var sysConfig_ProductInfo_PACK = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var let = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //发送校准命令
                            var sendPack = selectedProtocol.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            productInfoSetting.Configs.Add(sysConfig_ProductInfo_PACK);
            result.Add(productInfoSetting);
            //产品模块信息
            var productInfoSetting_B35ModuleInfo = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            //块状态指示
            var sysConfig_B35NormalIndication = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            // The B35 module group is index 8 and hidden. Its entries are added as status (0), MAC
            // address (1), firmware version (2), license (3), rssi (4), ssid (5) and password (6).
            // The Write handler reads Configs[1] to Configs[6] in that order, so the status entry
            // is never stored.
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35NormalIndication);
            var sysConfig_B35MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35MACAddress);
            var sysConfig_B35FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35FirmwareVersion);

            var sysConfig_B35License = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35License);

            var sysConfig_B35rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35rssi);

            var sysConfig_B35ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35ssid);

            var sysConfig_B35password = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_B35ModuleInfo.Configs.Add(sysConfig_B35password);

            // Both group-level buttons are enabled. Read talks to the battery, while Write only
            // stores the displayed values in the local database.
            productInfoSetting_B35ModuleInfo.HasRead = true;
            productInfoSetting_B35ModuleInfo.HasWrite = true;
            productInfoSetting_B35ModuleInfo.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //发送校准命令
                        var sendPack = selectedProtocol.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            // Write never contacts the battery. It has no IsConnect check, starts no task and runs
            // both SQL statements on the calling thread, reading values from BmsInstance rather
            // than a freshly resolved BMS.
            productInfoSetting_B35ModuleInfo.Write = new RelayCommand(() =>
                {
                    var sb1 = new StringBuilder();
                    // CREATE TABLE IF NOT EXISTS makes this step repeatable on every click: the
                    // first call creates the table and later calls leave the existing table
                    // unchanged.
                    sb1.AppendLine(@"CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                    sb1.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                    sb1.AppendLine("`date_time` DATE NOT NULL,");
                    sb1.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                    sb1.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                    sb1.AppendLine("`License` VARCHAR(80) NOT NULL,");
                    sb1.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                    sb1.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                    sb1.AppendLine("`Password` VARCHAR(80) NOT NULL");
                    sb1.AppendLine(");");
                    SQLiteHelper.ExecuteNonQuery(sb1.ToString());
                    var sb = new StringBuilder();
                    // The column list fixes the order of the VALUES that follow. The six appended
                    // values must stay in the same order as MacAddress, FirmwareVersion, License,
                    // rssi, ssid and Password, or data lands in the wrong columns.
                    sb.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                    // The timestamp is the local clock formatted as yyyy-MM-dd HH:mm:ss and quoted
                    // as a string literal.
                    sb.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                    // Each value goes through EscapeSqlLiteral and is then wrapped in single
                    // quotes. When SetStrValue is null, EscapeSqlLiteral returns null and C#
                    // concatenation treats it as empty, so the statement contains '' and the NOT
                    // NULL columns still receive an empty string.
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                    sb.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                    sb.AppendLine(");");
                    // The result of ExecuteNonQuery decides the notice: a count above zero shows
                    // the success message, and anything else shows the fault message under the
                    // same title.
                    if (SQLiteHelper.ExecuteNonQuery(sb.ToString()) > 0)
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                    }
                    else
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                    }
                });
            // Setting HasConnect shows the group's Connect button, labelled "Reset" by
            // ConnectTitle. It sends ControlCategory.B35_Wifi_Disable through the resolved
            // protocol's ControlCommand for bms.SelectPack.
            productInfoSetting_B35ModuleInfo.HasConnect = true;
            productInfoSetting_B35ModuleInfo.ConnectTitle = @"Reset";
            productInfoSetting_B35ModuleInfo.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //发送校准命令
                        var sendPack = selectedProtocol.ControlCommand(ControlCategory.B35_Wifi_Disable,bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
                return;
            });
            // The B35 module group is added at index 8, matching the SystemCfgs[8] lookups in its
            // Write handler.
            result.Add(productInfoSetting_B35ModuleInfo);
            //产品模块信息
            var productInfoSetting_factoryInfo = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };
            // Index 9 group with a single text entry. The Write handler reads it as
            // bms.SystemCfgs[9].Configs[0] and Read fills it through GetCloudKey.
            var sysConfig_factoryInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_factoryInfo.Configs.Add(sysConfig_factoryInfo);
            productInfoSetting_factoryInfo.HasRead = true;
            productInfoSetting_factoryInfo.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //发送校准命令
                        var sendPack = selectedProtocol.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            productInfoSetting_factoryInfo.HasWrite = true;
            productInfoSetting_factoryInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs inside the task but before StopPolling. Input
                        // longer than 13 characters is rejected without pausing polling: 14
                        // characters are refused and 13 are sent.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The task runs off the UI thread, so the notice is marshalled through
                            // DispatcherHelper.CheckBeginInvokeOnUI before Notice.Show is called.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3,
                                    MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //发送校准命令
                        var sendPack = selectedProtocol.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            result.Add(productInfoSetting_factoryInfo);
            //蓝牙名称	
            var productInfoSetting_BlueToothName = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };
            // Index 10 group with the Bluetooth name (Configs[0]) and an rssi entry (Configs[1]).
            // The group's only command is Read, and its handler sends the entered name inside a
            // B35 frame coded Write_WIFIName.
            var sysConfig_BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_BlueToothName.Configs.Add(sysConfig_BlueToothName);
            var sysConfig_rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_BlueToothName.Configs.Add(sysConfig_rssi);
            productInfoSetting_BlueToothName.HasRead = true;
            productInfoSetting_BlueToothName.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // A null or empty name stops the handler before StopPolling and shows a
                        // notice built from two resource strings on the UI thread. Polling is
                        // never paused in that case.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    ResourceManager.Current.GetStringResourceByKey("BlueToothName"),
                                    ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;

                        var sendPack = new SendPack();
                        // The same 0x67 command byte is passed to GenCommand and stored in
                        // sendPack.Cmd below. Both must agree for the queued pack to describe the
                        // frame it carries.
                        var cmd = 0x67;
                        var str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the name's ASCII bytes, so
                        // "ABC" becomes [3, 'A', 'B', 'C'], four bytes in all. The (byte) cast on
                        // the next step keeps only the low eight bits, so a 300-character name
                        // would record 44.
                        var bytes = new byte[str.Length + 1];
                        //有效信息位长度
                        bytes[0] = (byte)str.Length;
                        // Encoding.ASCII turns characters outside the ASCII range into '?', so the
                        // bytes sent can differ from what was typed.
                        var strToBytes = Encoding.ASCII.GetBytes(str);
                        Array.Copy(strToBytes, 0, bytes, 1, strToBytes.Length);
                        // GenB35CMD wraps the length-prefixed bytes with the B35 code. GenCommand
                        // then wraps that result with the battery address bms.Adr and the 0x67
                        // byte to form the full frame.
                        var sData = GenB35CMD(bytes, (int)B35Cmd.Write_WIFIName);
                        var command = GenCommand(sData, bms.Adr, (byte)cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = (byte)cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // After queuing, the task sleeps three seconds before resuming polling,
                        // holding polling paused longer than the single-frame handlers elsewhere
                        // in this method, which resume at once.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            result.Add(productInfoSetting_BlueToothName);
            //WIFI
            var productInfoSetting_WIFI = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };
            // Index 11 group, built like the Bluetooth group: SSID in Configs[0] and rssi in
            // Configs[1]. Its Read handler sends the SSID in a frame coded Write_WIFISSID.
            var sysConfig_SSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_WIFI.Configs.Add(sysConfig_SSID);
            var sysConfig_rssi1 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_WIFI.Configs.Add(sysConfig_rssi1);
            productInfoSetting_WIFI.HasRead = true;
            productInfoSetting_WIFI.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID returns before polling is touched, with a notice
                        // naming the SSID resource.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue)) {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    ResourceManager.Current.GetStringResourceByKey("SSID"),
                                    ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }

                        if (!taskManager.StopPolling(true)) return;

                        var sendPack = new SendPack();
                        var cmd = 0x67;
                        var str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // The payload layout matches the Bluetooth name: one length byte, then the
                        // ASCII bytes. "net" becomes [3, 'n', 'e', 't'].
                        var bytes = new byte[str.Length + 1];
                        //有效信息位长度
                        bytes[0] = (byte)str.Length;
                        var strToBytes = Encoding.ASCII.GetBytes(str);
                        Array.Copy(strToBytes, 0, bytes, 1, strToBytes.Length);
                        var sData = GenB35CMD(bytes, (int)B35Cmd.Write_WIFISSID);
                        var command = GenCommand(sData, bms.Adr, (byte)cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = (byte)cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // As in the Bluetooth handler, polling stays paused for 3000 ms after the
                        // frame is queued before ContinuePolling runs.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            });
            result.Add(productInfoSetting_WIFI);
            //Connect Network
            var productInfoSetting_Connet_Network = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = @"Connect Network",
            };
            // Index 12 group with ssid in Configs[0] and password in Configs[1]. The Connect
            // handler reads both by those indices.
            var sysConfig_SSID1 = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_Connet_Network.Configs.Add(sysConfig_SSID1);
            var sysConfig_PSD = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            productInfoSetting_Connet_Network.Configs.Add(sysConfig_PSD);
            productInfoSetting_Connet_Network.HasConnect = true;
            productInfoSetting_Connet_Network.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var let = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectedProtocol = BootStrapper.Resolve<CommunicationLink>(let.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The ssid and password are checked in turn, ssid first. When both are
                        // empty only the ssid notice appears, and no frame is sent until both have
                        // text.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    "ssid",
                                    "Connect Network", 3,
                                    MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    "password",
                                    "Connect Network", 3,
                                    MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;

                        var sendPack = new SendPack();
                        var cmd = 0x67;
                        var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var pswd = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload is [ssid length][ssid bytes][password length][password
                        // bytes], sized ssid.Length + pswd.Length + 2. For ssid "ab" and password
                        // "xyz" it is seven bytes: [2, 'a', 'b', 3, 'x', 'y', 'z'].
                        var bytes = new byte[ssid.Length + pswd.Length+2];
                        //有效信息位长度
                        bytes[0] = (byte)ssid.Length;
                        var strToBytes = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(strToBytes, 0, bytes, 1, strToBytes.Length);
                        // The password length byte sits right after the ssid bytes, at index
                        // ssid.Length + 1 (3 in the example), and the password starts at
                        // ssid.Length + 2 (index 4).
                        bytes[ssid.Length+1] = (byte)pswd.Length;
                        var pwdBytes = Encoding.ASCII.GetBytes(pswd);
                        Array.Copy(pwdBytes, 0, bytes, ssid.Length + 2, pwdBytes.Length);
                        // Connect_Network tags the combined ssid and password payload. Address and
                        // command byte are applied by GenCommand exactly as in the two
                        // single-string handlers.
                        var sData = GenB35CMD(bytes, (int)B35Cmd.Connect_Network);
                        var command = GenCommand(sData, bms.Adr, (byte)cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = (byte)cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
                return;
            });
            result.Add(productInfoSetting_Connet_Network);
            #endregion
            // The order of the Add calls above defines the indices 0 to 12 that the handlers use
            // through bms.SystemCfgs. Inserting or moving a group shifts every later index.
            return result;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQLite string literal:
        /// it's becomes it''s. A null input is returned as null instead of being converted.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
