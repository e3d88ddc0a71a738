/*
 * Builds the list of setting groups for this RS232 protocol and gives each editable entry a
 * command that sends a calibration, write or read frame to the connected BMS. Every command
 * follows the same path. When it runs, it resolves the BMS, the task manager and the communication
 * link registered under the selected protocol name. It does nothing if the BMS is not connected.
 * Otherwise, on a background task, it pauses polling, queues the frame the link returns, then
 * resumes polling. Some commands reach values through fixed positions in the BMS's SystemCfgs, and
 * those positions match the order in which groups and entries are added here.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class YW_PACE_232_BP_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a new collection on each call, so no group or command is shared between calls.
        /// The result holds eight groups in this order: voltage, current, battery count, current
        /// limit, intermittent charge, capacity, cycle count, product info. Positions 1 and 6 are
        /// referenced by index in the reset and cycle-count commands below.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var pack = new ObservableCollection<SystemSettingPack>();
            // Groups and most entries are built with the BmsInstance held by this protocol. The
            // commands resolve the BMS again from BootStrapper when they run, so a command acts on
            // whatever BMS the container returns at click time.
            var VoltageSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };

            // Calibration entries show a text box and offer only a calibrate button. The link
            // method is handed the whole BMS, not this entry, when it builds its frame.
            VoltageSetting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    // Dependencies are resolved inside the command, on the calling thread, each
                    // time it is invoked, not when the page is built.
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the currently selected protocol name, so switching
                // protocols changes which CommunicationLink builds the frame without rebuilding
                // this page.
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    // When the BMS is not connected, the command returns with no feedback and
                    // starts no task. The check runs before the task starts, so a disconnect after
                    // this point is not seen here.
                    if (bmsIns.IsConnect)
                    {
                        // The work runs on a thread-pool task so the UI thread is not blocked
                        // while polling is paused. The command returns at once and receives no
                        // result or exception from the task.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the request is dropped and
                            // ContinuePolling is not called on this path.
                            if (!TaskMIns.StopPolling(true)) return;
                            // The link only builds the frame here; it is handed to the task
                            // manager's transfer queue on the next line.
                            SendPack retrur = comm.CalibrationReferenceVoltage(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            // Polling is resumed right after queuing, without waiting for a reply
                            // from the device.
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });
            // Total-voltage calibration repeats the reference-voltage steps and differs only in
            // the link method that builds the frame.
            VoltageSetting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.CalibrationTotalVoltage(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });

            // Becomes group index 0 in the returned collection.
            pack.Add(VoltageSetting);

            // Group index 1. Its entry order (charge current 0, zero current 1, discharge current
            // 2) is what the reset commands below index into.
            var CurrentSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };


            
            // Charge-current calibration has both a calibrate and a reset button. Both send a
            // frame from the same link method; the reset first zeroes the stored set value.
            CurrentSetting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.CalibrationChargingCurrent(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    // Reset follows the calibration path but clears the value first, so the frame
                    // built afterwards is built after the set value has been overwritten with zero
                    // instead of what the user typed.
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // Group 1, entry 0 is the charge-current entry in the order built
                            // above. A typed 25, for example, is overwritten with 0 before
                            // CalibrationChargingCurrent is given the BMS. Inserting a group or
                            // entry ahead of it changes which value is cleared.
                            bmsIns.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack retrur = comm.CalibrationChargingCurrent(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });
            // Zero-current calibration has no reset button; it only queues the frame built by
            // CurrentZeroCalibration.
            CurrentSetting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.CurrentZeroCalibration(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });
            // Discharge-current calibration mirrors the charge-current entry, with its own link
            // method and a reset that clears entry 2.
            CurrentSetting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.CalibrationDisChargingCurrent(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // Index 2 is the discharge-current entry because the zero-current
                            // entry sits between it and charge current. A typed 40, for example,
                            // becomes 0 before the frame is built.
                            bmsIns.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack retrur = comm.CalibrationDisChargingCurrent(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });

            pack.Add(CurrentSetting);

            // Group index 2 holds a single write-only entry for the number of batteries.
            var BMS_NUM_Setting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            BMS_NUM_Setting.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // This command makes no range check on the count before the frame is
                            // built.
                            SendPack retrur = comm.SetNumberOfBattery(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });

            pack.Add(BMS_NUM_Setting);

            #region 限流设置

            // Group index 3 holds two entries. The start-up current entry goes through the link;
            // the limit gear entry goes through this class's own ControlCommand.
            var CurrentLimit = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // Start-up current has both write and read. Write passes the whole BMS, while read
            // passes only the selected pack.
            var StartUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // The write frame comes from SetCurrentLimitParameters, built from the
                            // whole BMS at the moment the task runs.
                            SendPack retrur = comm.SetCurrentLimitParameters(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // Reading only queues a request frame for the selected pack; this
                            // command does not update the entry itself.
                            SendPack retrur = comm.ReadCurrentLimitParameters(bmsIns.SelectPack);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                }),
            };
            StartUpCurrent.SetItemSource(1, 1, 350);
            CurrentLimit.Configs.Add(StartUpCurrent);

            // Unlike the other entries, this one is built from a string key and no BMS. The Write
            // command finds it again through GlobalMaster by that same key, so the key here and
            // the one in the Write command must stay identical.
            var LimitGear = new SystemConfig("0x99_0809", Common.GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"),0)
            {
                IsCheckBox = true,
                CanWrite = true,
                CanRead = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate ()
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // The checkbox state picks the frame, in both cases for the selected
                            // pack. Checked (BValue true) sends ChargingCurrentLimitConfig;
                            // unchecked sends DischargingCurrentLimitConfig.
                            SendPack retrur = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ChargingCurrentLimitConfig : ControlCategory.DischargingCurrentLimitConfig, bmsIns.SelectPack);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                }),
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate ()
                {
                    // Read neither pauses polling nor queues a frame. When connected, it only sets
                    // DefaultStatus to true on a background task.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                            return;
                        });
                    }
                }),
            };
            LimitGear.SetItemSource(5, 1, 100);
            CurrentLimit.Configs.Add(LimitGear);



            pack.Add(CurrentLimit);
            #endregion


            // Group index 4 holds one combo-box entry, sent through SetCapacityReleasePercentage.
            var IntermitentChargeSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // Only a write command exists; this entry offers no read back from the device.
            var IntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.SetCapacityReleasePercentage(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            };
            IntermitentChargeLimit.SetItemSource(75, 1, 96);
            IntermitentChargeSetting.Configs.Add(IntermitentChargeLimit);

            pack.Add(IntermitentChargeSetting);

            // Group index 5 puts read and write on the group rather than on its three capacity
            // entries. One button pair covers remaining, full and design capacity together.
            var Electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            // The capacity entries have no commands of their own; they are plain text boxes
            // covered by the group-level commands.
            Electricity.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            Electricity.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            Electricity.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            Electricity.HasRead = true;
            Electricity.HasWrite = true;
            // Group write hands the whole BMS to SetPACKCapacityInfo, so one request is built for
            // the group rather than one per entry.
            Electricity.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bmsIns.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskMIns.StopPolling(true)) return;
                        SendPack retrur = comm.SetPACKCapacityInfo(bmsIns);
                        TaskMIns.Transfer_Enqueue(retrur);
                        TaskMIns.ContinuePolling(true);
                        return;
                    });
                }
            });
            // Group read requests capacity info for the selected pack only, through
            // GetPACKCapacityInfo.
            Electricity.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                if (bmsIns.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskMIns.StopPolling(true)) return;
                        SendPack retrur = comm.GetPACKCapacityInfo(bmsIns.SelectPack);
                        TaskMIns.Transfer_Enqueue(retrur);
                        TaskMIns.ContinuePolling(true);
                        return;
                    });
                }
            });
            pack.Add(Electricity);

            // Group index 6. The cycle-count Write command reads its own value back through
            // SystemCfgs[6].Configs[0], so this group must stay seventh and the entry first.
            var CircleSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            var CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            CircleTimes.SetItemSource(0, 1, 65535);
            CircleTimes.IsTextBox = true;
            CircleTimes.CanWrite = true;
            CircleTimes.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    // Only values from 0 through 65534 are sent. A value of 65535, or a negative
                    // one, skips the whole command silently, before the connection is even
                    // checked. For example, 300 passes and 65535 does not.
                    if (bmsIns.SystemCfgs[6].Configs[0].SetValue < 65535 && bmsIns.SystemCfgs[6].Configs[0].SetValue >= 0) 
                    {
                        var configM = BootStrapper.Resolve<ConfigManager>();
                        var TaskMIns = BootStrapper.Resolve<TaskManager>();
                        var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                        if (bmsIns.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!TaskMIns.StopPolling(true)) return;
                                SendPack retrur = comm.SetNumberOfCharges(bmsIns);
                                TaskMIns.Transfer_Enqueue(retrur);
                                TaskMIns.ContinuePolling(true);
                                return;
                            });
                        }
                    }
                });
            CircleSetting.Configs.Add(CircleTimes);
            pack.Add(CircleSetting);
            #region BMS/电池信息
            // Group index 7 holds two free-text entries (IsText) for BMS and pack product
            // information, both write-only.
            var BMSinfo =  new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };


            BMSinfo.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                    var configM = BootStrapper.Resolve<ConfigManager>();
                    var TaskMIns = BootStrapper.Resolve<TaskManager>();
                    var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            // The BMS product text goes through SetBMSProductInformation. The pack
                            // text below goes through SetPACKProductInformation, so each button
                            // queues only its own frame.
                            SendPack retrur = comm.SetBMSProductInformation(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            }); 
            BMSinfo.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText =true,
                IsTextBox =true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
                {
                    var bmsIns = BootStrapper.Resolve<BMS>();
                var configM = BootStrapper.Resolve<ConfigManager>();
                var TaskMIns = BootStrapper.Resolve<TaskManager>();
                var comm = BootStrapper.Resolve<CommunicationLink>(configM.SelectedProtocolName);
                    if (bmsIns.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!TaskMIns.StopPolling(true)) return;
                            SendPack retrur = comm.SetPACKProductInformation(bmsIns);
                            TaskMIns.Transfer_Enqueue(retrur);
                            TaskMIns.ContinuePolling(true);
                            return;
                        });
                    }
                })
            });
            pack.Add(BMSinfo);
            #endregion 
            // The groups are returned in the order they were added, which the index-based reset
            // and cycle-count commands depend on.
            return pack; 
        }
    }
}
