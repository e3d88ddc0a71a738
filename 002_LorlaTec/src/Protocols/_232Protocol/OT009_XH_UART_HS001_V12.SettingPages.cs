/*
 * Builds the settings pages for this protocol: the parameter page reuses the base pack list and
 * passes it through one extra step, and the system page is assembled here as a fixed list of
 * titled packs of config items wired to relay commands. Nearly every device-facing command follows
 * the same sequence: resolve the shared BMS, TaskManager and protocol link when clicked, and act
 * only while connected. On a pool task it pauses polling, queues one SendPack and resumes polling.
 * Handlers read user input back through bms.SystemCfgs by SystemSetType index and item position,
 * so the order of packs and items here matters. One write stores module values in a local SQLite
 * table instead of sending anything.
 */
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
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V12 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the full parameter list first; the override returns whatever
            // WithChargeCurrentProtect2 makes of that list, so any change to the base layout
            // reaches this page through that helper.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Thirteen packs are appended in a fixed sequence: voltage, current, BMS number,
            // start-up current, intermittent charge, capacity, cycle count, product info, then
            // five hidden B35/network packs. The handlers below locate values by SystemSetType
            // index and item position. Moving a pack or an item therefore changes which entry an
            // index reaches whenever bms.SystemCfgs is filled from this list.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Base voltage item: a text box whose Calibration button sends a reference-voltage
            // calibration frame built from the current BMS state. It has no read or write button.
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new RelayCommand(() =>
            {
                // Services are resolved at click time rather than captured at build time. The link
                // is looked up by SelectedProtocolName, so the frame comes from whichever protocol
                // is selected when the button is pressed.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // While disconnected the click does nothing and shows no message.
                if (bms.IsConnect)
                {
                    // The pause-send-resume work runs on a pool task, so the UI thread does not
                    // wait on StopPolling.
                    Task.Factory.StartNew(() => {
                        // If polling cannot be paused, the handler quits before building a frame
                        // and does not call ContinuePolling either. The queue is only touched
                        // after a successful pause.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link builds the frame from the whole bms object, so it uses whatever
                        // value the user has typed into the matching item at this moment.
                        SendPack sendpack = communicationLink.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        // Polling resumes right after the frame is queued. The handler does not
                        // wait for a reply before returning to normal polling.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);

            // Total voltage calibration repeats the same pause-send-resume pattern; only the link
            // method that builds the frame differs.
            SystemConfig systemConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            systemConfig1.IsTextBox = true;
            systemConfig1.CanCalibration = true;
            systemConfig1.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Frame comes from CalibrationTotalVoltage, using the value the user has
                        // entered for this item.
                        SendPack sendpack = communicationLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig1);
            systemSettingPacks.Add(systemSettingPack);
            #region 电流

            // Current pack. Items are added as charge current (position 0), zero current (position
            // 1), discharge current (position 2). The Reset handlers below write to positions 0
            // and 2 of the 电流设置 entry, so this add order must stay as it is.
            SystemSettingPack systemSettingPack1 = new SystemSettingPack(BmsInstance);
            systemSettingPack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig systemConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            systemConfig3.CanCalibration = true;
            systemConfig3.IsTextBox = true;
            systemConfig3.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Charge current calibration sends the user-entered value through
                        // CalibrationChargingCurrent.
                        SendPack sendpack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reset is not a separate device command. It overwrites the entered charge current
            // with 0 and sends the same calibration frame, so the device receives a calibration to
            // zero.
            systemConfig3.CanReset = true;
            systemConfig3.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // This write must come before the frame is built because
                        // CalibrationChargingCurrent reads the value from bms. Position 0 matches
                        // systemConfig3's place in this pack.
                        bms.SystemCfgs[(int)SystemSetType.电流设置].Configs[0].SetValue = 0;
                        SendPack sendpack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack1.Configs.Add(systemConfig3);

            SystemConfig systemConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            systemConfig4.IsTextBox = true;
            systemConfig4.CanCalibration = true;
            systemConfig4.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Zero-current calibration has no Reset button and sends
                        // CurrentZeroCalibration, built from bms like the others.
                        SendPack sendpack = communicationLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack1.Configs.Add(systemConfig4);
            SystemConfig systemConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            systemConfig5.CanCalibration = true;
            systemConfig5.IsTextBox = true;
            systemConfig5.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendpack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Discharge Reset mirrors the charge one: set position 2 to 0, then send the discharge
            // calibration frame.
            systemConfig5.CanReset = true;
            systemConfig5.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Position 2 is systemConfig5, the third item added to the current pack.
                        // Pointing this at 0 would zero the charge value instead.
                        bms.SystemCfgs[(int)SystemSetType.电流设置].Configs[2].SetValue = 0;
                        SendPack sendpack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack1.Configs.Add(systemConfig5);
            systemSettingPacks.Add(systemSettingPack1);

            #endregion
            #region BMS编号设置

            SystemSettingPack systemSettingPack2 = new SystemSettingPack(BmsInstance);
            systemSettingPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Battery number item: a text box with a Write button only. SetNumberOfBattery builds
            // the frame from the entered value.
            SystemConfig systemConfig6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            systemConfig6.IsTextBox = true;
            systemConfig6.CanWrite = true;
            systemConfig6.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendpack = communicationLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack2.Configs.Add(systemConfig6);
            systemSettingPacks.Add(systemSettingPack2);

            #endregion

            #region 启动充电电流设置
            // Start-up current pack holds two items: a numeric limit with read and write, and a
            // check box controlled through a separately keyed config.
            SystemSettingPack systemSettingPack3 = new SystemSettingPack(BmsInstance);
            systemSettingPack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig systemConfig7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource arguments are passed as they stand; how SystemConfig applies them to
            // this text box is defined in that class.
            systemConfig7.SetItemSource(1, 1, 350);
            systemConfig7.CanWrite = true;
            systemConfig7.IsTextBox = true;
            systemConfig7.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write sends the entered limit through SetCurrentLimitParameters, which
                        // reads it from bms.
                        SendPack sendpack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig7.CanRead = true;
            systemConfig7.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read queries only the currently selected pack, so the reply fills in the
                        // value for that pack.
                        var sendpack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack3.Configs.Add(systemConfig7);
            // 开关          

            #region 默认配置
            SystemConfig systemConfig8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systemConfig8.SetItemSource(5, 1, 100);
            systemConfig8.IsCheckBox = true;
            systemConfig8.CanWrite = true;
            systemConfig8.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Only BMS and TaskManager are resolved here because the frame comes from this
                // class's own ControlCommand, not from the protocol link.
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The command is chosen from the check box state when the button is
                        // pressed: BValue false sends B35_CurrentLimit_Enable, and true sends
                        // B35_CurrentLimit_Disable. The frame targets bms.SelectPack.
                        SendPack sendpack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue == false ? ControlCategory.B35_CurrentLimit_Enable : ControlCategory.B35_CurrentLimit_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig8.CanRead = true;
            // Read sends no frame and leaves polling alone. It only sets DefaultStatus to true on
            // a pool task while connected.
            systemConfig8.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            systemSettingPack3.Configs.Add(systemConfig8);
            #endregion
            systemSettingPacks.Add(systemSettingPack3);

            #endregion

            #region 间歇性充电
            // Intermittent charge pack: a single combo box whose range comes from SetItemSource,
            // written through SetCapacityReleasePercentage.
            SystemSettingPack systemSettingPack4 = new SystemSettingPack(BmsInstance);
            systemSettingPack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig systemConfig9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            systemConfig9.IsComboBox = true;
            systemConfig9.SetItemSource(75, 1, 96);
            systemConfig9.CanWrite = true;
            systemConfig9.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link reads the chosen combo value from bms when it builds the frame.
                        SendPack sendpack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack4.Configs.Add(systemConfig9);
            systemSettingPacks.Add(systemSettingPack4);
            #endregion

            #region 电量
            // Capacity pack uses pack-level Read and Write buttons (HasRead and HasWrite) instead
            // of per-item ones. One frame carries all three capacity values.
            SystemSettingPack systemSettingPack5 = new SystemSettingPack(BmsInstance);
            systemSettingPack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig systemConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            systemConfig10.IsTextBox = true;
            // The items are remaining, full and design capacity in that order. They have no
            // commands of their own and are handled only by the pack-level buttons.
            systemSettingPack5.Configs.Add(systemConfig10);
            SystemConfig systemConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemConfig11.IsTextBox = true;
            systemSettingPack5.Configs.Add(systemConfig11);
            SystemConfig systemConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemConfig12.IsTextBox = true;
            systemSettingPack5.Configs.Add(systemConfig12);
            systemSettingPack5.HasRead = true;
            systemSettingPack5.HasWrite = true;
            systemSettingPack5.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetPACKCapacityInfo builds one frame from bms covering every value in
                        // this pack.
                        SendPack sendpack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read asks the selected pack for its capacity info; the reply is handled
                        // by the link and response handling, not here.
                        var sendpack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack5);

            #endregion

            #region 电池循环

            SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance);
            systemSettingPack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig systemConfig13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // Cycle count item gets its item source from SetItemSource. The Write handler adds its
            // own bounds check before anything is sent.
            systemConfig13.SetItemSource(0, 1, 65535);
            systemConfig13.IsTextBox = true;
            systemConfig13.CanWrite = true;
            systemConfig13.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The bounds check runs on the UI thread before the connection check. A value of
                // 100 passes. 65535 fails the strict less-than test and is dropped silently, as is
                // anything negative. No notice is shown in either case.
                if (bms.SystemCfgs[(int)SystemSetType.循环次数].Configs[0].SetValue < 65535 && bms.SystemCfgs[(int)SystemSetType.循环次数].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() => {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetNumberOfCharges builds the frame from the same entered value that
                            // was just checked.
                            SendPack sendpack = communicationLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendpack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSettingPack6.Configs.Add(systemConfig13);
            systemSettingPacks.Add(systemSettingPack6);

            #endregion

            #region 电池型号

            // Product info pack has two free-text items, one for BMS product information and one
            // for PACK product information. Each has its own Write that sends through the matching
            // link method.
            SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance);
            systemSettingPack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig systemConfig14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            systemConfig14.IsText = true;
            systemConfig14.IsTextBox = true;
            systemConfig14.CanWrite = true;
            systemConfig14.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // IsText marks the item as a string entry. SetBMSProductInformation reads
                        // the text from bms when it builds the frame.
                        SendPack sendpack = communicationLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack7.Configs.Add(systemConfig14);

            SystemConfig systemConfig15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            systemConfig15.IsText = true;
            systemConfig15.IsTextBox = true;
            systemConfig15.CanWrite = true;
            systemConfig15.CanWrite = true;
            systemConfig15.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true))
                            return;
                        // PACK product info is written through SetPACKProductInformation in the
                        // same pause-send-resume sequence.
                        SendPack sendpack = communicationLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack7.Configs.Add(systemConfig15);
            systemSettingPacks.Add(systemSettingPack7);

            #endregion

            #region B35 信息

            BootStrapper.Resolve<ConfigManager>();
            // The remaining packs are hidden (IsHide). They are still added to the list and keep
            // their positions, which the SystemSetType indexes rely on.
            SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance);
            systemSettingPack8.IsHide = true;
            systemSettingPack8.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // Seven text items follow in a fixed order: status, MAC, firmware, license, rssi,
            // ssid, password. The Write handler stores positions 1 to 6 and skips the status at
            // position 0.
            SystemConfig systemConfig16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            systemConfig16.IsText = true;
            systemConfig16.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig16);
            SystemConfig systemConfig17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            systemConfig17.IsText = true;
            systemConfig17.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig17);
            SystemConfig systemConfig18 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            systemConfig18.IsText = true;
            systemConfig18.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig18);
            SystemConfig systemConfig19 = new SystemConfig("license", 0, BmsInstance);
            systemConfig19.IsText = true;
            systemConfig19.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig19);
            SystemConfig systemConfig20 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig20.IsText = true;
            systemConfig20.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig20);
            SystemConfig systemConfig21 = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig21.IsText = true;
            systemConfig21.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig21);
            SystemConfig systemConfig22 = new SystemConfig("password", 0, BmsInstance);
            systemConfig22.IsText = true;
            systemConfig22.IsTextBox = true;
            systemSettingPack8.Configs.Add(systemConfig22);
            systemSettingPack8.HasRead = true;
            systemSettingPack8.HasWrite = true;
            systemSettingPack8.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read fetches these module values from the selected pack through
                        // GetSpecialPara.
                        var sendpack = communicationLink.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // This Write never touches the device or polling and runs on the calling thread
            // without a connection check. It saves the values currently shown into a local SQLite
            // table and reports the row count as success or failure.
            systemSettingPack8.Write = new RelayCommand(() =>
            {
                // Doubles every single quote so a value fits inside a single-quoted SQL literal;
                // null becomes an empty string. For example, a'b becomes a''b.
                Func<string, string> quote = value => (value ?? string.Empty).Replace("'", "''");
                StringBuilder stringBuilder = new StringBuilder();
                // The table is created on first use and reused afterwards, because of IF NOT
                // EXISTS. This lets the insert below run against a fresh database.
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
                StringBuilder stringBuilder1 = new StringBuilder();
                stringBuilder1.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in yyyy-MM-dd HH:mm:ss form, written as a quoted
                // literal into the date_time column.
                stringBuilder1.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Columns take positions 1 to 6 of the 系统版本 entry in order: MacAddress,
                // FirmwareVersion, License, rssi, ssid, Password. Changing an item position here
                // changes which column it lands in.
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[1].SetStrValue)}',");
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[2].SetStrValue)}',");
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[3].SetStrValue)}',");
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[4].SetStrValue)}',");
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[5].SetStrValue)}',");
                stringBuilder1.AppendLine($"'{quote(BmsInstance.SystemCfgs[(int)SystemSetType.系统版本].Configs[6].SetStrValue)}'");
                stringBuilder1.AppendLine(");");
                // ExecuteNonQuery returning more than zero affected rows counts as success. Any
                // other result shows the Fault notice. Both notices stay up for the same duration
                // argument, 3.
                if (SQLiteHelper.ExecuteNonQuery(stringBuilder1.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            // The pack's Connect button is relabelled Reset. It sends the B35_Wifi_Disable control
            // command to the selected pack through the protocol link.
            systemSettingPack8.HasConnect = true;
            systemSettingPack8.ConnectTitle = "Reset";
            systemSettingPack8.Connect = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendpack = communicationLink.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack8);
            #endregion

            #region B35 Sn
            // Module SN pack has a single text item, read through GetCloudKey and written through
            // SetCloudKey.
            SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance);
            systemSettingPack9.IsHide = true;
            systemSettingPack9.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig systemConfig23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            systemConfig23.IsText = true;
            systemConfig23.IsTextBox = true;
            systemSettingPack9.Configs.Add(systemConfig23);

            systemSettingPack9.HasRead = true;
            systemSettingPack9.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendpack = communicationLink.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack9.HasWrite = true;
            systemSettingPack9.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Length check on the pool task: 13 characters are accepted and 14 are
                        // rejected. The error notice is marshalled to the UI thread, and the
                        // handler returns before StopPolling, so polling is never paused for a
                        // rejected value.
                        if (bms.SystemCfgs[(int)SystemSetType.B35信息].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetCloudKey takes the whole bms and reads the entered SN from it.
                        var sendpack = communicationLink.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendpack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack9);
            #endregion

            // Bluetooth-name query pack. The user types a name and Read sends it to the module in
            // a frame built locally instead of by the protocol link. The rssi item sits beside it
            // in the pack.
            SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance);
            systemSettingPack10.IsHide = true;
            systemSettingPack10.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig systemConfig24 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            systemConfig24.IsText = true;
            systemConfig24.IsTextBox = true;
            systemSettingPack10.Configs.Add(systemConfig24);
            SystemConfig systemConfig25 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig25.IsText=true;
            systemConfig25.IsTextBox = true;
            systemSettingPack10.Configs.Add(systemConfig25); 
            systemSettingPack10.HasRead = true;
            systemSettingPack10.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name stops the handler before polling is paused. The
                        // notice combines the PleaseInput and BlueToothName strings.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[(int)SystemSetType.BlueName查询].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput")+ ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // Frame built by hand: the payload is wrapped by GenB35CMD with the
                        // sub-code, then by GenCommand with the BMS address and command byte. The
                        // same command byte is also stored on the SendPack.
                        SendPack sendpack = new SendPack();
                        byte Cmd = 103;
                        string s = bms.SystemCfgs[(int)SystemSetType.BlueName查询].Configs[0].SetStrValue;
                        // Payload layout is one length byte followed by the ASCII bytes. For "abc"
                        // the array is four bytes: 0x03, 0x61, 0x62, 0x63. Because of the byte
                        // cast, a name longer than 255 characters stores its length modulo 256.
                        byte[] pack = new byte[s.Length + 1];
                        pack[0] = (byte)s.Length;
                        byte[] sdata = Encoding.ASCII.GetBytes(s);
                        Array.Copy(sdata, 0, pack, 1, sdata.Length);
                        // The hand-built handlers in this region differ only in payload and in
                        // this sub-code: 0xF04 here, 0xF05 for the SSID query, 0xF03 for the
                        // network connect.
                        var cs = GenB35CMD(pack, 0xF04);
                        var cs1 = GenCommand(cs, bms.Adr, Cmd);
                        sendpack.Command = cs1;
                        sendpack.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // Polling stays paused for three seconds after the frame is queued, unlike
                        // the other handlers, which resume at once.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack10);

            // SSID query pack works like the Bluetooth-name one, with a different SystemSetType
            // source and sub-code.
            SystemSettingPack systemSettingPack11 = new SystemSettingPack(BmsInstance);
            systemSettingPack11.IsHide = true;
            systemSettingPack11.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig systemConfig26 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            systemConfig26.IsText = true;
            systemConfig26.IsTextBox = true;
            systemSettingPack11.Configs.Add(systemConfig26);
            SystemConfig systemConfig27 = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig27.IsText = true;
            systemConfig27.IsTextBox = true;
            systemSettingPack11.Configs.Add(systemConfig27);
            systemSettingPack11.HasRead = true;
            systemSettingPack11.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Same empty check as the Bluetooth query, reading position 0 of the
                        // ssid查询 entry and naming SSID in the notice.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[(int)SystemSetType.ssid查询].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendpack = new SendPack();
                        byte Cmd = 103;
                        string s = bms.SystemCfgs[(int)SystemSetType.ssid查询].Configs[0].SetStrValue;
                        // Same layout as the name query: length byte, then ASCII bytes. A
                        // 4-character SSID gives a 5-byte payload.
                        byte[] pack = new byte[s.Length + 1];
                        pack[0] = (byte)s.Length;
                        byte[] sdata = Encoding.ASCII.GetBytes(s);
                        Array.Copy(sdata, 0, pack, 1, sdata.Length);
                        var cs = GenB35CMD(pack, 0xF05);
                        var cs1 = GenCommand(cs, bms.Adr, Cmd);
                        sendpack.Command = cs1;
                        sendpack.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // Same three-second hold before polling resumes.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack11);
            // Network connect pack: two text items, ssid at position 0 and password at position 1.
            // The Connect button packs both into one frame.
            SystemSettingPack systemSettingPack12 = new SystemSettingPack(BmsInstance);
            systemSettingPack12.IsHide = true;
            systemSettingPack12.Title = "Connect Network";
            SystemConfig systemConfig28 = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig28.IsText = true;
            systemConfig28.IsTextBox = true;
            systemSettingPack12.Configs.Add(systemConfig28);
            SystemConfig systemConfig29 = new SystemConfig("password", 0, BmsInstance);
            systemConfig29.IsText = true;
            systemConfig29.IsTextBox = true;
            systemSettingPack12.Configs.Add(systemConfig29);
            systemSettingPack12.HasConnect = true;
            systemSettingPack12.Connect = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. Each check shows its own notice and
                        // returns before polling is paused, with ssid checked first.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[(int)SystemSetType.连接wifi].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") +"ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[(int)SystemSetType.连接wifi].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendpack = new SendPack();
                        byte Cmd = 103;
                        string ssid = bms.SystemCfgs[(int)SystemSetType.连接wifi].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[(int)SystemSetType.连接wifi].Configs[1].SetStrValue;
                        // The payload holds two length-prefixed fields back to back, so its size
                        // is both lengths plus 2. For ssid "ab" and password "xyz", 2 + 3 + 2 = 7
                        // bytes: 2, a, b, 3, x, y, z.
                        byte[] pack = new byte[ssid.Length + password.Length+2];
                        pack[0] = (byte)ssid.Length;
                        byte[] sdata = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(sdata, 0, pack, 1, sdata.Length);
                        // The password length byte goes right after the ssid bytes, at ssid.Length
                        // + 1 (index 3 in the example). The password bytes start at ssid.Length +
                        // 2 (index 4).
                        pack[ssid.Length + 1] = (byte)password.Length;
                        byte[] ddata = Encoding.ASCII.GetBytes(password);
                        Array.Copy(ddata, 0, pack, ssid.Length + 2, ddata.Length);
                        var cs = GenB35CMD(pack, 0xF03);
                        var cs1 = GenCommand(cs, bms.Adr, Cmd);
                        sendpack.Command = cs1;
                        sendpack.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // As with the queries, polling resumes only after a three-second hold
                        // following the queued frame.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack12);
            // The caller gets a new collection on every call, so any state set on the items lives
            // only in the instance returned here.
            return systemSettingPacks;
        }
    }
}
