/*
 * Builds the settings-page model for this RS-232 protocol: the voltage-row form, the parameter
 * refresh, and a list of titled setting groups whose entries carry calibration, reset, read and
 * write commands. Nearly every command does the same steps. It resolves the BMS, the TaskManager
 * and the CommunicationLink registered under the selected protocol name, and quits if the BMS is
 * not connected. Then, on a separate task, it stops polling, enqueues one SendPack and resumes
 * polling. Commands reach entries by their position in bms.SystemCfgs, and those positions follow
 * the order in which groups and entries are added here.
 */
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PL_V10 : RS232Protocal
    {
        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal. Null becomes an empty
        /// string and each single quote is doubled, so a quote in the value cannot end the literal
        /// early.
        /// </summary>
        private static string SqlText(string value)
        {
            // Example: a'b becomes a''b, which SQLite reads back as a'b. Null yields an empty
            // string, so the NOT NULL columns of ModelTestInfoTable still receive a value.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// 电压行：AnalyseData 另把 0xC8、0xCA 的应答放在 [4]、[5]。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // The rows are built entirely by PLVoltageRows; this override adds nothing of its own.
            return PLVoltageRows();
        }

        public override void GetParamSetting()
        {
            // Keep this call first: the PL voltage rows are read as an extra step after the base
            // refresh, not instead of it.
            base.GetParamSetting();
            ReadPLVoltageRows();
        }

        /// <summary>
        /// Returns twelve groups in a fixed order: voltage (0), current (1), battery count (2),
        /// start-up current (3), intermittent charge (4), capacity (5), cycle count (6), product
        /// info (7), and then the hidden module info (8), module SN (9), Bluetooth name (10) and
        /// SSID (11). Indices used later, such as SystemCfgs[1].Configs[2] or
        /// SystemCfgs[10].Configs[0], match this order. Inserting or moving a group or an entry
        /// therefore means updating those indices as well.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettings = new ObservableCollection<SystemSettingPack>();

            // Group 0 has two voltage entries, and each has a calibration command only. Titles and
            // labels are resource keys, resolved once when this method runs.
            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;

            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Dependencies are resolved when the command runs, not when the page is built.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // SelectedProtocolName is read on every click, so the link used is whichever
                // protocol is selected at that moment.
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                // With no connection the command does nothing and shows no message.
                if (!bms.IsConnect)
                {
                    return;
                }

                // StopPolling and the enqueue run on a separate task, so the command returns to
                // the caller at once.
                Task.Factory.StartNew(() =>
                {
                    // If polling cannot be stopped, nothing is sent and ContinuePolling is
                    // skipped.
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    // Polling resumes right after the enqueue, not after a reply. ContinuePolling
                    // is reached only when StopPolling succeeded.
                    taskManager.ContinuePolling(true);
                });
            });

            systemSettingPack.Configs.Add(systemConfig);

            // This entry follows the same pattern as the base-voltage entry, but builds its frame
            // with CalibrationTotalVoltage.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }

                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    SendPack sendPack = link.CalibrationTotalVoltage(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemSettings.Add(systemSettingPack);
            // Group 1 holds charge current (entry 0), zero current (entry 1) and discharge current
            // (entry 2). The reset commands below reach entries 0 and 2 by these positions.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    SendPack sendPack = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemConfig.CanReset = true;
            // Reset reuses the charge-current calibration frame rather than a dedicated reset
            // frame.
            systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // This zeroes the SetValue of group 1, entry 0 before the frame is built, so
                    // the calibration goes out with 0. The zero also remains in the model
                    // afterwards.
                    bms.SystemCfgs[1].Configs[0].SetValue = 0;
                    SendPack sendPack = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    // Zero-current calibration has no reset command; only the charge and discharge
                    // entries have one.
                    SendPack sendPack = link.CurrentZeroCalibration(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemConfig.CanReset = true;
            systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // This is the same zero-then-calibrate step for the discharge entry (group 1,
                    // entry 2). If the entries of group 1 are reordered, this line would zero a
                    // different value.
                    bms.SystemCfgs[1].Configs[2].SetValue = 0;
                    SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemSettings.Add(systemSettingPack);

            // Group 2 is a single battery-count entry written with SetNumberOfBattery; it has no
            // read command.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            systemConfig.IsTextBox = true;

            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetNumberOfBattery(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });

            systemSettingPack.Configs.Add(systemConfig);

            systemSettings.Add(systemSettingPack);
            // Group 3 holds two entries, the start-up current value and a checkbox, and each has
            // its own write and read.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            systemConfig.SetItemSource(1, 1, 350);
            systemConfig.CanWrite = true;
            systemConfig.IsTextBox = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetCurrentLimitParameters(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            // Read fetches the current-limit parameters from the selected pack; the write above
            // sends them with SetCurrentLimitParameters.
            systemConfig.CanRead = true;
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // Reads address bms.SelectPack, while writes pass the whole BMS to the link.
                    SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            // This entry uses a different constructor and is registered under the key 0x99_0809.
            // The write command looks it up again through GlobalMaster.GetSystemConfig with the
            // same key, so both strings must stay identical.
            systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systemConfig.SetItemSource(5, 1, 100);
            systemConfig.IsCheckBox = true;

            systemConfig.CanWrite = true;
            // Unlike the other commands, this one resolves no CommunicationLink; the frame comes
            // from this class's own ControlCommand.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // The checkbox state (BValue) picks between the two ControlCategory members:
                    // checked sends the first and unchecked the second. Both go to the selected
                    // pack.
                    SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.功率测试模式开启 : ControlCategory.功率测试模式关闭, bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });

            systemConfig.CanRead = true;
            // Read sends no frame and does not stop polling. After the connection check it only
            // sets DefaultStatus on a separate task.
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    // Setting DefaultStatus is the whole effect of this read.
                    DefaultStatus = true;
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemSettings.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            // Group 4 is a single combo-box entry with a write command only.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            systemConfig.IsComboBox = true;
            systemConfig.SetItemSource(75, 1, 96);

            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettings.Add(systemSettingPack);

            systemSettingPack = new SystemSettingPack(BmsInstance);
            // Group 5 has three capacity text boxes with no commands of their own. Reading and
            // writing happen once for the whole group, through the pack-level Read and Write set
            // below.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            // HasRead and HasWrite are set on the group because its entries carry no commands.
            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;

            // A single SetPACKCapacityInfo frame is sent for the whole group, not one per entry.
            systemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetPACKCapacityInfo(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            // The group read asks the selected pack for its capacity info in one frame.
            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettings.Add(systemSettingPack);

            systemSettingPack = new SystemSettingPack(BmsInstance);
            // Group 6 is the cycle count, with a write command only.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemConfig.SetItemSource(0, 1, 65535);
            systemConfig.IsTextBox = true;

            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // This check runs first, before even the connection check. Only values from 0
                // through 65534 pass; any other value, 65535 included, makes the command return
                // with no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                    if (!bms.IsConnect)
                    {
                        return;
                    }
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            systemSettings.Add(systemSettingPack);

            systemSettingPack = new SystemSettingPack(BmsInstance);
            // Group 7 has two free-text product-info entries, each written with its own link
            // method; neither has a read command.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetBMSProductInformation(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.SetPACKProductInformation(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemSettings.Add(systemSettingPack);

            BootStrapper.Resolve<ConfigManager>();
            // Group 8 is hidden and has seven text entries in this order: status (0), MAC (1),
            // firmware (2), license (3), rssi (4), ssid (5), password (6). The SQLite write below
            // depends on positions 1 to 6.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            // These labels are literal strings, not resource keys, so ResourceManager does not
            // look them up.
            systemConfig = new SystemConfig("license", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("password", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;

            // Reads the whole group from the selected pack with one GetSpecialPara frame.
            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            // Writing this group sends nothing to the device; it records the current entries as a
            // new row in the local ModelTestInfoTable. It runs on the calling thread with no
            // connection check and no polling pause.
            systemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                StringBuilder sb = new StringBuilder();
                // The table is created on first use and then left as it is. Changing the column
                // list here does not alter a table that already exists.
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
                // The return value of this CREATE is ignored; only the INSERT result decides which
                // notice is shown.
                SQLiteHelper.ExecuteNonQuery(sb.ToString());

                sb.Clear();
                sb.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Uses local time in the fixed pattern yyyy-MM-dd HH:mm:ss, so the stored text
                // sorts in time order.
                sb.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values come from BmsInstance rather than the resolved BMS: group 8, entries 1 to
                // 6, in column order. Entry 0 (status) is not stored, and each value passes
                // through SqlText.
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sb.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sb.AppendLine(");");

                // Success is judged by the affected-row count; a single INSERT reports 1 when it
                // adds the row.
                if (SQLiteHelper.ExecuteNonQuery(sb.ToString()) > 0)
                {
                    // The notice is shown directly, without DispatcherHelper, because this command
                    // body starts no task.
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            systemSettings.Add(systemSettingPack);

            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            // Group 9 is hidden and holds one SN text entry (group 9, entry 0), read with
            // GetCloudKey and written with SetCloudKey.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;

            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // The SN is requested from the selected pack; no length or content check
                    // applies to reads.
                    SendPack sendPack = link.GetCloudKey(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPack.HasWrite = true;

            systemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    // This length rule is checked before polling is stopped. Up to 13 characters
                    // are accepted, so a 14-character SN shows the length error and nothing is
                    // sent.
                    if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                    {
                        // The notice is posted to the UI thread because this code runs on a
                        // background task.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }
                    // SetCloudKey builds the frame from the BMS model, whose SN text has just
                    // passed the length check.
                    SendPack sendPack = link.SetCloudKey(bms);
                    taskManager.Transfer_Enqueue(sendPack);

                    taskManager.ContinuePolling(true);
                });
            });
            systemSettings.Add(systemSettingPack);

            // Group 10 is hidden and holds the Bluetooth name (entry 0) and rssi (entry 1). It has
            // only a Read command, and that command sends the typed name to the device.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;

            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    // An empty or null name is rejected before polling is touched.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (!taskManager.StopPolling(true)) return;

                    // Builds the payload by hand instead of through the link: one length byte
                    // followed by the name's ASCII bytes. For the name AB the payload is {2, 0x41,
                    // 0x42}.
                    SendPack sendPack = new SendPack();
                    byte cmd = 103;
                    string str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                    byte[] str1 = new byte[str.Length + 1];
                    // The length prefix is a single byte, so it represents lengths only up to 255.
                    str1[0] = (byte)str.Length;
                    // Encoding.ASCII turns any non-ASCII character into '?', so such characters
                    // reach the device as that byte.
                    byte[] tmp = Encoding.ASCII.GetBytes(str);
                    Array.Copy(tmp, 0, str1, 1, tmp.Length);

                    // GenB35CMD wraps the payload with 3844; the SSID group below uses 3845 with
                    // the same payload layout.
                    byte[] final = GenB35CMD(str1, 3844);

                    // The wrapped payload goes into a regular frame for bms.Adr with command byte
                    // 103, and the same byte is stored in sendPack.Cmd.
                    byte[] comand_tmp = GenCommand(final, bms.Adr, cmd);
                    sendPack.Command = comand_tmp;
                    sendPack.Cmd = cmd;
                    taskManager.Transfer_Enqueue(sendPack);
                    // Unlike the link-based commands, this one keeps polling paused for three
                    // seconds after the enqueue before resuming it.
                    Thread.Sleep(3000);
                    taskManager.ContinuePolling(true);
                });
            });
            systemSettings.Add(systemSettingPack);

            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            // Group 11 is hidden and holds the SSID (entry 0) and rssi (entry 1). It is handled
            // like the Bluetooth group, apart from the group index and the 3845 value.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;

            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (!bms.IsConnect)
                {
                    return;
                }
                Task.Factory.StartNew(() =>
                {
                    // An empty or null SSID shows a prompt on the UI thread and stops before
                    // polling is paused.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sendPack = new SendPack();
                    byte cmd = 103;
                    // The SSID is taken again after the emptiness check and laid out the same way:
                    // a length byte, then its ASCII bytes.
                    string str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                    byte[] str1 = new byte[str.Length + 1];
                    str1[0] = (byte)str.Length;
                    byte[] tmp = Encoding.ASCII.GetBytes(str);
                    Array.Copy(tmp, 0, str1, 1, tmp.Length);

                    byte[] final = GenB35CMD(str1, 3845);

                    byte[] comand_tmp = GenCommand(final, bms.Adr, cmd);
                    sendPack.Command = comand_tmp;
                    sendPack.Cmd = cmd;
                    taskManager.Transfer_Enqueue(sendPack);
                    // Polling stays paused for the same three seconds as in the Bluetooth group
                    // before it resumes.
                    Thread.Sleep(3000);
                    taskManager.ContinuePolling(true);
                });
            });
            systemSettings.Add(systemSettingPack);

            return systemSettings;
        }
    }
}
