/*
 * Builds the setting groups shown for this serial protocol. Each group is a SystemSettingPack
 * holding SystemConfig fields, and their Calibration, Reset, Read, Write or Connect commands send
 * frames to the connected BMS. Most commands share one shape: at click time they resolve BMS,
 * ConfigManager, TaskManager and the CommunicationLink for the selected protocol, and do nothing
 * if the BMS is not connected. Otherwise, on a pool task, they pause polling, enqueue one SendPack
 * and resume polling. Several handlers reach into bms.SystemCfgs by fixed pack and entry index,
 * and those indices line up with the order in which this method adds packs and fields. The hidden
 * groups at the end build their frames inline, and one of them writes to a local SQLite table
 * instead of the device.
 */
namespace LorlaTec.Protocols._232Protocol {
    using LorlaTec.Abstract;
    using LorlaTec.Common;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;
    using Panuon.UI.Silver;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    
    
    public partial class HS001_PC_232_BP_UN_DATA_V33 : RS232Protocal {
        
        /// <summary>
        /// Returns the groups in a fixed order: voltage (0), current (1), battery count (2),
        /// start-up current (3), intermittent charge (4), capacity (5), cycle count (6) and product
        /// info (7), then the hidden module groups (8 to 12). Inside each group, fields keep the
        /// order of their Configs.Add calls. Handlers below read positions such as
        /// SystemCfgs[1].Configs[2] or SystemCfgs[12].Configs[1], so inserting or moving a group or
        /// field above one of those positions shifts what they read if SystemCfgs holds this list.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack() {
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> items = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();
            // Every group and field is bound to this.BmsInstance when built. The commands,
            // however, resolve a BMS from BootStrapper when clicked; only the hidden group's
            // SQLite Write reads this.BmsInstance directly.
            SystemSettingPack systemSettingPack = new SystemSettingPack(this.BmsInstance);
            systemSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig configFieldName = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
            configFieldName.IsTextBox = true;
            configFieldName.CanCalibration = true;
            // Resolving all services inside the lambda, not once outside it, means each click uses
            // the protocol that ConfigManager.SelectedProtocolName names at that moment. A
            // protocol switch after these packs are built is therefore still honoured.
            configFieldName.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected the click returns silently: no task starts,
                // polling is untouched and no notice appears.
                if (bms.IsConnect) {
                    // The exchange runs on a thread-pool task so the UI thread returns at once.
                    // StopPolling and Transfer_Enqueue are called off the UI thread as a result.
                    Task.Factory.StartNew(() => {
                        // If polling cannot be stopped, the handler returns before anything is
                        // queued. It also skips ContinuePolling, so it only resumes polling that
                        // it paused itself.
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        // link builds the reference-voltage calibration frame from the whole bms
                        // object. This field only supplies the button; the frame's content is
                        // decided inside the link.
                        SendPack pack = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        // Polling resumes right after the frame is queued. Nothing here waits for
                        // the device to answer, so any reply is handled wherever TaskManager
                        // processes incoming data.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(configFieldName);
            SystemConfig totalVoltage = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
            totalVoltage.IsTextBox = true;
            totalVoltage.CanCalibration = true;
            // Same pause, enqueue and resume sequence as the base-voltage button, but it queues
            // the total-voltage calibration frame.
            totalVoltage.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(totalVoltage);
            items.Add(systemSettingPack);
            SystemSettingPack currentSettingPack = new SystemSettingPack(this.BmsInstance);
            currentSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig chargeCurrent = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
            chargeCurrent.CanCalibration = true;
            chargeCurrent.IsTextBox = true;
            // Charge-current calibration follows the shared sequence, handing the full bms to
            // link.CalibrationChargingCurrent.
            chargeCurrent.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reset reuses the calibration frame builder instead of a separate command. It forces
            // the stored set value to 0 first, then queues the ordinary charge-current calibration
            // frame.
            chargeCurrent.CanReset = true;
            chargeCurrent.Reset = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        // In the list this method builds, group 1 is the current group and its
                        // entry 0 is chargeCurrent. The zero is written after StopPolling
                        // succeeds, so a failed pause leaves the user's value untouched.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(chargeCurrent);
            SystemConfig configFieldName1 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
            configFieldName1.IsTextBox = true;
            configFieldName1.CanCalibration = true;
            // Zero-current calibration has only a Calibration button and no Reset, unlike the
            // charge and discharge entries around it.
            configFieldName1.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(configFieldName1);
            SystemConfig dischargeCurrent = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
            dischargeCurrent.CanCalibration = true;
            dischargeCurrent.IsTextBox = true;
            // Discharge calibration mirrors the charge-current button, using
            // link.CalibrationDisChargingCurrent.
            dischargeCurrent.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            dischargeCurrent.CanReset = true;
            // Mirrors the charge-current reset: the set value is zeroed, then the discharge
            // calibration frame is queued with that zero in place.
            dischargeCurrent.Reset = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        // Entry 2 of group 1 is dischargeCurrent, because chargeCurrent (0) and
                        // the zero-current field (1) were added before it.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(dischargeCurrent);
            items.Add(currentSettingPack);
            SystemSettingPack bmsNumSettingPack = new SystemSettingPack(this.BmsInstance);
            bmsNumSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig numBatterySetting = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
            numBatterySetting.IsTextBox = true;
            numBatterySetting.CanWrite = true;
            // A plain write: link.SetNumberOfBattery receives the whole bms, and the handler
            // itself neither checks nor clamps the entered count.
            numBatterySetting.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            bmsNumSettingPack.Configs.Add(numBatterySetting);
            items.Add(bmsNumSettingPack);
            SystemSettingPack miscSettingPack = new SystemSettingPack(this.BmsInstance);
            miscSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCurrent = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            // The Write and Read buttons of this field use the paired link methods
            // SetCurrentLimitParameters and ReadCurrentLimitParameters.
            startUpCurrent.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrent.CanRead = true;
            // Reads pass bms.SelectPack where writes pass bms. The read request is built only from
            // the selected pack, while writes get the whole BMS state to take values from.
            startUpCurrent.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            miscSettingPack.Configs.Add(startUpCurrent);
            // Unlike the other fields, this one is built with a string key as its first argument
            // and a GlobalMaster resource title, and no BMS instance. Its Write handler looks the
            // field up again through that same key, so the two key strings must stay identical.
            SystemConfig limitGear = new SystemConfig("0x99_0809", LorlaTec.Common.GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGear.SetItemSource(5, 1, 100);
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // This Write resolves no ConfigManager or CommunicationLink. It builds its frame with
            // this protocol's own ControlCommand rather than through the selected link.
            limitGear.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        // The checkbox state picks the control category: a true BValue sends
                        // BBPowerOn and a false one sends BBPowerOff, addressed to bms.SelectPack.
                        // The value is read after polling is paused, so it reflects the box at
                        // send time, not at click time.
                        SendPack pack = this.ControlCommand(
                            ((bool)LorlaTec.Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BBPowerOn : ControlCategory.BBPowerOff), bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitGear.CanRead = true;
            // Read sends nothing to the device. It only sets this.DefaultStatus to true on a pool
            // task and never pauses or resumes polling.
            limitGear.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        this.DefaultStatus = true;
                    });
                }
            });
            miscSettingPack.Configs.Add(limitGear);
            items.Add(miscSettingPack);
            SystemSettingPack intermittentChargeSettingPack = new SystemSettingPack(this.BmsInstance);
            intermittentChargeSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig capReleasePercentage = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
            // Shown as a combo box instead of a text box. The items come from SetItemSource with
            // the arguments 75, 1 and 96, in the same form used for the other ranged fields here.
            capReleasePercentage.IsComboBox = true;
            capReleasePercentage.SetItemSource(75, 1, 96);
            capReleasePercentage.CanWrite = true;
            capReleasePercentage.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermittentChargeSettingPack.Configs.Add(capReleasePercentage);
            items.Add(intermittentChargeSettingPack);
            SystemSettingPack capPackInfoSettingPack = new SystemSettingPack(this.BmsInstance);
            capPackInfoSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainingCap = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
            remainingCap.IsTextBox = true;
            capPackInfoSettingPack.Configs.Add(remainingCap);
            SystemConfig fullCap = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
            fullCap.IsTextBox = true;
            capPackInfoSettingPack.Configs.Add(fullCap);
            SystemConfig designCap = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
            designCap.IsTextBox = true;
            capPackInfoSettingPack.Configs.Add(designCap);
            // This group has buttons at group level, not per field (HasRead/HasWrite instead of
            // CanRead/CanWrite). A single frame covers remaining, full and design capacity
            // together.
            capPackInfoSettingPack.HasRead = true;
            capPackInfoSettingPack.HasWrite = true;
            // Write hands the whole bms to link.SetPACKCapacityInfo, so the capacity values come
            // from the BMS state, not from the three SystemConfig objects captured here.
            capPackInfoSettingPack.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Read asks for capacity info of bms.SelectPack only, following the same pause,
            // enqueue and resume order.
            capPackInfoSettingPack.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            items.Add(capPackInfoSettingPack);
            SystemSettingPack circleSettingPack = new SystemSettingPack(this.BmsInstance);
            circleSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig circleTimes = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            circleTimes.SetItemSource(0, 1, 65535);
            circleTimes.IsTextBox = true;
            circleTimes.CanWrite = true;
            // The range check runs on the UI thread before any service beyond BMS is resolved. A
            // rejected value therefore returns with no notice and no polling change.
            circleTimes.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Entry 0 of group 6 is circleTimes. Values 0 through 65534 pass. Any other value,
                // including 65535, returns without sending, so the entered value is the only
                // feedback.
                if ((bms.SystemCfgs[6].Configs[0].SetValue < 65535) && (bms.SystemCfgs[6].Configs[0].SetValue >= 0)) {
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect) {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true)) {
                                return;
                            }
                            SendPack pack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            circleSettingPack.Configs.Add(circleTimes);
            items.Add(circleSettingPack);
            SystemSettingPack productInfoSettingPack = new SystemSettingPack(this.BmsInstance);
            productInfoSettingPack.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsProductInfo = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
            // IsText together with IsTextBox marks string-valued entries. For entries flagged this
            // way, the handlers below read SetStrValue rather than the numeric SetValue.
            bmsProductInfo.IsText = true;
            bmsProductInfo.IsTextBox = true;
            bmsProductInfo.CanWrite = true;
            // link.SetBMSProductInformation receives the whole bms, so the text it sends comes
            // from the BMS state, not from bmsProductInfo directly.
            bmsProductInfo.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfoSettingPack.Configs.Add(bmsProductInfo);
            SystemConfig packProductInfo = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
            packProductInfo.IsText = true;
            packProductInfo.IsTextBox = true;
            packProductInfo.CanWrite = true;
            packProductInfo.CanWrite = true;
            // Same shape as the BMS product-info write, but it queues
            // link.SetPACKProductInformation.
            packProductInfo.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfoSettingPack.Configs.Add(packProductInfo);
            items.Add(productInfoSettingPack);
            BootStrapper.Resolve<ConfigManager>();
            SystemSettingPack temp11 = new SystemSettingPack(this.BmsInstance);
            // This is the first of five groups marked IsHide. Hidden groups still go into the
            // returned list and keep their positions 8 to 12, which the handlers below rely on.
            temp11.IsHide = true;
            temp11.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // The seven entries of this group sit at positions 0 to 6. The SQLite Write below
            // reads positions 1 to 6, in that order, as MacAddress, FirmwareVersion, License,
            // rssi, ssid and Password; moduleStatus at 0 is never stored.
            SystemConfig moduleStatus = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance);
            moduleStatus.IsText = true;
            moduleStatus.IsTextBox = true;
            temp11.Configs.Add(moduleStatus);
            SystemConfig macAddress = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance);
            macAddress.IsText = true;
            macAddress.IsTextBox = true;
            temp11.Configs.Add(macAddress);
            SystemConfig firmwareVersion = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance);
            firmwareVersion.IsText = true;
            firmwareVersion.IsTextBox = true;
            temp11.Configs.Add(firmwareVersion);
            // The last four entries use literal strings as titles instead of resource keys, so
            // they show the same text in every language.
            SystemConfig licenseConfig = new SystemConfig("license", 0, this.BmsInstance);
            licenseConfig.IsText = true;
            licenseConfig.IsTextBox = true;
            temp11.Configs.Add(licenseConfig);
            SystemConfig rssi = new SystemConfig("rssi", 0, this.BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            temp11.Configs.Add(rssi);
            SystemConfig ssidConfig = new SystemConfig("ssid", 0, this.BmsInstance);
            ssidConfig.IsText = true;
            ssidConfig.IsTextBox = true;
            temp11.Configs.Add(ssidConfig);
            SystemConfig configFieldName2 = new SystemConfig("password", 0, this.BmsInstance);
            configFieldName2.IsText = true;
            configFieldName2.IsTextBox = true;
            temp11.Configs.Add(configFieldName2);
            temp11.HasRead = true;
            temp11.HasWrite = true;
            // Read queues link.GetSpecialPara for the selected pack, the device request tied to
            // this group.
            temp11.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write never touches the device or polling. It runs on the UI thread, creates the
            // table if needed, appends one row and reports the outcome with a Notice.
            temp11.Write = new RelayCommand(() => {
                StringBuilder sqlCreate = new StringBuilder();
                // IF NOT EXISTS makes the first click create the table and later clicks reuse it.
                // The column list must keep matching the INSERT below.
                sqlCreate.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sqlCreate.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sqlCreate.AppendLine("`date_time` DATE NOT NULL,");
                sqlCreate.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sqlCreate.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sqlCreate.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sqlCreate.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sqlCreate.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sqlCreate.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sqlCreate.AppendLine(");");
                // The result of the create statement is not checked. Only the insert result
                // decides which notice is shown.
                SQLiteHelper.ExecuteNonQuery(sqlCreate.ToString());
                StringBuilder sqlInert = new StringBuilder();
                sqlInert.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The local time is written as 'yyyy-MM-dd HH:mm:ss' inside single quotes, for
                // example '2024-01-31 09:05:07', into the date_time column.
                sqlInert.AppendLine($@"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Each value has every single quote doubled so it stays inside its SQL string
                // literal; for example O'Hara becomes 'O''Hara'. A null SetStrValue yields null
                // through ?., which interpolates as an empty string, so the NOT NULL column
                // receives '' rather than NULL.
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue?.Replace("'", "''")}',");
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue?.Replace("'", "''")}',");
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue?.Replace("'", "''")}',");
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue?.Replace("'", "''")}',");
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue?.Replace("'", "''")}',");
                sqlInert.AppendLine($"'{this.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue?.Replace("'", "''")}'");
                sqlInert.AppendLine(");");
                // ExecuteNonQuery is expected to return the affected row count. One inserted row
                // makes it 1 and shows success; 0 shows the Fault notice.
                if (SQLiteHelper.ExecuteNonQuery(sqlInert.ToString()) > 0) {
                    Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                } else {
                    Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Fault"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            items.Add(temp11);
            SystemSettingPack temp12 = new SystemSettingPack(this.BmsInstance);
            temp12.IsHide = true;
            temp12.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig moduleSN = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance);
            moduleSN.IsText = true;
            moduleSN.IsTextBox = true;
            temp12.Configs.Add(moduleSN);
            temp12.HasRead = true;
            // Read queues link.GetCloudKey for the selected pack so the module serial can be
            // fetched.
            temp12.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) {
                            return;
                        }
                        SendPack pack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            temp12.HasWrite = true;
            // Before pausing polling, Write checks the length of the module serial from entry 0 of
            // group 9. If the value is too long, polling is never paused and nothing is queued.
            temp12.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        // A serial of up to 13 characters is sent; 14 or more shows the LengthErr
                        // notice instead. For example, 'ABCDEFGHIJKLM' (13) passes and
                        // 'ABCDEFGHIJKLMN' (14) is rejected.
                        if ((bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)) {
                            // This code runs on a pool task, so the notice is marshalled to the UI
                            // thread through DispatcherHelper.CheckBeginInvokeOnUI instead of
                            // being shown directly.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("LengthErr"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                        } else {
                            if (!taskManager.StopPolling(true)) {
                                return;
                            }
                            SendPack pack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            items.Add(temp12);
            SystemSettingPack temp13 = new SystemSettingPack(this.BmsInstance);
            temp13.IsHide = true;
            temp13.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig bluetoothName = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance);
            bluetoothName.IsText = true;
            bluetoothName.IsTextBox = true;
            temp13.Configs.Add(bluetoothName);
            SystemConfig configFieldName3 = new SystemConfig("rssi", 0, this.BmsInstance);
            configFieldName3.IsText = true;
            configFieldName3.IsTextBox = true;
            temp13.Configs.Add(configFieldName3);
            temp13.HasRead = true;
            // Read builds its frame inline rather than through the link. An empty or null
            // Bluetooth name (group 10, entry 0) is rejected with a notice before polling is
            // touched.
            temp13.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue)) {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        } else {
                            // Polling is paused only after validation passes, so a rejected name
                            // leaves polling running.
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            // The same byte goes into the frame through GenCommand and into
                            // sendPack.Cmd. Both must stay equal for the module frames built in
                            // this method.
                            byte on = 0x67;
                            string bluetooth = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is the name length in one byte followed by the name
                            // bytes. For 'HS01' the buffer has 5 bytes: [0] = 4, and [1] to [4]
                            // hold the four characters.
                            byte[] tempData = new byte[bluetooth.Length + 1];
                            tempData[0] = (byte)bluetooth.Length;
                            // Encoding.ASCII gives one byte per char, replacing any non-ASCII char
                            // with '?'. temp_bl therefore has exactly bluetooth.Length bytes and
                            // fills the slots after the length byte with no gap.
                            byte[] temp_bl = System.Text.Encoding.ASCII.GetBytes(bluetooth);
                            Array.Copy(temp_bl, 0, tempData, 1, temp_bl.Length);
                            // The payload is wrapped twice: first by GenB35CMD with the sub-code
                            // 0xF04, then by GenCommand with the BMS address and the command byte.
                            // The resulting bytes become sendPack.Command.
                            byte[] tempCmd1 = GenB35CMD(tempData, 0xF04);
                            byte[] tempCmd2 = GenCommand(tempCmd1, bms.Adr, on);
                            sendPack.Command = tempCmd2;
                            sendPack.Cmd = on;
                            taskManager.Transfer_Enqueue(sendPack);
                            // Unlike the link-based handlers, this one keeps polling paused for
                            // three seconds after queuing before resuming it. That delay also
                            // blocks this pool thread for the full three seconds.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            items.Add(temp13);
            SystemSettingPack temp14 = new SystemSettingPack(this.BmsInstance);
            temp14.IsHide = true;
            temp14.Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig configFieldName4 = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance);
            configFieldName4.IsText = true;
            configFieldName4.IsTextBox = true;
            temp14.Configs.Add(configFieldName4);
            SystemConfig ssidRssi = new SystemConfig("rssi", 0, this.BmsInstance);
            ssidRssi.IsText = true;
            ssidRssi.IsTextBox = true;
            temp14.Configs.Add(ssidRssi);
            temp14.HasRead = true;
            // Same inline frame as the Bluetooth read, with the SSID from group 11, entry 0, and
            // the sub-code 0xF05 instead of 0xF04.
            temp14.Read = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        // An empty or null SSID shows a PleaseInput plus SSID notice on the UI
                        // thread and sends nothing.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue)) {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SSID"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        } else {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            byte on = 0x67;
                            string ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            // The layout is a one-byte length followed by the ASCII bytes. For
                            // 'lab' the buffer is 4 bytes: [0] = 3, then 'l', 'a', 'b'.
                            byte[] tempData = new byte[ssid.Length + 1];
                            tempData[0] = (byte)ssid.Length;
                            byte[] temp_bl = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(temp_bl, 0, tempData, 1, temp_bl.Length);
                            byte[] tempCmd1 = GenB35CMD(tempData, 0xF05);
                            byte[] tempCmd2 = GenCommand(tempCmd1, bms.Adr, on);
                            sendPack.Command = tempCmd2;
                            sendPack.Cmd = on;
                            taskManager.Transfer_Enqueue(sendPack);
                            // The same three-second hold with polling paused applies here before
                            // polling resumes.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            items.Add(temp14);
            SystemSettingPack temp15 = new SystemSettingPack(this.BmsInstance);
            temp15.IsHide = true;
            // The title is a literal string, not a resource key, and the validation notices below
            // reuse that literal as their caption.
            temp15.Title = "Connect Network";
            SystemConfig configFieldName5 = new SystemConfig("ssid", 0, this.BmsInstance);
            configFieldName5.IsText = true;
            configFieldName5.IsTextBox = true;
            temp15.Configs.Add(configFieldName5);
            SystemConfig configFieldName6 = new SystemConfig("password", 0, this.BmsInstance);
            configFieldName6.IsText = true;
            configFieldName6.IsTextBox = true;
            temp15.Configs.Add(configFieldName6);
            // This group offers a Connect button (HasConnect) instead of Read or Write. Its two
            // fields are read back as group 12, entries 0 and 1.
            temp15.HasConnect = true;
            temp15.Connect = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect) {
                    Task.Factory.StartNew(() => {
                        // The SSID is checked first and the password second, so an empty SSID is
                        // reported even when the password is also empty. Either failure shows one
                        // notice and sends nothing.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue)) {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        } else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue)) {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        } else {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack sendPack = new SendPack();
                            byte on = 0x67;
                            string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            string password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The buffer holds two length-prefixed strings back to back. For ssid
                            // 'abc' and password '1234' it is 3 + 4 + 2 = 9 bytes: [0] = 3, [1] to
                            // [3] = 'abc', [4] = 4, [5] to [8] = '1234'.
                            byte[] tempData = new byte[ssid.Length + password.Length + 2];
                            tempData[0] = (byte)ssid.Length;
                            byte[] temp_bl = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(temp_bl, 0, tempData, 1, temp_bl.Length);
                            // The password length byte sits right after the SSID bytes, at index
                            // ssid.Length + 1, so the password itself starts at ssid.Length + 2.
                            tempData[ssid.Length + 1] = (byte)password.Length;
                            byte[] tempwd = System.Text.Encoding.ASCII.GetBytes(password);
                            Array.Copy(tempwd, 0, tempData, ssid.Length + 2, tempwd.Length);
                            // The combined payload is wrapped with the sub-code 0xF03, then framed
                            // with the BMS address and the shared command byte, as in the two
                            // reads above.
                            byte[] tempCmd1 = GenB35CMD(tempData, 0xF03);
                            byte[] tempCmd2 = GenCommand(tempCmd1, bms.Adr, on);
                            sendPack.Command = tempCmd2;
                            sendPack.Cmd = on;
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling stays paused for three seconds after the connect frame is
                            // queued, matching the other inline module frames.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            items.Add(temp15);
            // The caller receives all thirteen groups, hidden ones included, in the order they
            // were added here.
            return items;
        }
    }
}
