/*
 * Builds the system settings page for this RS-232 battery protocol: an ordered list of titled
 * groups, each holding setting entries that carry their own calibrate, reset, write or read
 * commands. Each command resolves the BMS, task manager and communication link when it runs, does
 * nothing unless the BMS is connected, and then works on a background task. That task pauses
 * polling, builds one frame from the current BMS state, queues it and resumes polling. The reset
 * commands and the cycle-count write find entries by their position in bms.SystemCfgs, so the
 * order in which groups and entries are added here matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_GALNETIX_V10 : RS232Protocal
    {
        /// <summary>
        /// Builds a new collection on every call, so each caller gets its own groups and command
        /// objects. Groups are appended in a fixed order: voltage, current, battery count, startup
        /// current, intermittent charge, capacity, cycles, product info.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Collection that the method fills and returns as it is.
            var SystemSettingViewGroups = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();
            // Titles and labels are read from the resource manager when the page is built, so they
            // use whatever language is active at that time.
            var VoltageInfo = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
            // Each entry is built with initial value 0 and the shared BmsInstance. CanCalibration
            // with a Calibration command makes this entry calibrate rather than write.
            var BaseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built. A protocol change made after the page exists is therefore picked up
                    // on the next click.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by the selected protocol's name, so it matches
                    // whichever protocol is active when the button is pressed.
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    // When the BMS is not connected the command returns at once and shows nothing,
                    // and no task is started.
                    if (bms.IsConnect)
                    {
                        // The stop, send and resume sequence runs on a background task, so the
                        // caller's thread is not blocked while polling winds down.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling must be stopped before a command frame is queued. If
                            // StopPolling reports failure, the task returns without sending and
                            // without calling ContinuePolling.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The frame is built from the BMS object as it is now, so the value
                            // typed into the entry must already be stored there.
                            var pack = commLink.CalibrationReferenceVoltage(bms);
                            // The frame is queued before polling resumes, which puts it ahead of
                            // the next poll request.
                            taskManager.Transfer_Enqueue(pack);
                            // Polling resumes only after a successful stop followed by an enqueue.
                            // The same three steps repeat in every command below.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            VoltageInfo.Configs.Add(BaseVoltage);
            // Total voltage calibration follows the base voltage pattern, but its frame comes from
            // CalibrationTotalVoltage.
            var TotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = commLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            VoltageInfo.Configs.Add(TotalVoltage);
            SystemSettingViewGroups.Add(VoltageInfo);
            // This current group is the second group added, at index 1. The reset commands below
            // reach its entries through bms.SystemCfgs[1].
            var CurrentInfo = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            // Charge current is entry 0 of the current group. It has a reset command as well as
            // calibration.
            var ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset uses the same stop, send and resume sequence as calibration, but
                    // zeroes the stored value first.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // This assumes bms.SystemCfgs holds the groups in the order built
                            // here, so [1].Configs[0] is this charge current entry. The frame
                            // built next is then produced after the value is 0. Inserting a group
                            // or entry before it would make the reset change a different setting.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0; //设置充电电流校准值为0
                            var pack = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            CurrentInfo.Configs.Add(ChargeCurrent);
            // Zero-current entry, at index 1 of the current group. It has calibration only, and
            // its frame comes from CurrentZeroCalibration.
            var ZeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = commLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            CurrentInfo.Configs.Add(ZeroCurrent);
            // Discharge current is entry 2 of the current group. The reset index below depends on
            // this being the third entry added.
            var DisChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Index [1].Configs[2] points at this discharge entry only while
                            // charge current and zero current stay ahead of it in the group. The
                            // discharge calibration frame is then built with the zeroed value.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0; //设置电流校准值
                            var pack = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            CurrentInfo.Configs.Add(DisChargeCurrent);
            SystemSettingViewGroups.Add(CurrentInfo);
            // The third group, at index 2, holds a single writable battery-count entry.
            var BMSNumberOfBattery = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            var NumberOfBattery = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The frame is built by SetNumberOfBattery from the whole BMS object,
                            // not just the selected pack.
                            var pack = commLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            BMSNumberOfBattery.Configs.Add(NumberOfBattery);
            SystemSettingViewGroups.Add(BMSNumberOfBattery);
            // The fourth group, at index 3, pairs a startup current value with a limit-gear
            // checkbox.
            var StartUpCurrentSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            // This entry is built with plain assignments instead of an object initializer, but it
            // ends up with the same kind of settings.
            var StartUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource is given (1, 1, 350) for this entry.
            StartUpCurrent.SetItemSource(1, 1, 350);
            StartUpCurrent.CanWrite = true;
            StartUpCurrent.IsTextBox = true;
            StartUpCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The write frame comes from SetCurrentLimitParameters and takes the whole
                        // BMS.
                        var pack = commLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            StartUpCurrent.CanRead = true;
            // Read works like write, but its frame asks the device for values instead of sending
            // them.
            StartUpCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Reads pass only bms.SelectPack, so the request targets the currently
                        // selected pack.
                        var pack = commLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            StartUpCurrentSetting.Configs.Add(StartUpCurrent);
            // Unlike the other entries, this one is built with the string key "0x99_0809" and a
            // GlobalMaster label. It gets no BmsInstance.
            var LimitGear = new SystemConfig("0x99_0809",
                GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            LimitGear.SetItemSource(5, 1, 100);
            LimitGear.IsCheckBox = true;
            LimitGear.CanWrite = true;
            // The write resolves only the BMS and task manager. The frame comes from this class's
            // own ControlCommand, not from the communication link.
            LimitGear.Write = new RelayCommand(() =>
            {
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
                        // The checkbox state is read again through GlobalMaster using the same key
                        // given to the constructor, so the two strings must match. When BValue is
                        // true the command is OnDefaultStatus, otherwise OffDefaultStatus, and
                        // either way it is aimed at the selected pack.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OnDefaultStatus : ControlCategory.OffDefaultStatus, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            LimitGear.CanRead = true;
            // Read does not stop polling or queue a frame.
            LimitGear.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    // The only action is setting this class's DefaultStatus flag to true on a
                    // background task. Nothing is sent from here.
                    Task.Factory.StartNew(() => { DefaultStatus = true; });
                }
            });
            StartUpCurrentSetting.Configs.Add(LimitGear);
            SystemSettingViewGroups.Add(StartUpCurrentSetting);
            var IntermitentChargeSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // The fifth group, at index 4, holds an intermittent charge limit shown as a combo
            // box.
            var IntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            IntermitentChargeLimit.IsComboBox = true;
            // SetItemSource is given (75, 1, 96) for this combo box.
            IntermitentChargeLimit.SetItemSource(75, 1, 96);
            IntermitentChargeLimit.CanWrite = true;
            IntermitentChargeLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The frame comes from SetCapacityReleasePercentage, built from the whole
                        // BMS.
                        var pack = commLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            IntermitentChargeSetting.Configs.Add(IntermitentChargeLimit);
            SystemSettingViewGroups.Add(IntermitentChargeSetting);
            // The sixth group, at index 5, shows remaining, full and design capacity. These three
            // text boxes have no commands of their own.
            var RemainingElectricity = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            var RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            RemainingElectricity.Configs.Add(RemainingCapacity);
            var FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            RemainingElectricity.Configs.Add(FullyCapacity);
            var DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            RemainingElectricity.Configs.Add(DesignCapacity);
            // Here HasRead and HasWrite are set on the group rather than on each entry, so one
            // read and one write cover all three capacity values together.
            RemainingElectricity.HasRead = true;
            RemainingElectricity.HasWrite = true;
            // A single write sends all three capacity values in one frame built by
            // SetPACKCapacityInfo.
            RemainingElectricity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = commLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The group read asks for all capacity values of the selected pack through
            // GetPACKCapacityInfo.
            RemainingElectricity.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = commLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SystemSettingViewGroups.Add(RemainingElectricity);
            // The seventh group, at index 6, holds the cycle count. The write check below reads it
            // back as bms.SystemCfgs[6].Configs[0].
            var Circle = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            // SetItemSource receives (0, 1, 65535), and 65535 is also UInt16.MaxValue.
            var CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            CircleTimes.SetItemSource(0, 1, 65535);
            CircleTimes.IsTextBox = true;
            CircleTimes.CanWrite = true;
            CircleTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The stored value is checked before any services are resolved. It must be at
                // least 0 and less than UInt16.MaxValue; otherwise the command returns and nothing
                // is shown. The index [6] depends on this being the seventh group added.
                if (bms.SystemCfgs[6].Configs[0].SetValue < UInt16.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The cycle-count frame comes from SetNumberOfCharges, built from the
                            // whole BMS.
                            var pack = commLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            Circle.Configs.Add(CircleTimes);
            SystemSettingViewGroups.Add(Circle);
            // The last group, at index 7, holds two product-information entries, each with IsText
            // and IsTextBox set and its own write command.
            var ProductInfo = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            var BMSProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            var pack = commLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            ProductInfo.Configs.Add(BMSProductInfo);
            // The PACK product entry mirrors the BMS entry above but writes through
            // SetPACKProductInformation.
            var PACKProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfgmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfgmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Both product-information writes pass the whole BMS, and each sends
                            // its own frame.
                            var pack = commLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            ProductInfo.Configs.Add(PACKProductInfo);
            SystemSettingViewGroups.Add(ProductInfo);
            // Returns the eight groups in the order they were added. The index-based lookups above
            // rely on that order.
            return SystemSettingViewGroups;
        }
    }
}
