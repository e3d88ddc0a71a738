/*
 * Builds this protocol's settings page as a list of titled groups. Each group holds configuration
 * entries, and flags on each entry choose its editor and which command buttons it offers. Most
 * commands share one flow: they pause polling on a background task, queue one request pack from
 * the communication link, and resume polling. Several commands read the user's input back through
 * fixed positions in the BMS's setting groups, and those positions match the order in which groups
 * are added here. The hidden module groups build their own length-prefixed packets. One group's
 * Write stores module details in a local SQLite table instead of sending anything.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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
    public partial class OT019_YL_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a new collection on every call and adds thirteen groups in a fixed order:
        /// voltage, current, battery count, start-up current, intermittent charge, capacity,
        /// cycles, product info, and then five hidden module groups. Commands below index
        /// SystemCfgs[1], [6] and [8] through [12], and those indexes match this order. Inserting,
        /// removing or reordering a group here therefore changes which entry those commands read.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()

        {
            var collection = new ObservableCollection<SystemSettingPack>();

            // Groups and entries are tied to BmsInstance when they are built. The command bodies
            // instead act on the BMS resolved from BootStrapper when the command runs.
            var voltageCfg = new SystemSettingPack(BmsInstance);
            voltageCfg.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The entry gets a resource title, an initial value of 0 and the BMS. IsTextBox
            // selects a text editor, and CanCalibration exposes the Calibration command set just
            // below.
            var unitVoltageSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            unitVoltageSetting.IsTextBox = true;
            unitVoltageSetting.CanCalibration = true;
            // BMS, ConfigManager, TaskManager and the link are resolved when the command runs, not
            // when the page is built. The link therefore follows whatever SelectedProtocolName
            // holds at click time. If the BMS is not connected, the command does nothing and shows
            // no message.
            unitVoltageSetting.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task, so the thread that invoked the
                    // command is not held while polling is stopped and the pack is queued.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling returns false, the task leaves without queuing anything
                        // and without calling ContinuePolling. Otherwise the order is stop, queue
                        // one pack, resume, so the pack only enters the queue while polling is
                        // stopped.
                        if (!taskManager.StopPolling(true))
                            return;

                        // The pack is built from the whole BMS object; the entry's value is not
                        // passed as a separate argument.
                        var calibrationPack = communicationLink.CalibrationReferenceVoltage(bms);
                        // Only queuing happens here; the command does not wait for or inspect a
                        // reply before polling resumes.
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageCfg.Configs.Add(unitVoltageSetting);

            // Total-voltage entry, the second entry in the voltage group. Its Calibration follows
            // the same flow as the base-voltage entry but builds the pack with
            // CalibrationTotalVoltage.
            var totalVoltageSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalVoltageSetting.IsTextBox = true;
            totalVoltageSetting.CanCalibration = true;
            totalVoltageSetting.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var calibrationPack = communicationLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageCfg.Configs.Add(totalVoltageSetting);

            // The voltage group is added first, so it sits at index 0 of the collection.
            collection.Add(voltageCfg);

            // This group becomes index 1. Its entries are added as charge (0), zero (1) and
            // discharge (2), and the two Reset commands below rely on exactly those positions.
            var electricCfg = new SystemSettingPack(BmsInstance);
            electricCfg.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Charge-current entry. It has both Calibration, which sends
            // CalibrationChargingCurrent, and Reset.
            var chargeCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargeCurrentSetting.CanCalibration = true;
            chargeCurrentSetting.IsTextBox = true;
            chargeCurrentSetting.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var calibrationPack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chargeCurrentSetting.CanReset = true;
            // Reset is a charge-current calibration with the value forced to zero. It writes 0
            // into the entry's SetValue and then builds the same CalibrationChargingCurrent pack
            // that Calibration sends.
            chargeCurrentSetting.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // SystemCfgs[1].Configs[0] is the charge-current entry given the order
                        // above. The zero is written only after polling has stopped and just
                        // before the pack is built, so the pack is created while the field reads
                        // 0. The field keeps 0 afterward.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var calibrationPack = communicationLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            electricCfg.Configs.Add(chargeCurrentSetting);
            // Zero-current entry at Configs[1]. It has only Calibration, which sends
            // CurrentZeroCalibration, and no Reset.
            var zeroCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCurrentSetting.IsTextBox = true;
            zeroCurrentSetting.CanCalibration = true;
            zeroCurrentSetting.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var calibrationPack = communicationLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            electricCfg.Configs.Add(zeroCurrentSetting);
            // Discharge-current entry at Configs[2]. It is built like the charge-current entry,
            // with Calibration and Reset both using CalibrationDisChargingCurrent.
            var disChargeCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disChargeCurrentSetting.CanCalibration = true;
            disChargeCurrentSetting.IsTextBox = true;
            disChargeCurrentSetting.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var calibrationPack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            disChargeCurrentSetting.CanReset = true;
            // Reset for discharge mirrors the charge-current reset: it zeroes the entry's value,
            // then sends the discharge calibration pack.
            disChargeCurrentSetting.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Configs[2] of group 1 is the discharge entry. Changing the order of the
                        // entries in this group would make this line clear a different field.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var calibrationPack = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            electricCfg.Configs.Add(disChargeCurrentSetting);
            // The current group is now at index 1, matching the SystemCfgs[1] used by both Reset
            // commands.
            collection.Add(electricCfg);

            // Group at index 2 holds a single text-box entry. Its Write sends SetNumberOfBattery
            // built from the BMS, and it has no Read command.
            var cfg0 = new SystemSettingPack(BmsInstance);
            cfg0.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var bmsNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            bmsNum.IsTextBox = true;
            bmsNum.CanWrite = true;
            bmsNum.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var calibrationPack = communicationLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(calibrationPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg0.Configs.Add(bmsNum);

            collection.Add(cfg0);

            // Group at index 3 holds a start-up current entry and a checkbox entry; each has its
            // own Read and Write.
            var cfg1 = new SystemSettingPack(BmsInstance);
            cfg1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // The title is the start-up current resource. Write sends SetCurrentLimitParameters
            // built from the whole BMS, and Read sends ReadCurrentLimitParameters for the selected
            // pack only.
            var startUpVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The entry is given an item source of 1, 1, 350 but is still shown as a text box.
            startUpVoltage.SetItemSource(1, 1, 350);
            startUpVoltage.CanWrite = true;
            startUpVoltage.IsTextBox = true;
            startUpVoltage.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var pack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpVoltage.CanRead = true;
            startUpVoltage.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Read requests take bms.SelectPack, while writes take the whole BMS. Like
                        // every other command here, the request is queued and polling resumes at
                        // once.
                        var pack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg1.Configs.Add(startUpVoltage);
            // Unlike the other entries, this one is built with a string key and a title from
            // GlobalMaster, without the BMS. Write looks the entry up again by the same key, so
            // the two key strings must stay identical.
            var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new[] { "SysConfig_LimitGear" }), 0);
            limitGear.SetItemSource(5, 1, 100);
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // Write resolves no ConfigManager or CommunicationLink. It builds the pack with this
            // class's own ControlCommand.
            limitGear.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The checkbox state chooses the category. BValue true sends
                        // ControlCategory.AMOE and false sends AMOD, addressed to the selected
                        // pack.
                        var pack = ControlCommand(
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.AMOE : ControlCategory.AMOD,
                            bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitGear.CanRead = true;
            // Read does not stop polling or queue a pack. When connected, it only sets
            // DefaultStatus to true from a background task.
            limitGear.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            cfg1.Configs.Add(limitGear);
            collection.Add(cfg1);

            // Group at index 4 holds a single combo-box entry.
            var cfg2 = new SystemSettingPack(BmsInstance);
            cfg2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var intermittentCharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermittentCharge.IsComboBox = true;
            // As a combo box, its choices come from SetItemSource(75, 1, 96). Write sends
            // SetCapacityReleasePercentage built from the BMS, and there is no Read.
            intermittentCharge.SetItemSource(75, 1, 96);
            intermittentCharge.CanWrite = true;
            intermittentCharge.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var pack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg2.Configs.Add(intermittentCharge);
            collection.Add(cfg2);

            // Group at index 5 holds the remaining, full and design capacity entries.
            var cfg3 = new SystemSettingPack(BmsInstance);
            cfg3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var residuCapac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            residuCapac.IsTextBox = true;
            cfg3.Configs.Add(residuCapac);
            var fullyCapac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullyCapac.IsTextBox = true;
            cfg3.Configs.Add(fullyCapac);
            var DesignCapac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            DesignCapac.IsTextBox = true;
            cfg3.Configs.Add(DesignCapac);
            // The three capacity entries have no commands of their own. HasRead and HasWrite give
            // the group one Read and one Write that cover all three at once.
            cfg3.HasRead = true;
            cfg3.HasWrite = true;
            cfg3.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // A single pack built by SetPACKCapacityInfo carries the group's capacity
                        // values.
                        var pack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg3.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Read asks for the capacity information of the selected pack only.
                        var pack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            collection.Add(cfg3);

            // Group at index 6 holds the cycle-count entry that the Write check below reads as
            // SystemCfgs[6].Configs[0].
            var cfg4 = new SystemSettingPack(BmsInstance);
            cfg4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var CyclesNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source spans 0, 1, 65535.
            CyclesNum.SetItemSource(0, 1, 65535);
            CyclesNum.IsTextBox = true;
            CyclesNum.CanWrite = true;
            CyclesNum.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 up to 65534 pass this check. For example, 70000 or -1 leave
                // the command doing nothing, with no notice shown. The range is checked before any
                // service is resolved and before the connection test.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;

                            // Passes the check, then sends SetNumberOfCharges built from the BMS
                            // using the usual stop, queue and resume order.
                            var pack = communicationLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            cfg4.Configs.Add(CyclesNum);
            collection.Add(cfg4);

            // Group at index 7 holds two product-info text entries. Each has its own Write, and
            // neither has a Read.
            var cfg5 = new SystemSettingPack(BmsInstance);
            cfg5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var bmsProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText together with IsTextBox marks a text entry, as on every string-valued entry
            // below.
            bmsProductInfo.IsText = true;
            bmsProductInfo.IsTextBox = true;
            bmsProductInfo.CanWrite = true;
            bmsProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Sends SetBMSProductInformation built from the BMS.
                        var pack = communicationLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg5.Configs.Add(bmsProductInfo);
            var paceProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            paceProductInfo.IsText = true;
            paceProductInfo.IsTextBox = true;
            paceProductInfo.CanWrite = true;
            paceProductInfo.CanWrite = true;
            paceProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The second entry sends SetPACKProductInformation instead.
                        var pack = communicationLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cfg5.Configs.Add(paceProductInfo);

            collection.Add(cfg5);

            var resident = BootStrapper.Resolve<ConfigManager>();

            // Group at index 8, hidden through IsHide. Entries are added as status (0), MAC (1),
            // firmware (2), license (3), rssi (4), ssid (5) and password (6). The Write command
            // reads Configs[1] through Configs[6] by exactly these positions.
            var mod_info = new SystemSettingPack(BmsInstance);
            mod_info.IsHide = true;
            mod_info.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var modelStaus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            modelStaus.IsText = true;
            modelStaus.IsTextBox = true;
            mod_info.Configs.Add(modelStaus);
            var Mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            Mac.IsText = true;
            Mac.IsTextBox = true;
            mod_info.Configs.Add(Mac);
            var versionNumber = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            versionNumber.IsText = true;
            versionNumber.IsTextBox = true;
            mod_info.Configs.Add(versionNumber);
            // From here on, several entries use literal titles instead of resource keys.
            var License1 = new SystemConfig("license", 0, BmsInstance);
            License1.IsText = true;
            License1.IsTextBox = true;
            mod_info.Configs.Add(License1);
            var RSSI = new SystemConfig("rssi", 0, BmsInstance);
            RSSI.IsText = true;
            RSSI.IsTextBox = true;
            mod_info.Configs.Add(RSSI);
            var SSID = new SystemConfig("ssid", 0, BmsInstance);
            SSID.IsText = true;
            SSID.IsTextBox = true;
            mod_info.Configs.Add(SSID);
            var PassWord = new SystemConfig("password", 0, BmsInstance);
            PassWord.IsText = true;
            PassWord.IsTextBox = true;
            mod_info.Configs.Add(PassWord);
            mod_info.HasRead = true;
            mod_info.HasWrite = true;
            // Read queues one GetSpecialPara request for the selected pack.
            mod_info.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        var pack = communicationLink.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write never contacts the device. It runs on the invoking thread with no connection
            // check, makes sure a local SQLite table exists, and inserts one row built from the
            // values currently typed into this group.
            mod_info.Write = new RelayCommand(() =>
            {
                StringBuilder db_script = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets this run on every click. After the first call
                // the table is left as is, and the seven columns besides Id are all NOT NULL.
                db_script.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                db_script.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                db_script.AppendLine("`date_time` DATE NOT NULL,");
                db_script.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                db_script.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                db_script.AppendLine("`License` VARCHAR(80) NOT NULL,");
                db_script.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                db_script.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                db_script.AppendLine("`Password` VARCHAR(80) NOT NULL");
                db_script.AppendLine(");");
                // The result of the create statement is ignored; only the insert's affected-row
                // count decides which notice appears.
                SQLiteHelper.ExecuteNonQuery(db_script.ToString());
                StringBuilder sql_script = new StringBuilder();
                // The column list must stay in the same order as the value lines below, which map
                // Configs[1] to MacAddress through Configs[6] to Password. Configs[0], the status
                // entry, is not stored.
                sql_script.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time written as yyyy-MM-dd HH:mm:ss with a 24-hour clock,
                // inside single quotes.
                sql_script.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Each value goes inside single quotes after EscapeSqlText doubles any quote in
                // it. A null value concatenates as an empty string, so that column receives ''
                // instead of NULL.
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                // The last value has no trailing comma, because the closing parenthesis follows on
                // the next line.
                sql_script.AppendLine($"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql_script.AppendLine(");");
                // An affected-row count above zero shows the success notice; zero shows the Fault
                // notice, both under the WriteParameter title.
                if (SQLiteHelper.ExecuteNonQuery(sql_script.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            collection.Add(mod_info);

            // Group at index 9, hidden, with a single text entry.
            var mod_sn = new SystemSettingPack(BmsInstance);
            mod_sn.IsHide = true;
            mod_sn.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var SN12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            SN12.IsText = true;
            SN12.IsTextBox = true;
            mod_sn.Configs.Add(SN12);
            mod_sn.HasRead = true;
            mod_sn.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Read queues a GetCloudKey request for the selected pack.
                        var pack = communicationLink.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            mod_sn.HasWrite = true;
            mod_sn.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Length is checked before polling is stopped. Thirteen characters pass,
                        // while fourteen or more show an error and send nothing. The notice goes
                        // through DispatcherHelper because this code runs on a thread-pool task,
                        // not the UI thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;

                        // Sends SetCloudKey built from the BMS once the length check and the stop
                        // both pass.
                        var pack = communicationLink.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            collection.Add(mod_sn);

            // Group at index 10, hidden. Its command is exposed as Read but sends the typed name
            // to the device; the rssi entry is not read by the command.
            var BlueToothName = new SystemSettingPack(BmsInstance);
            BlueToothName.IsHide = true;
            BlueToothName.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var BlueToothNameContent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            BlueToothNameContent.IsText = true;
            BlueToothNameContent.IsTextBox = true;
            BlueToothName.Configs.Add(BlueToothNameContent);
            var BlueToothNameContentRSSI = new SystemConfig("rssi", 0, BmsInstance);
            BlueToothNameContentRSSI.IsText = true;
            BlueToothNameContentRSSI.IsTextBox = true;
            BlueToothName.Configs.Add(BlueToothNameContentRSSI);
            BlueToothName.HasRead = true;
            BlueToothName.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name stops here, before polling is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Returning here leaves polling untouched, because ContinuePolling is only
                        // reached after a successful stop.
                        if (!taskManager.StopPolling(true)) return;
                        SendPack pack = new SendPack();
                        // The id 0x67 is used both inside the framed command and as pack.Cmd.
                        byte id = 0x67;
                        string SSID = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a one-byte length followed by the name's ASCII bytes. For
                        // "AB" it is [2, 0x41, 0x42]. Encoding.ASCII turns non-ASCII characters
                        // into '?'.
                        byte[] setvalue = new byte[SSID.Length + 1];
                        setvalue[0] = (byte)SSID.Length;
                        byte[] ssidascii = Encoding.ASCII.GetBytes(SSID);
                        Array.Copy(ssidascii, 0, setvalue, 1, ssidascii.Length);
                        // GenB35CMD wraps the payload with code 0x0F04. GenCommand then frames
                        // that result with the BMS address and the id.
                        byte[] cmd = GenB35CMD(setvalue, 0x0F04);
                        byte[] cmd1 = GenCommand(cmd, bms.Adr, id);
                        pack.Command = cmd1;
                        pack.Cmd = id;
                        taskManager.Transfer_Enqueue(pack);
                        // Polling stays stopped for 3000 ms after the pack is queued, and this
                        // background thread is blocked for that time before ContinuePolling runs.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            collection.Add(BlueToothName);

            // Group at index 11, hidden, built like the Bluetooth name group.
            var SSIDConfigPack = new SystemSettingPack(BmsInstance);
            SSIDConfigPack.IsHide = true;
            SSIDConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var SSIDContent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            SSIDContent.IsText = true;
            SSIDContent.IsTextBox = true;
            SSIDConfigPack.Configs.Add(SSIDContent);
            var SSIDContentRSSI = new SystemConfig("rssi", 0, BmsInstance);
            SSIDContentRSSI.IsText = true;
            SSIDContentRSSI.IsTextBox = true;
            SSIDConfigPack.Configs.Add(SSIDContentRSSI);
            SSIDConfigPack.HasRead = true;
            SSIDConfigPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID aborts before any link activity.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack pack = new SendPack();
                        byte id = 0x67;
                        // Same payload layout as the Bluetooth name, taken from SystemCfgs[11] and
                        // wrapped with code 0x0F05.
                        string SSID = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] setvalue = new byte[SSID.Length + 1];
                        setvalue[0] = (byte)SSID.Length;
                        byte[] ssidascii = Encoding.ASCII.GetBytes(SSID);
                        Array.Copy(ssidascii, 0, setvalue, 1, ssidascii.Length);
                        byte[] cmd = GenB35CMD(setvalue, 0x0F05);
                        byte[] cmd1 = GenCommand(cmd, bms.Adr, id);
                        pack.Command = cmd1;
                        pack.Cmd = id;
                        taskManager.Transfer_Enqueue(pack);
                        // The same 3000 ms hold keeps polling paused after queuing.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            collection.Add(SSIDConfigPack);
            // Group at index 12, hidden, with ssid at Configs[0] and password at Configs[1].
            var ConnectNetwork = new SystemSettingPack(BmsInstance);
            ConnectNetwork.IsHide = true;
            ConnectNetwork.Title = "Connect Network";
            var SSIDContent2 = new SystemConfig("ssid", 0, BmsInstance);
            SSIDContent2.IsText = true;
            SSIDContent2.IsTextBox = true;
            ConnectNetwork.Configs.Add(SSIDContent2);
            var SSIDPass = new SystemConfig("password", 0, BmsInstance);
            SSIDPass.IsText = true;
            SSIDPass.IsTextBox = true;
            ConnectNetwork.Configs.Add(SSIDPass);
            // HasConnect exposes a Connect command instead of Read or Write.
            ConnectNetwork.HasConnect = true;
            ConnectNetwork.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The ssid is checked before the password, so when both are empty only the
                        // ssid notice appears. Neither check stops polling.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack pack = new SendPack();
                        byte id = 0x67;
                        string SSID = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string Pass = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length-prefixed fields sit back to back: ssid length, ssid bytes,
                        // password length, password bytes. For ssid "AB" and password "xyz", the
                        // array has 2 + 3 + 2 = 7 bytes: [2, 'A', 'B', 3, 'x', 'y', 'z']. The
                        // password length sits at index 3 and its bytes start at index 4.
                        byte[] value = new byte[SSID.Length + Pass.Length + 2];
                        value[0] = (byte)SSID.Length;
                        byte[] ssidascii = Encoding.ASCII.GetBytes(SSID);
                        Array.Copy(ssidascii, 0, value, 1, ssidascii.Length);
                        value[SSID.Length + 1] = (byte)Pass.Length;
                        byte[] passascii = Encoding.ASCII.GetBytes(Pass);
                        Array.Copy(passascii, 0, value, SSID.Length + 2, passascii.Length);
                        // The combined payload is wrapped with code 0x0F03 and then framed with
                        // the address and id 0x67, as in the two groups above.
                        byte[] cmd = GenB35CMD(value, 0x0F03);
                        byte[] cmd1 = GenCommand(cmd, bms.Adr, id);
                        pack.Command = cmd1;
                        pack.Cmd = id;
                        taskManager.Transfer_Enqueue(pack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            collection.Add(ConnectNetwork);
            // The caller gets the groups in the order they were added, which is the order the
            // indexes above depend on.
            return collection;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal; for
        /// example, a'b becomes a''b. Null comes back as null, and an empty string stays empty.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
