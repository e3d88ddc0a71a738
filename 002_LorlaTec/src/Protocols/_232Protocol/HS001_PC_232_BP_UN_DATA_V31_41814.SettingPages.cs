using Autofac;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

#pragma warning disable
#pragma warning disable IDE0017
namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V31_41814 : RS232Protocal
    {
        /// <summary>
        /// for system  parameter  setting
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The order of the Add calls below decides each page's position, 0 through 13.
            // Commands later in this method use those same positions as indices into SystemCfgs.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();


            #region system
            // Page 0 holds the two voltage calibration rows. It has no read or write command of
            // its own, only per-row calibration.
            var systemConfig = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"), };

            #region base voltage

            // This row offers calibration only. The value typed into the text box is not passed to
            // the command directly: CalibrationReferenceVoltage receives the whole BMS and builds
            // its frame from that state.
            systemConfig.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved inside the command body, so they are looked up when
                    // the button is clicked, not when the page is built. The CommunicationLink is
                    // keyed by SelectedProtocolName, so a protocol chosen after the pages were
                    // generated is still the one used.
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing, and no message is
                    // shown.
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be paused, the task returns before building or
                            // queuing anything. ContinuePolling is not called on that path either.
                            if (!taskManager.StopPolling())
                                return;
                            // The link builds the calibration frame from the BMS instance, which
                            // carries the values entered on this page.
                            var send = _link.CalibrationReferenceVoltage(uvcmd);

                            // The frame is queued while polling is still paused, and polling
                            // resumes only after the enqueue has returned.
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });

            #endregion

            #region voltage

            // The total voltage calibration row follows the same pause, queue and resume sequence
            // as the base voltage row. Only the link method differs.
            systemConfig.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // CalibrationTotalVoltage takes the whole BMS, so the total voltage
                            // entered on this page reaches the frame through uvcmd.
                            var send = _link.CalibrationTotalVoltage(uvcmd);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });

            #endregion

            systemSettingPacks.Add(systemConfig);
            #endregion
            // Page 1 holds the current rows in this order: ChargeCurrent at row 0, ZeroCurrent at
            // row 1, DisChargeCurrent at row 2. The reset commands below write to rows 0 and 2 by
            // index, so these positions must not change.
            var systemConfig1 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"), };

            #region Current Setting
            // The charge current row has both a calibrate and a reset command, and both send
            // through CalibrationChargingCurrent.
            systemConfig1.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Calibrate sends the value currently held for this row, as read by
                            // the link from uvcmd.
                            var send = _link.CalibrationChargingCurrent(uvcmd);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset reuses the calibrate path but forces the row's value to zero first, so
                    // the device receives a zero charge-current calibration.
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // SystemCfgs[1].Configs[0] is this charge-current row, at page 1, row
                            // 0. Setting SetValue to 0 before building the frame makes
                            // CalibrationChargingCurrent send 0. The field stays at 0 afterwards,
                            // so a later calibrate also sends 0 unless the user types a new value.
                            uvcmd.SystemCfgs[1].Configs[0].SetValue = 0;

                            var send = _link.CalibrationChargingCurrent(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });

            #endregion

            #region Zero Current

            // Zero current has calibration only, with no reset. The link method
            // CurrentZeroCalibration needs no separate value step here.
            systemConfig1.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var send = _link.CurrentZeroCalibration(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });

            #endregion

            #region  discharge current

            // The discharge current row mirrors the charge current row, with its own calibrate and
            // reset commands.
            systemConfig1.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var send = _link.CalibrationDisChargingCurrent(uvcmd);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // SystemCfgs[1].Configs[2] is the discharge row, at page 1, row 2.
                            // Zeroing it before the frame is built turns this into a reset that
                            // sends 0.
                            uvcmd.SystemCfgs[1].Configs[2].SetValue = 0;

                            var send = _link.CalibrationDisChargingCurrent(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });

            #endregion

            systemSettingPacks.Add(systemConfig1);
            // Page 2 holds one write-only row for the battery count.
            var systemConfig2 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"), };

            #region BMS NUM Setting
            // Write hands the whole BMS to SetNumberOfBattery, which takes the count from the BMS
            // state. There is no read command, so the field is not refreshed from the device by
            // this page.
            systemConfig2.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var send = _link.SetNumberOfBattery(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });
            #endregion

            systemSettingPacks.Add(systemConfig2);
            // Page 3 groups the start-up current row and the limit-gear checkbox.
            var systemConfig3 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"), };

            #region startup current
            // The row is kept in a variable so that SetItemSource can be called on it before it is
            // added to the page.
            var startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Write sends SetCurrentLimitParameters built from the whole BMS.
                            var send = _link.SetCurrentLimitParameters(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();

                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Read passes only uvcmd.SelectPack, so the request targets the
                            // selected pack. The command itself only queues the request and does
                            // not process any reply.
                            var send = _link.ReadCurrentLimitParameters(uvcmd.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();

                        });
                })
            };
            startUpCurrent.SetItemSource(1, 1, 350);
            systemConfig3.Configs.Add(startUpCurrent);

            #endregion
            // Limit gear uses a different SystemConfig constructor: a string key, a label looked
            // up through GlobalMaster, and no BmsInstance. Write looks the row up again through
            // GlobalMaster.GetSystemConfig with the same key, so the two key strings must stay
            // identical.
            var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    // No CommunicationLink or ConfigManager is resolved here, because the frame
                    // comes from this class's own ControlCommand.
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The checkbox state selects the category. BValue true sends
                            // ControlCategory.开启 and false sends ControlCategory.关闭, both
                            // addressed to uvcmd.SelectPack.
                            SendPack send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.开启 : ControlCategory.关闭, uvcmd.SelectPack);

                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
                ,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();

                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // Read does not contact the device. It only sets DefaultStatus to true
                            // on a worker task, without pausing polling.
                            DefaultStatus = true;
                        });
                })
            };
            // SetItemSource is called on the checkbox row as well, with its own three arguments,
            // before the row is added.
            limitGear.SetItemSource(5, 1, 100);
            systemConfig3.Configs.Add(limitGear);
            systemSettingPacks.Add(systemConfig3);

            #region intermittent charge limit
            // Page 4 holds one combo-box row for the intermittent charge limit.
            var systemConfig4 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };

            // IsComboBox makes this row a selection rather than free text, and SetItemSource below
            // sets the range it is filled with. Write sends SetCapacityReleasePercentage built
            // from the BMS.
            var intermittentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var send = _link.SetCapacityReleasePercentage(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            };
            // The row is configured with SetItemSource before it is added to the page, in the same
            // way as the other list-backed rows.
            intermittentChargeLimit.SetItemSource(75, 1, 96);
            systemConfig4.Configs.Add(intermittentChargeLimit);
            systemSettingPacks.Add(systemConfig4);
            #endregion

            #region Battery cell Electricity Setting
            // Page 5 holds three capacity text boxes: remaining, full and design. These rows have
            // no commands of their own. Read and write live on the page, so one click moves all
            // three values together.
            var systemConfig5 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"), };
            systemConfig5.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            systemConfig5.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            systemConfig5.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });

            // HasRead and HasWrite are set to true here, and the Read and Write commands they go
            // with are assigned just below.
            systemConfig5.HasRead = true;
            systemConfig5.HasWrite = true;
            systemConfig5.Write = new RelayCommand(() =>
            {
                var uvcmd = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (uvcmd.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // SetPACKCapacityInfo builds a single frame from the BMS that carries the
                        // capacity values of this page.
                        var send = _link.SetPACKCapacityInfo(uvcmd);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
            });
            systemConfig5.Read = new RelayCommand(() =>
            {
                var uvcmd = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (uvcmd.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The capacity read is addressed by uvcmd.SelectPack, like the other reads
                        // in this method.
                        var send = _link.GetPACKCapacityInfo(uvcmd.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });
            });
            systemSettingPacks.Add(systemConfig5);

            #endregion

            #region Battery cell circle
            // Page 6 holds the cycle count row.
            var systemConfig6 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"), };

            var circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    // The range check runs on the UI thread before any service is resolved and
                    // before the connection is checked. SetValue must be at least 0 and below
                    // 65535. For example, 70000 or -1 returns at once with no message, and so does
                    // 65535 itself.
                    if (!(uvcmd.SystemCfgs[6].Configs[0].SetValue < 65535 && uvcmd.SystemCfgs[6].Configs[0].SetValue >= 0))
                        return;
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Only values that passed the range check reach SetNumberOfCharges,
                            // which reads the count from the BMS.
                            var send = _link.SetNumberOfCharges(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            };
            circleTimes.SetItemSource(0, 1, 65535);
            systemConfig6.Configs.Add(circleTimes);
            systemSettingPacks.Add(systemConfig6);
            #endregion

            #region BMS BarCode connfig
            // Page 7 holds two text rows, the BMS product code at row 0 and the pack product code
            // at row 1. Each row has its own write command.
            var systemConfig7 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"), };

            // IsText together with IsTextBox marks this as a string entry rather than a number, so
            // the link reads the text value from the BMS.
            systemConfig7.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // SetBMSProductInformation builds the frame from the BMS state, which
                            // includes the text entered in row 0.
                            var send = _link.SetBMSProductInformation(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });
            #endregion

            #region PACK BarCode connfig
            systemConfig7.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // SetPACKProductInformation sends the pack code in the same way as the
                            // BMS code row, through its own link method.
                            var send = _link.SetPACKProductInformation(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                })
            });
            #endregion

            systemSettingPacks.Add(systemConfig7);

            #region module info

            var zhuconfig = BootStrapper.Resolve<ConfigManager>();
            if (true)
            {
                // Page 8 is hidden. Its rows, in order, are status at row 0, MAC at 1, firmware at
                // 2, license at 3, rssi at 4, ssid at 5 and password at 6. The SQLite write below
                // reads rows 1 to 6 by these indices.
                var systemConfig8 = new SystemSettingPack(BmsInstance);
                systemConfig8.IsHide = true;
                systemConfig8.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

                #region read
                // Row 0 shows the module status but is not stored by the Write command.
                systemConfig8.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                systemConfig8.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                systemConfig8.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                // The license, rssi, ssid and password labels are literal strings rather than
                // resource keys, so they show the same text in every language.
                systemConfig8.Configs.Add(new SystemConfig("license", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                systemConfig8.Configs.Add(new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                systemConfig8.Configs.Add(new SystemConfig("ssid", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                systemConfig8.Configs.Add(new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                });
                #endregion

                // On this page Read fetches the values from the device, while Write saves what is
                // shown into a local database.
                systemConfig8.HasRead = true;
                systemConfig8.HasWrite = true;
                systemConfig8.Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // GetSpecialPara is addressed by the selected pack and fills the
                            // module fields through whatever handles the reply.
                            var send = _link.GetSpecialPara(uvcmd.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                });
                // Write runs directly on the UI thread, with no Task and no connection check. It
                // therefore works while disconnected, and it can show its notice without
                // dispatching.
                systemConfig8.Write = new RelayCommand(() =>
                {
                    StringBuilder str = new();
                    // The table is created if absent before every insert, so the first write
                    // against a new database file succeeds. When the table already exists the
                    // statement has no effect.
                    str.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                    str.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                    str.AppendLine("`date_time` DATE NOT NULL,");
                    str.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                    str.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                    str.AppendLine("`License` VARCHAR(80) NOT NULL,");
                    str.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                    str.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                    str.AppendLine("`Password` VARCHAR(80) NOT NULL");
                    str.AppendLine(");");

                    SQLiteHelper.ExecuteNonQuery(str.ToString());
                    StringBuilder strr = new();
                    // The column order must match the value lines below: the timestamp first, then
                    // rows 1 to 6 of page 8 in turn.
                    strr.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");

                    // The timestamp is local time, formatted as year-month-day hour:minute:second.
                    strr.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                    // Each value is passed through EscapeSqlText and wrapped in single quotes. A
                    // null SetStrValue gives null, and concatenating null in C# yields an empty
                    // string, so the NOT NULL column receives ''.
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                    strr.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                    strr.AppendLine(");");
                    // Success means ExecuteNonQuery reported at least one affected row. Any other
                    // count shows the Fault notice.
                    if (SQLiteHelper.ExecuteNonQuery(strr.ToString()) > 0)
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3
                           , Panuon.UI.Silver.MessageBoxIcon.Success);
                    else
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3
                           , Panuon.UI.Silver.MessageBoxIcon.Error);


                });

                systemSettingPacks.Add(systemConfig8);
                #region moduleSN
                // Page 9 is hidden and holds one text row for the module serial. Its read uses
                // GetCloudKey and its write uses SetCloudKey.
                var systemConfig9 = new SystemSettingPack(BmsInstance);
                systemConfig9.IsHide = true;
                systemConfig9.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");

                systemConfig9.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });
                systemConfig9.HasRead = true;
                systemConfig9.Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The read is addressed by the selected pack.
                            var send = _link.GetCloudKey(uvcmd.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                });
                systemConfig9.HasWrite = true;
                systemConfig9.Write = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // The length check runs before StopPolling, so a rejected value leaves
                            // polling running. Up to 13 characters are accepted and 14 are
                            // refused. The notice is dispatched to the UI thread because this code
                            // runs on a worker task.
                            if (uvcmd.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3
                                    , Panuon.UI.Silver.MessageBoxIcon.Error));
                                return;
                            }
                            if (!taskManager.StopPolling())
                                return;
                            // SetCloudKey builds the frame from the BMS, which carries the serial
                            // held in SystemCfgs[9].Configs[0].
                            var send = _link.SetCloudKey(uvcmd);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling();
                        });
                });

                systemSettingPacks.Add(systemConfig9);
                #endregion

                #region ForBlueToothName
                // Page 10 is hidden and holds the name at row 0 and rssi at row 1. It has only a
                // Read command, and that command sends the typed name to the module.
                var systemConfig10 = new SystemSettingPack(BmsInstance);
                systemConfig10.IsHide = true;
                systemConfig10.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");

                systemConfig10.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });
                systemConfig10.Configs.Add(new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });

                systemConfig10.HasRead = true;
                systemConfig10.Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // An empty or null name shows a prompt on the UI thread and stops
                            // before polling is paused.
                            if (string.IsNullOrEmpty(uvcmd.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                 Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3
                                  , Panuon.UI.Silver.MessageBoxIcon.Error));
                                return;
                            }

                            // Here the result of StopPolling is not checked, so the frame is built
                            // and queued whatever it returns.
                            taskManager.StopPolling();

                            // This frame is assembled by hand with GenB35CMD and GenCommand rather
                            // than through the CommunicationLink.
                            SendPack Send = new SendPack();
                            // The same command byte goes into the frame through GenCommand and
                            // into SendPack.Cmd.
                            var _cmd = (byte)0x67;
                            string BlueToothName = uvcmd.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is one length byte followed by the name's ASCII bytes.
                            // For example, "BT1" gives [3, 0x42, 0x54, 0x31], four bytes in all.
                            // The byte cast keeps only the low eight bits of the length, so a
                            // 256-character name would get a prefix of 0.
                            byte[] cn = new byte[BlueToothName.Length + 1];
                            cn[0] = (byte)BlueToothName.Length;
                            // Encoding.ASCII turns each non-ASCII character into a single '?'
                            // byte, so for ordinary characters the byte count equals the string
                            // length that the array was sized from.
                            var cn1 = Encoding.ASCII.GetBytes(BlueToothName);
                            Array.Copy(cn1, 0, cn, 1, cn1.Length);
                            // 0x0F04 is the only value that tells this request apart from the SSID
                            // request (0x0F05) and the connect request (0x0F03), which all share
                            // command 0x67. GenCommand then adds uvcmd.Adr and the command byte.
                            var response = GenB35CMD(cn, 0x0F04);
                            byte[] bitmap = GenCommand(response, uvcmd.Adr, _cmd);
                            Send.Command = bitmap;
                            Send.Cmd = _cmd;

                            taskManager.Transfer_Enqueue(Send);

                            // After queuing, the worker sleeps three seconds before resuming, so
                            // polling stays paused for at least that long.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();

                        });
                });
                systemSettingPacks.Add(systemConfig10);
                #endregion

                #region ForSSID
                // Page 11 is hidden and mirrors page 10, with the SSID at row 0 and rssi at row 1.
                // Its Read sends the typed SSID.
                var systemConfig11 = new SystemSettingPack(BmsInstance);
                systemConfig11.IsHide = true;
                systemConfig11.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");

                systemConfig11.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });
                systemConfig11.Configs.Add(new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });

                systemConfig11.HasRead = true;
                systemConfig11.Read = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // This checks the SSID in SystemCfgs[11].Configs[0]. When it is empty
                            // the command stops before polling is touched.
                            if (string.IsNullOrEmpty(uvcmd.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                 Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3
                                  , Panuon.UI.Silver.MessageBoxIcon.Error));
                                return;
                            }

                            taskManager.StopPolling();

                            SendPack Send = new SendPack();
                            var _cmd = (byte)0x67;
                            // The variable name is carried over from the Bluetooth page, but here
                            // it holds the SSID text.
                            string BlueToothName = uvcmd.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] cn = new byte[BlueToothName.Length + 1];
                            cn[0] = (byte)BlueToothName.Length;
                            var cn1 = Encoding.ASCII.GetBytes(BlueToothName);
                            Array.Copy(cn1, 0, cn, 1, cn1.Length);
                            // 0x0F05 separates this SSID request from the name (0x0F04) and
                            // connect (0x0F03) requests sent under the same command byte.
                            var response = GenB35CMD(cn, 0x0F05);
                            byte[] bitmap = GenCommand(response, uvcmd.Adr, _cmd);
                            Send.Command = bitmap;
                            Send.Cmd = _cmd;

                            taskManager.Transfer_Enqueue(Send);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();

                        });
                });
                systemSettingPacks.Add(systemConfig11);
                #endregion

                #region Connect Network
                // Page 12 is hidden. Its title is a literal string, and it uses a Connect command
                // instead of read or write.
                var systemConfig12 = new SystemSettingPack(BmsInstance);
                systemConfig12.IsHide = true;
                systemConfig12.Title = "Connect Network";

                systemConfig12.Configs.Add(new SystemConfig("ssid", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });
                systemConfig12.Configs.Add(new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                });

                systemConfig12.HasConnect = true;
                systemConfig12.Connect = new RelayCommand(() =>
                {
                    var uvcmd = BootStrapper.Resolve<BMS>();
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (uvcmd.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // Both fields are required. The ssid is checked first, so when both
                            // are empty only the ssid prompt appears.
                            if (string.IsNullOrEmpty(uvcmd.SystemCfgs[12].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                 Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3
                                  , Panuon.UI.Silver.MessageBoxIcon.Error));
                                return;
                            }
                            if (string.IsNullOrEmpty(uvcmd.SystemCfgs[12].Configs[1].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                 Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3
                                  , Panuon.UI.Silver.MessageBoxIcon.Error));
                                return;
                            }

                            taskManager.StopPolling();

                            SendPack Send = new SendPack();
                            var _cmd = (byte)0x67;
                            string ssd = uvcmd.SystemCfgs[12].Configs[0].SetStrValue;
                            string pad = uvcmd.SystemCfgs[12].Configs[1].SetStrValue;
                            // The payload holds two length-prefixed ASCII strings. For ssid "ab"
                            // and password "xyz" the size is 2 + 3 + 2 = 7 and the bytes are [2,
                            // 'a', 'b', 3, 'x', 'y', 'z']. The password length sits at index
                            // ssd.Length + 1 = 3, and its bytes start at ssd.Length + 2 = 4.
                            byte[] cn = new byte[ssd.Length + pad.Length + 2];
                            cn[0] = (byte)ssd.Length;
                            var cn1 = Encoding.ASCII.GetBytes(ssd);
                            Array.Copy(cn1, 0, cn, 1, cn1.Length);
                            cn[ssd.Length + 1] = (byte)pad.Length;
                            var cn2 = Encoding.ASCII.GetBytes(pad);
                            Array.Copy(cn2, 0, cn, ssd.Length + 2, cn2.Length);
                            // 0x0F03 marks the connect request among the requests that share
                            // command 0x67. The frame is then addressed with uvcmd.Adr.
                            var response = GenB35CMD(cn, 0x0F03);
                            byte[] bitmap = GenCommand(response, uvcmd.Adr, _cmd);
                            Send.Command = bitmap;
                            Send.Cmd = _cmd;

                            taskManager.Transfer_Enqueue(Send);

                            // As on the other hand-built module pages, polling stays paused for
                            // three seconds after queuing.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();

                        });
                });

                systemSettingPacks.Add(systemConfig12);
                #endregion

                #region Equilibrium status
                // This page is added fourteenth, at index 13, and unlike the module pages it is
                // visible.
                var systemConfig14 = new SystemSettingPack(BmsInstance);
                systemConfig14.IsHide = false;
                systemConfig14.Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus");

                // The checkbox labels read Off and On. The row has its own write and read
                // commands, and each builds its frame by hand.
                systemConfig14.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, BmsInstance)
                {
                    CanWrite = true,
                    IsCheckBox = true,
                    CheckBoxLowContent = "Off",
                    CheckBoxHightContent = "On",

                    Write = new RelayCommand(() =>
                    {
                        var uvcmd = BootStrapper.Resolve<BMS>();
                        var conf = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                        if (uvcmd.IsConnect)
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling())
                                    return;
                                // The payload is one byte taken from the checkbox in
                                // SystemCfgs[13].Configs[0], which is this page's position in the
                                // collection. Checked sends 0x01 and unchecked sends 0x00.
                                SendPack Send = new SendPack();
                                //0x00 关闭 0x01 打开
                                byte[] command = new byte[] { (byte)(uvcmd.SystemCfgs[13].Configs[0].BValue != false ? 0x01 : 0x00) };
                                // Write uses command 0x6A, while the read below uses 0x6B.
                                var _cmd = (byte)0x6A;
                                // Write passes uvcmd.Adr as the address argument to GenCommand,
                                // while the read passes uvcmd.SelectPack in the same place.
                                byte[] response = GenCommand(command, uvcmd.Adr, _cmd);
                                Send.Command = response;
                                Send.Cmd = _cmd;

                                taskManager.Transfer_Enqueue(Send);
                                taskManager.ContinuePolling();
                            });
                    }),
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var uvcmd = BootStrapper.Resolve<BMS>();
                        var conf = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var _link = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                        if (uvcmd.IsConnect)
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling())
                                    return;
                                SendPack Send = new SendPack();
                                var _cmd = (byte)0x6B;
                                // The read request carries an empty payload, so the frame holds
                                // only the address and command from GenCommand.
                                byte[] response = GenCommand(new byte[] { }, uvcmd.SelectPack, _cmd);
                                Send.Command = response;
                                Send.Cmd = _cmd;

                                taskManager.Transfer_Enqueue(Send);
                                taskManager.ContinuePolling();
                            });
                    })
                });

                systemSettingPacks.Add(systemConfig14);
                #endregion

            }
            #endregion

            // Each call builds a new set of pages and commands. The commands reach BmsInstance and
            // this class's frame builders through their closures.
            return systemSettingPacks;
        }

        /// <summary>
        /// This helper doubles every single quote so the text can sit inside a quoted SQL literal;
        /// for example, it's becomes it''s. A null input returns null, and the caller's
        /// concatenation then turns that into an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
