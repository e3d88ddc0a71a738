/*
 * Builds the settings pages this protocol shows, as an ordered list of SystemSettingPack groups
 * that each hold SystemConfig entries, and binds calibrate, reset, write and read buttons to
 * RelayCommands. Most commands follow one pattern. At click time they resolve the current BMS, the
 * TaskManager and the CommunicationLink named by ConfigManager.SelectedProtocolName from
 * BootStrapper, and check IsConnect. Then, on a background task, they stop polling, build a frame,
 * enqueue it and resume polling. Some commands reach back into currentBms.SystemCfgs by numeric
 * index, so the order in which packs and entries are added here must match those indices.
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
    public partial class BS_PACE_232_BP_V11 : RS232Protocal
    {
        /// <summary>
        /// Creates a fresh collection on each call, in a fixed order: voltage (0), current (1), BMS
        /// parameters (2), start-up current (3), intermittent charging (4), capacity (5), cycle
        /// count (6) and product info (7). The reset and cycle-count commands below index
        /// SystemCfgs with these positions, so inserting or reordering a pack or entry shifts their
        /// targets.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Nothing in this method persists the collection; the caller decides where it is
            // stored, including whether it becomes the SystemCfgs that the indexed lookups read.
            var systemCfg = new ObservableCollection<SystemSettingPack>();
            #region 0 电压
            // Each pack gets its title from a localized resource key, so the visible text can
            // change without touching this code.
            var volSetPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // A calibration entry has a text box for the reference value and a Calibrate button,
            // with no read or write command.
            SystemConfig baseVoltageSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Dependencies are resolved inside the command rather than when the page is
                    // built, so a click always uses the protocol link selected at that moment and
                    // the BMS instance registered at that moment.
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing, and no task is
                    // started.
                    if (currentBms.IsConnect)
                    {
                        // The serial exchange runs off the UI thread, so the button returns at
                        // once; there is no completion or error feedback to the caller.
                        Task.Factory.StartNew(() =>
                            {
                                //开启校准需要先停止轮询数据
                                if (!task.StopPolling(true)) { return; }
                                // The link receives the whole BMS object and builds the
                                // calibration frame from state held there, which presumably
                                // includes the value typed into this entry.
                                var pack = link.CalibrationReferenceVoltage(currentBms);
                                // The frame is queued while polling is paused, and polling resumes
                                // only after it is queued. An exception from the link or the queue
                                // ends the task before ContinuePolling runs.
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false)
            };
            volSetPack.Configs.Add(baseVoltageSet);
            // Same pattern as the base voltage entry, but the frame comes from
            // CalibrationTotalVoltage.
            SystemConfig totalVoltageSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {

                                // When StopPolling(true) returns false, the task leaves at once,
                                // so nothing is sent and ContinuePolling is not called.
                                if (!task.StopPolling(true)) { return; }
                                var pack = link.CalibrationTotalVoltage(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false)
            };
            volSetPack.Configs.Add(totalVoltageSet);
            systemCfg.Add(volSetPack);
            #endregion
            #region 1 电流
            // The current pack holds three entries in this order: charging (Configs[0]), zero
            // current (Configs[1]) and discharging (Configs[2]). The reset commands depend on that
            // order.
            var currentSetPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Besides Calibrate, this entry has a Reset button that sends the same
            // charging-current calibration frame with its value forced to zero.
            SystemConfig chargingCurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                // The calibrate path sends whatever value the user entered,
                                // unchanged.
                                if (!task.StopPolling(true)) { return; }
                                var pack = link.CalibrationChargingCurrent(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                if (!task.StopPolling(true)) { return; }
                                // If SystemCfgs is the list built here, index 1 is the current
                                // pack and Configs[0] is this charging-current entry. The zero is
                                // written before the frame is built so that the frame carries 0
                                // instead of the typed value. The entry keeps 0 afterwards.
                                currentBms.SystemCfgs[1].Configs[0].SetValue = 0;
                                var pack = link.CalibrationChargingCurrent(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false)
            };
            currentSetPack.Configs.Add(chargingCurrentSet);
            // Zero-current calibration has no Reset. Its frame comes from CurrentZeroCalibration.
            SystemConfig zeroCurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // This frame goes through the same stop, enqueue and resume sequence
                            // as the other calibrations.
                            var pack = link.CurrentZeroCalibration(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            currentSetPack.Configs.Add(zeroCurrentSet);
            // This entry mirrors the charging-current entry, with both Calibrate and Reset, but it
            // sends CalibrationDisChargingCurrent frames.
            SystemConfig disChargingCurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            var pack = link.CalibrationDisChargingCurrent(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // Configs[2] is this discharging entry only while the zero-current
                            // entry stays in the middle of the current pack. Swapping the Add
                            // calls would make this reset clear the zero-current value instead.
                            currentBms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = link.CalibrationDisChargingCurrent(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            currentSetPack.Configs.Add(disChargingCurrentSet);
            systemCfg.Add(currentSetPack);
            #endregion
            #region 2 BMS参数设置
            // This pack holds one writable text box for the battery count setting.
            var BMSParametersSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            SystemConfig BatterySeriesSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                if (!task.StopPolling(true)) { return; }
                                // SetNumberOfBattery builds its frame from the BMS object, so the
                                // value typed into the entry has to reach that object before the
                                // click.
                                var pack = link.SetNumberOfBattery(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false)
            };
            BMSParametersSet.Configs.Add(BatterySeriesSet);
            systemCfg.Add(BMSParametersSet);
            #endregion
            #region 3 启动电流设置
            // The start-up current pack has two entries, the limit value text box and a checkbox,
            // and both can be written and read.
            var startCurrentSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            SystemConfig startCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                if (!task.StopPolling(true)) { return; }
                                // Writing and reading use a matching pair of link methods:
                                // SetCurrentLimitParameters here and ReadCurrentLimitParameters in
                                // Read.
                                var pack = link.SetCurrentLimitParameters(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                    }
                }, false),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // Reads pass only currentBms.SelectPack, not the whole BMS. The
                            // request needs just the selected pack, and the reply is handled by
                            // whatever consumes the queued frame.
                            var pack = link.ReadCurrentLimitParameters(currentBms.SelectPack);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // The arguments (1, 1, 350) configure this entry's item source after construction. The
            // exact meaning of each argument is defined in SystemConfig.
            startCurrent.SetItemSource(1, 1, 350);
            startCurrentSet.Configs.Add(startCurrent);
            // This entry uses a different constructor. It has a string key, "0x99_0809", and gets
            // its label through GlobalMaster rather than ResourceManager. The Write command later
            // looks the same key up again, so the two strings must stay identical.
            SystemConfig gear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Only the BMS and TaskManager are resolved here, because the frame is built
                    // by this protocol's own ControlCommand rather than by the link.
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // The checkbox state chooses the command. When BValue is true it sends
                            // ControlCategory.Opence2150, and when false it sends Close2150, for
                            // the currently selected pack. The state is read from GlobalMaster's
                            // copy of the entry, not from the local variable gear.
                            var pack = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Opence2150: ControlCategory.Close2150), currentBms.SelectPack);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends no frame and does not touch polling. When connected, it only sets
                    // DefaultStatus to true on a background task.
                    var currentBms = BootStrapper.Resolve<BMS>();
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                }, false)
            };
            startCurrentSet.Configs.Add(gear);
            // Here SetItemSource is called after the entry has been added to the pack. Both calls
            // still happen before the collection is returned, so the order has no visible effect
            // within this method.
            gear.SetItemSource(5, 1, 100);
            systemCfg.Add(startCurrentSet);
            #endregion
            #region 4 断续充电设置
            // The intermittent charging pack holds a single combo box whose choice is written with
            // SetCapacityReleasePercentage.
            var intermitentChargingSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };



            // IsComboBox makes this entry pick from a list, populated by the SetItemSource call
            // below, rather than take free text.
            SystemConfig intermitentChargingLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            var pack = link.SetCapacityReleasePercentage(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // The arguments (75, 1, 96) define the choices offered in the combo box.
            intermitentChargingLimit.SetItemSource(75, 1, 96);
            intermitentChargingSet.Configs.Add(intermitentChargingLimit);
            systemCfg.Add(intermitentChargingSet);
            #endregion
            #region 5 电量信息
            // The capacity pack holds three text boxes: remaining, full and design capacity. None
            // of these entries has its own command.
            var powerSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSet.Configs.Add(remainingCapacity);
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSet.Configs.Add(fullyCapacity);

            SystemConfig designedCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSet.Configs.Add(designedCapacity);

            // Read and write are set at pack level, so one pair of buttons covers all three
            // capacity values with a single frame in each direction.
            powerSet.HasRead = true;
            powerSet.HasWrite = true;
            powerSet.Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // SetPACKCapacityInfo builds one frame from the BMS object, so it
                            // carries the three capacity values together.
                            var pack = link.SetPACKCapacityInfo(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }
                }, false);
            // The pack-level Read pairs with Write and requests the capacity info for the selected
            // pack only.
            powerSet.Read = new RelayCommand(() =>
            {
                var currentBms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var task = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (currentBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!task.StopPolling(true)) { return; }
                        var pack = link.GetPACKCapacityInfo(currentBms.SelectPack);
                        task.Transfer_Enqueue(pack);
                        task.ContinuePolling(true);
                    });

                }
            }, false);
            systemCfg.Add(powerSet);
            #endregion
            #region 循环次数
            // The cycle-count pack is expected at index 6. The Write command below reads its own
            // value back through that index.
            SystemSettingPack cycleCfgSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig cycleTimesSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    // If SystemCfgs is the list built here, SystemCfgs[6].Configs[0] is this
                    // cycle-count entry, so the check applies to the value the user typed.
                    var cycleNum = currentBms.SystemCfgs[6].Configs[0].SetValue;
                    // The bound check runs before the connection check. For example, 500 passes,
                    // while 65535 and any negative number are rejected, and then the click does
                    // nothing at all.
                    if (cycleNum < 65535 && cycleNum >= 0)
                    {
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var task = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (currentBms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task.StopPolling(true)) { return; }
                                var pack = link.SetNumberOfCharges(currentBms);
                                task.Transfer_Enqueue(pack);
                                task.ContinuePolling(true);
                            });
                        }
                    }
                }, false)
            };
            // The arguments (0, 1, 65535) match the bounds tested in the Write command above.
            cycleTimesSet.SetItemSource(0, 1, 65535);
            cycleCfgSet.Configs.Add(cycleTimesSet);
            systemCfg.Add(cycleCfgSet);

            #endregion
            #region 产品信息
            // Product info entries hold strings. Each has its own Write button and none has a
            // Read.
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText together with IsTextBox marks the entry as carrying text rather than a
            // number.
            SystemConfig BmsProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            // The BMS product string is sent with SetBMSProductInformation.
                            var pack = link.SetBMSProductInformation(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }

                }, false)
            };
            productInfo.Configs.Add(BmsProductInfo);
            // This entry mirrors the BMS product entry, but the pack-level string is sent with
            // SetPACKProductInformation.
            SystemConfig pacProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var currentBms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (currentBms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task.StopPolling(true)) { return; }
                            var pack = link.SetPACKProductInformation(currentBms);
                            task.Transfer_Enqueue(pack);
                            task.ContinuePolling(true);
                        });
                    }

                }, false)
            };
            productInfo.Configs.Add(pacProductInfo);
            systemCfg.Add(productInfo);



            #endregion

            // The caller gets all eight packs, with their commands already bound. Nothing is sent
            // to the device until a button is pressed.
            return systemCfg;
        }
    }



}
