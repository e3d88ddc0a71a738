/*
 * Supplies this RS232 protocol's configuration surface. It reuses the base temperature form rows,
 * writes the MOSFET and ambient temperature groups with frame codes 0xE0 and 0xE6, and builds the
 * ordered list of system-setting pages shown to the user. Each page holds setting rows whose flags
 * choose a text box, combo box or check box and which actions are offered, and whose RelayCommands
 * do the sending. Most commands follow one path: resolve the BMS, the task manager and the
 * CommunicationLink registered under the selected protocol name; then, only while connected, pause
 * polling on a background task, build a SendPack, queue it and resume polling. Some commands reach
 * back into bms.SystemCfgs by page and row position, so the build order below is part of the
 * contract.
 */
using GalaSoft.MvvmLight.Command;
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
    /// <summary>
    /// RS232协议
    /// </summary>
    public partial class PACE_RS232_TY16S_40373 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 把 0xE1 的两组放在 [4]、[5]，0xE7 的两组放在 [7]、[6]。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // All rows come from the base protocol, and the result is only passed through
            // WithTwoGroupE1 before being returned. Any difference from the base rows for this
            // device therefore comes from that call.
            return WithTwoGroupE1(base.GenFormConfig2());
        }

        /// <summary>
        /// 写温度时用同样的位置：0xE0 为 [4]、[5] 两组，0xE6 为 [7]、[6]。
        /// </summary>
        public override SendPack SetMOSFETHighTemperatureParameters(BMS bms) { return GenSendPack(0xE0, bms.Adr, TemperatureGroups(bms.FormCfg2[4], bms.FormCfg2[5])); }
        /// <summary>
        /// Both temperature writes index bms.FormCfg2 directly, so the list must hold at least
        /// eight rows laid out as GenFormConfig2 describes. The order of the two arguments decides
        /// which row fills which group of the frame, which is why the ambient call lists [7] before
        /// [6].
        /// </summary>
        public override SendPack SetAmbientTemperatureParameters(BMS bms) { return GenSendPack(0xE6, bms.Adr, TemperatureGroups(bms.FormCfg2[7], bms.FormCfg2[6])); }

        /// <summary>
        /// Builds eight pages in a fixed order: voltage (0), current (1), battery count (2),
        /// start-up current (3), intermittent charge (4), capacity (5), cycle (6) and product info
        /// (7). The reset and cycle commands address bms.SystemCfgs by positions that match this
        /// order, so inserting or moving a page or row changes what they touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> packs = new ObservableCollection<SystemSettingPack>();
            // Pages and most rows are bound to the inherited BmsInstance, while every command
            // below resolves its BMS from BootStrapper each time it runs.
            SystemSettingPack voltagePack = new SystemSettingPack(BmsInstance);
            voltagePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig baseVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage") , 0, BmsInstance);
            baseVoltageConfig.IsTextBox = true;
            // Each capability flag in this method is set together with its command: CanCalibration
            // with Calibration, CanReset with Reset, CanWrite with Write, CanRead with Read, and
            // HasRead/HasWrite with the page-level Read/Write.
            baseVoltageConfig.CanCalibration = true;
            // Services are resolved when the command runs, not when the page is built. The
            // CommunicationLink used is therefore whichever one is registered for the protocol
            // selected at click time.
            baseVoltageConfig.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // With no connection the command does nothing: no frame is built, polling is left
                // as it is, and no message is raised.
                if (bms.IsConnect)
                {
                    // The frame work runs on a thread-pool task, so the command returns at once;
                    // nothing waits for the task or passes its outcome back to the caller.
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        // If polling cannot be paused, the task returns before building anything,
                        // and ContinuePolling is not called on this path.
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // Pause, queue, resume: the calibration frame is queued while polling is
                        // stopped, and polling is resumed as soon as Transfer_Enqueue returns.
                        SendPack pack = communicationLink.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            voltagePack.Configs.Add(baseVoltageConfig);
            SystemConfig totalVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalVoltageConfig.IsTextBox = true;
            totalVoltageConfig.CanCalibration = true;
            // Same path as the reference-voltage row; only the frame builder differs.
            totalVoltageConfig.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // The total-voltage frame comes from CalibrationTotalVoltage, using the
                        // same BMS instance resolved above.
                        SendPack pack = communicationLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            voltagePack.Configs.Add(totalVoltageConfig);
            packs.Add(voltagePack);
            // The current page becomes index 1 and holds, in order, charge (0), zero (1) and
            // discharge (2). The reset commands below depend on these positions.
            SystemSettingPack currentPack = new SystemSettingPack(BmsInstance);
            currentPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig cCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cCurrentConfig.CanCalibration = true;
            cCurrentConfig.IsTextBox = true;
            // Charge-current calibration builds its frame with CalibrationChargingCurrent, the
            // same builder the reset below uses.
            cCurrentConfig.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            cCurrentConfig.CanReset = true;
            // A reset is a calibration with the value forced to zero. It clears the stored set
            // value and then sends the same CalibrationChargingCurrent frame as the calibration
            // command above.
            cCurrentConfig.Reset = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // SystemCfgs[1].Configs[0] matches this page and row: current is the
                        // second page added, and the charge-current row is its first entry. The
                        // zero is written after polling is paused and before the frame is built,
                        // so the value is already 0 when CalibrationChargingCurrent runs.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            currentPack.Configs.Add(cCurrentConfig);
            SystemConfig zeroCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCurrentConfig.IsTextBox = true;
            zeroCurrentConfig.CanCalibration = true;
            // Zero-current has a calibration command but no reset, unlike its charge and discharge
            // neighbours.
            zeroCurrentConfig.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // This frame comes from CurrentZeroCalibration, with no value cleared
                        // beforehand.
                        SendPack pack = communicationLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
               
            });
            currentPack.Configs.Add(zeroCurrentConfig);
            SystemConfig dCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            dCurrentConfig.CanCalibration = true;
            dCurrentConfig.IsTextBox = true;
            dCurrentConfig.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // Discharge calibration uses CalibrationDisChargingCurrent, which the
                        // reset below reuses after clearing the value.
                        SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            dCurrentConfig.CanReset = true;
            dCurrentConfig.Reset = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // Configs[2] is the discharge row (charge 0, zero 1, discharge 2 on page
                        // 1). Adding a row before it on this page would make this reset clear a
                        // different value.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0; 
                        SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
                
            });
            currentPack.Configs.Add(dCurrentConfig);
            packs.Add(currentPack);
            // Page index 2 has a single battery-count row that can be written but not read.
            SystemSettingPack bmsNumberSetting = new SystemSettingPack(BmsInstance);
            bmsNumberSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig bmsNumSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            bmsNumSetting.IsTextBox = true;
            bmsNumSetting.CanWrite = true;
            bmsNumSetting.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // The count is sent through SetNumberOfBattery, built from the whole BMS.
                        SendPack pack = communicationLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            bmsNumberSetting.Configs.Add(bmsNumSetting);
            packs.Add(bmsNumberSetting);
            // Page index 3 holds the start-up current row and the limit-gear row.
            SystemSettingPack  startUpCurrentSettingPack = new SystemSettingPack (BmsInstance);
            startUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startupCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0,BmsInstance);
            startupCurrentConfig.SetItemSource(1, 1, 350 );
            startupCurrentConfig.CanWrite = true;
            startupCurrentConfig.IsTextBox = true;
            startupCurrentConfig.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // Writing builds its frame with SetCurrentLimitParameters from the whole
                        // BMS.
                        SendPack pack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            startupCurrentConfig.CanRead = true; 
            startupCurrentConfig.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // Reads pass only bms.SelectPack to the frame builder, while the writes
                        // pass the whole BMS.
                        SendPack pack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(startupCurrentConfig);
            // Unlike the other rows, this one is created with a string key and a GlobalMaster
            // title and no BmsInstance. The write command looks the row up again by the same key,
            // so the two strings must stay identical.
            SystemConfig limitGearConfig = new SystemConfig("0x99_0809",GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGearConfig.SetItemSource(5, 1, 100);
            limitGearConfig.IsCheckBox = true;
            limitGearConfig.CanWrite = true;
            limitGearConfig.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Only the task manager is resolved here, because this frame is not built through
                // a CommunicationLink.
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>(); 
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // The BValue of the row found by key picks ENABLE or NOT_ENABLE. The frame
                        // is built by this protocol's own ControlCommand for the selected pack.
                        SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ENABLE : ControlCategory.NOT_ENABLE, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            limitGearConfig.CanRead = true;
            // Read sends no frame and does not pause polling. It only sets the inherited
            // DefaultStatus flag to true on a background task.
            limitGearConfig.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        DefaultStatus = true; 
                    }); 
                }
            }); 
            startUpCurrentSettingPack.Configs.Add(limitGearConfig); 
            packs.Add(startUpCurrentSettingPack);
            // Page index 4 has one combo-box row with a write command and no read.
            SystemSettingPack intermittentPowerSettingPack = new SystemSettingPack(BmsInstance);
            intermittentPowerSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermittentPowerConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0,BmsInstance);
            intermittentPowerConfig.IsComboBox = true;
            intermittentPowerConfig.SetItemSource(75, 1, 96);
            intermittentPowerConfig.CanWrite = true;
            intermittentPowerConfig.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // The value goes out through SetCapacityReleasePercentage, built from the
                        // whole BMS.
                        SendPack pack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
                
            });
            intermittentPowerSettingPack.Configs.Add(intermittentPowerConfig);
            packs.Add(intermittentPowerSettingPack);
            // Page index 5 holds remaining, full and design capacity. Its three rows carry no
            // commands of their own, and the Read and Write assigned below belong to the page
            // itself.
            SystemSettingPack powerSettingPack = new SystemSettingPack(BmsInstance);
            powerSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0,BmsInstance);
            remainCapacityConfig.IsTextBox = true;
            powerSettingPack.Configs.Add(remainCapacityConfig);
            SystemConfig fullyCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullyCapacityConfig.IsTextBox = true;
            powerSettingPack.Configs.Add(fullyCapacityConfig);
            SystemConfig designCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacityConfig.IsTextBox = true;
            powerSettingPack.Configs.Add(designCapacityConfig);
            // Page-level commands are switched on here in place of per-row buttons.
            powerSettingPack.HasRead = true;
            powerSettingPack.HasWrite = true;
            powerSettingPack.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return; 
                        }
                        // One SetPACKCapacityInfo frame is built from the BMS for this page's
                        // write.
                        SendPack pack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack); 
                        taskManager.ContinuePolling();
                    });
                }
            });
            powerSettingPack.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The page read passes bms.SelectPack, following the same pattern as the
                        // start-up current read.
                        SendPack pack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            packs.Add(powerSettingPack);
            // Page index 6 holds the cycle-count row that the range check below addresses.
            SystemSettingPack circleSetting = new SystemSettingPack(BmsInstance);
            circleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig circleTimesConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0,BmsInstance);
            circleTimesConfig.SetItemSource(0, 1, 65535);
            circleTimesConfig.IsTextBox = true;
            circleTimesConfig.CanWrite = true;
            circleTimesConfig.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs before anything else is resolved. SystemCfgs[6].Configs[0]
                // is this cycle-count row on the seventh page. Values 0 through 65534 continue
                // (for example, 300 is sent), while 65535 or a negative value makes the command do
                // nothing, with no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            // Only after the range check and the connection test does the task
                            // build the SetNumberOfCharges frame.
                            SendPack pack = communicationLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });
            circleSetting.Configs.Add(circleTimesConfig);
            packs.Add(circleSetting);
            // Page index 7 holds two product-info rows, one for the BMS and one for the pack. Each
            // is written by its own frame builder, and neither has a read command.
            SystemSettingPack productInfoSettingPack = new SystemSettingPack(BmsInstance);
            productInfoSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig productInfoConfig  = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0,BmsInstance);
            productInfoConfig.IsText = true;
            productInfoConfig.IsTextBox = true;
            productInfoConfig.CanWrite = true;
            productInfoConfig.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The BMS product information frame comes from SetBMSProductInformation.
                        SendPack pack = communicationLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(); 
                    });
                }
            });
            productInfoSettingPack.Configs.Add(productInfoConfig);
            SystemConfig productInfo2Config  = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0,BmsInstance);
            productInfo2Config.IsText = true;
            productInfo2Config.IsTextBox = true;
            productInfo2Config.CanWrite = true;
            productInfo2Config.CanWrite = true;
            productInfo2Config.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The pack product information frame comes from SetPACKProductInformation,
                        // on the same pause-queue-resume path.
                        SendPack pack = communicationLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            productInfoSettingPack.Configs.Add(productInfo2Config);
            packs.Add(productInfoSettingPack);
            // The list is returned in build order, which is the order the positional lookups in
            // the reset and cycle commands assume.
            return packs;
        }
    }
}
