/*
 * Builds the list of setting groups for this RS-232 protocol: calibration, current sensor, battery
 * count, startup current and gear, intermittent charging, capacity, cycle count and product
 * information. Each group is a SystemSettingPack holding SystemConfig items, and their buttons are
 * bound to RelayCommand handlers that mostly follow one path: resolve BMS, ConfigManager,
 * TaskManager and CommunicationLink from BootStrapper, return if not connected, then on a
 * background task stop polling, have the link build a frame, enqueue it and resume polling. Some
 * handlers read bms.SystemCfgs by fixed index (1 and 6). In the list built here, index 1 is the
 * current-sensor pack and index 6 is the cycle pack. If SystemCfgs holds this list, reordering
 * packs or configs changes what those handlers touch.
 */
using LorlaTec.Interface;
using LorlaTec.Model;
using System.IO.Ports;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Service;
using LorlaTec.Common;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_ZT_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a fresh collection and fresh commands on every call and caches nothing. Pack
        /// order here gives positions 0 calibration, 1 current sensor, 2 BMS config, 3 startup
        /// current, 4 intermittent charging, 5 capacity, 6 cycle, 7 product info.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = new ObservableCollection<SystemSettingPack>();
            #region 校准设置

            // Group titles and item labels come from resource keys, so the displayed text depends
            // on the active resource set and not on these identifiers.
            var calibrationPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };

            //BMS基准电压
            var bmsAmbientVotage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is clicked, not when the pack is
                    // built, so the link matches whatever protocol name ConfigManager has selected
                    // at that moment.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing and gives no feedback,
                    // and no task is started.
                    if (!bms.IsConnect)
                        return;
                    // The work runs off the calling thread, because StopPolling and the enqueue
                    // are done on a Task rather than inside the command callback.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the handler exits without sending a frame
                        // and without calling ContinuePolling, so the user's action is dropped
                        // rather than retried.
                        if (!taskManager.StopPolling())
                            return;
                        // The link builds the reference-voltage calibration frame from the BMS
                        // instance, so the value it sends comes from that object's state at this
                        // moment.
                        var pro = link.CalibrationReferenceVoltage(bms);
                        // The frame is queued while polling is halted, and polling resumes only
                        // after that, which keeps the stop, enqueue and resume order the same in
                        // every handler of this method.
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                }),
            };
            calibrationPack.Configs.Add(bmsAmbientVotage);

            //BMS总电压
            var bmsTotalVotage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Same flow as the reference-voltage item, but the link builds the
                        // total-voltage calibration frame instead.
                        var pro = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                }),
            };
            calibrationPack.Configs.Add(bmsTotalVotage);
            packs.Add(calibrationPack);

            #endregion

            #region 电流传感器设置

            var sensorSettingPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };

            //电流传感器充电电流
            var nRChargingCurrentNR = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Charge-current calibration sends whatever value the BMS state currently
                        // holds for this item.
                        var pro = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Reset writes 0 into SystemCfgs[1].Configs[0] and then sends the ordinary
                        // charge-current calibration frame. In the order built here, that is the
                        // current-sensor pack's first item, this charge-current entry. Reset is
                        // therefore a calibration with value 0; for example, a user value of 12
                        // becomes 0 before the frame is built.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        // The calibration frame is built only after the zero is written, so the
                        // frame carries 0; swapping these two lines would send the old value
                        // instead.
                        var pro = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };

            sensorSettingPack.Configs.Add(nRChargingCurrentNR);

            //电流传感器基准中心电流
            var nRZeroCurrentNR = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Sends the link's current zero-point calibration frame for this BMS.
                        var pro = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };
            // This is the second item added, index 1 of the sensor pack, which places the
            // discharge item after it at index 2.
            sensorSettingPack.Configs.Add(nRZeroCurrentNR);
            //电流传感器放电电流
            var nRDisChargingCurrentNR = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        var pro = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Index 2 of pack 1 is the discharge-current item added below, so this
                        // reset zeroes the discharge value the same way the charge reset zeroes
                        // index 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        // The discharge calibration frame is built after the zero is written, so
                        // it carries 0.
                        var pro = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };
            sensorSettingPack.Configs.Add(nRDisChargingCurrentNR);
            packs.Add(sensorSettingPack);
            #endregion
            #region BMS配置
            var bmsCfgPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            // The battery-count item only writes; it has no Read command, so its displayed value
            // is whatever the config holds.
            var bmsAFENr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The link builds the battery-count frame from the BMS instance.
                        var pro = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };
            bmsCfgPack.Configs.Add(bmsAFENr);
            packs.Add(bmsCfgPack);
            #endregion

            #region 启动电流设置

            var startupCurrentSettingPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };

            // Startup current has both Write and Read, each taking the same stop, enqueue and
            // resume path.
            var startupCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                 {
                     var bms = BootStrapper.Resolve<BMS>();
                     var cm = BootStrapper.Resolve<ConfigManager>();
                     var taskManager = BootStrapper.Resolve<TaskManager>();
                     var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                     if (!bms.IsConnect)
                         return;
                     Task.Factory.StartNew(() =>
                     {
                         if (!taskManager.StopPolling())
                             return;
                         // The write uses the link's current-limit frame, so startup current is
                         // sent through the current-limit parameter command.
                         var pro = link.SetCurrentLimitParameters(bms);
                         taskManager.Transfer_Enqueue(pro);
                         taskManager.ContinuePolling();
                     });
                 }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The read is built from bms.SelectPack and not from the whole BMS, so it
                        // targets whichever pack is currently selected.
                        var pro = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };
            // The three numbers are passed straight to SystemConfig.SetItemSource; how they limit
            // or list values is decided in that class.
            startupCurrent.SetItemSource(1, 1, 350);
            startupCurrentSettingPack.Configs.Add(startupCurrent);


            //挡位
            var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Only BMS and TaskManager are resolved here, because the frame comes from
                    // this protocol's own ControlCommand and not from a CommunicationLink.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The checkbox state picks the command: when BValue is true it sends
                        // ControlCategory.Discharge, and when it is false it sends
                        // ControlCategory.ChargeMOSClose, both aimed at bms.SelectPack.
                        var pro = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Discharge : ControlCategory.ChargeMOSClose, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                 {
                     // Read sends no frame and does not touch polling; when connected it only sets
                     // DefaultStatus to true on a background task.
                     if (!BootStrapper.Resolve<BMS>().IsConnect)
                         return;
                     Task.Factory.StartNew(() =>
                     {
                         DefaultStatus = true;
                     });
                 })
            };
            // SetItemSource is also called on this checkbox item, with the same three-argument
            // form as the text and combo items.
            limitGear.SetItemSource(5, 1, 100);
            startupCurrentSettingPack.Configs.Add(limitGear);
            packs.Add(startupCurrentSettingPack);

            #endregion
            #region 间歇充电设置

            var intermittentChargingSettingPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };

            // A combo-box item whose only action is Write, using the link's
            // capacity-release-percentage frame.
            var intermittentChargingLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        var pro = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pro);
                        taskManager.ContinuePolling();
                    });
                })
            };
            // The numbers go to SetItemSource unchanged; for a combo box this call sets up the
            // item source the control binds to.
            intermittentChargingLimit.SetItemSource(75, 1, 96);

            intermittentChargingSettingPack.Configs.Add(intermittentChargingLimit);
            packs.Add(intermittentChargingSettingPack);
            #endregion

            #region 额定容量
            // Unlike the other groups, the capacity group puts Read and Write on the pack itself.
            // The three text boxes have no commands of their own, so one frame covers all three
            // values.
            var rebatableCapacityPack = new SystemSettingPack(BmsInstance);
            rebatableCapacityPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            var remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainingCapacity.IsTextBox = true;
            rebatableCapacityPack.Configs.Add(remainingCapacity);
            var fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullyCapacity.IsTextBox = true;
            rebatableCapacityPack.Configs.Add(fullyCapacity);
            var designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            rebatableCapacityPack.Configs.Add(designCapacity);
            // HasRead and HasWrite are set together with the pack-level Read and Write commands
            // assigned below.
            rebatableCapacityPack.HasRead = true;
            rebatableCapacityPack.HasWrite = true;
            rebatableCapacityPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cm = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // One link call builds the frame for pack capacity info from the BMS, so
                    // remaining, full and design capacity go out together.
                    var pro = link.SetPACKCapacityInfo(bms);
                    taskManager.Transfer_Enqueue(pro);
                    taskManager.ContinuePolling();
                });
            });
            rebatableCapacityPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cm = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The capacity read is addressed with bms.SelectPack, like the startup-current
                    // read.
                    var pro = link.GetPACKCapacityInfo(bms.SelectPack);
                    taskManager.Transfer_Enqueue(pro);
                    taskManager.ContinuePolling();
                });
            });
            packs.Add(rebatableCapacityPack);
            #endregion
            #region 循环
            var recyclingPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };

            var recyclingCount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // The cycle count is written only when SetValue is in the range 0 to 65534.
                    // For example, 65534 passes, while 65535 or -1 makes the click do nothing.
                    // This check runs before the connection check, and it reads SystemCfgs[6],
                    // which is the cycle pack in the order built here.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (!bms.IsConnect)
                            return;
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The link builds the charge-count frame from the BMS instance once
                            // the range check has passed.
                            var pro = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pro);
                            taskManager.ContinuePolling();
                        });

                    }

                })
            };
            // The third argument here is 65535, but the check above rejects 65535 itself, so the
            // highest value that is actually sent is 65534.
            recyclingCount.SetItemSource(0, 1, 65535);
            recyclingPack.Configs.Add(recyclingCount);
            packs.Add(recyclingPack);
            #endregion
            #region 产品信息
            var productInformationSatausPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // IsText together with IsTextBox marks a text-entry item. Product info can be written
            // but has no Read command.
            var bmsProductInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true, };
            bmsProductInformation.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cm = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The BMS product information frame comes from the link, built from the BMS
                    // state.
                    var pro = link.SetBMSProductInformation(bms);
                    taskManager.Transfer_Enqueue(pro);
                    taskManager.ContinuePolling();
                });
            });

            productInformationSatausPack.Configs.Add(bmsProductInformation);

            // The PACK product information item mirrors the BMS one, with the same flags and the
            // same write-only flow.
            var packProductInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true, };
            packProductInformation.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cm = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // Only the link method differs from the BMS product-info handler above; the
                    // stop, enqueue and resume steps are the same.
                    var pro = link.SetPACKProductInformation(bms);
                    taskManager.Transfer_Enqueue(pro);
                    taskManager.ContinuePolling();
                });
            });
            productInformationSatausPack.Configs.Add(packProductInformation);
            packs.Add(productInformationSatausPack);
            #endregion
            // Returns all eight groups in the order added, which is the order the fixed SystemCfgs
            // indexes above line up with.
            return packs;
        }
    }
}
