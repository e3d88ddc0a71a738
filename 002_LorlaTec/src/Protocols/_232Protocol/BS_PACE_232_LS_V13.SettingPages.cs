/*
 * Builds this protocol's settings page as an ordered list of titled groups. Each group holds
 * entries shown as text boxes, check boxes or combo boxes, with calibrate, reset, read or write
 * commands. Every command is a RelayCommand that resolves the current BMS and its helpers when
 * pressed and returns at once if the BMS is not connected. Otherwise, on a pool thread, it pauses
 * polling, gets a frame built from BMS state, queues it and resumes polling. The reset handlers
 * and the cycle-count check reach into currentBms.SystemCfgs by hard-coded group and entry
 * positions that match the order built here, so the order of the Add calls matters.
 */
using GalaSoft.MvvmLight.Command;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Windows;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V13 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call; nothing is cached, so each caller gets fresh
        /// SystemConfig objects and fresh commands. Groups are appended in this order: voltage,
        /// current, battery count, start-up current, intermittent charge, capacity, cycle count,
        /// product information.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            // Groups and most entries are bound to BmsInstance, but every command below resolves
            // BMS from BootStrapper at click time instead of capturing BmsInstance.
            SystemSettingPack sspVoltage = new SystemSettingPack(BmsInstance);
            sspVoltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig BaseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            BaseVoltage.IsTextBox = true;
            BaseVoltage.CanCalibration = true;
            // Pattern shared by nearly every device command here: resolve collaborators on the
            // calling thread, stop when disconnected, then do the
            // StopPolling/enqueue/ContinuePolling work on a pool thread so the caller does not
            // wait on it.
            BaseVoltage.Calibration = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the protocol name selected at click time, not at build
                // time, so changing the selected protocol after this page is built changes which
                // CommunicationLink builds the frame.
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When disconnected the click does nothing: no task starts, no frame is queued and
                // polling is left as it was.
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // If polling cannot be paused, the task exits before queuing anything and also
                    // skips ContinuePolling, leaving polling in whatever state StopPolling left
                    // it.
                    if (!taskManager.StopPolling(true)) return;
                    // Only currentBms is passed, so whatever the frame carries comes from the BMS
                    // model as it stands when this task runs, not from anything captured when the
                    // button was pressed.
                    SendPack sp = service.CalibrationReferenceVoltage(currentBms);
                    // The frame is handed to the task manager's queue; this code neither waits for
                    // a reply nor checks a result.
                    taskManager.Transfer_Enqueue(sp);
                    // Polling resumes right after queuing; nothing here waits for the queued frame
                    // to go out first.
                    taskManager.ContinuePolling(true);
                });
            });
            sspVoltage.Configs.Add(BaseVoltage);

            // Same sequence as the reference-voltage entry; only the link call that builds the
            // frame differs.
            SystemConfig TotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            TotalVoltage.IsTextBox = true;
            TotalVoltage.CanCalibration = true;
            TotalVoltage.Calibration = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sp = service.CalibrationTotalVoltage(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspVoltage.Configs.Add(TotalVoltage);
            // Becomes group index 0.
            systemSettingPacks.Add(sspVoltage);

            // Group index 1; the reset commands below address it as SystemCfgs[1].
            SystemSettingPack sspElectric = new SystemSettingPack(BmsInstance);
            sspElectric.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // Entry index 0 of the current group; its reset command depends on this position.
            SystemConfig ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            ChargeCurrent.CanCalibration = true;
            ChargeCurrent.IsTextBox = true;
            ChargeCurrent.Calibration = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sp = service.CalibrationChargingCurrent(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            // Reset reuses the charge-current calibration frame after forcing the set value to
            // 0.0, so a reset is a calibration to zero.
            ChargeCurrent.CanReset = true;
            ChargeCurrent.Reset = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // In this method's order, SystemCfgs[1].Configs[0] is group 1 (current), entry
                    // 0 (ChargeCurrent). The zero is written on the pool thread after polling
                    // stops and before the frame is built, so the frame is built after the model
                    // holds zero; inserting a group or entry ahead of these would make this line
                    // zero a different setting.
                    currentBms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                    SendPack sp = service.CalibrationChargingCurrent(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspElectric.Configs.Add(ChargeCurrent);

            // Entry index 1 of the current group; it has calibration but no reset.
            SystemConfig ZeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            ZeroCurrent.IsTextBox = true;
            ZeroCurrent.CanCalibration = true;
            ZeroCurrent.Calibration = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // Zero-point calibration has no reset counterpart and does not modify any set
                    // value before building its frame.
                    SendPack sp = service.CurrentZeroCalibration(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspElectric.Configs.Add(ZeroCurrent);

            // Entry index 2, with the same calibrate-plus-reset pair as ChargeCurrent but using
            // the discharge calibration frame.
            SystemConfig DisChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            DisChargeCurrent.CanCalibration = true;
            DisChargeCurrent.IsTextBox = true;
            DisChargeCurrent.Calibration = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sp = service.CalibrationDisChargingCurrent(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            DisChargeCurrent.CanReset = true;
            // Like the charge-current reset, this zeroes the stored value and then sends the
            // ordinary discharge calibration frame.
            DisChargeCurrent.Reset = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // Configs[2] is DisChargeCurrent only because ChargeCurrent and ZeroCurrent
                    // were added before it; for example, adding ZeroCurrent after this entry
                    // instead would make index 2 ZeroCurrent, and the reset would zero that value
                    // instead.
                    currentBms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                    SendPack sp = service.CalibrationDisChargingCurrent(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspElectric.Configs.Add(DisChargeCurrent);
            // Adding this group second is what makes it SystemCfgs[1] for the resets above.
            systemSettingPacks.Add(sspElectric);

            // Group index 2: a single writable count entry with no read command.
            SystemSettingPack sspBMSNUM = new SystemSettingPack(BmsInstance);
            sspBMSNUM.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig NUMofBattery = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            NUMofBattery.IsTextBox = true;
            NUMofBattery.CanWrite = true;
            NUMofBattery.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // Write commands pass the whole BMS, while read commands further down pass
                    // only SelectPack.
                    SendPack sp = service.SetNumberOfBattery(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspBMSNUM.Configs.Add(NUMofBattery);
            systemSettingPacks.Add(sspBMSNUM);

            // Group index 3 holds two entries wired differently: StartUp_Current goes through the
            // CommunicationLink, LimitGear through this class's own ControlCommand.
            SystemSettingPack sspStartUp = new SystemSettingPack(BmsInstance);
            sspStartUp.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig StartUp_Current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The only text box here given an item source; its read and write both use the
            // current-limit parameter calls.
            StartUp_Current.SetItemSource(1, 1, 230);
            StartUp_Current.CanWrite = true;
            StartUp_Current.IsTextBox = true;
            StartUp_Current.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sp = service.SetCurrentLimitParameters(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            StartUp_Current.CanRead = true;
            // Reads pass only currentBms.SelectPack, so the request targets the selected pack;
            // nothing in this method processes a reply, it only queues the request.
            StartUp_Current.Read = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    SendPack sp = service.ReadCurrentLimitParameters(currentBms.SelectPack);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspStartUp.Configs.Add(StartUp_Current);


            // Unlike the other entries, this one is created with a string key and a GlobalMaster
            // resource lookup rather than BmsInstance. The write command finds it again through
            // GlobalMaster.GetSystemConfig with the same key, so the two strings must stay
            // identical.
            SystemConfig LimitGear = new SystemConfig("0x99_0809",GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            LimitGear.SetItemSource(5, 1, 100);
            LimitGear.IsCheckBox = true;
            LimitGear.CanWrite = true;
            // Only BMS and TaskManager are resolved because the frame comes from ControlCommand on
            // this instance, not from a CommunicationLink.
            LimitGear.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;                    
                    // The check box state picks the command: BValue true sends EnableLimit, false
                    // sends DisableLimit, for the selected pack. The state is read on the pool
                    // thread after polling stops, so it reflects the check box at that moment, not
                    // necessarily at the click.
                    SendPack sp = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue?ControlCategory.EnableLimit: ControlCategory.DisableLimit ,currentBms.SelectPack);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });  
            });
            LimitGear.CanRead = true;
            // Read neither pauses polling nor queues a frame; when connected it only sets
            // DefaultStatus to true on a pool thread.
            LimitGear.Read = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    DefaultStatus = true;
                });
            });
            sspStartUp.Configs.Add(LimitGear);
            systemSettingPacks.Add(sspStartUp);

            // Group index 4.
            SystemSettingPack IntermitentChargeSetting = new SystemSettingPack(BmsInstance);
            IntermitentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            SystemConfig IntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Shown as a combo box rather than a text box, and write-only.
            IntermitentChargeLimit.IsComboBox = true;
            IntermitentChargeLimit.SetItemSource(75, 1, 96);
            IntermitentChargeLimit.CanWrite = true;
            IntermitentChargeLimit.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // The frame is built from the whole BMS, as with the other writes, so the
                    // chosen percentage reaches the device only through the BMS model.
                    SendPack sp = service.SetCapacityReleasePercentage(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            IntermitentChargeSetting.Configs.Add(IntermitentChargeLimit);

            systemSettingPacks.Add(IntermitentChargeSetting);


            // Group index 5. The three capacity entries carry no commands of their own; reading
            // and writing happen once for the whole group.
            SystemSettingPack sspElec = new SystemSettingPack(BmsInstance);
            sspElec.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            RemainingCapacity.IsTextBox = true;
            sspElec.Configs.Add(RemainingCapacity);
            SystemConfig FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            FullyCapacity.IsTextBox = true;
            sspElec.Configs.Add(FullyCapacity);
            SystemConfig DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            DesignCapacity.IsTextBox = true;
            sspElec.Configs.Add(DesignCapacity);

            // The group-level flags and the Read and Write commands below act on all three
            // capacity entries together.
            sspElec.HasRead = true;
            sspElec.HasWrite = true;
            sspElec.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // One capacity frame is built from the BMS for the whole group rather than one
                    // per entry.
                    SendPack sp = service.SetPACKCapacityInfo(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspElec.Read = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // Requests capacity info for the selected pack only.
                    SendPack sp = service.GetPACKCapacityInfo(currentBms.SelectPack);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            systemSettingPacks.Add(sspElec);


            // Group index 6; CycleTimes is its entry 0, which is the SystemCfgs[6].Configs[0]
            // checked in the write command.
            SystemSettingPack sspCycle = new SystemSettingPack(BmsInstance);
            sspCycle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig CycleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            CycleTimes.SetItemSource(0, 1, 65535);
            CycleTimes.IsTextBox = true;
            CycleTimes.CanWrite = true;
            CycleTimes.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                // The range check runs on the calling thread before anything else is resolved and
                // accepts 0 through 65534. For example, 100 passes and is sent, while 65535 or -1
                // fails the check and the click does nothing, with no message.
                if (currentBms.SystemCfgs[6].Configs[0].SetValue < 65535 && currentBms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!currentBms.IsConnect) return;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Passes the whole BMS, whose group 6 entry 0 value was range-checked
                        // above.
                        SendPack sp = service.SetNumberOfCharges(currentBms);
                        taskManager.Transfer_Enqueue(sp);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sspCycle.Configs.Add(CycleTimes);
            systemSettingPacks.Add(sspCycle);

            // Group index 7, the last: two free-text entries, each with its own write and no read.
            SystemSettingPack sspProInfo = new SystemSettingPack(BmsInstance);
            sspProInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig BMS_ProInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            BMS_ProInfo.IsText = true;
            BMS_ProInfo.IsTextBox = true;
            BMS_ProInfo.CanWrite = true;
            BMS_ProInfo.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // BMS product information and pack product information go out as separate
                    // frames through different link calls.
                    SendPack sp = service.SetBMSProductInformation(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspProInfo.Configs.Add(BMS_ProInfo);

            SystemConfig PACE_ProInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACE_ProInfo.IsText = true;
            PACE_ProInfo.IsTextBox = true;
            PACE_ProInfo.CanWrite = true;
            PACE_ProInfo.CanWrite = true;
            PACE_ProInfo.Write = new RelayCommand(() =>
            {
                BMS currentBms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink service = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (!currentBms.IsConnect) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true)) return;
                    // Sends the pack-level product information frame, independent of the BMS entry
                    // above.
                    SendPack sp = service.SetPACKProductInformation(currentBms);
                    taskManager.Transfer_Enqueue(sp);
                    taskManager.ContinuePolling(true);
                });
            });
            sspProInfo.Configs.Add(PACE_ProInfo);
            systemSettingPacks.Add(sspProInfo);
            // All eight groups are returned; nothing is sent to the device while building them,
            // only when one of the commands runs.
            return systemSettingPacks;
        }
    }
}
