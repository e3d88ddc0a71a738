/*
 * Builds the settings pages for a serial battery-management protocol as thirteen SystemSettingPack
 * groups, in a fixed order. Each group holds SystemConfig entries whose RelayCommands calibrate,
 * write or read values on the connected device. Most commands resolve the BMS, ConfigManager,
 * TaskManager and the CommunicationLink for the selected protocol when pressed, not when the page
 * is built. On a thread-pool task they then pause polling, enqueue one SendPack and resume
 * polling. Several handlers read input through bms.SystemCfgs[pack].Configs[item] using the
 * positions in which packs and configs are added here, so the order of the Add calls matters. The
 * module page stores values in an SQLite table, and the last three pages build raw frames with
 * GenB35CMD and GenCommand.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UnitsNet.Units;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V35_51845 : RS232Protocal
    {
        /// <summary>
        /// 应用系统设置
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are appended in a fixed order: voltage 0, current 1, battery count 2, current
            // limit 3, intermittent charge 4, capacity 5, cycle count 6, product info 7, module 8,
            // cloud SN 9, Bluetooth name 10, SSID 11, connect network 12. The hard-coded
            // SystemCfgs indices below (1, 6, 8, 9, 10, 11, 12) line up with this order, so
            // inserting or moving a pack shifts what those handlers read.
            var result = new ObservableCollection<SystemSettingPack>();
            #region 采样校准界面
            // Voltage calibration page (index 0): two entries, base voltage then total voltage,
            // each with only a Calibration command and no Read or Write.
            var pack_CalibrationSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            // The services are resolved inside the command body, so each press uses whatever
            // protocol is selected in ConfigManager at that moment. The same pattern repeats in
            // nearly every command below.
            SystemConfig configVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    // IsConnect is checked on the calling thread before any task starts; when the
                    // device is not connected the press does nothing and shows no message.
                    if (bms.IsConnect)
                    {
                        // Task.Factory.StartNew moves the stop, enqueue and resume sequence onto a
                        // thread-pool thread. If StopPolling(true) returns false the task exits at
                        // once: no command is built and ContinuePolling is not called from here.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The link builds the reference-voltage request from the whole BMS
                            // object. The request is handed to Transfer_Enqueue, and polling is
                            // resumed straight after with no pause in this code, unlike the
                            // raw-frame handlers near the end, which sleep 3000 ms.
                            var dataParse = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            pack_CalibrationSet.Configs.Add(configVoltage);

            // Total-voltage entry: same sequence as the base-voltage entry, but the request comes
            // from CalibrationTotalVoltage.
            SystemConfig configTW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            // Both entries go into the same pack, and the pack is added to result as index 0.
            pack_CalibrationSet.Configs.Add(configTW);
            result.Add(pack_CalibrationSet);
            #endregion
            #region 应用系统设置

            #region 电流采样校准
            // Current calibration page (index 1). Its Configs keep the order charging 0, zero 1,
            // discharging 2, and the Reset commands below address the charging and discharging
            // entries by those positions.
            var currentCalibrationSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            // The charging-current entry has two commands: Calibration sends the value as entered,
            // and Reset first forces it to zero.
            SystemConfig currentChargingConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // CalibrationChargingCurrent builds its request from the BMS state, so
                            // it is expected to pick up the value held in the charging entry.
                            var dataParse = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Reset writes 0 into SystemCfgs[1].Configs[0], the charging entry by
                            // position, and then sends the same CalibrationChargingCurrent
                            // request. A reset is therefore a calibration with value 0. The
                            // overwrite happens only after polling has stopped successfully, so if
                            // StopPolling fails the entered value is left as it was.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var dataParse = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };

            // Adding order fixes this entry at Configs[0], the position the Reset above writes to.
            currentCalibrationSet.Configs.Add(currentChargingConfig);

            // Zero-current entry (Configs[1]): calibration only and no Reset. It sends
            // CurrentZeroCalibration built from the BMS.
            SystemConfig currentZeroConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            // Must stay second in the pack so that the discharging entry remains at Configs[2].
            currentCalibrationSet.Configs.Add(currentZeroConfig);

            // Discharging-current entry: the same Calibration and Reset pair as the charging
            // entry, built on CalibrationDisChargingCurrent.
            SystemConfig currentDisChargingConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Zeroes SystemCfgs[1].Configs[2], the discharging entry by position,
                            // before sending the same discharging calibration request.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var dataParse = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })

            };
            currentCalibrationSet.Configs.Add(currentDisChargingConfig);


            // The current page becomes index 1 in result, which the two Reset handlers rely on.
            result.Add(currentCalibrationSet);
            #endregion

            // 电池数量设置
            var numberOfBatterySetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };

            // Battery-count page (index 2): one text entry with Write only, sent through
            // SetNumberOfBattery with the whole BMS.
            SystemConfig numberOfBatteryConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            numberOfBatterySetting.Configs.Add(numberOfBatteryConfig);
            result.Add(numberOfBatterySetting);

            // 启动电流限制设置
            var CurrentLimitSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            // Start-up current entry: Write builds SetCurrentLimitParameters from the whole BMS,
            // while Read builds ReadCurrentLimitParameters from bms.SelectPack only.
            SystemConfig currentLimitConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            // Called after the initializer, so the item source is set on the finished entry before
            // it joins the pack.
            currentLimitConfig.SetItemSource(1, 1, 350);
            CurrentLimitSetting.Configs.Add(currentLimitConfig);

            // This entry uses a different constructor: a string key "0x99_0809" and a label from
            // GlobalMaster, with no BmsInstance. The Write below finds it again through
            // GlobalMaster.GetSystemConfig with the same literal, so the two strings must stay
            // identical.
            SystemConfig startUpCurrentLimitConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Unlike the other entries, this Write resolves neither ConfigManager nor a
                    // CommunicationLink, because the command is built by this protocol class
                    // itself.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var flag = GlobalMaster.GetSystemConfig("0x99_0809");
                            // The checkbox state picks the command: BValue true sends
                            // B35_LimitGear_On and false sends B35_LimitGear_Off. Both are built
                            // by this class's own ControlCommand for bms.SelectPack.
                            var dataParse = ControlCommand(flag.BValue ? ControlCategory.B35_LimitGear_On : ControlCategory.B35_LimitGear_Off, bms.SelectPack);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends nothing to the device and does not stop polling. Its task only
                    // sets DefaultStatus to true.
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            DefaultStatus = true;
                        }));
                    }
                })
            };
            startUpCurrentLimitConfig.SetItemSource(5, 1, 100);

            CurrentLimitSetting.Configs.Add(startUpCurrentLimitConfig);

            // The current-limit page, holding the start-up current entry and the gear checkbox,
            // becomes index 3.
            result.Add(CurrentLimitSetting);

            #region 断续充设置
            var flashingSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };

            // Intermittent-charge page (index 4): one combo-box entry whose Write sends
            // SetCapacityReleasePercentage built from the whole BMS.
            SystemConfig intermittentChargeLowerLimitConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            // The item source is set before the entry is added, so the combo box has its range
            // once the page is shown.
            intermittentChargeLowerLimitConfig.SetItemSource(75, 1, 96);


            flashingSetting.Configs.Add(intermittentChargeLowerLimitConfig);
            result.Add(flashingSetting);

            #endregion
            #region 电量
            // Capacity page (index 5): three text entries with no commands of their own. The
            // pack-level HasRead, HasWrite, Read and Write act on all three together.
            var electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };

            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            SystemConfig actualCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            electricity.Configs.Add(remainingCapacity);
            electricity.Configs.Add(fullyCapacity);
            electricity.Configs.Add(actualCapacity);
            // Both flags are set, so the pack offers Read and Write commands of its own instead of
            // per-entry buttons.
            electricity.HasRead = true;
            electricity.HasWrite = true;
            // Pack Write sends SetPACKCapacityInfo built from the whole BMS, which covers the
            // remaining, full and design capacity entries in one request.
            electricity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var dataParse = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            // Pack Read requests GetPACKCapacityInfo for bms.SelectPack only, through the same
            // stop, enqueue and resume sequence.
            electricity.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var dataParse = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(electricity);
            #endregion

            #region 循环次数
            var circleTimes = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };

            // Cycle-count page (index 6): one entry at Configs[0], the position the Write guard
            // reads.
            SystemConfig MaxcircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // This guard runs on the calling thread before the connection check. Only
                    // values from 0 up to 65534 pass, since the test is below 0xFFFF. For example,
                    // 500 is sent, while -1, 65535 or 70000 are dropped with no message and
                    // polling is never paused.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 0xffff && bms.SystemCfgs[6].Configs[0].SetValue >= 0x0000)
                    {
                        var pCfg = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;
                                // SetNumberOfCharges builds the request from the BMS, whose
                                // cycle-count entry has just passed the range check.
                                var dataParse = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(dataParse);
                                taskManager.ContinuePolling(true);
                            }));
                        }
                    }
                })
            };
            MaxcircleTimes.SetItemSource(0, 1, 65535);
            circleTimes.Configs.Add(MaxcircleTimes);

            result.Add(circleTimes);
            #endregion

            #region 产品信息
            // Product-information page (index 7): two free-text entries, each with its own Write
            // and no Read.
            var productInfoSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };

            // IsText together with IsTextBox marks this as a string entry. Its Write sends
            // SetBMSProductInformation built from the whole BMS.
            SystemConfig SNSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }

                })
            };
            // Second product entry: same shape as the first, but its Write sends
            // SetPACKProductInformation.
            SystemConfig productInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var pCfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(new Action(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var dataParse = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(dataParse);
                            taskManager.ContinuePolling(true);
                        }));
                    }
                })
            };
            productInfoSetting.Configs.Add(SNSetting);
            productInfoSetting.Configs.Add(productInformation);

            result.Add(productInfoSetting);
            #endregion
            #region B35 Module Info
            var userCfg = BootStrapper.Resolve<ConfigManager>();
            // Module information page (index 8), flagged IsHide. Its Configs are status 0, MAC 1,
            // firmware 2, license 3, rssi 4, ssid 5 and password 6. The Write below reads
            // positions 1 to 6 by index, so this order must be kept.
            var module = new SystemSettingPack(BmsInstance)
            {
                IsHide =true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };

            SystemConfig B35ModuleStatusSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(B35ModuleStatusSetting);
            SystemConfig MacAddressDisplay = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(MacAddressDisplay);
            SystemConfig FirmwareDisplay = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(FirmwareDisplay);
            // The last four entries use literal labels instead of resource keys.
            SystemConfig license = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(license);
            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(rssi);
            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(ssid);
            SystemConfig password = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            module.Configs.Add(password);
            module.HasRead = true;
            module.HasWrite = true;
            // Read requests GetSpecialPara for bms.SelectPack through the usual stop, enqueue and
            // resume sequence on a thread-pool task.
            module.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var dataParse = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            // Write does not talk to the device. It runs directly on the thread that invokes the
            // command, with no task and no connection check, and only records the shown values in
            // SQLite. That is also why Notice.Show can be called below without DispatcherHelper.
            module.Write = new RelayCommand(() =>
            {
                var sb = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets every press run this statement, leaving an
                // existing table untouched. Each press then adds one new row. All data columns are
                // NOT NULL, which is why every inserted value falls back to an empty string.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sb.ToString());
                var sb1 = new StringBuilder();
                sb1.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local DateTime.Now written as text in yyyy-MM-dd HH:mm:ss
                // form, for example 14:05 and 9 seconds becomes 14:05:09.
                sb1.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values come from BmsInstance, not from the resolved BMS. A null becomes an empty
                // string so the NOT NULL columns accept it. Each single quote is doubled so it
                // stays inside the SQL string literal: ab'c is written as 'ab''c'. The status
                // entry, Configs[0], is not stored.
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                sb1.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''") + "'");
                sb1.AppendLine(");");
                // ExecuteNonQuery returns an affected-row count. A count above zero shows the
                // success notice, and zero or less shows the Fault notice, each for 3 seconds.
                var result1 = SQLiteHelper.ExecuteNonQuery(sb1.ToString());
                if (result1 > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            // The pack also shows a connect-style button, relabelled with the literal text Reset.
            module.HasConnect = true; // 调用连接按钮
            module.ConnectTitle = "Reset";
            module.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The button sends ControlCategory.B35_Wifi_Disable through
                        // link.ControlCommand for bms.SelectPack, using the same pause and resume
                        // sequence as the other commands.
                        var dataParse = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(module);

            #endregion

            #region  B35 CloudSN
            // Cloud SN page (index 9), flagged IsHide: one text entry at Configs[0] that both Read
            // and Write use.
            var SN = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };

            SystemConfig B35CloudSNStatusSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            SN.Configs.Add(B35CloudSNStatusSetting);
            SN.HasRead = true;
            SN.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read requests GetCloudKey for bms.SelectPack. Write instead builds
                        // SetCloudKey from the whole BMS after a length check.
                        var dataParse = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            SN.HasWrite = true;
            SN.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // The length check runs on the thread-pool task before polling is touched.
                        // A value of 14 or more characters shows LengthErr and returns, while 13
                        // or fewer go on to SetCloudKey. The notice is posted through
                        // DispatcherHelper.CheckBeginInvokeOnUI because this code runs off the UI
                        // thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var dataParse = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(dataParse);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(SN);
            #endregion
            #region  Connect-BlueToothName
            // Bluetooth-name page (index 10), flagged IsHide. Configs[0] holds the name the user
            // types and Configs[1] holds rssi. Read sends the typed name in a hand-built frame
            // instead of going through the link.
            var blueToothName = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };

            SystemConfig SetBlueToothNameStatusSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            blueToothName.Configs.Add(SetBlueToothNameStatusSetting);
            SystemConfig rssi1 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            blueToothName.Configs.Add(rssi1);
            blueToothName.HasRead = true;
            blueToothName.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // A null or empty name shows a PleaseInput prompt on the UI thread and
                        // returns before StopPolling, so polling is never paused for missing
                        // input.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // The frame is assembled here. Command byte 0x67 is stored in SendPack.Cmd
                        // and is also passed to GenCommand together with the device address
                        // bms.Adr.
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string setString = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the ASCII bytes: "ABC"
                        // becomes {3, 0x41, 0x42, 0x43}, four bytes in all. Encoding.ASCII gives
                        // exactly one byte per character, replacing non-ASCII ones with '?', so
                        // the prefix matches the copied bytes. A one-byte prefix can only express
                        // lengths up to 255.
                        byte[] msg = new byte[setString.Length + 1];
                        msg[0] = (byte)setString.Length;
                        byte[] stringArray = Encoding.ASCII.GetBytes(setString);
                        Array.Copy(stringArray, 0, msg, 1, stringArray.Length);
                        // GenB35CMD wraps the payload with the sub-code 0x0F04. The SSID and
                        // connect pages use 0x0F05 and 0x0F03, and the result is then wrapped
                        // again by GenCommand.
                        byte[] b35CMD = GenB35CMD(msg, 0x0F04);
                        byte[] command = GenCommand(b35CMD, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling stays stopped for a fixed 3000 ms after the frame is enqueued
                        // before it resumes. The sleep blocks this thread-pool thread, not the UI.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(blueToothName);
            #endregion
            #region  Connect-SSID
            // SSID page (index 11), flagged IsHide, laid out like the Bluetooth page: Configs[0]
            // holds the typed SSID and Configs[1] holds rssi.
            var SSID = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };

            SystemConfig SSIDStatusSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            SSID.Configs.Add(SSIDStatusSetting);
            SystemConfig rssi2 = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            SSID.Configs.Add(rssi2);
            SSID.HasRead = true;
            SSID.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // An empty or null SSID is rejected with a prompt before polling is
                        // paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string setString = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same length-prefixed ASCII payload as the Bluetooth read: "ab" becomes
                        // {2, 0x61, 0x62}.
                        byte[] msg = new byte[setString.Length + 1];
                        msg[0] = (byte)setString.Length;
                        byte[] stringArray = Encoding.ASCII.GetBytes(setString);
                        Array.Copy(stringArray, 0, msg, 1, stringArray.Length);
                        // Sub-code 0x0F05 separates this request from the Bluetooth-name one. The
                        // rest of the frame is built the same way, with command 0x67 and bms.Adr.
                        byte[] b35CMD = GenB35CMD(msg, 0x0F05);
                        byte[] command = GenCommand(b35CMD, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // The same fixed 3000 ms hold keeps polling stopped after the frame is
                        // queued.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(SSID);
            #endregion
            #region   Connect Network
            // Connect-network page (index 12), flagged IsHide: ssid at Configs[0] and password at
            // Configs[1], with only a Connect command.
            var connectNetwork = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network",
            };

            SystemConfig ssid1 = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            connectNetwork.Configs.Add(ssid1);
            SystemConfig password1 = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            connectNetwork.Configs.Add(password1);
            connectNetwork.HasConnect = true;
            connectNetwork.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pCfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pCfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // Both fields are checked in order before polling stops. The first empty
                        // one is named in the notice and the task returns, so an empty ssid is
                        // reported even if the password is empty too.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string setString1 = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string setString2 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload holds two length-prefixed strings back to back. With ssid
                        // "ab" and password "xyz" the array is 2+3+2 = 7 bytes:
                        // {2,'a','b',3,'x','y','z'}. The second prefix sits at index
                        // setString1.Length+1 = 3, and the password bytes start at
                        // setString1.Length+2 = 4.
                        byte[] msg = new byte[setString1.Length + setString2.Length + 2];
                        msg[0] = (byte)setString1.Length;
                        byte[] stringArray1 = Encoding.ASCII.GetBytes(setString1);
                        Array.Copy(stringArray1, 0, msg, 1, stringArray1.Length);
                        msg[(setString1.Length + 1)] = (byte)setString2.Length;
                        byte[] stringArray2 = Encoding.ASCII.GetBytes(setString2);
                        Array.Copy(stringArray2, 0, msg, (setString1.Length + 2), stringArray2.Length);
                        // Sub-code 0x0F03 marks this frame, which then gets the same 0x67 wrapping
                        // and 3000 ms hold as the two read pages.
                        byte[] b35CMD = GenB35CMD(msg, 0x0F03);
                        byte[] command = GenCommand(b35CMD, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            result.Add(connectNetwork);
            #endregion
            #endregion
            // A new collection and new command objects are built on every call, so each caller
            // gets its own set of packs.
            return result;
        }
    }
}
