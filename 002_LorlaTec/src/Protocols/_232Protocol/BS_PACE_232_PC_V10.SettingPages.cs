/*
 * Builds the settings model that the UI shows for this RS232 protocol: a set of temperature form
 * rows, and an ordered list of system-setting groups covering voltage and current calibration,
 * parallel count, startup current and limit gear, intermittent charge limit, capacity, cycle count
 * and product information. Most settings get RelayCommands that, while the BMS is connected, start
 * a background task. That task pauses polling through TaskManager.StopPolling(true), builds a
 * frame through the CommunicationLink registered under the selected protocol name, enqueues the
 * frame and resumes polling. Some handlers reach back into bms.SystemCfgs by fixed positions, so
 * the order in which groups and configs are added here matters.
 */
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_PC_V10 : RS232Protocal
    {
        /// <summary>
        /// 温度行：0xDD 为 ChargeOverTemper、ChargeLowTemper，0xDF 为 DisChargeOverTemper、DisChargeLowTemper，0xE1 为
        /// ENVTemper（未给高低，检查同 base），0xE7 为 MOSOverTemp、MOSLowTemp。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Passes a leading true and three (label, flag) tuples to the shared temperature-row
            // builder. The labels come from Text by resource key, so they follow the current
            // language, and each flag is passed through exactly as written.
            return ChargeDischargeTemperatureRows(true, (Text("ENVTemperatureHeader"), false), (Text("MOS_LOW_TEMP_GUARD"), true),
                (Text("MOS_HIGH_TEMP_GUARD"), false));
        }

        /// <summary>
        /// Builds a new collection on every call, with eight groups in a fixed order: voltage 0,
        /// current 1, parallel 2, startup current 3, intermittent charge 4, capacity 5, cycle count
        /// 6, product info 7. Reset and cycle-count handlers index bms.SystemCfgs by these
        /// positions.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            #region 电压标定
            // Voltage calibration group. Its two configs are text boxes with only a Calibration
            // command; neither offers Read, Write or Reset.
            SystemSettingPack systemSettingPack_Vol = new SystemSettingPack(BmsInstance);
            systemSettingPack_Vol.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var SysConfig_BaseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            SysConfig_BaseVoltage.IsTextBox = true;
            SysConfig_BaseVoltage.CanCalibration = true;
            // The second RelayCommand argument is MvvmLight's keepTargetAlive flag, set to false.
            // Every handler in this method passes false the same way.
            SysConfig_BaseVoltage.Calibration = new RelayCommand(() =>
            {
                // Services are resolved when the command runs, not when the page is built. A
                // protocol selected after the page was created is therefore still the one used for
                // sending.
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the protocol name currently selected in ConfigManager.
                // It decides how the calibration frame is encoded.
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                // When the BMS is not connected, the command returns without feedback and nothing
                // is queued.
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task, so waiting for polling to stop does
                    // not block the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the handler gives up before building a
                        // frame and does not call ContinuePolling. Every handler in this method
                        // follows this rule.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link builds the reference-voltage calibration frame from the bms
                        // object, which carries the values edited on this page.
                        var pack = comDevice.CalibrationReferenceVoltage(bms);
                        // The frame is enqueued while polling is paused, and polling resumes only
                        // afterwards. This order keeps the calibration frame from interleaving
                        // with poll traffic.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Vol.Configs.Add(SysConfig_BaseVoltage);

            // Total-voltage calibration uses the same stop, enqueue and resume sequence, but with
            // the link's total-voltage frame builder.
            var SysConfig_TotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            SysConfig_TotalVoltage.IsTextBox = true;
            SysConfig_TotalVoltage.CanCalibration = true;
            SysConfig_TotalVoltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = comDevice.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Vol.Configs.Add(SysConfig_TotalVoltage);
            systemSettingPacks.Add(systemSettingPack_Vol);
            #endregion

            #region 电流标定
            // Current group. Its configs are added in the order charging current (0), zero current
            // (1), discharging current (2), and the Reset handlers below rely on these indices.
            SystemSettingPack systemSettingPack_Current = new SystemSettingPack(BmsInstance);
            systemSettingPack_Current.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var SysConfig_ChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            SysConfig_ChargingCurrent.CanCalibration = true;
            SysConfig_ChargingCurrent.IsTextBox = true;
            // Sends a charging-current calibration built from whatever value is currently held for
            // this config.
            SysConfig_ChargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = comDevice.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig_ChargingCurrent.CanReset = true;
            // Reset reuses the charging-current calibration frame after first forcing the stored
            // value to zero. A reset is therefore a calibration with 0 rather than a separate
            // command.
            SysConfig_ChargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] points to the charging-current config only
                        // while the current group stays second and charging current stays first
                        // within it. Moving either makes this reset overwrite a different setting.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack = comDevice.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Current.Configs.Add(SysConfig_ChargingCurrent);

            // Zero-current calibration has no Reset command and uses the link's
            // CurrentZeroCalibration frame.
            var SysConfig_Zero_Current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            SysConfig_Zero_Current.IsTextBox = true;
            SysConfig_Zero_Current.CanCalibration = true;
            SysConfig_Zero_Current.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = comDevice.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Current.Configs.Add(SysConfig_Zero_Current);

            // Discharging-current calibration mirrors the charging one, using the discharging
            // frame builder.
            var SysConfig_DischargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            SysConfig_DischargingCurrent.CanCalibration = true;
            SysConfig_DischargingCurrent.IsTextBox = true;
            SysConfig_DischargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = comDevice.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig_DischargingCurrent.CanReset = true;
            // Reset for discharging current zeroes the value and then sends the normal discharging
            // calibration frame.
            SysConfig_DischargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is the discharging-current entry because zero current sits
                        // between it and charging current. Inserting a config earlier in this
                        // group would shift this index.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack = comDevice.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Current.Configs.Add(SysConfig_DischargingCurrent);
            systemSettingPacks.Add(systemSettingPack_Current);
            #endregion

            #region 并联设置
            var SystemSettingPack_Parallel = new SystemSettingPack(BmsInstance);
            SystemSettingPack_Parallel.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Parallel battery count can only be written; no Read command is attached, so the
            // field is never refreshed from the device here.
            var SysConfig_BMSParallelCount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            SysConfig_BMSParallelCount.IsTextBox = true;
            SysConfig_BMSParallelCount.CanWrite = true;
            // SetNumberOfBattery takes its number from the bms object, so the text-box value must
            // already be stored there when Write runs.
            SysConfig_BMSParallelCount.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = comDevice.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SystemSettingPack_Parallel.Configs.Add(SysConfig_BMSParallelCount);
            systemSettingPacks.Add(SystemSettingPack_Parallel);
            #endregion

            #region 启动电流设置 
            SystemSettingPack systemSettingPack_StartUpCurrent = new SystemSettingPack(BmsInstance);
            systemSettingPack_StartUpCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var SysConfig_StartUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // This config calls SetItemSource(1, 1, 350) and is still shown as a text box.
            SysConfig_StartUpCurrent.SetItemSource(1, 1, 350);
            SysConfig_StartUpCurrent.CanWrite = true;
            SysConfig_StartUpCurrent.IsTextBox = true;
            SysConfig_StartUpCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write sends the whole bms object to SetCurrentLimitParameters.
                        var pack = comDevice.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig_StartUpCurrent.CanRead = true;
            SysConfig_StartUpCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read asks only for bms.SelectPack, so the request goes to the currently
                        // selected pack and not to every pack.
                        var pack = comDevice.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_StartUpCurrent.Configs.Add(SysConfig_StartUpCurrent);

            // Uses a different constructor: a string key plus a label from GlobalMaster, with no
            // BmsInstance. The Write handler later finds this config by the same key, so the two
            // strings must stay identical.
            var SysConfig_LimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            SysConfig_LimitGear.SetItemSource(5, 1, 100);
            SysConfig_LimitGear.IsCheckBox = true;
            SysConfig_LimitGear.CanWrite = true;
            // Write needs no CommunicationLink. It builds the frame with this protocol's own
            // ControlCommand method.
            SysConfig_LimitGear.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Reads the checkbox state through the global config registry. A checked
                        // box (BValue true) sends ControlCategory.Enable, and an unchecked one
                        // sends DisEnable, both addressed to the selected pack.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Enable : ControlCategory.DisEnable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig_LimitGear.CanRead = true;
            // Read sends no frame and does not pause polling. Its only effect is to set this
            // protocol's DefaultStatus flag to true on a background task.
            SysConfig_LimitGear.Read = new RelayCommand(() =>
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
            systemSettingPack_StartUpCurrent.Configs.Add(SysConfig_LimitGear);
            systemSettingPacks.Add(systemSettingPack_StartUpCurrent);
            #endregion

            #region 间充电量限制
            var SystemSettingPack_ContinueChageCapacity = new SystemSettingPack(BmsInstance);
            SystemSettingPack_ContinueChageCapacity.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // Intermittent charge limit is a combo box whose choices come from SetItemSource(75,
            // 1, 96), and it can only be written.
            var SysConfig_ChageCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            SysConfig_ChageCapacity.IsComboBox = true;
            SysConfig_ChageCapacity.SetItemSource(75, 1, 96);
            SysConfig_ChageCapacity.CanWrite = true;
            SysConfig_ChageCapacity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetCapacityReleasePercentage encodes the value chosen in the combo box,
                        // which it takes from the bms object.
                        var pack = comDevice.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);

            SystemSettingPack_ContinueChageCapacity.Configs.Add(SysConfig_ChageCapacity);
            systemSettingPacks.Add(SystemSettingPack_ContinueChageCapacity);
            #endregion

            #region 电量设置
            // In the capacity group, none of the three configs has commands of its own. Read and
            // Write are attached to the group, so remaining, full and design capacity always
            // travel together in one frame.
            SystemSettingPack systemSettingPack_Capacity = new SystemSettingPack(BmsInstance);
            systemSettingPack_Capacity.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var SysConfig_RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            SysConfig_RemainingCapacity.IsTextBox = true;
            systemSettingPack_Capacity.Configs.Add(SysConfig_RemainingCapacity);

            var SysConfig_FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            SysConfig_FullyCapacity.IsTextBox = true;
            systemSettingPack_Capacity.Configs.Add(SysConfig_FullyCapacity);

            var SysConfig_DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            SysConfig_DesignCapacity.IsTextBox = true;
            systemSettingPack_Capacity.Configs.Add(SysConfig_DesignCapacity);

            // HasRead and HasWrite are set on the group rather than on configs, which lets the UI
            // offer a single pair of buttons for the whole group.
            systemSettingPack_Capacity.HasRead = true;
            systemSettingPack_Capacity.HasWrite = true;
            systemSettingPack_Capacity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetPACKCapacityInfo builds one frame from all three capacity values held
                        // on the bms object.
                        var pack = comDevice.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPack_Capacity.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The capacity read targets only the selected pack. It refreshes all three
                        // fields from a single reply.
                        var pack = comDevice.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemSettingPacks.Add(systemSettingPack_Capacity);
            #endregion

            #region 循环次数设置
            // The cycle-count group sits at position 6, and the Write guard below depends on that
            // position.
            SystemSettingPack systemSettingPack_Circle = new SystemSettingPack(BmsInstance);
            systemSettingPack_Circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var SysConfig_CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // SetItemSource is called with 0 and 65535 as its outer arguments.
            SysConfig_CircleTimes.SetItemSource(0, 1, 65535);
            SysConfig_CircleTimes.IsTextBox = true;
            SysConfig_CircleTimes.CanWrite = true;
            SysConfig_CircleTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Checked before the connection test, on the UI thread. Only values from 0 through
                // 65534 are sent: 1200 passes, while 65535 or any negative value makes the command
                // do nothing. SystemCfgs[6].Configs[0] is the cycle-count field only while this
                // group stays seventh and holds a single config.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configmanager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetNumberOfCharges takes the checked value from the bms object, so
                            // changing the guard's indices without changing the encoder can check
                            // one field and send another.
                            var pack = comDevice.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            }, false);
            systemSettingPack_Circle.Configs.Add(SysConfig_CircleTimes);
            systemSettingPacks.Add(systemSettingPack_Circle);
            #endregion

            #region 产品信息
            // The product information group holds two free-text fields (IsText), one for the BMS
            // and one for the pack, and each has only a Write command.
            var SystemSettingPack_ProductInfo = new SystemSettingPack(BmsInstance);
            SystemSettingPack_ProductInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var SysConfig_Bms_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            SysConfig_Bms_ProductInfo.IsText = true;
            SysConfig_Bms_ProductInfo.IsTextBox = true;
            SysConfig_Bms_ProductInfo.CanWrite = true;
            SysConfig_Bms_ProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The BMS product text is sent by SetBMSProductInformation, which reads
                        // the entered string from the bms object.
                        var pack = comDevice.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SystemSettingPack_ProductInfo.Configs.Add(SysConfig_Bms_ProductInfo);

            var SysConfig_Pack_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            SysConfig_Pack_ProductInfo.IsText = true;
            SysConfig_Pack_ProductInfo.IsTextBox = true;
            SysConfig_Pack_ProductInfo.CanWrite = true;
            SysConfig_Pack_ProductInfo.CanWrite = true;
            SysConfig_Pack_ProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var comDevice = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The pack product text uses a separate frame builder,
                        // SetPACKProductInformation, so the two fields can be written
                        // independently.
                        var pack = comDevice.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SystemSettingPack_ProductInfo.Configs.Add(SysConfig_Pack_ProductInfo);
            systemSettingPacks.Add(SystemSettingPack_ProductInfo);
            #endregion

            // The groups are returned in the order they were added. Callers that index this list,
            // or SystemCfgs if it holds the list, rely on that order.
            return systemSettingPacks;
        }
    }
}
