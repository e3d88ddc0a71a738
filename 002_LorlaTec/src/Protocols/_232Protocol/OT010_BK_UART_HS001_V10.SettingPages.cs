/*
 * Builds the settings pages for this serial protocol: GenSystemSettingPack fills an
 * ObservableCollection with fourteen SystemSettingPack groups, and each group holds SystemConfig
 * rows whose RelayCommands send calibration, read or write frames to the battery management
 * system. Most commands resolve BMS, TaskManager and, where needed, the CommunicationLink for the
 * selected protocol at click time, and they act only while the BMS reports a connection. On a
 * background task such a command calls TaskManager.StopPolling(true) and gives up if that returns
 * false; otherwise it enqueues one SendPack and calls ContinuePolling(true). Several handlers
 * reach other rows by fixed positions such as SystemCfgs[8].Configs[1], so those positions follow
 * the order in which packs and rows are added here. One hidden page writes module details into a
 * local SQLite table instead of sending them to the device.
 */
using Aspose.Cells;
using Autofac;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT010_BK_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Each call builds a new collection with new rows and commands. Handlers find rows by
        /// position (SystemCfgs[n].Configs[m]), and those positions assume the collection the BMS
        /// holds was built in this same order. Inserting, removing or moving a pack or row shifts
        /// every later index that the handlers use.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are added in page order, from position 0 (voltage) to position 13 (low SOC).
            // That position is the first index the handlers use. For example, SystemCfgs[6] is the
            // cycle-count page and SystemCfgs[12] is the connect-network page.
            ObservableCollection<SystemSettingPack> SystemCfgs = new ObservableCollection<SystemSettingPack>();

            #region 电压参数
            // Page 0, voltage calibration. Both rows are text boxes with a calibration button
            // only, and neither has a read or write command.
            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
            // Titles and labels are looked up by key. nameof turns the resource property into its
            // name string, so renaming that property changes the key passed to
            // GetStringResourceByKey.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_Voltage));
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_BaseVoltage)), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // The services are resolved inside the command each time it runs, not when the page is
            // built. The CommunicationLink therefore matches whatever protocol name ConfigManager
            // holds at the moment of the click.
            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The CommunicationLink is resolved by name, using SelectedProtocolName as the
                // registration key. Every link-based handler below depends on this same lookup.
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected, the click does nothing and shows nothing.
                if (bmsInstance.IsConnect)
                {
                    // The exchange runs on a task started with StartNew, so the command returns
                    // before any frame is queued.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling(true) returns false, the task ends early: no frame is
                        // queued and ContinuePolling is not called.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The whole BMS object is passed, so which of its values supplies the
                        // reference voltage is decided inside CalibrationReferenceVoltage.
                        var pack = link.CalibrationReferenceVoltage(bmsInstance);
                        // The frame is only queued here. ContinuePolling(true) follows at once,
                        // without waiting for the device to reply.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);
            // The total-voltage row follows the same calibrate-only pattern but builds its frame
            // with CalibrationTotalVoltage.
            SystemConfig systemConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_TotalVoltage)), 0, BmsInstance);
            systemConfig1.IsTextBox = true;
            systemConfig1.CanCalibration = true;
            systemConfig1.Calibration = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationTotalVoltage(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig1);
            SystemCfgs.Add(systemSettingPack);
            #endregion

            #region 电流参数
            // Page 1, current. Its rows sit at Configs[0] (charge current), Configs[1] (zero
            // current) and Configs[2] (discharge current). The two Reset handlers depend on these
            // positions.
            SystemSettingPack systemSettingPack2 = new SystemSettingPack(BmsInstance);
            systemSettingPack2.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_Current));
            SystemConfig systemConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_ChargeCurrent)), 0, BmsInstance);
            systemConfig2.CanCalibration = true;
            systemConfig2.IsTextBox = true;
            // The charge-current calibration builds its frame with CalibrationChargingCurrent from
            // the whole BMS object.
            systemConfig2.Calibration = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationChargingCurrent(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Charge current has a Reset button besides Calibration. Reset sends the same kind of
            // calibration frame after forcing the value to zero.
            systemConfig2.CanReset = true;
            systemConfig2.Reset = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The zero is stored in SystemCfgs[1].Configs[0], which is this
                        // charge-current row, before CalibrationChargingCurrent is called.
                        // SetValue stays 0 after the reset. For example, an entry of 12.5 is
                        // replaced by 0 and the frame is then built.
                        bmsInstance.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack = link.CalibrationChargingCurrent(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack2.Configs.Add(systemConfig2);
            // The zero-current row has calibration only and no reset. Its frame comes from
            // CurrentZeroCalibration.
            SystemConfig systemConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_ZeroCurrent)), 0, BmsInstance);
            systemConfig3.IsTextBox = true;
            systemConfig3.CanCalibration = true;
            systemConfig3.Calibration = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CurrentZeroCalibration(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack2.Configs.Add(systemConfig3);
            SystemConfig systemConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_DisChargeCurrent)), 0, BmsInstance);
            systemConfig4.CanCalibration = true;
            systemConfig4.IsTextBox = true;
            // The discharge-current calibration mirrors the charge-current one but calls
            // CalibrationDisChargingCurrent.
            systemConfig4.Calibration = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationDisChargingCurrent(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig4.CanReset = true;
            systemConfig4.Reset = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Here the index is Configs[2], the discharge row, because the
                        // zero-current row sits between charge and discharge at Configs[1]. Moving
                        // the zero-current row would make this reset clear the wrong row.
                        bmsInstance.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack = link.CalibrationDisChargingCurrent(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack2.Configs.Add(systemConfig4);
            SystemCfgs.Add(systemSettingPack2);
            #endregion

            #region 个数设置
            // Page 2, count setting. It has one text-box row with a Write button only, and its
            // value is sent through SetNumberOfBattery.
            SystemSettingPack systemSettingPack3 = new SystemSettingPack(BmsInstance);
            systemSettingPack3.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_BMS_NUM_Setting));
            SystemConfig systemConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_Battery_NUM_Setting)), 0, BmsInstance);
            systemConfig5.IsTextBox = true;
            systemConfig5.CanWrite = true;
            systemConfig5.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetNumberOfBattery receives the whole BMS object and takes the count
                        // from it.
                        var pack = link.SetNumberOfBattery(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack3.Configs.Add(systemConfig5);
            SystemCfgs.Add(systemSettingPack3);
            #endregion

            #region 启动电流限制
            // Page 3, start-up current limit. Row 0 is a numeric text box with both Read and
            // Write. Row 1 is a check box that its Write handler finds again by key.
            SystemSettingPack systemSettingPack4 = new SystemSettingPack(BmsInstance);
            systemSettingPack4.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_StartUpCurrentSetting));
            SystemConfig systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_StartUpCurrent)), 0, BmsInstance);
            systemConfig6.SetItemSource(1, 1, 350);
            systemConfig6.CanWrite = true;
            systemConfig6.IsTextBox = true;
            systemConfig6.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The write passes the whole BMS object to SetCurrentLimitParameters.
                        var pack = link.SetCurrentLimitParameters(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig6.CanRead = true;
            systemConfig6.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read passes only bmsInstance.SelectPack, the byte address of the
                        // selected pack. A read request needs only its target, while writes take
                        // the whole BMS object to get their values.
                        var pack = link.ReadCurrentLimitParameters(bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack4.Configs.Add(systemConfig6);

            // This row uses the constructor overload whose first argument is a key. The Write
            // handler passes that same key to GlobalMaster.GetSystemConfig to read the check box
            // state back.
            SystemConfig systemConfig7 = new SystemConfig("0x99_0809",
                GlobalMaster.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_LimitGear)), 0);
            systemConfig7.SetItemSource(5, 1, 100);
            systemConfig7.IsCheckBox = true;
            systemConfig7.CanWrite = true;
            systemConfig7.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // A BValue of true sends ControlCurrentLimitActive and false sends
                        // ControlCurrentLimitDisabled, both addressed to the selected pack. The
                        // frame comes from this class's ControlCommand, not from the
                        // CommunicationLink.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ?
                        ControlCategory.ControlCurrentLimitActive :
                        ControlCategory.ControlCurrentLimitDisabled, bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig7.CanRead = true;
            // Read queues no frame and does not touch polling. On a background task it only sets
            // DefaultStatus to true.
            systemConfig7.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });


            systemSettingPack4.Configs.Add(systemConfig7);
            SystemCfgs.Add(systemSettingPack4);
            #endregion

            #region 间歇充电设置
            // Page 4, intermittent charge. Its single row is a combo box with Write only.
            SystemSettingPack systemSettingPack5 = new SystemSettingPack(BmsInstance);
            systemSettingPack5.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_IntermitentChargeSetting));
            SystemConfig systemConfig8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_IntermitentChargeLimit)), 0, BmsInstance);
            systemConfig8.IsComboBox = true;
            systemConfig8.SetItemSource(75, 1, 96);
            systemConfig8.CanWrite = true;
            systemConfig8.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetCapacityReleasePercentage builds the frame from the whole BMS object,
                        // which includes the combo box choice made on this row.
                        var pack = link.SetCapacityReleasePercentage(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack5.Configs.Add(systemConfig8);

            SystemCfgs.Add(systemSettingPack5);
            #endregion

            #region 电量查询

            // Page 5, capacity. It has three display rows (remaining, full and design capacity)
            // with no commands of their own. The pack-level Read and Write buttons cover all three
            // rows at once.
            SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance);
            systemSettingPack6.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_Electricity)); ;

            SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_RemainingCapacity)), 0, BmsInstance);
            systemConfig9.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig9);

            SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_FullyCapacity)), 0, BmsInstance);
            systemConfig10.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig10);

            SystemConfig systemConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_DesignCapacity)), 0, BmsInstance);
            systemConfig11.IsTextBox = true;
            systemSettingPack6.Configs.Add(systemConfig11);

            // HasRead and HasWrite switch on the pack-level buttons. Without them the Read and
            // Write commands assigned below would have no button on this page.
            systemSettingPack6.HasRead = true;
            systemSettingPack6.HasWrite = true;
            systemSettingPack6.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetPACKCapacityInfo takes the whole BMS object, so all three rows travel
                        // in one frame.
                        var pack = link.SetPACKCapacityInfo(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack6.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetPACKCapacityInfo takes only the pack address. The three capacity
                        // values are requested in one exchange.
                        var pack = link.GetPACKCapacityInfo(bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            SystemCfgs.Add(systemSettingPack6);
            #endregion

            #region 循环次数
            // Page 6, cycle count. It has one text-box row with Write only.
            SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance);
            systemSettingPack7.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_Circle));
            SystemConfig systemConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_CircleTimes)), 0, BmsInstance);
            systemConfig12.SetItemSource(0, 1, 65535);
            systemConfig12.IsTextBox = true;
            systemConfig12.CanWrite = true;
            systemConfig12.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                // The range check runs before anything is resolved or paused. Values from 0 up to
                // 65534 go on, for example 1200. Anything outside that range ends the command
                // without a notice and without touching polling.
                if (bmsInstance.SystemCfgs[6].Configs[0].SetValue < 65535 && bmsInstance.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfCharges builds the frame from the whole BMS object after
                            // the range check has passed.
                            var pack = link.SetNumberOfCharges(bmsInstance);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSettingPack7.Configs.Add(systemConfig12);
            SystemCfgs.Add(systemSettingPack7);
            #endregion

            #region 信息配置
            // Page 7, product information. It has two free-text rows (IsText with IsTextBox), each
            // with its own Write and no read command.
            SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance);
            systemSettingPack8.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_ProductInfo));
            SystemConfig systemConfig13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_BMS_ProductInfo)), 0, BmsInstance);
            systemConfig13.IsText = true;
            systemConfig13.IsTextBox = true;
            systemConfig13.CanWrite = true;
            systemConfig13.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The BMS product text is sent with SetBMSProductInformation. The pack
                        // text in the next row uses SetPACKProductInformation.
                        var pack = link.SetBMSProductInformation(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack8.Configs.Add(systemConfig13);
            SystemConfig systemConfig14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.SysConfig_PACE_ProductInfo)), 0, BmsInstance);
            systemConfig14.IsText = true;
            systemConfig14.IsTextBox = true;
            systemConfig14.CanWrite = true;
            systemConfig14.CanWrite = true;
            systemConfig14.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetPACKProductInformation(bmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack8.Configs.Add(systemConfig14);
            SystemCfgs.Add(systemSettingPack8);
            #endregion

            #region 模块信息
            // Page 8 is hidden. Its rows are, in order: Configs[0] module status, [1] MAC address,
            // [2] firmware version, [3] license, [4] rssi, [5] ssid and [6] password. Positions 1
            // to 6 feed the SQLite insert below, in that order.
            SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance);
            systemSettingPack9.IsHide = true;
            systemSettingPack9.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.B35ModuleInfo));
            SystemConfig systemConfig15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.ModuleCurrentStatus)), 0, BmsInstance);
            systemConfig15.IsText = true;
            systemConfig15.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig15);
            SystemConfig systemConfig16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.MACAddress)), 0, BmsInstance);
            systemConfig16.IsText = true;
            systemConfig16.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig16);
            SystemConfig systemConfig17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.FirmwareVersion)), 0, BmsInstance);
            systemConfig17.IsText = true;
            systemConfig17.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig17);
            // The last four rows use literal English labels rather than resource keys.
            SystemConfig systemConfig18 = new SystemConfig("license", 0, BmsInstance);
            systemConfig18.IsText = true;
            systemConfig18.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig18);
            SystemConfig systemConfig19 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig19.IsText = true;
            systemConfig19.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig19);
            SystemConfig systemConfig20 = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig20.IsText = true;
            systemConfig20.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig20);
            SystemConfig systemConfig21 = new SystemConfig("password", 0, BmsInstance);
            systemConfig21.IsText = true;
            systemConfig21.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig21);
            systemSettingPack9.HasRead = true;
            systemSettingPack9.HasWrite = true;
            // Read sends GetSpecialPara to the selected pack address, following the usual pause,
            // enqueue and resume sequence.
            systemSettingPack9.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.GetSpecialPara(bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write never talks to the device. It has no connection check and no polling pause,
            // and it runs directly in the command rather than on a task, storing this page's
            // values in the local SQLite database through SQLiteHelper.
            systemSettingPack9.Write = new RelayCommand(() =>
            {
                var sb = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS creates the table on the first click and leaves the
                // table and its rows alone afterwards. Because Id autoincrements, every click adds
                // a new row rather than replacing one.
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

                // The builder is cleared so the insert statement does not carry the CREATE text
                // with it.
                sb.Clear();
                sb.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The local time is formatted as 24-hour text with seconds and stored as a quoted
                // string in the DATE column.
                sb.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Each value passes through EscapeSqlText and is wrapped in single quotes. Rows 1
                // to 6 line up with the column list, from MacAddress to Password, and row 0
                // (module status) is not stored. A null value becomes '', which satisfies the NOT
                // NULL columns.
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                sb.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                sb.AppendLine(");");
                // The result decides the notice: a count above 0 shows the success notice, and 0
                // or less shows the Fault notice.
                var result = SQLiteHelper.ExecuteNonQuery(sb.ToString());
                if (result > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.WriteParameterSuccessful)),
                        ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.WriteParameter)), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.Fault)),
                       ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.WriteParameter)), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            SystemCfgs.Add(systemSettingPack9);
            #endregion

            #region B35云平台配置
            // Page 9 is hidden. Its title and its only row share the B35ModuleSN resource key, and
            // it has both Read and Write.
            SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance);
            systemSettingPack10.IsHide = true;
            systemSettingPack10.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.B35ModuleSN));
            SystemConfig systemConfig22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.B35ModuleSN)), 0, BmsInstance);
            systemConfig22.IsText = true;
            systemConfig22.IsTextBox = true;
            systemSettingPack10.Configs.Add(systemConfig22);
            systemSettingPack10.HasRead = true;
            systemSettingPack10.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetCloudKey is sent to the selected pack address.
                        var pack = link.GetCloudKey(bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack10.HasWrite = true;
            systemSettingPack10.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs on the task before StopPolling. A 13-character
                        // value passes, while a 14-character one shows LengthErr, sends nothing
                        // and leaves polling untouched.
                        if (bmsInstance.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is raised from the background task, so it is marshalled
                            // with CheckBeginInvokeOnUI before it is shown.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.LengthErr)), ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.写入参数)), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetCloudKey builds the frame from the whole BMS object once the
                            // length check has passed.
                            var pack = link.SetCloudKey(bmsInstance);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            SystemCfgs.Add(systemSettingPack10);
            #endregion

            #region 模块B35云平台对应蓝牙名称
            // Page 10 is hidden. It has a Bluetooth-name row at SystemCfgs[10].Configs[0] and an
            // rssi row, with Read only.
            SystemSettingPack systemSettingPack11 = new SystemSettingPack(BmsInstance);
            systemSettingPack11.IsHide = true;
            systemSettingPack11.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.ForBlueToothName));
            SystemConfig systemConfig23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.BlueToothName)), 0, BmsInstance);
            systemConfig23.IsText = true;
            systemConfig23.IsTextBox = true;
            systemSettingPack11.Configs.Add(systemConfig23);
            SystemConfig systemConfig24 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig24.IsText = true;
            systemConfig24.IsTextBox = true;
            systemSettingPack11.Configs.Add(systemConfig24);
            systemSettingPack11.HasRead = true;
            systemSettingPack11.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null Bluetooth name stops the read and shows a prompt.
                        if (string.IsNullOrEmpty(bmsInstance.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.PleaseInput)) + ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.BlueToothName)), ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.读取参数)), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // This frame is built by hand rather than through the
                            // CommunicationLink. The payload is a length-prefixed ASCII name,
                            // GenB35CMD wraps it with code 0x0F04, and GenCommand then adds the
                            // BMS address and instruction 0x67.
                            var pack = new SendPack();
                            byte instr = 0x67;
                            var constSSID = bmsInstance.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is the length byte followed by the name. For example,
                            // the name "AB" gives 3 bytes: {2, 'A', 'B'}.
                            byte[] data = new byte[constSSID.Length + sizeof(byte)];
                            // The cast keeps only the low 8 bits of the length, so a 300-character
                            // name would be announced as 44.
                            data[0] = (byte)constSSID.Length;
                            // Encoding.ASCII gives one byte per character for text within ASCII,
                            // so the copied byte count matches the length byte.
                            var constSSIDData = Encoding.ASCII.GetBytes(constSSID);
                            Array.Copy(constSSIDData, 0, data, 1, constSSIDData.Length);
                            var sendData = GenB35CMD(data, 0x0F04);
                            var realPack = GenCommand(sendData, bmsInstance.Adr, instr);
                            pack.Command = realPack;
                            // Cmd is set to the same 0x67 that GenCommand received, so the queued
                            // pack carries its instruction alongside the built command.
                            pack.Cmd = instr;
                            taskManager.Transfer_Enqueue(pack);
                            // The task sleeps for 3 seconds after queueing and only then calls
                            // ContinuePolling. Polling therefore stays paused for at least that
                            // long, whereas the link-based handlers resume at once.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            SystemCfgs.Add(systemSettingPack11);
            #endregion

            #region 模块B35无线网络
            // Page 11 is hidden and mirrors page 10. It reads the SSID row at
            // SystemCfgs[11].Configs[0], uses code 0x0F05, and still names its local variable
            // constSSID.
            SystemSettingPack systemSettingPack12 = new SystemSettingPack(BmsInstance);
            systemSettingPack12.IsHide = true;
            systemSettingPack12.Title = ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.ForSSID));
            SystemConfig systemConfig25 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.SSID)), 0, BmsInstance);
            systemConfig25.IsText = true;
            systemConfig25.IsTextBox = true;
            systemSettingPack12.Configs.Add(systemConfig25);
            SystemConfig systemConfig26 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig26.IsText = true;
            systemConfig26.IsTextBox = true;
            systemSettingPack12.Configs.Add(systemConfig26);
            systemSettingPack12.HasRead = true;
            systemSettingPack12.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID stops the read and shows a prompt built from the
                        // PleaseInput and SSID resources.
                        if (string.IsNullOrEmpty(bmsInstance.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.PleaseInput)) + ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.SSID)), ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.读取参数)), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var pack = new SendPack();
                            byte instr = 0x67;
                            var constSSID = bmsInstance.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] data = new byte[constSSID.Length + sizeof(byte)];
                            data[0] = (byte)constSSID.Length;
                            var constSSIDData = Encoding.ASCII.GetBytes(constSSID);
                            Array.Copy(constSSIDData, 0, data, 1, constSSIDData.Length);
                            // Apart from the 0x0F05 code and the source row, this frame has the
                            // same layout as the Bluetooth-name one.
                            var sendData = GenB35CMD(data, 0x0F05);
                            var realPack = GenCommand(sendData, bmsInstance.Adr, instr);
                            pack.Command = realPack;
                            pack.Cmd = instr;
                            taskManager.Transfer_Enqueue(pack);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            SystemCfgs.Add(systemSettingPack12);
            #endregion

            #region 模块B35连接网络
            // Page 12 is hidden. Its title and notices use the literal text "Connect Network"
            // rather than resources.
            SystemSettingPack systemSettingPack13 = new SystemSettingPack(BmsInstance);
            systemSettingPack13.IsHide = true;
            systemSettingPack13.Title = "Connect Network";
            SystemConfig systemConfig27 = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig27.IsText = true;
            systemConfig27.IsTextBox = true;
            systemSettingPack13.Configs.Add(systemConfig27);
            SystemConfig systemConfig28 = new SystemConfig("password", 0, BmsInstance);
            systemConfig28.IsText = true;
            systemConfig28.IsTextBox = true;
            systemSettingPack13.Configs.Add(systemConfig28);
            // This page uses HasConnect and Connect instead of Read and Write.
            systemSettingPack13.HasConnect = true;
            systemSettingPack13.Connect = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked first, then the password. Only the first empty field
                        // is named, so each click shows at most one notice.
                        if (string.IsNullOrEmpty(bmsInstance.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.PleaseInput)) + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(bmsInstance.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.PleaseInput)) + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var pack = new SendPack();
                            byte instr = 0x67;
                            var constSSID = bmsInstance.SystemCfgs[12].Configs[0].SetStrValue;
                            var constPASSWORD = bmsInstance.SystemCfgs[12].Configs[1].SetStrValue;
                            // The layout is [ssid length][ssid][password length][password]. For
                            // example, ssid "ab" with password "xyz" gives 7 bytes: {2, 'a', 'b',
                            // 3, 'x', 'y', 'z'}.
                            byte[] data = new byte[constSSID.Length + constPASSWORD.Length + sizeof(byte) * 2];
                            data[0] = (byte)constSSID.Length;
                            var constSSIDData = Encoding.ASCII.GetBytes(constSSID);
                            Array.Copy(constSSIDData, 0, data, 1, constSSIDData.Length);
                            // The password length byte sits at ssid length + 1 (index 3 in the
                            // example), and the password bytes start one byte after it.
                            data[constSSID.Length + 1] = (byte)constPASSWORD.Length;
                            var constPASSWORDData = Encoding.ASCII.GetBytes(constPASSWORD);
                            Array.Copy(constPASSWORDData, 0, data, constSSID.Length + 2, constPASSWORDData.Length);
                            // The combined payload is wrapped with code 0x0F03 and then framed
                            // with instruction 0x67, like the two read pages above.
                            var sendData = GenB35CMD(data, 0x0F03);
                            var realPack = GenCommand(sendData, bmsInstance.Adr, instr);
                            pack.Command = realPack;
                            pack.Cmd = instr;
                            taskManager.Transfer_Enqueue(pack);
                            // As on pages 10 and 11, polling resumes only after the 3-second
                            // sleep.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            SystemCfgs.Add(systemSettingPack13);
            #endregion

            #region 二次欠压
            // Page 13, low SOC. Row [0] is a check box with its own Read and Write. Rows [1]
            // (requested charge voltage) and [2] (requested charge current) are text boxes covered
            // by the pack-level Read and Write.
            SystemSettingPack systemSettingPack14 = new SystemSettingPack(BmsInstance);
            systemSettingPack14.Title = GlobalMaster.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.LowSOC), nameof(ResourceManager.CurrentInstance.Setting));
            SystemConfig systemConfig29 = new SystemConfig("MOS" + GlobalMaster.GetStringResourceByKey(nameof(ResourceManager.CurrentInstance.Setting)), 0, BmsInstance);
            systemConfig29.SetItemSource(5, 1, 100);
            systemConfig29.IsCheckBox = true;
            // The check box labels are the literal texts "On" and "Off".
            systemConfig29.CheckBoxHightContent = "On";
            systemConfig29.CheckBoxLowContent = "Off";
            systemConfig29.CanWrite = true;
            systemConfig29.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // This handler checks the connection on the resolved BMS but builds the
                        // frame from this class's BmsInstance property.
                        var pack = SetLowVoltage(BmsInstance);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig29.CanRead = true;
            systemConfig29.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetLowVoltage is called with the selected pack address from BmsInstance.
                        var pack = GetLowVoltage(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack14.Configs.Add(systemConfig29);

            // The unit is appended to the translated label as a literal suffix, "(V)" here and
            // "(A)" on the next row.
            SystemConfig systemConfig30 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.RequestCHGVoltage)) + "(V)", 0, BmsInstance);
            systemConfig30.SetItemSource(49, 1, 59);
            systemConfig30.IsTextBox = true;
            systemSettingPack14.Configs.Add(systemConfig30);

            SystemConfig systemConfig31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.RequestCHGCurrent)) + "(A)", 0, BmsInstance);
            systemConfig31.SetItemSource(10, 1, 102);
            systemConfig31.IsTextBox = true;
            systemSettingPack14.Configs.Add(systemConfig31);

            systemSettingPack14.HasRead = true;
            systemSettingPack14.HasWrite = true;
            systemSettingPack14.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The pack-level read requests both charge rows in a single
                        // GetChargingParameters exchange.
                        var pack = GetChargingParameters(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack14.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both values are compared in tenths. The voltage must lie between 49.5
                        // and 58.4 (49.5 gives 495 and passes, while 58.5 gives 585 and fails).
                        // The current must lie between 10.0 and 102.0 (9.9 gives 99 and fails).
                        // Any failure shows ErrNotice5, sends nothing and leaves polling
                        // untouched.
                        if (bmsInstance.SystemCfgs[13].Configs[1].SetValue * 10 > 584 || bmsInstance.SystemCfgs[13].Configs[1].SetValue * 10 < 495
                        || bmsInstance.SystemCfgs[13].Configs[2].SetValue * 10 > 1020 || bmsInstance.SystemCfgs[13].Configs[2].SetValue * 10 < 100)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.ErrNotice5)), ResourceManager.Current.GetStringResourceByKey(nameof(ResourceManager.Current.WriteParameterFault)), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetChargingParameters is reached only after both ranges pass, and
                            // the frame is taken from BmsInstance.
                            var pack = SetChargingParameters(BmsInstance);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            SystemCfgs.Add(systemSettingPack14);
            #endregion

            // The collection is returned unattached; where it is stored, and so which collection
            // the index lookups see, is decided by the caller.
            return SystemCfgs;
        }

        /// <summary>
        /// The low-SOC page's reads, empty but for the address: each takes the code whose reply fills its rows
        /// (0x68 SystemCfgs[13].Configs[0], 0xF0 Configs[1] and [2]). The writes' codes and payloads are given
        /// nowhere, so they build no frame.
        /// </summary>
        public SendPack GetLowVoltage(byte adr) { return GenSendPack(0x68, adr); }
        public SendPack GetChargingParameters(byte adr) { return GenSendPack(0xF0, adr); }
        /// <summary>
        /// Both low-SOC write handlers still pause polling, enqueue whatever NoFrame returns and
        /// resume polling.
        /// </summary>
        public SendPack SetLowVoltage(BMS bms) { return NoFrame(); }
        public SendPack SetChargingParameters(BMS bms) { return NoFrame(); }

        /// <summary>
        /// Doubles every single quote, which is how SQL writes a quote inside a quoted literal. For
        /// example, "it's" becomes "it''s". A null input becomes an empty string, and all other
        /// characters pass through unchanged.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
