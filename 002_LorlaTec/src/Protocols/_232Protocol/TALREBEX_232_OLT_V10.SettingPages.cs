/*
 * Builds the settings pages for this RS-232 protocol as eight SystemSettingPack groups: voltage
 * calibration, current calibration, battery count, start-up current limit, intermittent charge,
 * pack capacity, discharge count and product information. Each group holds SystemConfig entries
 * whose flags choose the editor and the buttons shown. Most buttons are RelayCommands that, when
 * executed, resolve the shared BMS, ConfigManager, TaskManager and the CommunicationLink
 * registered under the selected protocol name, and do nothing unless the BMS reports a connection.
 * The work then moves to a background task that stops polling, builds one SendPack, queues it on
 * the TaskManager and resumes polling. Some commands reach entries through e.SystemCfgs by
 * position, and those positions match the order in which packs and entries are added here.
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
    public partial class TALREBEX_232_OLT_V10 : RS232Protocal
    {

        /// <summary>
        /// Returns a new collection on each call, with packs added in a fixed order: 0 voltage, 1
        /// current, 2 battery count, 3 start-up limit, 4 intermittent charge, 5 capacity, 6
        /// discharge count, 7 product information. The reset commands read e.SystemCfgs[1] and the
        /// discharge-count write reads e.SystemCfgs[6]. If SystemCfgs holds this list, inserting or
        /// moving a pack changes which entries those indices reach.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> settingPackList = new ObservableCollection<SystemSettingPack>();
            // Packs and entries are bound to BmsInstance when they are built, while every command
            // below looks up the BMS through BootStrapper only when it runs.
            SystemSettingPack sysVpack = new SystemSettingPack(BmsInstance);
            sysVpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            #region 电压

            //基准电压校准
            var calibraBasicVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Dependencies are resolved at execution time, so the link used is the one
                    // registered for whichever protocol name is selected when the button is
                    // pressed, not when the page was built.
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // When the BMS is not connected the command returns silently: no task is
                    // started, nothing is queued and polling is left running.
                    if (e.IsConnect)
                    {
                        // Stopping polling and queuing the frame run on a thread-pool task, so the
                        // command returns to the UI at once and nothing waits for the send to
                        // finish.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling has to be stopped before the frame is queued. If StopPolling
                            // returns false the task ends without building a frame and without
                            // calling ContinuePolling.
                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // The link receives the whole BMS object rather than this entry, so
                            // the frame is built from whatever the link reads off e.
                            SendPack send = link.CalibrationReferenceVoltage(e);
                            taskM.Transfer_Enqueue(send);
                            // Polling resumes only after the frame is in the transfer queue, so
                            // the enqueue always happens while polling is stopped.
                            taskM.ContinuePolling();
                        });
                    }
                }, false)
            };
            sysVpack.Configs.Add(calibraBasicVoltage);

            //总电压校准
            var calibraTotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // Total-voltage calibration follows the same stop, queue and resume
                            // sequence as the reference-voltage entry. Only the frame builder
                            // differs.
                            SendPack send = link.CalibrationTotalVoltage(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false)
            };
            sysVpack.Configs.Add(calibraTotalVoltage);


            // The voltage pack is added first, at index 0, and holds two entries: the reference
            // calibration and then the total calibration.
            settingPackList.Add(sysVpack);

            #endregion

            #region 电流
            // Entry order in this pack matters: charge is at 0, zero current at 1 and discharge at
            // 2. These are the Configs indices that the two reset commands write to.
            SystemSettingPack sysIpack = new SystemSettingPack(BmsInstance);
            sysIpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            //充电校准
            var calibraChg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // Charge calibration queues the frame from CalibrationChargingCurrent.
                            // The Reset command below sends the same frame type.
                            SendPack send = link.CalibrationChargingCurrent(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // Reset stores 0 in e.SystemCfgs[1].Configs[0], which is the charge
                            // entry's position in the current pack, and then builds the same
                            // charging calibration frame. The result is a charge calibration with
                            // a set value of 0. The value is written only after StopPolling
                            // succeeds, so a failed stop leaves it unchanged.
                            e.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack send = link.CalibrationChargingCurrent(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false)
            };

            sysIpack.Configs.Add(calibraChg);

            //0电流校准
            var calibra0ChgDisChg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {

                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // Zero-current calibration has no Reset command, unlike the charge and
                            // discharge entries on either side of it.
                            SendPack send = link.CurrentZeroCalibration(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false)

            };
            sysIpack.Configs.Add(calibra0ChgDisChg);

            //放电校准
            var calibraDisChg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            SendPack send = link.CalibrationDisChargingCurrent(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // Index 2 is the discharge entry, the third one added to the current
                            // pack. As in the charge reset, its set value is zeroed before
                            // CalibrationDisChargingCurrent builds the frame.
                            e.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack send = link.CalibrationDisChargingCurrent(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false)
            };
            sysIpack.Configs.Add(calibraDisChg);

            // The current pack is second in the list, matching the SystemCfgs[1] used by both
            // resets above.
            settingPackList.Add(sysIpack);
            #endregion

            #region BMS/PACK基本信息
            SystemSettingPack sysBasicInfoPack = new SystemSettingPack(BmsInstance);
            sysBasicInfoPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            // The battery-count entry has only a Write command. It has no Read, so nothing on this
            // page asks the device for the current count.
            var write_BMS_PACK_NUM = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // SetNumberOfBattery takes the whole BMS, like the other write
                            // commands.
                            SendPack send = link.SetNumberOfBattery(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false)
            };
            sysBasicInfoPack.Configs.Add(write_BMS_PACK_NUM);
            // The battery-count pack sits at index 2 and is the only pack with a single write-only
            // text box.
            settingPackList.Add(sysBasicInfoPack);
            #endregion

            #region 电池管理系统设置启动的限流模式
            SystemSettingPack sysConfigOutputLimiting = new SystemSettingPack(BmsInstance);
            sysConfigOutputLimiting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // This entry is configured through statements after construction instead of an object
            // initialiser. The result is an ordinary SystemConfig that has both Write and Read.
            var write0X9908 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            write0X9908.SetItemSource(1, 1, 350);
            write0X9908.CanWrite = true;
            write0X9908.IsTextBox = true;
            write0X9908.Write = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // The write builds its frame from e through SetCurrentLimitParameters,
                        // using the same stop, queue and resume sequence as the calibrations.
                        SendPack send = link.SetCurrentLimitParameters(e);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);
            write0X9908.CanRead = true;
            write0X9908.Read = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // Read commands pass only e.SelectPack, while write commands pass the
                        // whole BMS. The command only queues the request frame and does not handle
                        // the reply.
                        SendPack send = link.ReadCurrentLimitParameters(e.SelectPack);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);

            sysConfigOutputLimiting.Configs.Add(write0X9908);



            // This entry uses the key-taking constructor and GlobalMaster strings instead of
            // BmsInstance. The key "0x99_0809" must match the one looked up in Write so that the
            // send reflects this checkbox.
            SystemConfig limit_0809 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            // This is the only checkbox entry in the method.
            limit_0809.SetItemSource(5, 1, 100);
            limit_0809.IsCheckBox = true;
            limit_0809.CanWrite = true;
            limit_0809.Write = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // The frame is built by ControlCommand, called directly instead of through
                        // a CommunicationLink. The category is Enable when the checkbox's BValue
                        // is true and Clearance when it is false, and the target is the selected
                        // pack.
                        SendPack send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Enable : ControlCategory.Clearance, e.SelectPack);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);
            limit_0809.CanRead = true;
            limit_0809.Read = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        // This Read neither sends a frame nor stops polling. It only sets
                        // DefaultStatus to true from a background task.
                        DefaultStatus = true;
                    });
                }
            }, false);
            sysConfigOutputLimiting.Configs.Add(limit_0809);
            // The start-up limit pack is at index 3 and holds the numeric limit first and the
            // checkbox second.
            settingPackList.Add(sysConfigOutputLimiting);
            #endregion

            #region 电池管理系统设置间断充电模式
            SystemSettingPack sysConfigInterChg = new SystemSettingPack(BmsInstance);
            sysConfigInterChg.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var write0X990D = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
            };
            // This is the only combo box in the method; every other editable entry is a text box
            // or, for 0x99_0809, a checkbox.
            write0X990D.SetItemSource(75, 1, 96);
            write0X990D.CanWrite = true;
            write0X990D.Write = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // SetCapacityReleasePercentage builds the intermittent-charge frame from
                        // the whole BMS. There is no Read for this entry.
                        SendPack send = link.SetCapacityReleasePercentage(e);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);
            sysConfigInterChg.Configs.Add(write0X990D);
            settingPackList.Add(sysConfigInterChg);

            #endregion

            #region PACK容量信息

            SystemSettingPack packCapacityInfo = new SystemSettingPack(BmsInstance);
            packCapacityInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var remainingCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            packCapacityInfo.Configs.Add(remainingCap);

            var fullCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            packCapacityInfo.Configs.Add(fullCap);

            var designCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            packCapacityInfo.Configs.Add(designCap);
            // Read and Write belong to this pack rather than to its entries. HasRead and HasWrite
            // are set here, and the three capacity entries have no commands, so one frame covers
            // the remaining, full and design capacities together.
            packCapacityInfo.HasRead = true;
            packCapacityInfo.HasWrite = true;
            packCapacityInfo.Write = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // A pack-level write queues a single SetPACKCapacityInfo frame built from
                        // e.
                        SendPack send = link.SetPACKCapacityInfo(e);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);
            packCapacityInfo.Read = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskM = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (e.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {

                        if (!taskM.StopPolling())
                        {
                            return;
                        }
                        // A pack-level read passes only the selected pack, the same as the
                        // start-up limit read.
                        SendPack send = link.GetPACKCapacityInfo(e.SelectPack);
                        taskM.Transfer_Enqueue(send);
                        taskM.ContinuePolling();
                    });
                }
            }, false);
            // The capacity pack is at index 5. Its entries are plain text boxes with no per-entry
            // buttons.
            settingPackList.Add(packCapacityInfo);
            #endregion

            #region 放电计数
            SystemSettingPack discharge = new SystemSettingPack(BmsInstance);
            discharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var circle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circle.SetItemSource(0, 1, ushort.MaxValue);
            circle.IsTextBox = true;
            circle.CanWrite = true;
            circle.Write = new RelayCommand(() =>
            {
                var e = BootStrapper.Resolve<BMS>();
                // This range check runs on the UI thread, before the connection test. It accepts 0
                // through 65534: for example, a SetValue of 65535 (ushort.MaxValue) fails the
                // strict less-than test and the command does nothing, with no message. Index 6 is
                // this pack's position in the list and Configs[0] is this entry.
                if (e.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && e.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // SetNumberOfCharges reads the count from e, so the guard above and
                            // the builder have to refer to the same entry.
                            SendPack send = link.SetNumberOfCharges(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }
            }, false);
            discharge.Configs.Add(circle);
            // The discharge-count pack is added seventh, at index 6, which is the position used by
            // the guard in its own Write command.
            settingPackList.Add(discharge);
            #endregion

            #region 产品信息
            SystemSettingPack productioninfo = new SystemSettingPack(BmsInstance);
            productioninfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            // Both product-information entries set IsText together with IsTextBox and offer only
            // Write.
            var bms_prod_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // The BMS information frame comes from SetBMSProductInformation. It is
                            // queued the same way as the numeric writes.
                            SendPack send = link.SetBMSProductInformation(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false),
            };
            productioninfo.Configs.Add(bms_prod_info);
            var pack_prod_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var e = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskM = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (e.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (!taskM.StopPolling())
                            {
                                return;
                            }
                            // The pack information entry uses SetPACKProductInformation but is
                            // otherwise the same as the BMS entry above it.
                            SendPack send = link.SetPACKProductInformation(e);
                            taskM.Transfer_Enqueue(send);
                            taskM.ContinuePolling();
                        });
                    }
                }, false),
            };
            productioninfo.Configs.Add(pack_prod_info);
            settingPackList.Add(productioninfo);
            #endregion
            // Building this list sends nothing. Frames are queued only when one of its commands
            // executes while the BMS is connected.
            return settingPackList;
        }
    }
}
