/*
 * Builds this protocol's settings page as a list of titled groups. Each group holds value rows
 * wired to MvvmLight commands for calibration, reset, read or write. Every command takes the same
 * path: it resolves the BMS, the task manager and, for most commands, the communication link for
 * the selected protocol, all at click time. It then checks the connection and, on a background
 * task, pauses polling, queues one frame and resumes polling. Some handlers reach into the BMS's
 * setting groups by position, so the order in which groups and rows are added here is part of how
 * they work.
 */
using GalaSoft.MvvmLight.Command;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_KY_V11 : LorlaTec.Abstract.RS485Protocal
    {
        #region OverrideMethod
        /// <summary>
        /// Returns a new collection on each call. The command delegates created here run only when
        /// the bound command is executed, not while the page is being built.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are added in this order: voltage at 0, current at 1, cell count at 2,
            // start-up current at 3, intermittent charge at 4, capacity at 5, cycle count at 6,
            // product info at 7 and heating at 8. The reset and cycle-count handlers index
            // bms.SystemCfgs with positions that match this order.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            //Voltage
            SystemSettingPack voltageSettingPack = new SystemSettingPack(this.BmsInstance);
            // Titles and row labels are looked up by resource key, so the displayed text follows
            // the active language resources rather than literals in code.
            voltageSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Both voltage rows get a calibration command only. This page offers them no read or
            // write, so their values are sent to the device but never fetched back from here.
            SystemConfig baseVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
            baseVoltageConfig.IsTextBox = true;
            baseVoltageConfig.CanCalibration = true;
            // The services are resolved inside the delegate, not when the page is built. The BMS
            // and the protocol link used are therefore the ones registered when the user clicks,
            // even if they changed after the page was generated.
            baseVoltageConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                // The link is chosen by the protocol name currently selected in ConfigManager, so
                // switching protocol changes which implementation builds the calibration frame.
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected the click does nothing: no task is started and no
                // frame is queued.
                if (bms.IsConnect)
                {
                    // The work runs on a thread-pool task that is neither awaited nor stored, so
                    // the command returns at once and the UI thread never blocks on the serial
                    // exchange.
                    Task.Factory.StartNew(() =>
                   {
                       // Polling has to be paused before the frame is queued. If StopPolling
                       // returns false, the task exits without sending and also skips
                       // ContinuePolling, leaving polling in whatever state StopPolling left it.
                       if (!taskManager1.StopPolling(true)) return;
                       // Calibration frames are built from the whole BMS object. Read commands
                       // further down pass only its address.
                       SendPack sendPack = commlink.CalibrationReferenceVoltage(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       // ContinuePolling is called as soon as the frame is queued, without waiting
                       // for any reply to it.
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            voltageSettingPack.Configs.Add(baseVoltageConfig);
            SystemConfig totalVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
            totalVoltageConfig.IsTextBox = true;
            totalVoltageConfig.CanCalibration = true;
            // Same sequence as the base-voltage command; only the link method differs, here
            // CalibrationTotalVoltage.
            totalVoltageConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager1.StopPolling(true)) return;
                       SendPack sendPack = commlink.CalibrationTotalVoltage(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            voltageSettingPack.Configs.Add(totalVoltageConfig);
            systemSettingPacks.Add(voltageSettingPack);

            //Current
            SystemSettingPack currentSettingPack = new SystemSettingPack(this.BmsInstance);
            currentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // The charge-current row must stay the first row of the current group, because its
            // reset handler below addresses it as Configs[0].
            SystemConfig chargeCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
            chargeCurrentConfig.CanCalibration = true;
            chargeCurrentConfig.IsTextBox = true;
            chargeCurrentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager1.StopPolling(true)) return;
                       SendPack sendPack = commlink.CalibrationChargingCurrent(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            chargeCurrentConfig.CanReset = true;
            // Reset reuses the calibration frame: it sets the row's SetValue to zero and then
            // sends CalibrationChargingCurrent. A reset is therefore a charge-current calibration
            // sent with the value 0.
            chargeCurrentConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager1.StopPolling(true)) return;
                        // Given the add order in this method, SystemCfgs[1].Configs[0] is the
                        // charge-current row. Its value is written before the frame is built so
                        // the frame carries zero. Inserting a group before the current group, or a
                        // row before this one, would zero a different setting.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack sendPack = commlink.CalibrationChargingCurrent(bms);
                        taskManager1.Transfer_Enqueue(sendPack);
                        taskManager1.ContinuePolling(true);
                    });
                }
            }, false);
            currentSettingPack.Configs.Add(chargeCurrentConfig);
            // The zero-current row is position 1 of the current group. It calibrates through
            // CurrentZeroCalibration and has no reset command.
            SystemConfig zerCurrentConfig = new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
            zerCurrentConfig.IsTextBox = true;
            zerCurrentConfig.CanCalibration = true;
            zerCurrentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager1.StopPolling(true)) return;
                       SendPack sendPack = commlink.CurrentZeroCalibration(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            currentSettingPack.Configs.Add(zerCurrentConfig);
            // The discharge-current row is position 2 of the current group, counting charge as 0
            // and zero current as 1. Its reset handler depends on that position.
            SystemConfig disChargeCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
            disChargeCurrentConfig.CanCalibration = true;
            disChargeCurrentConfig.IsTextBox = true;
            disChargeCurrentConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager1.StopPolling(true)) return;
                       SendPack sendPack = commlink.CalibrationDisChargingCurrent(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            disChargeCurrentConfig.CanReset = true;
            // Works like the charge-current reset: it zeroes the row, then sends the discharge
            // calibration frame.
            disChargeCurrentConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager1.StopPolling(true)) return;
                        // Index 2 selects the discharge row by add order. The zero must be set
                        // before CalibrationDisChargingCurrent reads the BMS, otherwise the old
                        // value would be sent.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack sendPack = commlink.CalibrationDisChargingCurrent(bms);
                        taskManager1.Transfer_Enqueue(sendPack);
                        taskManager1.ContinuePolling(true);
                    });
                }
            }, false);
            currentSettingPack.Configs.Add(disChargeCurrentConfig);
            systemSettingPacks.Add(currentSettingPack);
            // The cell-count group holds one text row with a write command only.
            // SetNumberOfBattery builds its frame from the whole BMS.
            SystemSettingPack numberOfBatteliesOfBMS = new SystemSettingPack(this.BmsInstance);
            numberOfBatteliesOfBMS.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig numberOfBatteiiesOfBMSConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
            numberOfBatteiiesOfBMSConfig.IsTextBox = true;
            numberOfBatteiiesOfBMSConfig.CanWrite = true;
            numberOfBatteiiesOfBMSConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager1.StopPolling(true)) return;
                       SendPack sendPack = commlink.SetNumberOfBattery(bms);
                       taskManager1.Transfer_Enqueue(sendPack);
                       taskManager1.ContinuePolling(true);
                   });
                }
            }, false);
            numberOfBatteliesOfBMS.Configs.Add(numberOfBatteiiesOfBMSConfig);
            systemSettingPacks.Add(numberOfBatteliesOfBMS);
            SystemSettingPack currentRateSetting = new SystemSettingPack(BmsInstance);
            currentRateSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // The start-up current row is the only row in this group with both a per-row write and
            // read. Write sends SetCurrentLimitParameters built from the BMS.
            SystemConfig currentRateConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            currentRateConfig.SetItemSource(1, 1, 350);
            currentRateConfig.CanWrite = true;
            currentRateConfig.IsTextBox = true;
            currentRateConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager1.StopPolling(true)) return;
                        SendPack sendPack = commlink.SetCurrentLimitParameters(bms);
                        taskManager1.Transfer_Enqueue(sendPack);
                        taskManager1.ContinuePolling(true);
                    });
                }
            }, false);
            currentRateConfig.CanRead = true;
            // Read passes only bms.Adr, so the request depends on the device address and not on
            // any value typed into the row.
            currentRateConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager1.StopPolling(true)) return;
                        SendPack sendPack = commlink.ReadCurrentLimitParameters(bms.Adr);
                        taskManager1.Transfer_Enqueue(sendPack);
                        taskManager1.ContinuePolling(true);
                    });
                }
            }, false);
            currentRateSetting.Configs.Add(currentRateConfig);
            // This row uses the other constructor: a string id "0x99_0809" with a GlobalMaster
            // label and no BmsInstance. The write handler looks the row up again through
            // GlobalMaster.GetSystemConfig with the same id, so the two strings have to match.
            SystemConfig Gear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            Gear.SetItemSource(5, 1, 100);
            Gear.IsCheckBox = true;
            Gear.CanWrite = true;
            // Unlike most writes, this one never resolves ConfigManager or CommunicationLink,
            // because the frame comes from this class's ControlCommand.
            Gear.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager1 = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager1.StopPolling(true)) return;
                        // The checkbox state in BValue chooses the command: true sends LimitGearOn
                        // and false sends LimitGearOff, addressed to bms.Adr.
                        var cmd=ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue?ControlCategory.LimitGearOn:ControlCategory.LimitGearOff,bms.Adr);
                        taskManager1.Transfer_Enqueue(cmd);
                        taskManager1.ContinuePolling(true);
                    });
                }
            }, false);
            Gear.CanRead = true;
            // This read queues no frame and never touches polling. Its task only sets
            // DefaultStatus to true, and only when the BMS is connected.
            Gear.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            }, false);
            currentRateSetting.Configs.Add(Gear);
            systemSettingPacks.Add(currentRateSetting);
            SystemSettingPack destrityEleSetting = new SystemSettingPack(this.BmsInstance);
            destrityEleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // The intermittent-charge limit is a combo box whose items come from SetItemSource(75,
            // 1, 96). Writing sends SetCapacityReleasePercentage built from the BMS.
            SystemConfig destrityEleConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            destrityEleConfig.IsComboBox = true;
            destrityEleConfig.SetItemSource(75, 1, 96);
            destrityEleConfig.CanWrite = true;
            destrityEleConfig.Write = new RelayCommand(() =>
            {
                var bms=BootStrapper.Resolve<BMS>();
                var configManager=BootStrapper.Resolve<ConfigManager>();
                var taskManager=BootStrapper.Resolve<TaskManager>();
                var commpLink=BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = commpLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            destrityEleSetting.Configs.Add(destrityEleConfig);
            systemSettingPacks.Add(destrityEleSetting);
            SystemSettingPack eletricty = new SystemSettingPack(this.BmsInstance);
            eletricty.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
            remainingCapacity.IsTextBox = true;
            eletricty.Configs.Add(remainingCapacity);
            SystemConfig totalFlatCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
            totalFlatCapacity.IsTextBox = true;
            eletricty.Configs.Add(totalFlatCapacity);
            SystemConfig dezyneliang = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
            dezyneliang.IsTextBox = true;
            eletricty.Configs.Add(dezyneliang);
            // The capacity group is driven by group-level Read and Write commands instead of
            // per-row ones. One action therefore covers the remaining, full and design capacity
            // rows, which have no commands of their own.
            eletricty.HasRead = true;
            eletricty.HasWrite = true;
            eletricty.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetPACKCapacityInfo receives the whole BMS, the same object the three
                        // capacity rows are bound to through BmsInstance.
                        SendPack sendPack = commlink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            eletricty.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Group read passes only the address, like the other reads on this page.
                        SendPack sendPack = commlink.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPacks.Add(eletricty);
            SystemSettingPack circle = new SystemSettingPack(this.BmsInstance);
            circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig cirgleConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            cirgleConfig.SetItemSource(0, 1, 65535);
            cirgleConfig.IsTextBox = true;
            cirgleConfig.CanWrite = true;
            cirgleConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The guard runs on the UI thread before any service lookup. Values of
                // ushort.MaxValue (65535) or more, or below 0, return silently without sending, so
                // only 0 to 65534 get through. For example, 1200 continues and 70000 is dropped.
                // SystemCfgs[6] is the cycle group by add order.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= ushort.MaxValue || bms.SystemCfgs[6].Configs[0].SetValue < 0) return;
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = commlink.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            circle.Configs.Add(cirgleConfig);
            systemSettingPacks.Add(circle);
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // Both product-information rows are text rows with a write command only. BMS
            // information and pack information are sent through separate link methods.
            SystemConfig BMS_Info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
            BMS_Info.IsText = true;
            BMS_Info.IsTextBox = true;
            BMS_Info.CanWrite = true;
            BMS_Info.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = commlink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productInfo.Configs.Add(BMS_Info);
            SystemConfig PACE_Info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
            PACE_Info.IsText = true;
            PACE_Info.IsTextBox = true;
            PACE_Info.CanWrite = true;
            PACE_Info.CanWrite = true;
            PACE_Info.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                   {
                       if (!taskManager.StopPolling(true)) return;
                       SendPack sendPack = commlink.SetPACKProductInformation(bms);
                       taskManager.Transfer_Enqueue(sendPack);
                       taskManager.ContinuePolling(true);
                   });
                }
            }, false);
            productInfo.Configs.Add(PACE_Info);
            // The address row uses the literal label "Adr" rather than a resource key, so its text
            // is not localized.
            SystemConfig Oprotocol_Adr = new SystemConfig("Adr", 0, BmsInstance);
            Oprotocol_Adr.SetItemSource(0, 1, 256);
            Oprotocol_Adr.IsTextBox = true;
            Oprotocol_Adr.CanWrite = true;
            Oprotocol_Adr.CanRead = true;
            Oprotocol_Adr.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetAddress and GetAddress are this class's own methods, not the link's.
                        // Write passes the whole BMS, while read passes only its current address.
                        var cmd = SetAddress(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            Oprotocol_Adr.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = GetAddress(bms.Adr);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productInfo.Configs.Add(Oprotocol_Adr);
            systemSettingPacks.Add(productInfo);

            // The heating group's rows are built with string ids and GlobalMaster labels and are
            // not bound to BmsInstance, like the gear row.
            SystemSettingPack MODMethod = new SystemSettingPack(this.BmsInstance);
            MODMethod.Title = GlobalMaster.GetStringResourceByKey("MO_Heating");
            SystemConfig MODOpen = new SystemConfig("MO_HeatingFunction", GlobalMaster.GetStringResourceByKey("Function"), 0);//打开加热功能
            Gear.SetItemSource(5, 1, 100);
            MODOpen.IsCheckBox = true;
            MODOpen.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey("Disable");
            MODOpen.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey("Enabled");
            MODMethod.Configs.Add(MODOpen);
            // MODOpen is reused for each new row, and every row is added before the variable is
            // reassigned, so the group ends up with three rows. The "(-40~60)" in the label is
            // display text only; nothing in this method enforces that range.
            MODOpen = new SystemConfig("MO_HeatingOpenTemperature", GlobalMaster.GetStringResourceByKey("Open", "Temperature") + " ℃(-40~60)", 0);//低温加热开启温度
            MODOpen.IsTextBox = true;
            MODMethod.Configs.Add(MODOpen);
            MODOpen = new SystemConfig("MO_HeatingCloseTemperature", GlobalMaster.GetStringResourceByKey("Close", "Temperature") + " ℃(-40~60)", 0);//低温加热关闭温度
            MODOpen.IsTextBox = true;
            MODMethod.Configs.Add(MODOpen);
            // Heating settings are read and written per group, so one action covers the enable
            // flag and both temperatures.
            MODMethod.HasRead = true;
            MODMethod.HasWrite = true;
            MODMethod.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read builds its frame with this class's C_0xFBH, while write uses the
                        // link's C_0xFAH. Neither call is given the BMS or its address here.
                        var cmd = C_0xFBH();
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            MODMethod.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commlink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = commlink.C_0xFAH();
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // The heating group is added last, at position 8, so appending groups after it leaves
            // every index used above unchanged.
            systemSettingPacks.Add(MODMethod);
            return systemSettingPacks;
        }
        #endregion
    }
}
