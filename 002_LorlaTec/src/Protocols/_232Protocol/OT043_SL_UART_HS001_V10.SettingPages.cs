/*
 * Builds the settings groups for this protocol: each group holds entries plus the commands its
 * buttons run. Nearly every command follows one path. It resolves the BMS, the task manager and
 * the communication link registered under the selected protocol name. Only while the BMS is
 * connected, a background task then stops polling, queues one frame and resumes polling. Several
 * handlers read entered values through SystemCfgs[i].Configs[j], and those indices line up with
 * the order in which groups and entries are added here, so reordering them shifts the lookups. The
 * hidden groups near the end build frames locally with GenB35CMD and GenCommand, and one write
 * stores module data in a SQLite table instead of sending anything.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Cells;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT043_SL_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, with nothing cached. Each group is added to the
        /// result right after its last entry, so the order is: voltage (0), current (1), cell count
        /// (2), start-up current (3), intermittent charge (4), capacity (5), cycle count (6),
        /// product info (7), the hidden groups 8 to 12, and the polar temperature group (13). The
        /// index-based lookups in the handlers below depend on these positions.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();
            // The variables systemSettingPack and systemConfig are reused for every group and
            // entry. Each new object is assigned only after the previous one has been added to its
            // parent, so reuse never replaces an object that is still being filled.
            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // This constructor takes a localized label, a starting value of 0.0 and BmsInstance.
            // Later entries built by string key and GlobalMaster label use a different
            // constructor.
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // The command resolves its services when clicked, not when the page is built. It
            // therefore uses whichever CommunicationLink is registered under the protocol name
            // selected at that moment.
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected, the click does nothing and shows no message.
                if (bms.IsConnect)
                {
                    // The exchange runs on a pool thread from Task.Factory.StartNew, so the
                    // command returns to the UI at once.
                    Task.Factory.StartNew(delegate
                    {
                        // Polling is stopped before the frame is queued and resumed right after.
                        // If StopPolling returns false, the whole step is skipped: no frame is
                        // queued and this handler does not call ContinuePolling.
                        if (taskManager.StopPolling())
                        {
                            // The link builds the frame from the bms object. The frame then goes
                            // through the task manager's transfer queue rather than being written
                            // to the port here.
                            SendPack item = communicationLink.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // Same sequence as the base-voltage entry; only the frame differs, coming from
            // CalibrationTotalVoltage.
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            // The voltage group is complete with two entries, base voltage at Configs[0] and total
            // voltage at Configs[1], and becomes group 0.
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // The current group holds three entries in this order: charge at Configs[0], zero at
            // Configs[1] and discharge at Configs[2]. The reset handlers below reach the first and
            // third by those positions.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // Charge calibration frame built by the link from the current bms
                            // state.
                            SendPack item = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemConfig.CanReset = true;
            // Reset reuses CalibrationChargingCurrent. Its only difference from the calibrate
            // command above is that the entered value is set to 0.0 first.
            systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // SystemCfgs[1].Configs[0] is the first entry of the second group
                            // added here, the charge-current entry. The zero is written inside the
                            // task, after polling has stopped and before the frame is built.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                            SendPack item = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // Zero-current calibration has only a calibrate command, no reset.
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // The frame comes from CurrentZeroCalibration; the rest of the
                            // sequence matches the other calibrations.
                            SendPack item = communicationLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            // Discharge calibration follows the same stop, queue and resume sequence with
            // CalibrationDisChargingCurrent.
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemConfig.CanReset = true;
            // Discharge reset mirrors the charge reset: it zeroes the entered value, then sends
            // the discharge calibration frame.
            systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // The index is Configs[2] rather than Configs[1] because the
                            // zero-current entry sits between charge and discharge in this group.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                            SendPack item = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            // The cell-count group has a single write-only entry and becomes group 2.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            // Write sends the frame from SetNumberOfBattery. There is no read command for this
            // entry.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // The start-up current entry gets both write and read commands. SetItemSource is given
            // 1.0, 1.0 and 350.0.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            systemConfig.SetItemSource(1.0, 1.0, 350.0);
            systemConfig.CanWrite = true;
            systemConfig.IsTextBox = true;
            // Write builds its frame from the whole bms object with SetCurrentLimitParameters.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemConfig.CanRead = true;
            // Read asks only for the selected pack: bms.SelectPack is passed to
            // ReadCurrentLimitParameters.
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            // This entry is created by the string key 0x99_0809 and a GlobalMaster label. The
            // write handler looks it up again by that same key to get its check-box state.
            systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            systemConfig.SetItemSource(5.0, 1.0, 100.0);
            systemConfig.IsCheckBox = true;
            systemConfig.CanWrite = true;
            // This write does not use the communication link. It needs no ConfigManager and builds
            // its frame with this protocol object's own ControlCommand.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // The check-box state picks the command. BValue true sends
                            // ControlCategory.CalibratingCurrent and false sends
                            // CloseCalibratingCurrent; both are addressed to bms.SelectPack.
                            SendPack item = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CalibratingCurrent : ControlCategory.CloseCalibratingCurrent, bms.SelectPack);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemConfig.CanRead = true;
            // Read sends nothing to the device. While connected, it only sets DefaultStatus to
            // true from a background task.
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        DefaultStatus = true;
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // The intermittent-charge limit is a combo-box entry. SetItemSource is given 75.0, 1.0
            // and 96.0.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            systemConfig.IsComboBox = true;
            systemConfig.SetItemSource(75.0, 1.0, 96.0);
            systemConfig.CanWrite = true;
            // Write sends the frame from SetCapacityReleasePercentage. This group has no read
            // command.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries (remaining, full, design) have no commands of their own.
            // The group-level Read and Write below each cover all three with a single frame.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;
            // The group-level Write sends one SetPACKCapacityInfo frame built from the bms object.
            systemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            // The group-level Read requests capacity info for bms.SelectPack only.
            systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            systemConfig.SetItemSource(0.0, 1.0, 65535.0);
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            // Write validates the entered count before resolving any other service or checking the
            // connection.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is the cycle-count group, the seventh added here. Only values with
                // 0 <= value < 65535 go on, so 65535 itself and negative values are dropped
                // without a message. For example, 120 is sent, while 65535 and -1 are not.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bms.SystemCfgs[6].Configs[0].SetValue >= 0.0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            if (taskManager.StopPolling())
                            {
                                // The frame from SetNumberOfCharges carries the count from the bms
                                // object.
                                SendPack item = communicationLink.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(item);
                                taskManager.ContinuePolling();
                            }
                        });
                    }
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // The product-info entries are text entries (IsText). Each has its own write command
            // and no read.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // The BMS product information frame is built by the link from the bms
                            // object.
                            SendPack item = communicationLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // The pack product information is sent the same way, through
                            // SetPACKProductInformation.
                            SendPack item = communicationLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            result.Add(systemSettingPack);
            BootStrapper.Resolve<ConfigManager>();
            // From here to the Connect Network group, every group sets IsHide = true. These groups
            // use numbered variables instead of reusing systemSettingPack.
            SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance);
            systemSettingPack6.IsHide = true;
            systemSettingPack6.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // Entry order matters for the database write below: Configs[0] is the status, [1] MAC,
            // [2] firmware, [3] license, [4] rssi, [5] ssid and [6] password.
            SystemConfig systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig("license", 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig("rssi", 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig("ssid", 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemConfig6 = new SystemConfig("password", 0.0, BmsInstance);
            systemConfig6.IsText = true;
            systemConfig6.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig6);
            systemSettingPack6.HasRead = true;
            systemSettingPack6.HasWrite = true;
            // Read requests GetSpecialPara for the selected pack through the link.
            systemSettingPack6.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack item = communicationLink.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            // Write does not talk to the device. It runs synchronously inside the command, ensures
            // ModelTestInfoTable exists, then inserts one row built from this group's entries.
            systemSettingPack6.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                StringBuilder stringBuilder = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets this statement run on every click and have no
                // effect once the table exists. The Id column fills itself through AUTOINCREMENT.
                stringBuilder.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                stringBuilder.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                stringBuilder.AppendLine("`date_time` DATE NOT NULL,");
                stringBuilder.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                stringBuilder.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                stringBuilder.AppendLine("`License` VARCHAR(80) NOT NULL,");
                stringBuilder.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                stringBuilder.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                stringBuilder.AppendLine("`Password` VARCHAR(80) NOT NULL");
                stringBuilder.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(stringBuilder.ToString());
                // The insert is assembled as text. Each value comes from SystemCfgs[8], the ninth
                // group added here, which is this module-info group.
                StringBuilder stringBuilder2 = new StringBuilder();
                stringBuilder2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time written as yyyy-MM-dd HH:mm:ss inside quotes.
                stringBuilder2.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // A null value becomes an empty string so the NOT NULL columns accept it. Every
                // single quote is doubled, so ab'c is written as ab''c inside the literal.
                // Configs[0], the status entry, is not stored; Configs[1] to [6] fill the columns
                // in the order of the column list.
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                stringBuilder2.AppendLine("'" + (BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''") + "'");
                stringBuilder2.AppendLine(");");
                // The result of ExecuteNonQuery is compared with zero. Greater than zero shows the
                // success notice; anything else shows the fault notice.
                if (SQLiteHelper.ExecuteNonQuery(stringBuilder2.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Error);
                }
            });
            result.Add(systemSettingPack6);
            // The serial-number group is hidden and has one text entry, read and written with the
            // link's cloud-key frames.
            SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance);
            systemSettingPack7.IsHide = true;
            systemSettingPack7.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig systemConfig7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, BmsInstance);
            systemConfig7.IsText = true;
            systemConfig7.IsTextBox = true;
            systemSettingPack7.Configs.Add(systemConfig7);
            systemSettingPack7.HasRead = true;
            systemSettingPack7.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling())
                        {
                            // Read requests the key for bms.SelectPack via GetCloudKey.
                            SendPack item = communicationLink.GetCloudKey(bms.SelectPack);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systemSettingPack7.HasWrite = true;
            systemSettingPack7.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        // The length rule is checked before polling stops. A value longer than 13
                        // characters shows an error and sends nothing, so a 14-character value is
                        // rejected and a 13-character one is sent.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is posted to the UI thread because this code runs on a
                            // pool thread.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else if (taskManager.StopPolling())
                        {
                            // Only a value that passed the length check reaches SetCloudKey, and
                            // only if StopPolling returned true.
                            SendPack item = communicationLink.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(item);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            result.Add(systemSettingPack7);
            SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance);
            systemSettingPack8.IsHide = true;
            systemSettingPack8.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            // Group 10 holds the Bluetooth name at Configs[0] and an rssi entry at Configs[1].
            // Only Configs[0] is used by the command below.
            SystemConfig systemConfig8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, BmsInstance);
            systemConfig8.IsText = true;
            systemConfig8.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig8);
            systemConfig8 = new SystemConfig("rssi", 0.0, BmsInstance);
            systemConfig8.IsText = true;
            systemConfig8.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig8);
            systemSettingPack8.HasRead = true;
            // This Read command sends the entered Bluetooth name. The frame is built here with
            // GenB35CMD and GenCommand, not by the resolved link.
            systemSettingPack8.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _ = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        // An empty or null value stops here, before the Length access below.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // Unlike the link-based commands, StopPolling's result is not checked
                            // here, so the frame is queued whatever it returns.
                            taskManager.StopPolling();
                            SendPack sendPack = new SendPack();
                            // The same byte, 103, is passed to GenCommand and stored in
                            // sendPack.Cmd.
                            byte b = 103;
                            string setStrValue = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is one length byte followed by the ASCII bytes of the
                            // name; for example, the name AB gives [2, 0x41, 0x42]. For plain
                            // ASCII text the encoder yields one byte per character, which fills
                            // the array exactly.
                            byte[] array = new byte[setStrValue.Length + 1];
                            array[0] = (byte)setStrValue.Length;
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            Array.Copy(bytes, 0, array, 1, bytes.Length);
                            // GenB35CMD receives the payload and 3844, then GenCommand adds
                            // bms.Adr and the command byte. The SSID and network-connect commands
                            // follow the same path with 3845 and 3843.
                            byte[] command = GenB35CMD(array, 3844);
                            byte[] command2 = GenCommand(command, bms.Adr, b);
                            sendPack.Command = command2;
                            sendPack.Cmd = b;
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling stays stopped for three seconds after the frame is queued,
                            // and this pool thread is blocked for that time.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            result.Add(systemSettingPack8);
            SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance);
            systemSettingPack9.IsHide = true;
            systemSettingPack9.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, BmsInstance);
            systemConfig9.IsText = true;
            systemConfig9.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig9);
            systemConfig9 = new SystemConfig("rssi", 0.0, BmsInstance);
            systemConfig9.IsText = true;
            systemConfig9.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig9);
            systemSettingPack9.HasRead = true;
            // The SSID read works like the Bluetooth one but takes its value from group 11 and
            // passes 3845 to GenB35CMD.
            systemSettingPack9.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _ = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            taskManager.StopPolling();
                            SendPack sendPack = new SendPack();
                            byte b = 103;
                            string setStrValue = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] array = new byte[setStrValue.Length + 1];
                            array[0] = (byte)setStrValue.Length;
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            Array.Copy(bytes, 0, array, 1, bytes.Length);
                            byte[] command = GenB35CMD(array, 3845);
                            byte[] command2 = GenCommand(command, bms.Adr, b);
                            sendPack.Command = command2;
                            sendPack.Cmd = b;
                            taskManager.Transfer_Enqueue(sendPack);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            result.Add(systemSettingPack9);
            SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance);
            systemSettingPack10.IsHide = true;
            // The title here is a literal string, not a resource key; the notices below also use
            // that literal as their caption.
            systemSettingPack10.Title = "Connect Network";
            SystemConfig systemConfig10 = new SystemConfig("ssid", 0.0, BmsInstance);
            systemConfig10.IsText = true;
            systemConfig10.IsTextBox = true;
            systemSettingPack10.Configs.Add(systemConfig10);
            systemConfig10 = new SystemConfig("password", 0.0, BmsInstance);
            systemConfig10.IsText = true;
            systemConfig10.IsTextBox = true;
            systemSettingPack10.Configs.Add(systemConfig10);
            systemSettingPack10.HasConnect = true;
            // Connect uses HasConnect and the Connect command instead of Read or Write. It sends
            // the ssid at Configs[0] and the password at Configs[1] of group 12.
            systemSettingPack10.Connect = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _ = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        // ssid is checked before password, so an empty ssid reports only the ssid,
                        // even when the password is also empty.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            taskManager.StopPolling();
                            SendPack sendPack = new SendPack();
                            byte b = 103;
                            string setStrValue = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            string setStrValue2 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The payload layout is [ssid length, ssid bytes, password length,
                            // password bytes]. With ssid ab and password xyz, the array has 2 + 3
                            // + 2 = 7 bytes: [2, a, b, 3, x, y, z].
                            byte[] array = new byte[setStrValue.Length + setStrValue2.Length + 2];
                            array[0] = (byte)setStrValue.Length;
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            Array.Copy(bytes, 0, array, 1, bytes.Length);
                            // The second length byte sits right after the ssid bytes, at index
                            // ssid length + 1 (3 in the example above). The password bytes start
                            // at ssid length + 2.
                            array[setStrValue.Length + 1] = (byte)setStrValue2.Length;
                            byte[] bytes2 = Encoding.ASCII.GetBytes(setStrValue2);
                            Array.Copy(bytes2, 0, array, setStrValue.Length + 2, bytes2.Length);
                            // 3843 is passed to GenB35CMD here, and the same fixed three-second
                            // pause follows the enqueue.
                            byte[] command = GenB35CMD(array, 3843);
                            byte[] command2 = GenCommand(command, bms.Adr, b);
                            sendPack.Command = command2;
                            sendPack.Cmd = b;
                            taskManager.Transfer_Enqueue(sendPack);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            result.Add(systemSettingPack10);
            // The last group is built without BmsInstance, and its entries use a string key with
            // GlobalMaster labels. Its commands also bypass the resolve-and-enqueue sequence used
            // above.
            SystemSettingPack systemSettingPack11 = new SystemSettingPack();
            // The title joins two resource keys through GlobalMaster and appends the
            // degree-Celsius sign.
            systemSettingPack11.Title = GlobalMaster.GetStringResourceByKey("Polar", "HighTemperature") + "℃";
            SystemConfig systemConfig11 = new SystemConfig("PolarHighTemperatureProtectThreshold", GlobalMaster.GetStringResourceByKey("Protect", "Threshold"), 0.0)
            {
                IsTextBox = true
            };
            systemSettingPack11.Configs.Add(systemConfig11);
            systemConfig11 = new SystemConfig("PolarHighTemperatureRecoveryThreshold", GlobalMaster.GetStringResourceByKey("Recovery", "Threshold"), 0.0)
            {
                IsTextBox = true
            };
            systemSettingPack11.Configs.Add(systemConfig11);
            systemSettingPack11.HasRead = true;
            systemSettingPack11.Read = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                // Read passes the frame from C_0xF0H(null) to
                // GlobalMaster.CheckConnect2TransferEnqueue. No local connection check or
                // StopPolling call is made here.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xF0H(null));
            });
            systemSettingPack11.HasWrite = true;
            systemSettingPack11.Write = new GalaSoft.MvvmLight.Command.RelayCommand((Action)delegate
            {
                // Write does the same with the frame from C_0xF1H(null).
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xF1H(null));
            });
            result.Add(systemSettingPack11);
            // The collection now holds 14 groups in the order listed for this method.
            return result;
        }
    }
}
