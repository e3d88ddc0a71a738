/*
 * Builds the setting-page models for this RS-232 battery protocol: the voltage and temperature
 * guard rows come from shared row helpers, and GenSystemSettingPack assembles the list of system
 * setting packs shown as grouped items. Each item's Calibration, Reset, Write or Read command
 * follows one pattern. It resolves the BMS, ConfigManager, TaskManager and protocol-specific
 * CommunicationLink when the command runs, and does nothing unless the BMS is connected. On a
 * background task it pauses polling, queues one frame built from current BMS state, then resumes
 * polling. Some Reset and Write handlers reach values through bms.SystemCfgs by position, so they
 * depend on the pack and item order built here.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_QY_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1 为 cell_ov，0xD3 为 cell_uv，0xD5 为 soc_low，0xD7 为 acin（未给高低，检查同 base）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Rows are passed in the order listed in the summary above. Each tuple pairs a
            // localized label with a flag that is true for the under-voltage and low-SOC rows and
            // false for the over-voltage and ACin rows.
            return VoltageRows((Text("DT_OVERCHARGE_GUARD"), false), (Text("DT_OVERDISCHARGE_GUARD"), true), (Text("SOC_LOW_GUARD"), true),
                (Text("ACin"), false));
        }

        /// <summary>
        /// 温度行：0xDD 为 temp_charge_high、temp_charge_low，0xDF 为 temp_discharge_high、temp_discharge_low，0xE1 为
        /// temp_env_high，0xE7 为 temp_mos_high、temp_mos_low。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The leading true goes to the shared charge/discharge temperature helper. Each tuple
            // that follows pairs a label with a flag that is true only for the MOS low-temperature
            // row. The tuples are passed environment-high, MOS-low, MOS-high, which is the order
            // the helper receives them in.
            return ChargeDischargeTemperatureRows(true, (Text("ENVIR_HIGH_TEMP_GUARD"), false), (Text("MOS_LOW_TEMP_GUARD"), true),
                (Text("MOS_HIGH_TEMP_GUARD"), false));
        }

        /// <summary>
        /// Packs are added in a fixed sequence: voltage, current, battery number, startup current,
        /// intermittent charge, capacity, cycle count, product info. Handlers below that index
        /// bms.SystemCfgs[1] and bms.SystemCfgs[6] line up with the current and cycle-count packs
        /// in this sequence.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Filled top to bottom and returned as is, so the position of each Add call is the
            // pack's index in the result.
            var configPacks = new ObservableCollection<SystemSettingPack>();
            #region 电压
            SystemSettingPack sysPackVoltage = new SystemSettingPack(BmsInstance);
            sysPackVoltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            SystemConfig sysConfigVoltageAD = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sysConfigVoltageAD.IsTextBox = true;
            sysConfigVoltageAD.CanCalibration = true;
            // The command body runs on the UI thread. It resolves services at click time rather
            // than when the pack is built, so the link always follows the protocol name selected
            // at that moment.
            sysConfigVoltageAD.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected the click is silently ignored: no task starts and
                // no feedback is given.
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be paused, the task returns before anything is queued.
                        // ContinuePolling is not called on this path, so polling is left as
                        // StopPolling left it.
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The calibration frame is built from the BMS object's current values, so
                        // whatever the user typed into the bound text box must already be stored
                        // there.
                        var sendContract = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        // Polling resumes only after the frame has been queued, which keeps the
                        // poll loop idle while the request is put in the send queue.
                        taskManager.ContinuePolling();
                    });
            });
            sysPackVoltage.Configs.Add(sysConfigVoltageAD);

            SystemConfig sysConfigVoltageTatol = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sysConfigVoltageTatol.IsTextBox = true;
            sysConfigVoltageTatol.CanCalibration = true;
            // Same stop, enqueue and resume sequence as the reference-voltage item, but the frame
            // is the total-voltage calibration request.
            sysConfigVoltageTatol.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        var sendContract = link.CalibrationTotalVoltage(bms);
                        //装入待发数据队列
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            sysPackVoltage.Configs.Add(sysConfigVoltageTatol);
            configPacks.Add(sysPackVoltage);
            #endregion

            #region 电流
            SystemSettingPack sysPackCurrent = new SystemSettingPack(BmsInstance);
            sysPackCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            SystemConfig sysConfigChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            sysConfigChargingCurrent.CanCalibration = true;
            sysConfigChargingCurrent.IsTextBox = true;
            // Charging-current calibration sends whatever value is currently set for this item,
            // through the same pause, enqueue and resume sequence.
            sysConfigChargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        var sendContract = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });

            sysConfigChargingCurrent.CanReset = true;
            // Reset reuses the charging-current calibration frame after forcing the set value to
            // zero. It is a calibration with value 0, not a separate command.
            sysConfigChargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // Pack 1, item 0 is the charging-current entry in the order built here.
                        // With a typed value of 5, the stored value becomes 0 before the frame is
                        // built, so the device receives 0. Inserting an item before it in the
                        // current pack would make this line clear a different entry.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var sendContract = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            sysPackCurrent.Configs.Add(sysConfigChargingCurrent);

            SystemConfig sysConfigZeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            sysConfigZeroCurrent.IsTextBox = true;
            sysConfigZeroCurrent.CanCalibration = true;
            // Zero-current calibration builds its frame from the BMS state like the others, and
            // this item offers no Reset command.
            sysConfigZeroCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        var sendContract = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            sysPackCurrent.Configs.Add(sysConfigZeroCurrent);

            SystemConfig sysConfigDischargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sysConfigDischargingCurrent.CanCalibration = true;
            sysConfigDischargingCurrent.IsTextBox = true;
            // The discharging-current item sits third in the current pack, after charging current
            // and zero current.
            sysConfigDischargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        var sendContract = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            sysConfigDischargingCurrent.CanReset = true;
            // Works like the charging-current Reset: it zeroes the stored value, then sends the
            // ordinary discharging-current calibration frame.
            sysConfigDischargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // Index 2 in pack 1 is the discharging-current entry, because zero current
                        // was added between the two current items. Reordering those Add calls
                        // changes what this line clears.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var sendContract = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            sysPackCurrent.Configs.Add(sysConfigDischargingCurrent);
            configPacks.Add(sysPackCurrent);

            #endregion

            #region BMS数设置
            SystemSettingPack BMSNUMset = new SystemSettingPack(BmsInstance);
            BMSNUMset.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // The battery count is entered as free text. It is sent through SetNumberOfBattery
            // with no range check on this side.
            SystemConfig sysConfigBMSNud = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sysConfigBMSNud.IsTextBox = true;
            sysConfigBMSNud.CanWrite = true;
            // Write is the only command on this item: nothing reads the count back from the device
            // here.
            sysConfigBMSNud.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        var sendContract = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            BMSNUMset.Configs.Add(sysConfigBMSNud);
            configPacks.Add(BMSNUMset);
            #endregion

            #region 启动电流设置
            SystemSettingPack startCurrentSetting = new SystemSettingPack(BmsInstance);
            startCurrentSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Same three-argument SetItemSource form used by the other ranged items, applied here
            // to the startup-current value.
            startCurrent.SetItemSource(1, 1, 350);
            startCurrent.CanWrite = true;
            startCurrent.IsTextBox = true;
            startCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The write frame is built from the whole BMS object, while the matching
                        // read below needs only the selected pack.
                        var sendContract = link.SetCurrentLimitParameters(bms);
                        //装入待发数据队列
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            startCurrent.CanRead = true;
            startCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The read request targets bms.SelectPack, so the reply concerns whichever
                        // pack is selected when the command runs.
                        var sendContract = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            startCurrentSetting.Configs.Add(startCurrent);

            // Unlike the other items, this one is built from a string key and a GlobalMaster
            // resource, without BmsInstance. The Write handler finds it again by that same key, so
            // both occurrences of the key must match.
            SystemConfig limitGearSetting = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGearSetting.SetItemSource(5, 1, 100);
            limitGearSetting.IsCheckBox = true;
            limitGearSetting.CanWrite = true;
            // The handler resolves only the BMS and TaskManager. Its frame comes from this
            // protocol's own ControlCommand rather than from a CommunicationLink.
            limitGearSetting.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The check box state picks the control: a checked box (BValue true) sends
                        // the open-limit-gear control, an unchecked one sends the close control.
                        // Both are addressed to the selected pack.
                        var sendContract = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Custom_Open_Limit_Gear : ControlCategory.Custom_Close_Limit_Gear, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            limitGearSetting.CanRead = true;
            // Read neither pauses polling nor queues a frame. On a background task it only sets
            // this protocol's DefaultStatus flag to true, and only while connected.
            limitGearSetting.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
            });
            startCurrentSetting.Configs.Add(limitGearSetting);
            configPacks.Add(startCurrentSetting);

            #endregion

            #region 间歇充电
            SystemSettingPack intermitentChargeSetting = new SystemSettingPack(BmsInstance);
            intermitentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Shown as a combo box, so the user picks from the item source set on the next line
            // instead of typing.
            intermitentChargeLimit.IsComboBox = true;
            intermitentChargeLimit.SetItemSource(75, 1, 96);
            intermitentChargeLimit.CanWrite = true;
            intermitentChargeLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The selected value is carried on the BMS object and sent as the
                        // capacity-release percentage.
                        var sendContract = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            intermitentChargeSetting.Configs.Add(intermitentChargeLimit);
            configPacks.Add(intermitentChargeSetting);
            #endregion

            #region 储电
            SystemSettingPack capacityPack = new SystemSettingPack(BmsInstance);
            capacityPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            capacity.IsTextBox = true;
            capacityPack.Configs.Add(capacity);
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullyCapacity.IsTextBox = true;
            capacityPack.Configs.Add(fullyCapacity);
            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            capacityPack.Configs.Add(designCapacity);
            // Read and write live on the pack, not on its three items, so one command covers
            // remaining, full and design capacity together. The items themselves carry no
            // commands.
            capacityPack.HasRead = true;
            capacityPack.HasWrite = true;
            capacityPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // All three capacity values are written in one frame built from BMS state.
                        var sendContract = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            capacityPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // The read asks only the selected pack for its capacity information.
                        var sendContract = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            configPacks.Add(capacityPack);
            #endregion

            #region 循环次数
            SystemSettingPack circlePack = new SystemSettingPack(BmsInstance);
            circlePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleTimes.SetItemSource(0, 1, 65535);
            circleTimes.IsTextBox = true;
            circleTimes.CanWrite = true;
            circleTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The bound check runs on the UI thread before any service is resolved. Values
                // from 0 to 65534 are sent. For example, 1200 passes and is sent, while 65535
                // fails the strict less-than test and nothing is sent. Index [6][0] is the
                // cycle-count item in the order built here.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == true)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling() == false)
                            {
                                return;
                            }
                            // The frame carries the cycle count held on the BMS object, which is
                            // the value the range check just accepted.
                            var sendContract = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendContract);
                            taskManager.ContinuePolling();
                        });
                }
            });

            circlePack.Configs.Add(circleTimes);
            configPacks.Add(circlePack);
            #endregion

            #region 产品信息
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig BMSsetProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // Flagged as text as well as a text box, so this entry holds free-form product
            // information instead of a number.
            BMSsetProductInfo.IsText = true;
            BMSsetProductInfo.IsTextBox = true;
            BMSsetProductInfo.CanWrite = true;
            BMSsetProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // BMS-level product information is written from the BMS object. The
                        // PACK-level entry below uses a separate link call.
                        var sendContract = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            productInfo.Configs.Add(BMSsetProductInfo);


            SystemConfig PACKsetProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACKsetProductInfo.IsText = true;
            PACKsetProductInfo.IsTextBox = true;
            PACKsetProductInfo.CanWrite = true;
            PACKsetProductInfo.CanWrite = true;
            PACKsetProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == true)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false)
                        {
                            return;
                        }
                        // PACK-level product information goes out as its own frame, through the
                        // same pause, enqueue and resume sequence.
                        var sendContract = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendContract);
                        taskManager.ContinuePolling();
                    });
            });
            productInfo.Configs.Add(PACKsetProductInfo);
            configPacks.Add(productInfo);

            #endregion

            // The caller receives the packs in build order, and the index-based handlers above
            // rely on that order.
            return configPacks;
        }

    }
}
