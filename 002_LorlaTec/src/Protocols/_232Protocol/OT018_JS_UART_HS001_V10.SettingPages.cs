/*
 * Builds the settings screen model for this UART protocol. GenSystemSettingPack returns titled
 * groups of SystemConfig entries, and any entry that can write, read, reset or calibrate carries a
 * RelayCommand that talks to the battery pack when clicked. Most commands follow one path at click
 * time: resolve the BMS, TaskManager and the CommunicationLink registered under the selected
 * protocol name, and do nothing unless the BMS is connected. When it is, a background task pauses
 * polling, builds a SendPack, enqueues it and resumes polling. Reset and cycle-count commands read
 * values back through bms.SystemCfgs by position, so the order in which groups and entries are
 * added here matters to them.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// UART协议
    /// </summary>
    public partial class OT018_JS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a new collection and new command objects on every call; nothing is kept between
        /// calls. Labels are looked up from ResourceManager while the method runs, but the services
        /// each command needs are resolved only when that command executes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in a fixed order: voltage 0, current 1, cell count 2, start-up
            // current 3, intermittent charge 4, capacity 5, cycle count 6, product info 7. The
            // hard-coded SystemCfgs indices further down line up with these positions.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            #region 电压校准参数填写
            // Every group, and every entry except the limit-gear entry, is constructed with
            // BmsInstance.
            SystemSettingPack voltageSettingPack = new SystemSettingPack(BmsInstance);
            voltageSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // 电压校准
            SystemConfig voltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            voltageConfig.IsTextBox = true;
            voltageConfig.CanCalibration = true;
            // Calibration pattern used throughout this method. BMS, ConfigManager and TaskManager
            // are resolved from BootStrapper each time the button is pressed, not when the page is
            // built. The UI thread only checks the connection and starts a task, so the command
            // returns before anything is sent.
            voltageConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is chosen by ConfigManager.SelectedProtocolName, so it is the link
                // registered for whatever protocol is selected at click time.
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected the click is ignored: no task starts and nothing
                // is reported.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Polling is paused before any frame is built. If StopPolling returns
                        // false, the task returns at once, nothing is enqueued, and
                        // ContinuePolling is not called on that path.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The frame is built from the whole bms object rather than from this
                        // entry, so what the link reads from bms decides the value sent.
                        SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling is resumed as soon as Transfer_Enqueue returns.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSettingPack.Configs.Add(voltageConfig);

            // 本刀电池总压
            SystemConfig totalVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalVoltageConfig.IsTextBox = true;
            totalVoltageConfig.CanCalibration = true;
            // Same flow as the reference-voltage button; only the link method that builds the
            // frame, CalibrationTotalVoltage, differs.
            totalVoltageConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            voltageSettingPack.Configs.Add(totalVoltageConfig);
            // The voltage group lands at index 0 of the returned collection, with reference
            // voltage at Configs 0 and total voltage at Configs 1.
            systemSettingPacks.Add(voltageSettingPack);
            #endregion

            #region 电流校准
            // Current group, index 1. Its entries are charge current (Configs 0), zero current
            // (Configs 1) and discharge current (Configs 2), the positions the two reset commands
            // below rely on.
            SystemSettingPack currentSettingPack = new SystemSettingPack(BmsInstance);
            currentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // 充电电流
            SystemConfig currentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            currentConfig.CanCalibration = true;
            currentConfig.IsTextBox = true;
            // Charge-current calibration, built by CalibrationChargingCurrent; this entry also
            // gets a reset command.
            currentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            //左键单击复位充电电流
            currentConfig.CanReset = true;
            // Reset reuses the calibration frame. It writes 0 into the stored set value and then
            // builds the same frame as the calibrate button, so whatever
            // CalibrationChargingCurrent reads from that entry is now 0.
            currentConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // Index pair 1/0 is the charge-current entry given the order built above.
                        // The zeroing runs only after StopPolling succeeds, so a failed pause
                        // leaves the value untouched. Moving the current group, or inserting an
                        // entry before charge current, would make this line zero a different
                        // setting.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(currentConfig);

            // 零电流
            SystemConfig zeroCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCurrentConfig.IsTextBox = true;
            zeroCurrentConfig.CanCalibration = true;
            // Zero-current calibration has no reset command; its frame comes from
            // CurrentZeroCalibration.
            zeroCurrentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Zero current sits at Configs 1 of the current group, between charge and discharge
            // current.
            currentSettingPack.Configs.Add(zeroCurrentConfig);

            //放电电流
            SystemConfig disCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disCurrentConfig.CanCalibration = true;
            disCurrentConfig.IsTextBox = true;
            // Discharge-current calibration, built by CalibrationDisChargingCurrent; like charge
            // current, it also has a reset.
            disCurrentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            //左键单击复位放电电流
            disCurrentConfig.CanReset = true;
            disCurrentConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // Index pair 1/2 is the discharge-current entry, third in the current
                        // group after charge current and zero current. As with the charge reset,
                        // it is zeroed only after polling has been paused.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0; //重置放电电流
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(disCurrentConfig);

            systemSettingPacks.Add(currentSettingPack);
            #endregion

            #region 串数设置
            // Cell-count group, index 2. Its single entry uses Write instead of Calibration, and
            // SetNumberOfBattery builds the frame from bms.
            SystemSettingPack bmsNumSettingPack = new SystemSettingPack(BmsInstance);
            bmsNumSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig bmsNumConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            bmsNumConfig.IsTextBox = true;
            bmsNumConfig.CanWrite = true;
            bmsNumConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            bmsNumSettingPack.Configs.Add(bmsNumConfig);
            systemSettingPacks.Add(bmsNumSettingPack);
            #endregion

            #region 启动电流设置
            // Start-up current group, index 3. It holds the start-up current text box and the
            // limit-gear check box.
            SystemSettingPack startUpCurrentSettingPack = new SystemSettingPack(BmsInstance);
            startUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrentConfig.SetItemSource(1, 1, 350);
            startUpCurrentConfig.CanWrite = true;
            startUpCurrentConfig.IsTextBox = true;
            startUpCurrentConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetCurrentLimitParameters builds the start-up current write from bms;
                        // the read command below pairs it with ReadCurrentLimitParameters.
                        SendPack sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentConfig.CanRead = true;
            // Read builds its request from bms.SelectPack rather than the whole BMS and only
            // enqueues it; any reply is handled outside this method.
            startUpCurrentConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(startUpCurrentConfig);
            // Unlike every other entry here, this one is built with a string key and GlobalMaster
            // text lookup, and without BmsInstance. The key "0x99_0809" is how the write command
            // finds the entry again.
            SystemConfig limitGearConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGearConfig.SetItemSource(5, 1, 100);
            limitGearConfig.IsCheckBox = true;
            limitGearConfig.CanWrite = true;
            // Limit-gear write needs neither ConfigManager nor a CommunicationLink: the frame
            // comes from this protocol's own ControlCommand.
            limitGearConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The check box state is read back through GlobalMaster.GetSystemConfig
                        // with the same key as the constructor. BValue true sends the open
                        // category and false sends the close category. Changing the key in only
                        // one of the two places makes the write look up a different entry.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BatteryCapacity_LimitGear_Open : ControlCategory.BatteryCapacity_LimitGear_Close, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitGearConfig.CanRead = true;
            // Read neither pauses polling nor enqueues a frame; when connected, its task only sets
            // DefaultStatus to true.
            limitGearConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(limitGearConfig);

            systemSettingPacks.Add(startUpCurrentSettingPack);

            // Intermittent-charge group, index 4, although it is built inside the start-up current
            // region. Its entry is a combo box whose Write calls SetCapacityReleasePercentage.
            SystemSettingPack intermitentSettingPack = new SystemSettingPack(BmsInstance);
            intermitentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermitentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermitentConfig.IsComboBox = true;
            intermitentConfig.SetItemSource(75, 1, 96);
            intermitentConfig.CanWrite = true;
            intermitentConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Frame built from bms by SetCapacityReleasePercentage, with the usual
                        // pause, enqueue and resume around it.
                        SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermitentSettingPack.Configs.Add(intermitentConfig);
            systemSettingPacks.Add(intermitentSettingPack);
            #endregion

            #region 电池容量设置
            // Capacity group, index 5. Its three text boxes have no commands of their own; a
            // single pair of group-level Read and Write commands covers all of them.
            SystemSettingPack pACKCapacitySettingPack = new SystemSettingPack(BmsInstance);
            pACKCapacitySettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainingCapacity.IsTextBox = true;
            pACKCapacitySettingPack.Configs.Add(remainingCapacity);
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullyCapacity.IsTextBox = true;
            pACKCapacitySettingPack.Configs.Add(fullyCapacity);
            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            pACKCapacitySettingPack.Configs.Add(designCapacity);
            // HasRead and HasWrite enable the group-level buttons. Write sends one
            // SetPACKCapacityInfo frame built from bms for remaining, full and design capacity
            // together.
            pACKCapacitySettingPack.HasRead = true;
            pACKCapacitySettingPack.HasWrite = true;
            pACKCapacitySettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            pACKCapacitySettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Read requests capacity info for bms.SelectPack only and does not wait
                        // for the answer.
                        SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(pACKCapacitySettingPack);
            #endregion

            #region 循环次
            // Cycle-count group, index 6; the write command reads its entry back as
            // SystemCfgs[6].Configs[0].
            SystemSettingPack circleSettingPack = new SystemSettingPack(BmsInstance);
            circleSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig ciecleTimesConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            ciecleTimesConfig.SetItemSource(0, 1, 65535);
            ciecleTimesConfig.IsTextBox = true;
            ciecleTimesConfig.CanWrite = true;
            ciecleTimesConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This range check runs on the UI thread, before the connection check. Values 0 to
                // 65534 pass, while 65535 or any negative value returns at once, so nothing is
                // sent and polling is not touched. For example, 1200 goes on to
                // SetNumberOfCharges, but 65535 stops here.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                {
                    return;
                }
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Reached only with a value that passed the range check and a connected
                        // BMS whose polling was paused.
                        SendPack sendPack = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            circleSettingPack.Configs.Add(ciecleTimesConfig);
            systemSettingPacks.Add(circleSettingPack);
            #endregion

            #region 产品信息
            // Product-info group, index 7, the last one added.
            SystemSettingPack productInfoSettingPack = new SystemSettingPack(BmsInstance);
            productInfoSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // Both product-info entries set IsText as well as IsTextBox, which no other entry in
            // this method does.
            bmsProductInfo.IsText = true;
            bmsProductInfo.IsTextBox = true;
            bmsProductInfo.CanWrite = true;
            bmsProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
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
                }
            });
            productInfoSettingPack.Configs.Add(bmsProductInfo);
            SystemConfig packProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            packProductInfo.IsText = true;
            packProductInfo.IsTextBox = true;
            packProductInfo.CanWrite = true;
            packProductInfo.CanWrite = true;
            packProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // BMS and pack product information are written by separate commands,
                        // SetBMSProductInformation and SetPACKProductInformation, each sending its
                        // own frame.
                        SendPack sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfoSettingPack.Configs.Add(packProductInfo);
            systemSettingPacks.Add(productInfoSettingPack);

            #endregion

            // The returned collection holds the eight groups in the order listed where it was
            // created.
            return systemSettingPacks;
        }
    }
}
