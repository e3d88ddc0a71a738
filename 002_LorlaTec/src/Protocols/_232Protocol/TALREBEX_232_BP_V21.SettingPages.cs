/*
 * Builds the settings page for this RS-232 battery protocol as an ordered list of titled groups:
 * voltage and current calibration, battery count, start-up current and limit gear, intermittent
 * charge limit, capacity, cycle count and product information. Most entries or groups carry relay
 * commands that fetch the shared BMS, TaskManager and other services when clicked and do nothing
 * unless the BMS is connected. When connected, a background task pauses polling, builds a frame,
 * enqueues it and resumes polling. The order in which groups and entries are added matters: the
 * Reset and cycle-count handlers reach values through fixed indexes into bms.SystemCfgs, and those
 * indexes match this order.
 */
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V21 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, so the entries and commands are never shared
        /// between calls. Groups are added in this order: voltage (0), current (1), battery count
        /// (2), start-up current (3), intermittent charge (4), capacity (5), cycle (6) and product
        /// info (7).
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts empty; each group below is added only after all of its entries and commands
            // are set.
            ObservableCollection<SystemSettingPack> collections = new ObservableCollection<SystemSettingPack> { };

            //校准
            var gatherPack = new SystemSettingPack(BmsInstance);
            // Group 0 holds two voltage calibration entries: base voltage first, then total
            // voltage.
            gatherPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var BVPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            BVPack.IsTextBox = true;
            BVPack.CanCalibration = true;
            // Services are resolved inside the command body, not while the page is built. Each
            // click therefore uses the BMS, TaskManager and protocol that are current at that
            // moment.
            BVPack.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the selected protocol's name. The frame comes from
                // whatever link is registered under that name, not directly from this instance.
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // When the BMS is not connected the click does nothing and shows no message.
                if (bms.IsConnect)
                {
                    // The work runs off the calling thread, so waiting on StopPolling does not
                    // block the UI.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the handler returns before building a
                        // frame and never calls ContinuePolling.
                        if (!TaskManager.StopPolling(true)) return;
                        var send = link.CalibrationReferenceVoltage(bms);
                        // The frame is enqueued while polling is paused. Polling is resumed only
                        // after that, so the calibration frame is queued before normal polling
                        // restarts.
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            gatherPack.Configs.Add(BVPack);

            // The total-voltage entry is the second entry in group 0 and uses the same stop,
            // enqueue and resume sequence as base voltage.
            var TVPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            TVPack.IsTextBox = true;
            TVPack.CanCalibration = true;

            TVPack.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Only the link method differs from the base-voltage handler; everything
                        // around it is the same.
                        var send = link.CalibrationTotalVoltage(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            gatherPack.Configs.Add(TVPack);
            collections.Add(gatherPack);

            // Group 1 must keep its entry order (charge current at 0, zero current at 1, discharge
            // current at 2), because both Reset handlers use those positions.
            var gatherPack1 = new SystemSettingPack(BmsInstance);
            gatherPack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var chargeCurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargeCurrentSet.CanCalibration = true;
            chargeCurrentSet.IsTextBox = true;
            // Calibration sends the charging-current frame built by the link from the current BMS
            // state.
            chargeCurrentSet.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        var send = link.CalibrationChargingCurrent(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            chargeCurrentSet.CanReset = true;
            // Reset reuses the charging-current calibration frame after zeroing the entry's value
            // first.
            chargeCurrentSet.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // SystemCfgs[1].Configs[0] matches group 1, entry 0 in this method's
                        // order, which is the charge-current entry. If a group or entry is
                        // inserted before it, this line zeroes a different value.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var send = link.CalibrationChargingCurrent(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            gatherPack1.Configs.Add(chargeCurrentSet);

            // Zero-current calibration sits at index 1 of group 1. This is why the discharge entry
            // below is reached at index 2.
            var currentZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            currentZero.IsTextBox = true;
            currentZero.CanCalibration = true;
            currentZero.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // This frame comes from CurrentZeroCalibration, not from the charging or
                        // discharging calibration methods.
                        var send = link.CurrentZeroCalibration(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            gatherPack1.Configs.Add(currentZero);

            var DischargecurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            DischargecurrentSet.CanCalibration = true;
            DischargecurrentSet.IsTextBox = true;
            // Discharge calibration follows the same pattern as charge calibration and uses the
            // discharging-current frame.
            DischargecurrentSet.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        var send = link.CalibrationDisChargingCurrent(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            DischargecurrentSet.CanReset = true;
            // Discharge Reset works like charge Reset: it zeroes the value, then sends the normal
            // discharge calibration frame.
            DischargecurrentSet.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Index 2 of group 1 is the discharge-current entry, because the
                        // zero-current entry sits between it and the charge-current entry.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var send = link.CalibrationDisChargingCurrent(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            gatherPack1.Configs.Add(DischargecurrentSet);
            collections.Add(gatherPack1);



            // Group 2 has a single writable entry for the battery count. It has no read command.
            var bmsNumPack = new SystemSettingPack(BmsInstance);
            bmsNumPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var BmssNumConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            BmssNumConfig.IsTextBox = true;
            BmssNumConfig.CanWrite = true;

            BmssNumConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // The link builds the battery-count frame from the whole BMS object.
                        var send = link.SetNumberOfBattery(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            bmsNumPack.Configs.Add(BmssNumConfig);
            collections.Add(bmsNumPack);


            // Group 3 combines the start-up current entry, which goes through the link, with the
            // limit-gear check box, which uses this class's own control command.
            var startUpCurrentSettingPack = new SystemSettingPack(BmsInstance);
            startUpCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var startUpCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrentConfig.SetItemSource(1, 1, 350);
            startUpCurrentConfig.CanWrite = true;
            startUpCurrentConfig.IsTextBox = true;
            // Write sends the current-limit parameters built from the whole BMS.
            startUpCurrentConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        var send = link.SetCurrentLimitParameters(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentConfig.CanRead = true;
            startUpCurrentConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Read passes only the selected pack, not the whole BMS, to build the
                        // request.
                        var send = link.ReadCurrentLimitParameters(bms.SelectPack);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });

            startUpCurrentSettingPack.Configs.Add(startUpCurrentConfig);


            // This entry uses a different constructor: a string key, a label from GlobalMaster,
            // and no BmsInstance. The Write handler finds the entry again through GlobalMaster by
            // the same key, so the two key strings must stay identical.
            var moduleStatus = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            moduleStatus.SetItemSource(5, 1, 100);
            // The check-box state (BValue) is what Write turns into an on or off command.
            moduleStatus.IsCheckBox = true;
            moduleStatus.CanWrite = true;


            // Only BMS and TaskManager are resolved here, because the frame comes from this
            // instance's ControlCommand rather than from a registered CommunicationLink.
            moduleStatus.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Checked sends AllFET_ON and unchecked sends AllFET_OFF, both for the
                        // selected pack. The value is read at click time, so it reflects the box's
                        // current state.
                        var send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.AllFET_ON : ControlCategory.AllFET_OFF, bms.SelectPack);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
            });

            moduleStatus.CanRead = true;
            // Read sends no frame and does not touch polling. When connected, it only sets
            // DefaultStatus on this instance from a background task.
            moduleStatus.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
            });
            startUpCurrentSettingPack.Configs.Add(moduleStatus);

            collections.Add(startUpCurrentSettingPack);

            // Group 4 holds one combo-box entry for the intermittent charge limit. It can be
            // written but not read.
            var IntermittentChargePack = new SystemSettingPack(BmsInstance);
            IntermittentChargePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var IntermittentChargeConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            IntermittentChargeConfig.IsComboBox = true;
            // The combo box's item source is configured with the numbers 75, 1 and 96.
            IntermittentChargeConfig.SetItemSource(75, 1, 96);
            IntermittentChargeConfig.CanWrite = true;
            IntermittentChargeConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // The frame is built by the link's capacity-release-percentage method from
                        // the whole BMS.
                        var send = link.SetCapacityReleasePercentage(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            IntermittentChargePack.Configs.Add(IntermittentChargeConfig);
            collections.Add(IntermittentChargePack);

            // In group 5 the read and write commands belong to the group rather than to its
            // entries, so one click covers remaining, full and design capacity together.
            var powerPack = new SystemSettingPack(BmsInstance);
            powerPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries only display or edit values; none of them has its own
            // command.
            var remnant = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remnant.IsTextBox = true;
            powerPack.Configs.Add(remnant);

            var full = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            full.IsTextBox = true;
            powerPack.Configs.Add(full);

            var design = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            design.IsTextBox = true;
            powerPack.Configs.Add(design);
            // HasRead and HasWrite turn on the group-level commands assigned below.
            powerPack.HasRead = true;
            powerPack.HasWrite = true;
            powerPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Write sends all pack capacity values in one frame built from the whole
                        // BMS.
                        var send = link.SetPACKCapacityInfo(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            powerPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // Read requests the capacity information for the selected pack only.
                        var send = link.GetPACKCapacityInfo(bms.SelectPack);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            collections.Add(powerPack);

            // Group 6 holds the cycle count. Its Write handler looks the value up by index 6, so
            // this group must stay seventh in the collection.
            var cyclSettingPack = new SystemSettingPack(BmsInstance);
            cyclSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var cyclCountConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source is configured with the numbers 0, 1 and 65535. The Write handler
            // below applies its own bound check to the entered value.
            cyclCountConfig.SetItemSource(0, 1, 65535);
            cyclCountConfig.IsTextBox = true;
            cyclCountConfig.CanWrite = true;
            cyclCountConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The value must be at least 0 and strictly below 65535. For example, 65534 is
                // sent, but 65535 or -1 is dropped without any message. This check runs before the
                // connection check and before any services are resolved.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var TaskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Even after the range check passes, the frame is sent only if polling
                            // can be paused.
                            if (!TaskManager.StopPolling(true)) return;
                            var send = link.SetNumberOfCharges(bms);
                            TaskManager.Transfer_Enqueue(send);
                            TaskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            cyclSettingPack.Configs.Add(cyclCountConfig);
            collections.Add(cyclSettingPack);


            // Group 7 holds two write-only text entries, one for BMS product information and one
            // for pack product information.
            var produceInfoPack = new SystemSettingPack(BmsInstance);
            produceInfoPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var bmsProduceConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox on both product-information entries.
            bmsProduceConfig.IsText = true;
            bmsProduceConfig.IsTextBox = true;
            bmsProduceConfig.CanWrite = true;
            bmsProduceConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // The BMS product-information frame is built from the whole BMS object.
                        var send = link.SetBMSProductInformation(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            produceInfoPack.Configs.Add(bmsProduceConfig);

            var packProduceConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            packProduceConfig.IsText = true;
            packProduceConfig.IsTextBox = true;
            packProduceConfig.CanWrite = true;
            packProduceConfig.CanWrite = true;
            packProduceConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var TaskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!TaskManager.StopPolling(true)) return;
                        // The pack product information uses a separate link method from the BMS
                        // information, so each entry writes its own frame.
                        var send = link.SetPACKProductInformation(bms);
                        TaskManager.Transfer_Enqueue(send);
                        TaskManager.ContinuePolling(true);
                    });
                }
            });
            produceInfoPack.Configs.Add(packProduceConfig);
            collections.Add(produceInfoPack);


            // The collection holds eight groups in a fixed order. The handlers that index into
            // bms.SystemCfgs assume this same order.
            return collections;
        }
    }
}
