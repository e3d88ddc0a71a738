/*
 * Builds the settings page for this RS-232 BMS protocol as an ordered collection of
 * SystemSettingPack groups, each holding SystemConfig rows with their read, write, calibrate or
 * reset commands. Nearly every command runs the same sequence: resolve the BMS model, the
 * TaskManager and usually the CommunicationLink registered under the selected protocol name, then,
 * if connected, pause polling on a background task, enqueue one frame and resume polling. The
 * reset and cycle-count commands reach back into BMS.SystemCfgs by fixed positions, and those
 * positions match the group and row order built here. Reordering groups or rows therefore changes
 * which value those commands touch.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT008_LS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a new collection on every call and adds nine groups in a fixed order: voltage
        /// calibration (0), current calibration (1), cell count (2), current limit (3),
        /// intermittent charge (4), capacity (5), cycle count (6), product info (7) and
        /// miscellaneous settings (8). Commands resolve their services only when clicked, not while
        /// the page is being built.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Group order in this list is load-bearing, because later commands index SystemCfgs[1]
            // and SystemCfgs[6] by these positions.
            var list = new ObservableCollection<SystemSettingPack>();

            #region 电压标定部分
            // Group 0 holds the two voltage calibration rows. Every group and most rows are tied
            // to BmsInstance.
            var SysConfig = new SystemSettingPack(BmsInstance);
            SysConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Each row starts at 0.0. IsTextBox lets the user type a value, and CanCalibration
            // exposes the Calibration command instead of Write.
            var sysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
            sysCfg.IsTextBox = true;
            sysCfg.CanCalibration = true;
            // The services are resolved inside the command, so a change of the selected protocol
            // between building the page and clicking still takes effect.
            sysCfg.Calibration = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The frame builder comes from the CommunicationLink registered under the selected
                // protocol name, not necessarily from this instance.
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                // When the BMS is not connected, the click does nothing and gives the user no
                // feedback.
                if (BMS.IsConnect)
                {
                    // The work runs off the UI thread so that StopPolling and enqueuing do not
                    // block the view.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Polling must be paused before this frame is queued so that it is not
                        // interleaved with periodic reads. If StopPolling fails, the command is
                        // dropped, and ContinuePolling is deliberately not called.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The single-cell reference voltage calibration frame is built from the
                        // resolved BMS model.
                        var sendPack = instance.CalibrationReferenceVoltage(BMS);//单体基准电压
                        // Enqueuing only queues the frame, so polling is resumed right after it
                        // rather than after a reply.
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig.Configs.Add(sysCfg);

            // The total voltage row follows the same sequence and differs from the first row only
            // in the frame builder it calls.
            var sysConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
            sysConfig1.IsTextBox = true;
            sysConfig1.CanCalibration = true;
            sysConfig1.Calibration = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = instance.CalibrationTotalVoltage(BMS);//总电压标定
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            SysConfig.Configs.Add(sysConfig1);
            list.Add(SysConfig);

            #endregion
            #region 电流校准
            // Group 1 is the current calibration group. Row 0 is charge current, row 1 zero
            // current and row 2 discharge current, and the Reset commands below depend on this
            // layout.
            var curSetting = new SystemSettingPack(BmsInstance);
            curSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            var currentConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
            currentConfig1.CanCalibration = true;
            currentConfig1.IsTextBox = true;
            currentConfig1.Calibration = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds the charging current calibration frame from the BMS model.
                        var circleStartSendPack = instance.CalibrationChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(circleStartSendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Reset reuses the charge calibration frame after forcing the entered value to 0, so
            // it is a calibration with zero rather than a separate command.
            currentConfig1.CanReset = true;
            currentConfig1.Reset = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // SystemCfgs[1].Configs[0] is the charge current row, that is group 1, row
                        // 0 of the list built here. The zero is written before the frame is built
                        // so that the frame carries it. If a group is inserted before group 1,
                        // this line zeroes a different row.
                        BMS.SystemCfgs[1].Configs[0].SetValue = 0;
                        var circleStartSendPack = instance.CalibrationChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(circleStartSendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curSetting.Configs.Add(currentConfig1);
            // The zero-current row is added between charge and discharge, which pushes the
            // discharge row to index 2.
            var currentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
            currentConfig.IsTextBox = true;
            currentConfig.CanCalibration = true;
            currentConfig.Calibration = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Zero calibration sends its own frame and has no Reset command.
                        var circleStartSendPack = instance.CurrentZeroCalibration(BMS);
                        taskManager.Transfer_Enqueue(circleStartSendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curSetting.Configs.Add(currentConfig);
            var currentConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
            currentConfig2.CanCalibration = true;
            currentConfig2.IsTextBox = true;
            currentConfig2.Calibration = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds the discharging current calibration frame from the BMS model.
                        var circleStartSendPack = instance.CalibrationDisChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(circleStartSendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            currentConfig2.CanReset = true;
            // Discharge reset mirrors the charge reset: it zeroes the row, then sends the normal
            // discharge calibration frame.
            currentConfig2.Reset = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is the discharge row only because the zero-current row sits
                        // at index 1 between it and the charge row.
                        BMS.SystemCfgs[1].Configs[2].SetValue = 0;
                        var circleStartSendPack = instance.CalibrationDisChargingCurrent(BMS);
                        taskManager.Transfer_Enqueue(circleStartSendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curSetting.Configs.Add(currentConfig2);
            list.Add(curSetting);
            #endregion
            #region 串数设置
            // Group 2 is the cell count group, with one typed value sent by Write.
            var BMStringSetting = new SystemSettingPack(BmsInstance);
            BMStringSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var sysConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
            sysConfig2.IsTextBox = true;
            sysConfig2.CanWrite = true;
            sysConfig2.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds the frame that sets the number of cells from the BMS model.
                        var sendPack = instance.SetNumberOfBattery(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            BMStringSetting.Configs.Add(sysConfig2);
            list.Add(BMStringSetting);
            #endregion
            #region 限流数据参数
            // Group 3 is the current limit group. Its first row has both Write and Read, and its
            // second row is a checkbox.
            var startUpCurrentSetting = new SystemSettingPack(BmsInstance);
            startUpCurrentSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var startUpCurrentConfig0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            startUpCurrentConfig0.SetItemSource(1, 1, 350);
            startUpCurrentConfig0.CanWrite = true;
            startUpCurrentConfig0.IsTextBox = true;
            startUpCurrentConfig0.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write sends the current limit parameters built from the whole BMS model.
                        var sendPack = instance.SetCurrentLimitParameters(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            startUpCurrentConfig0.CanRead = true;
            startUpCurrentConfig0.Read = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read addresses the request by BMS.SelectPack. The reply is handled
                        // outside this method, so this command only queues the request.
                        var sendPack = instance.ReadCurrentLimitParameters(BMS.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            startUpCurrentSetting.Configs.Add(startUpCurrentConfig0);

            // This constructor takes a key first and a label second, and no BmsInstance. The key
            // "0x99_0809" is how the Write command below finds this row again through
            // GlobalMaster.GetSystemConfig.
            var startUpCurrentConfig1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0.0);
            // SetItemSource is still set even though the row is shown as a checkbox.
            startUpCurrentConfig1.SetItemSource(5, 1, 100);
            startUpCurrentConfig1.IsCheckBox = true;
            startUpCurrentConfig1.CanWrite = true;
            startUpCurrentConfig1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Uses this class's own ControlCommand rather than the resolved
                        // CommunicationLink. A checked box (BValue true) sends ControlCategory.BQH
                        // and an unchecked one sends ControlCategory.BQJ, both addressed to the
                        // selected pack.
                        var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BQH : ControlCategory.BQJ, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            startUpCurrentConfig1.CanRead = true;
            // This Read sends no frame and does not stop polling. It only sets DefaultStatus to
            // true on a background task, and whatever happens next depends on that property.
            startUpCurrentConfig1.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<LorlaTec.Model.BMS>().IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            }, false);

            startUpCurrentSetting.Configs.Add(startUpCurrentConfig1);
            list.Add(startUpCurrentSetting);
            #endregion

            // Group 4 is the intermittent charge group, with a single combo box row.
            var IntermitentChargeSetting = new SystemSettingPack(BmsInstance);
            IntermitentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var IntermitentChargeConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            IntermitentChargeConfig.IsComboBox = true;
            // Gives the combo box its item source, with the arguments 75, 1 and 96.
            IntermitentChargeConfig.SetItemSource(75, 1, 96);
            IntermitentChargeConfig.CanWrite = true;
            IntermitentChargeConfig.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds the capacity release percentage frame from the BMS model using
                        // the value chosen in the combo box.
                        var sendPack = instance.SetCapacityReleasePercentage(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            IntermitentChargeSetting.Configs.Add(IntermitentChargeConfig);
            list.Add(IntermitentChargeSetting);


            // Group 5 is the capacity group. Its three rows have no commands of their own, and
            // reading and writing happen once for the whole group.
            var electricitySetting = new SystemSettingPack(BmsInstance);
            electricitySetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var electricityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
            electricityConfig.IsTextBox = true;
            electricitySetting.Configs.Add(electricityConfig);
            var electricityConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
            electricityConfig1.IsTextBox = true;
            electricitySetting.Configs.Add(electricityConfig1);
            var electricityConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
            electricityConfig2.IsTextBox = true;
            electricitySetting.Configs.Add(electricityConfig2);
            // HasRead and HasWrite enable the group-level Read and Write commands, so one frame
            // covers remaining, full and design capacity together.
            electricitySetting.HasRead = true;
            electricitySetting.HasWrite = true;
            electricitySetting.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds one frame carrying the pack capacity values from the BMS model.
                        var sendPack = instance.SetPACKCapacityInfo(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            electricitySetting.Read = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The capacity read request is addressed by BMS.SelectPack, like the
                        // current limit read.
                        var sendPack = instance.GetPACKCapacityInfo(BMS.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            list.Add(electricitySetting);

            #region 充放电配置
            // Group 6 is the cycle count group. Its Write command reads its own value back through
            // SystemCfgs[6].
            var CircleConfig = new SystemSettingPack(BmsInstance);

            CircleConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            // SetItemSource is given 0, 1 and 65535 here, while the Write command applies its own
            // explicit range check.
            CircleTimes.SetItemSource(0, 1, 65535);
            CircleTimes.IsTextBox = true;
            CircleTimes.CanWrite = true;
            CircleTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                // SystemCfgs[6].Configs[0] is this cycle count row. Only values from 0 up to 65534
                // are sent, because the upper comparison is strict. For example, 1200 is sent,
                // while 65535 or -1 returns silently without any message. The check runs on the UI
                // thread before the connection test.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Builds the frame that sets the charge cycle count from the BMS model
                            // once the value has passed the range check.
                            var circleStartSendPack = instance.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(circleStartSendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            }, false);
            CircleConfig.Configs.Add(CircleTimes);
            list.Add(CircleConfig);
            #endregion

            #region 产品信息修改
            // Group 7 holds two free-text product information rows. IsText is set together with
            // IsTextBox, and each row has only Write.
            var productSetting = new SystemSettingPack(BmsInstance);
            productSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var productConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
            productConfig1.IsText = true;
            productConfig1.IsTextBox = true;
            productConfig1.CanWrite = true;

            productConfig1.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Writes the BMS product information from the model.
                        var sendPack = instance.SetBMSProductInformation(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productSetting.Configs.Add(productConfig1);

            var productConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
            productConfig2.IsText = true;
            productConfig2.IsTextBox = true;
            productConfig2.CanWrite = true;
            // CanWrite is assigned twice here, and the second assignment changes nothing.
            productConfig2.CanWrite = true;
            productConfig2.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var instance = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Writes the pack product information from the model.
                        var sendPack = instance.SetPACKProductInformation(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productSetting.Configs.Add(productConfig2);
            list.Add(productSetting);
            #endregion

            #region 设置
            // Group 8, the last group, uses this class's own frame builders for every command, so
            // no ConfigManager or CommunicationLink is resolved here.
            var Setting = new SystemSettingPack(BmsInstance);
            Setting.Title = ResourceManager.Current.GetStringResourceByKey("Setting");
            // The label is joined from three resource strings and ends with a full-width percent
            // sign.
            var setCapacityInfo = new SystemConfig(GlobalMaster.GetStringResourceByKey(new string[] { "Charge", "Zoom", "Coefficient" }) + "(％)", 0.0, BmsInstance);
            setCapacityInfo.IsTextBox = true;
            setCapacityInfo.CanWrite = true;
            setCapacityInfo.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetZoomCoefficient is a method of this protocol class and takes the
                        // whole BMS model.
                        var sendPack = SetZoomCoefficient(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);

            setCapacityInfo.CanRead = true;
            setCapacityInfo.Read = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Unlike the reads in earlier groups, this read is addressed by BMS.Adr
                        // instead of BMS.SelectPack.
                        var sendPack = GetZoomCoefficient(BMS.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            Setting.Configs.Add(setCapacityInfo);


            // This label is joined from four resource strings. The row is a checkbox whose two
            // states are labelled "On" and "Off" by the next lines.
            var Setting2 = new SystemConfig(GlobalMaster.GetStringResourceByKey(new string[] { "TotalVoltages", "fault", "Detection", "Enabled" }), 0.0, BmsInstance);
            Setting2.IsCheckBox = true;
            Setting2.CanWrite = true;
            Setting2.CheckBoxHightContent = "On";
            Setting2.CheckBoxLowContent = "Off";
            Setting2.Write = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Builds the fault detection enable frame with this class's own builder
                        // from the BMS model.
                        var sendPack = SetFaultDetectionEnabled(BMS);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            Setting2.CanRead = true;
            Setting2.Read = new RelayCommand(() =>
            {
                var BMS = BootStrapper.Resolve<LorlaTec.Model.BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (BMS.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Also addressed by BMS.Adr, matching the zoom coefficient read above.
                        var sendPack = GetFaultDetectionEnabled(BMS.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            Setting.Configs.Add(Setting2);

            list.Add(Setting);
            #endregion
            // The caller receives the nine groups in the order they were added, and that order is
            // what the SystemCfgs indices used above rely on.
            return list;
        }
    }
}
