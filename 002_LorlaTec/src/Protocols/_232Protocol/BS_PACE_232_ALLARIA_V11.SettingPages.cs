/*
 * Builds the two settings pages for this RS232 battery-management protocol. GenSettingPack adds
 * three parameter rows to the pages built by the base class. GenSystemSettingPack builds seven
 * titled groups of SystemConfig items and gives each group its read, write, calibrate or reset
 * commands. Each command resolves its services from BootStrapper only when clicked, and does
 * nothing unless the BMS is connected. On a background task it then stops polling, queues one
 * SendPack built from the current BMS state, and resumes polling. Some handlers reach back into
 * bms.SystemCfgs by position, so the order in which groups and items are added here matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_ALLARIA_V11 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答末尾的开关字节（BmsCfgs[1] 的 3 项）、均衡保护启动条件（4 项）、放电倍率（5 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base collection is built first, and the three new rows are handed to AddBmsRows
            // with index 1, so they join the base rows rather than replacing them. Each row pairs
            // a resource key with display text from Text; the first row's text joins two localized
            // words with a slash.
            return AddBmsRows(base.GenSettingPack(), 1, BmsRow("ParaConfig_BatteryParameterOnOff", Text("Open") + "/" + Text("Close")),
                BmsRow("ParaConfig_BatteryParameterBalanceProtectStartCondition", Text("BalanceProtectStartCondition")),
                BmsRow("ParaConfig_BatteryParameterDischargeRate", Text("DischargeRate")));
        }

        /// <summary>
        /// Returns a new collection on every call. Its group order is what positional lookups such
        /// as bms.SystemCfgs[1] and bms.SystemCfgs[6] in the handlers below line up with, if
        /// SystemCfgs holds this result: calibration 0, current 1, battery count 2, start-up
        /// current 3, charge limit 4, capacity 5, cycle count 6, product info 7.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in display order. Inserting or moving a group shifts every later
            // index that handlers use to reach back into the BMS configuration.
            var systemSettingPack = new ObservableCollection<SystemSettingPack>();
            //校准组
            SystemSettingPack cailibrationPack = new SystemSettingPack(BmsInstance);
            cailibrationPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig BaseVoltageCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            BaseVoltageCofig.IsTextBox = true;
            BaseVoltageCofig.CanCalibration = true;
            // The command resolves BMS, ConfigManager, TaskManager and the link at execution time
            // rather than at build time. The link is keyed by ConfigManager.SelectedProtocolName,
            // so it follows whatever protocol is selected when the button is pressed.
            BaseVoltageCofig.Calibration = new RelayCommand(() =>
             {
                 BMS bms = BootStrapper.Resolve<BMS>();
                 ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                 TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                 Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                 // When the BMS is not connected the command returns without feedback. The
                 // calibration frame is neither built nor queued.
                 if (bms.IsConnect)
                     Task.Factory.StartNew(() =>
                     {
                         // StopPolling(true) must succeed before anything is sent. If it returns
                         // false the task exits early and ContinuePolling is not called from here,
                         // so polling stays in whatever state TaskManager left it.
                         if (!taskManager.StopPolling(true))
                             return;
                         // The link builds the reference-voltage calibration frame from the bms
                         // object, so the value the user typed must already be stored there when
                         // the task runs.
                         SendPack sd = link.CalibrationReferenceVoltage(bms);
                         taskManager.Transfer_Enqueue(sd);
                         // Polling is resumed directly after the frame is queued. This method does
                         // not wait for or inspect any reply.
                         taskManager.ContinuePolling(true);
                     });
             }, false);
            cailibrationPack.Configs.Add(BaseVoltageCofig);
            SystemConfig TotalVoltageCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            TotalVoltageCofig.IsTextBox = true;
            TotalVoltageCofig.CanCalibration = true;
            // Same stop, queue, resume sequence as the base-voltage command, but the link builds a
            // total-voltage calibration frame.
            TotalVoltageCofig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);

                    });
            }, false);
            cailibrationPack.Configs.Add(TotalVoltageCofig);
            // First group, index 0 of the collection.
            systemSettingPack.Add(cailibrationPack);

            //电流校准组
            SystemSettingPack CurrentCailibrationPack = new SystemSettingPack(BmsInstance);
            CurrentCailibrationPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // Inside the current group this item is Configs[0]. The reset handler below writes to
            // that position, so the item must stay first.
            SystemConfig ChargingCurrentCailibrationCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            ChargingCurrentCailibrationCofig.CanCalibration = true;
            ChargingCurrentCailibrationCofig.IsTextBox = true;
            ChargingCurrentCailibrationCofig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            ChargingCurrentCailibrationCofig.CanReset = true;
            // Reset reuses the charge-current calibration frame after zeroing the stored value. It
            // sends no separate reset frame.
            ChargingCurrentCailibrationCofig.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The value is zeroed before the frame is built, so the frame carries 0.
                        // For example, a stored 12.5 becomes 0 and a calibration-to-zero is sent.
                        // It is set inside the background task, after polling has stopped.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack sd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            CurrentCailibrationPack.Configs.Add(ChargingCurrentCailibrationCofig);
            // The zero-current item sits at Configs[1] of this group. It has only a calibration
            // command, which asks the link for a zero-point calibration frame.
            SystemConfig ZeroCurrentCailibrationCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            ZeroCurrentCailibrationCofig.IsTextBox = true;
            ZeroCurrentCailibrationCofig.CanCalibration = true;
            ZeroCurrentCailibrationCofig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            CurrentCailibrationPack.Configs.Add(ZeroCurrentCailibrationCofig);
            // The discharge item is Configs[2] here: charge current was added at 0 and zero
            // current at 1. Its reset handler depends on this position.
            SystemConfig DisChargingCurrentCailibrationCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            DisChargingCurrentCailibrationCofig.CanCalibration = true;
            DisChargingCurrentCailibrationCofig.IsTextBox = true;
            DisChargingCurrentCailibrationCofig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            DisChargingCurrentCailibrationCofig.CanReset = true;
            DisChargingCurrentCailibrationCofig.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Same reset pattern as the charge current: the value at position 2 of
                        // group 1 is set to 0 and then the normal discharge calibration frame is
                        // built and queued.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack sd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            CurrentCailibrationPack.Configs.Add(DisChargingCurrentCailibrationCofig);
            // Current group, index 1. The two reset handlers above address it as SystemCfgs[1].
            systemSettingPack.Add(CurrentCailibrationPack);

            //BMS电池设置组
            SystemSettingPack BMS_NUM_SettingPack = new SystemSettingPack(BmsInstance);
            BMS_NUM_SettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig NumberOfBatteriesCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            NumberOfBatteriesCofig.IsTextBox = true;
            NumberOfBatteriesCofig.CanWrite = true;
            // Writes the cell or battery count through the link's SetNumberOfBattery. The frame is
            // built from bms, so the entered number must already be held there.
            NumberOfBatteriesCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling(true))
                        return;
                    SendPack sd = link.SetNumberOfBattery(bms);
                    taskManager.Transfer_Enqueue(sd);
                    taskManager.ContinuePolling(true);

                });
            }, false);

            BMS_NUM_SettingPack.Configs.Add(NumberOfBatteriesCofig);
            // Battery-count group, index 2.
            systemSettingPack.Add(BMS_NUM_SettingPack);


            //启动电流设置组
            SystemSettingPack StartUpCurrentSettingPack = new SystemSettingPack(BmsInstance);
            StartUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig StartupCurrentCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The item source is set with 1, 1, 350. The write handler below does not check
            // SetValue against these numbers itself.
            StartupCurrentCofig.SetItemSource(1, 1, 350);
            StartupCurrentCofig.CanWrite = true;
            StartupCurrentCofig.IsTextBox = true;
            StartupCurrentCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Start-up current is written with SetCurrentLimitParameters, and the
                        // value comes from bms.
                        SendPack sd = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);

                    });
            }, false);
            StartupCurrentCofig.CanRead = true;
            StartupCurrentCofig.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The read frame is addressed with bms.SelectPack rather than the whole
                        // bms, so it targets the currently selected pack. The reply is not handled
                        // here.
                        SendPack sd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);

                    });

            }, false);

            StartUpCurrentSettingPack.Configs.Add(StartupCurrentCofig);

            // This item uses a different constructor: a key string and a label from GlobalMaster,
            // and no BmsInstance. The key must match the one passed to
            // GlobalMaster.GetSystemConfig in the write handler, or that lookup will not find this
            // item.
            SystemConfig LimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            LimitGear.SetItemSource(5, 1, 100);
            // Shown as a check box, so its boolean BValue drives the write, even though an item
            // source is also set.
            LimitGear.IsCheckBox = true;
            LimitGear.CanWrite = true;
            // This handler resolves only BMS and TaskManager and does not use the link. The frame
            // comes from this class's own ControlCommand.
            LimitGear.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The check-box state is read back through GlobalMaster when the task
                        // runs. Checked sends ControlCategory.LPOn and unchecked sends LPOff, both
                        // addressed to bms.SelectPack.
                        SendPack sd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LPOn : ControlCategory.LPOff, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            LimitGear.CanRead = true;
            // Read sends no frame and does not pause polling. When connected, it only sets this
            // protocol's DefaultStatus to true on a background task.
            LimitGear.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
            }, false);
            StartUpCurrentSettingPack.Configs.Add(LimitGear);
            // Start-up current group, index 3, holding the start-up current item and the limit
            // gear item.
            systemSettingPack.Add(StartUpCurrentSettingPack);

            //充放电限压设置组
            SystemSettingPack IntermitentChargeSettingPack = new SystemSettingPack(BmsInstance);
            IntermitentChargeSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig ChargeDisChargeControlSOCWindowLimitCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Offered as a combo box whose choices come from SetItemSource(75, 1, 96). The user
            // picks from that list rather than typing freely.
            ChargeDisChargeControlSOCWindowLimitCofig.IsComboBox = true;
            ChargeDisChargeControlSOCWindowLimitCofig.SetItemSource(75, 1, 96);
            ChargeDisChargeControlSOCWindowLimitCofig.CanWrite = true;
            ChargeDisChargeControlSOCWindowLimitCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The chosen percentage is written with SetCapacityReleasePercentage,
                        // built from bms. There is no read command for this item.
                        SendPack sd = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);

            IntermitentChargeSettingPack.Configs.Add(ChargeDisChargeControlSOCWindowLimitCofig);
            // Charge-limit group, index 4.
            systemSettingPack.Add(IntermitentChargeSettingPack);
            //电量信息设置组
            SystemSettingPack ElectricitySettingPack = new SystemSettingPack(BmsInstance);
            ElectricitySettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity items (remaining, full, design) have no commands of their own.
            // Reading and writing happen at group level through HasRead/HasWrite and the group's
            // Read/Write commands.
            SystemConfig RemainingCapacityCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            RemainingCapacityCofig.IsTextBox = true;
            ElectricitySettingPack.Configs.Add(RemainingCapacityCofig);
            SystemConfig FullyCapacityCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            FullyCapacityCofig.IsTextBox = true;
            ElectricitySettingPack.Configs.Add(FullyCapacityCofig);
            SystemConfig DesignCapacityCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            DesignCapacityCofig.IsTextBox = true;
            ElectricitySettingPack.Configs.Add(DesignCapacityCofig);
            ElectricitySettingPack.HasRead = true;
            ElectricitySettingPack.HasWrite = true;
            ElectricitySettingPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // One write sends all pack capacity information in a single
                        // SetPACKCapacityInfo frame, built from the values held in bms.
                        SendPack sd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            ElectricitySettingPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The group read uses bms.SelectPack, like the start-up current read, so
                        // it queries only the selected pack.
                        SendPack sd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);
            // Capacity group, index 5.
            systemSettingPack.Add(ElectricitySettingPack);
            //循环
            SystemSettingPack CircleSettingPack = new SystemSettingPack(BmsInstance);
            CircleSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig ChargeCountCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source is set with 0, 1, 65535. The write handler checks the stored value
            // again before sending.
            ChargeCountCofig.SetItemSource(0, 1, 65535);
            ChargeCountCofig.IsTextBox = true;
            ChargeCountCofig.CanWrite = true;
            ChargeCountCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The value is read back by position: group 6, item 0, which is this cycle-count
                // item given the add order above. Values from 0 to 65534 pass. 65535, anything
                // larger such as 70000, and negative values make the command do nothing, with no
                // message and no frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    // Services are resolved only after the range check passes, so an out-of-range
                    // value never touches the link or polling.
                    ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The cycle count is sent with SetNumberOfCharges, built from bms.
                            SendPack sd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sd);
                            taskManager.ContinuePolling(true);
                        });
                }
            }, false);
            CircleSettingPack.Configs.Add(ChargeCountCofig);
            // Cycle-count group, index 6. Its handler's SystemCfgs[6] lookup depends on this
            // position.
            systemSettingPack.Add(CircleSettingPack);
            //产品信息设置组
            SystemSettingPack ProductInfoPack = new SystemSettingPack(BmsInstance);
            ProductInfoPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig BMS_ProductInfoCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // Marked both as text and as a text box, so the entry is handled as a string rather
            // than a number.
            BMS_ProductInfoCofig.IsText = true;
            BMS_ProductInfoCofig.IsTextBox = true;
            BMS_ProductInfoCofig.CanWrite = true;
            BMS_ProductInfoCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The BMS product information is written with SetBMSProductInformation.
                        // There is no read command for it in this group.
                        SendPack sd = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);

            ProductInfoPack.Configs.Add(BMS_ProductInfoCofig);
            SystemConfig PACE_ProductInfoCofig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACE_ProductInfoCofig.IsText = true;
            PACE_ProductInfoCofig.IsTextBox = true;
            PACE_ProductInfoCofig.CanWrite = true;
            PACE_ProductInfoCofig.CanWrite = true;
            PACE_ProductInfoCofig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager _ConfigManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                Abstract.CommunicationLink link = BootStrapper.Resolve<Abstract.CommunicationLink>(_ConfigManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The pack-level product information uses a separate link method,
                        // SetPACKProductInformation, so the two product strings go out in
                        // different frames.
                        SendPack sd = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sd);
                        taskManager.ContinuePolling(true);
                    });
            }, false);

            ProductInfoPack.Configs.Add(PACE_ProductInfoCofig);

            // Product-info group, index 7, the last group added.
            systemSettingPack.Add(ProductInfoPack);
            // The caller receives the fully built groups. Every command is already attached, and
            // the commands resolve their services only when executed.
            return systemSettingPack;
        }
    }
}
