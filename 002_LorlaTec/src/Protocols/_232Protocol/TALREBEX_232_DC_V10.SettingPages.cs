/*
 * Builds this protocol's settings screen as a list of titled groups, each holding localized
 * configuration entries with their display flags and Read, Write, Calibration or Reset commands.
 * Nearly every command follows one pattern when invoked: resolve the BMS, the task manager and the
 * communication link named by the selected protocol; then, if the BMS is connected, a background
 * task pauses polling, builds a SendPack, enqueues it and resumes polling. The groups are added in
 * a fixed order. The Reset, ADR and cycle-count commands read or write bms.SystemCfgs by position,
 * so SystemConfigType and the config indexes depend on that order.
 */
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_DC_V10 : RS232Protocal
    {
        /// <summary>
        /// A new collection is built on every call and nothing is cached. Groups are added as
        /// voltage, current, battery count, start-up current, intermittent charge, capacity, cycle
        /// count, product info and address. That puts current at index 1, cycle count at 6 and
        /// address at 8, as SystemConfigType expects. Entries are constructed with BmsInstance, but
        /// each command resolves its BMS from BootStrapper at the moment it runs rather than
        /// capturing BmsInstance.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();


            // The voltage group is added first, at index 0. Its two entries have only Calibration
            // commands, with no Read or Write.
            SystemSettingPack voltageSettingPack = new SystemSettingPack(BmsInstance);
            voltageSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            //电压校准
            SystemConfig caliBaseVoltageSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            caliBaseVoltageSysCfg.IsTextBox = true;
            caliBaseVoltageSysCfg.CanCalibration = true;
            // Services are resolved each time the command runs, so the CommunicationLink follows
            // whichever protocol name ConfigManager holds at that moment, not the one active when
            // the groups were built. When the BMS is not connected the command does nothing and
            // reports nothing.
            caliBaseVoltageSysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The send sequence runs on a thread-pool task, so the command returns at
                    // once. The returned task is not awaited, so an exception thrown inside it
                    // does not reach the caller.
                    Task.Factory.StartNew(() =>
                    {
                        // Polling must stop before the frame is queued. If StopPolling returns
                        // false, the task exits without enqueueing anything and without calling
                        // ContinuePolling, so ContinuePolling only ever follows a successful stop.
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        // This call pairs with the StopPolling above. It is skipped only if
                        // CalibrationReferenceVoltage or Transfer_Enqueue throws first.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSettingPack.Configs.Add(caliBaseVoltageSysCfg);

            SystemConfig caliTotalVoltageSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            caliTotalVoltageSysCfg.IsTextBox = true;
            caliTotalVoltageSysCfg.CanCalibration = true;
            // This uses the same stop, enqueue and resume sequence as the base-voltage entry; only
            // the CommunicationLink builder differs.
            caliTotalVoltageSysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSettingPack.Configs.Add(caliTotalVoltageSysCfg);

            systemSettingPacks.Add(voltageSettingPack);

            // The current group is added second, at index 1, which SystemConfigType.Current names.
            // Its entries are charge (0), zero (1) and discharge (2), and the Reset commands below
            // depend on those positions.
            SystemSettingPack currentSettingPack = new SystemSettingPack(BmsInstance);
            currentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

   
            SystemConfig caliCharFlowSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            caliCharFlowSysCfg.CanCalibration = true;
            caliCharFlowSysCfg.IsTextBox = true;
            // Sends the charge-current calibration frame built by CommunicationLink from the
            // resolved BMS.
            caliCharFlowSysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            caliCharFlowSysCfg.CanReset = true;
            // Reset reuses the charge calibration builder but first forces the entry's value to
            // zero. It therefore sends the same kind of frame as Calibration, with 0 in place of
            // the user's entry.
            caliCharFlowSysCfg.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Position 0 is the charge entry because it is the first config added to
                        // the current group, so this reaches SystemCfgs[1].Configs[0]. The zero is
                        // written before CalibrationChargingCurrent(bms) is called and stays in
                        // the entry after the send. Inserting an entry ahead of it would make this
                        // line zero the wrong field.
                        bms.SystemCfgs[(int)SystemConfigType.Current].Configs[0].SetValue = 0;
                        SendPack sendPack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(caliCharFlowSysCfg);

 
            SystemConfig caliZeroFlowSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            caliZeroFlowSysCfg.IsTextBox = true;
            caliZeroFlowSysCfg.CanCalibration = true;
            // The zero-current entry has Calibration only, with no Reset, because there is no
            // other value to clear before sending.
            caliZeroFlowSysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(caliZeroFlowSysCfg);

            // The discharge entry is added third in the current group, so its position is 2. Its
            // Reset below depends on that position.
            SystemConfig caliDisCharFlowSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            caliDisCharFlowSysCfg.CanCalibration = true;
            caliDisCharFlowSysCfg.IsTextBox = true;
            caliDisCharFlowSysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            caliDisCharFlowSysCfg.CanReset = true;
            // Reset mirrors the charge Reset: the discharge value is zeroed and then the discharge
            // calibration frame is sent.
            caliDisCharFlowSysCfg.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Position 2 is the discharge entry, because the charge and zero entries
                        // were added before it, so this reaches SystemCfgs[1].Configs[2].
                        bms.SystemCfgs[(int)SystemConfigType.Current].Configs[2].SetValue = 0;
                        SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(caliDisCharFlowSysCfg);

            systemSettingPacks.Add(currentSettingPack);


            // The battery-count group, at index 2, holds a single writable text entry.
            SystemSettingPack bmsNumberSettingPack = new SystemSettingPack(BmsInstance);
            bmsNumberSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig batteryNumberSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            batteryNumberSysCfg.IsTextBox = true;
            batteryNumberSysCfg.CanWrite = true;
            batteryNumberSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetNumberOfBattery receives the whole BMS and reads the count from it.
                        // The entry itself is not passed.
                        SendPack sendPack = communicationLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            bmsNumberSettingPack.Configs.Add(batteryNumberSysCfg);
            systemSettingPacks.Add(bmsNumberSettingPack);

    

            // The start-up current group, at index 3, holds two entries with different send paths.
            // The start-up current entry goes through CommunicationLink, while the limit-function
            // switch goes through this class's ControlCommand.
            SystemSettingPack startUpCurrentSettingPack = new SystemSettingPack(BmsInstance);
            startUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCurrentSysCfgs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrentSysCfgs.SetItemSource(1, 1, 350);
            startUpCurrentSysCfgs.CanWrite = true;
            startUpCurrentSysCfgs.IsTextBox = true;
            startUpCurrentSysCfgs.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentSysCfgs.CanRead = true;
            // Read uses the same pause, enqueue and resume sequence as Write. The reply is not
            // handled in this command.
            startUpCurrentSysCfgs.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read passes only bms.SelectPack, while Write passes the whole BMS.
                        SendPack sendPack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentSettingPack.Configs.Add(startUpCurrentSysCfgs);

            // Unlike the other entries, this one is built with a key string and a GlobalMaster
            // resource and is not given BmsInstance. The key must stay identical to the one looked
            // up in Write below, or that lookup will not find this entry.
            SystemConfig limitFuncionAutoOnOffSysCfg = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitFuncionAutoOnOffSysCfg.SetItemSource(5, 1, 100);
            limitFuncionAutoOnOffSysCfg.IsCheckBox = true;
            limitFuncionAutoOnOffSysCfg.CanWrite = true;
            // Only the BMS and TaskManager are resolved here. The frame comes from ControlCommand
            // on this protocol instance, not from the selected CommunicationLink.
            limitFuncionAutoOnOffSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The checkbox state is read back through GlobalMaster by key, not from
                        // the local variable. BValue true selects LimitFunctionAutoOn and false
                        // selects LimitFunctionAutoOff, and the result is addressed to
                        // bms.SelectPack.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitFunctionAutoOn : ControlCategory.LimitFunctionAutoOff, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitFuncionAutoOnOffSysCfg.CanRead = true;
            // Read sends no frame and does not touch polling. When the BMS is connected it only
            // sets DefaultStatus to true on a background task.
            limitFuncionAutoOnOffSysCfg.Read = new RelayCommand(() =>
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
            startUpCurrentSettingPack.Configs.Add(limitFuncionAutoOnOffSysCfg);
            systemSettingPacks.Add(startUpCurrentSettingPack);



            // The intermittent-charge group, at index 4, holds one combo box entry whose choices
            // are supplied by SetItemSource.
            SystemSettingPack intermittentChargeSettingPack = new SystemSettingPack(BmsInstance);
            intermittentChargeSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermittentChargeLimitSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermittentChargeLimitSysCfg.IsComboBox = true;
            intermittentChargeLimitSysCfg.SetItemSource(75, 1, 96);
            intermittentChargeLimitSysCfg.CanWrite = true;
            intermittentChargeLimitSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetCapacityReleasePercentage receives the whole BMS, so the selected
                        // value is taken from there rather than from this entry.
                        SendPack sendPack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermittentChargeSettingPack.Configs.Add(intermittentChargeLimitSysCfg);
            systemSettingPacks.Add(intermittentChargeSettingPack);




            // The capacity group, at index 5, holds remaining, full and design capacity as text
            // boxes. None of the three has its own command; the group's single Read and Write
            // cover them together.
            SystemSettingPack capacityPack = new SystemSettingPack(BmsInstance);
            capacityPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"); ;

            SystemConfig residueCapSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            residueCapSysCfg.IsTextBox = true;
            capacityPack.Configs.Add(residueCapSysCfg);

            SystemConfig fullCapSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapSysCfg.IsTextBox = true;
            capacityPack.Configs.Add(fullCapSysCfg);

            SystemConfig distCapSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            distCapSysCfg.IsTextBox = true;
            capacityPack.Configs.Add(distCapSysCfg);

            // HasRead and HasWrite turn on the group-level commands. The entry-level CanRead and
            // CanWrite flags used elsewhere stay unset for these three entries.
            capacityPack.HasRead = true;
            capacityPack.HasWrite = true;
            capacityPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write hands the whole BMS to SetPACKCapacityInfo, which picks up the
                        // three values from it.
                        SendPack sendPack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            capacityPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read targets only bms.SelectPack, matching the other Read commands in
                        // this method.
                        SendPack sendPack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(capacityPack);

            // The cycle-count group is added seventh, at index 6, which
            // SystemConfigType.RecycleNumberSetting names.
            SystemSettingPack recyclePack = new SystemSettingPack(BmsInstance);
            recyclePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig recycleNumberSettingSettingSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            recycleNumberSettingSettingSysCfg.SetItemSource(0, 1, 65535);
            recycleNumberSettingSettingSysCfg.IsTextBox = true;
            recycleNumberSettingSettingSysCfg.CanWrite = true;
            recycleNumberSettingSettingSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Out-of-range values are rejected before connection and polling are touched, so a
                // rejected value leaves polling running and shows nothing. For example, 65534 is
                // sent, while 65535 and -1 are rejected.
                if (bms.SystemCfgs[(int)SystemConfigType.RecycleNumberSetting].Configs[0].SetValue >= 65535 || bms.SystemCfgs[(int)SystemConfigType.RecycleNumberSetting].Configs[0].SetValue < 0)
                    return;
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetNumberOfCharges reads the checked value from the same BMS the guard
                        // above inspected.
                        SendPack sendPack = communicationLink.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            recyclePack.Configs.Add(recycleNumberSettingSettingSysCfg);
            systemSettingPacks.Add(recyclePack);

            // The product-info group, at index 7, holds the BMS and pack product entries as
            // writable text, each with its own Write.
            SystemSettingPack softModelPack = new SystemSettingPack(BmsInstance);
            softModelPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox here, and only the two product-info entries
            // set it.
            bmsSysCfg.IsText = true;
            bmsSysCfg.IsTextBox = true;
            bmsSysCfg.CanWrite = true;
            bmsSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The BMS product information is written through CommunicationLink using
                        // the whole resolved BMS.
                        SendPack sendPack = communicationLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            softModelPack.Configs.Add(bmsSysCfg);

            SystemConfig pacSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            pacSysCfg.IsText = true;
            pacSysCfg.IsTextBox = true;
            pacSysCfg.CanWrite = true;
            pacSysCfg.CanWrite = true;
            pacSysCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The pack product information is written the same way, through its own
                        // builder.
                        SendPack sendPack = communicationLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            softModelPack.Configs.Add(pacSysCfg);
            systemSettingPacks.Add(softModelPack);


            // The address group is added last, at index 8, which SystemConfigType.ADRSetting
            // names. Entry 0 is the address and entry 1 is the auto checkbox, and both are written
            // together by the group's Write.
            SystemSettingPack ADRPack = new SystemSettingPack(BmsInstance);
            ADRPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRSetting");
            SystemConfig adrSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRSetting"), 0, BmsInstance);
            adrSysCfg.SetItemSource(0, 1, 63);
            ADRPack.Configs.Add(adrSysCfg);

            SystemConfig adrAutoSysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRAutoSetting"), 0, BmsInstance);
            adrAutoSysCfg.SetItemSource(5, 1, 100);
            adrAutoSysCfg.IsCheckBox = true;
            ADRPack.Configs.Add(adrAutoSysCfg);
            ADRPack.HasWrite = true;
            // Unlike the other commands, this one builds its frame here with GenCommand instead of
            // asking CommunicationLink for a SendPack.
            ADRPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        byte[] data = new byte[] { };
                        SendPack sendPack = new SendPack();
                        // When the auto checkbox (entry 1) is set, the payload is the single byte
                        // 0xFF and the address entry is ignored. Otherwise the payload is the
                        // address entry cast to one byte; for example, a value of 12 becomes 0x0C.
                        if (bms.SystemCfgs[(int)SystemConfigType.ADRSetting].Configs[1].BValue)
                            data = new byte[] { 0xFF };
                        else
                            data = new byte[] { (byte)bms.SystemCfgs[(int)SystemConfigType.ADRSetting].Configs[0].SetValue };
                        // The same command byte is given to GenCommand and stored in sendPack.Cmd,
                        // so the two stay consistent.
                        byte cmd = 0x91;

                        // The frame is addressed with bms.Adr, while the value chosen above
                        // travels only in the payload.
                        byte[] command = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;

                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling resumes after the locally built frame is queued, just as in the
                        // CommunicationLink-based commands.
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPacks.Add(ADRPack);
            // The caller receives all nine groups in the order they were added.
            return systemSettingPacks;
        }

        /// <summary>
        /// Positions in SystemCfgs of the groups GenSystemSettingPack adds (current group second, cycle group seventh,
        /// address group ninth).
        /// </summary>
        public enum SystemConfigType
        {
            /// <summary>
            /// These values must follow the order in which GenSystemSettingPack adds its groups.
            /// Reset and the ADR and cycle-count commands index SystemCfgs with them, so reordering
            /// the groups requires updating these numbers.
            /// </summary>
            Current = 1,
            RecycleNumberSetting = 6,
            ADRSetting = 8
        }
    }
}
