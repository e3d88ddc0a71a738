/*
 * Builds the system-settings page model for this RS-232 protocol as an ordered list of setting
 * groups, each holding entries with UI flags and commands bound to buttons. Most commands follow
 * one pattern. At execution time they resolve the shared BMS, ConfigManager, TaskManager and the
 * communication link named by the selected protocol, and do nothing when the BMS is not connected.
 * Otherwise, on a pool task, they pause polling, enqueue one SendPack and resume polling. Several
 * commands reach values through fixed positions in bms.SystemCfgs that match the order in which
 * groups and entries are added here. The B35 module groups assemble their frames locally with
 * GenB35CMD and GenCommand, and one of them writes to a local SQLite table instead of the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V2941310 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call. Groups are appended in a fixed order: voltage
        /// (0), current (1), series count (2), start-up current (3), intermittent charge (4),
        /// capacity (5), cycle count (6), product info (7), then the B35 groups info (8), serial
        /// number (9), Bluetooth name (10), SSID (11) and network connect (12). The hard-coded
        /// SystemCfgs indices further down are these positions, so inserting or reordering a group
        /// shifts what they reach.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();
            #region 系统配置-电压
            // Group 0 holds two text-box entries, each with its own calibration command and no
            // read or write.
            SystemSettingPack voltageCollection = new SystemSettingPack(BmsInstance);
            voltageCollection.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig setBaseModuleVolage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            setBaseModuleVolage.IsTextBox = true;
            setBaseModuleVolage.CanCalibration = true;
            // The calibration command is built once here but does all of its work when invoked.
            // Every dependency is resolved inside the lambda, so the frame always goes through the
            // link for the protocol selected at click time, not when the page was built.
            setBaseModuleVolage.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the selected protocol's name, so an unregistered name
                // fails here, at click time.
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                // A disconnected BMS makes the command a silent no-op; no notice is shown.
                if (bms.IsConnect)
                {
                    // The exchange runs on a pool thread so the caller is not blocked while
                    // StopPolling waits. Everything after this point runs off the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before anything is queued
                        // and ContinuePolling is not called.
                        if (!taskManager.StopPolling(true))
                            return;

                        // The link receives the whole BMS object, so the link, not this page,
                        // picks which stored setting values go into the calibration frame.
                        LorlaTec.Interface.SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                        // The frame is only queued. ContinuePolling follows straight after without
                        // waiting for a reply, so any reply is handled wherever the TaskManager
                        // routes it.
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageCollection.Configs.Add(setBaseModuleVolage);

            // The second voltage entry uses the same pause, enqueue, resume sequence, with the
            // total-voltage calibration frame.
            SystemConfig setTotalPackVolage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            setTotalPackVolage.IsTextBox = true;
            setTotalPackVolage.CanCalibration = true;
            setTotalPackVolage.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageCollection.Configs.Add(setTotalPackVolage);

            result.Add(voltageCollection);
            #endregion
            #region 系统配置-电流
            // Group 1, index 1 in the result. Its entry order is charge (0), zero (1), discharge
            // (2). The two Reset commands below address entries by exactly these positions.
            SystemSettingPack currentCollection = new SystemSettingPack(BmsInstance);
            currentCollection.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig chargeCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargeCalibration.CanCalibration = true;
            chargeCalibration.IsTextBox = true;
            // The charge calibration command sends the charging-current calibration frame built
            // from the BMS state.
            chargeCalibration.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Only the charge and discharge entries offer a reset; zero calibration has none.
            chargeCalibration.CanReset = true;
            // The reset sends the charging calibration again with the entered value forced to
            // zero, after polling has been paused.
            chargeCalibration.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] is the charge entry added above. It is zeroed
                        // before the frame is built so the link encodes 0, and it stays 0 in the
                        // page afterwards. If StopPolling failed, the value is left untouched.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;//前端置0
                        // The frame builder is the same one the calibration command uses, so a
                        // reset differs from a calibration only in the value it carries.
                        LorlaTec.Interface.SendPack sendPack = link.CalibrationChargingCurrent(bms);//重置
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentCollection.Configs.Add(chargeCalibration);

            // Zero-current calibration sits at position 1 of group 1 and has only a calibration
            // command.
            SystemConfig zeroCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCalibration.IsTextBox = true;
            zeroCalibration.CanCalibration = true;
            zeroCalibration.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentCollection.Configs.Add(zeroCalibration);

            // Discharge calibration sits at position 2 of group 1; its reset below depends on that
            // position.
            SystemConfig dischargeCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            dischargeCalibration.CanCalibration = true;
            dischargeCalibration.IsTextBox = true;
            dischargeCalibration.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            dischargeCalibration.CanReset = true;
            // This reset mirrors the charge reset, using the discharge calibration frame.
            dischargeCalibration.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Index [1][2] is the discharge entry. The value is zeroed before
                        // CalibrationDisChargingCurrent reads the BMS, so the reset frame carries
                        // 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;//前端置0
                        LorlaTec.Interface.SendPack sendPack = link.CalibrationDisChargingCurrent(bms);//重置
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentCollection.Configs.Add(dischargeCalibration);

            result.Add(currentCollection);
            #endregion
            #region 系统配置-BMS从机串数设置 操作模式:单向写
            // Group 2 is write-only: one text entry and a write command, with no read back.
            SystemSettingPack BMS_NUM_Setting = new SystemSettingPack(BmsInstance);
            BMS_NUM_Setting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig slaveCountSeries = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            slaveCountSeries.IsTextBox = true;
            slaveCountSeries.CanWrite = true;
            slaveCountSeries.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The series-count frame is built by the link from the BMS state, then
                        // queued in the same pause, enqueue, resume sequence.
                        LorlaTec.Interface.SendPack sendPack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            BMS_NUM_Setting.Configs.Add(slaveCountSeries);
            result.Add(BMS_NUM_Setting);
            #endregion
            #region 系统配置-启动放电电流设置
            // Group 3 holds two entries: the start-up current value with read and write, and a
            // check box for the limit gear.
            SystemSettingPack startUpCurrentSetting = new SystemSettingPack(BmsInstance);
            startUpCurrentSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            startUpCurrent.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The write passes the whole BMS to SetCurrentLimitParameters, while the
                        // read below passes only the selected pack.
                        LorlaTec.Interface.SendPack sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrent.CanRead = true;
            // The read only queues the request frame. Filling the entry from the reply is not done
            // in this command.
            startUpCurrent.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentSetting.Configs.Add(startUpCurrent);
            // This entry uses a different constructor: a string key, a label looked up through
            // GlobalMaster, and no BmsInstance. The same key string is used in its Write command
            // to fetch the entry through GlobalMaster.GetSystemConfig, so the two literals must
            // stay identical.
            SystemConfig limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGear.SetItemSource(5, 1, 100);
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // This write resolves no link and uses this protocol's own ControlCommand, so it does
            // not depend on the selected protocol name.
            limitGear.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The check-box state is read on the pool thread after polling has
                        // stopped: true sends EnableCurrentLimit, false sends DisableCurrentLimit,
                        // both for the selected pack.
                        LorlaTec.Interface.SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.EnableCurrentLimit : ControlCategory.DisableCurrentLimit, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitGear.CanRead = true;
            // This read neither pauses polling nor queues a frame. When connected, it only sets
            // DefaultStatus to true from a pool thread.
            limitGear.Read = new RelayCommand(() =>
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
            startUpCurrentSetting.Configs.Add(limitGear);
            result.Add(startUpCurrentSetting);
            #endregion
            #region 系统配置-间歇充电设置
            // Group 4 holds one combo-box entry with a write command and no read.
            SystemSettingPack intermittentChargeSetting = new SystemSettingPack(BmsInstance);
            intermittentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            SystemConfig intermittentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermittentChargeLimit.IsComboBox = true;
            // The arguments 75, 1 and 96 feed the combo box's item source; this command sends
            // whatever the user picked.
            intermittentChargeLimit.SetItemSource(75, 1, 96);
            intermittentChargeLimit.CanWrite = true;
            intermittentChargeLimit.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The link reads the chosen value from the BMS state when building the
                        // capacity-release frame.
                        LorlaTec.Interface.SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermittentChargeSetting.Configs.Add(intermittentChargeLimit);
            result.Add(intermittentChargeSetting);
            #endregion
            #region 系统配置-电量信息
            // Group 5 holds three text entries with no commands of their own. The read and write
            // are set on the group, so one button covers all three values together.
            SystemSettingPack capacityInfo = new SystemSettingPack(BmsInstance);
            capacityInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainingCapacity.IsTextBox = true;
            capacityInfo.Configs.Add(remainingCapacity);
            SystemConfig fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacity.IsTextBox = true;
            capacityInfo.Configs.Add(fullCapacity);
            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            capacityInfo.Configs.Add(designCapacity);

            // HasRead and HasWrite are set on the group here, whereas the other groups use CanRead
            // and CanWrite on individual entries.
            capacityInfo.HasRead = true;
            capacityInfo.HasWrite = true;
            capacityInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // A single write frame is built from the BMS for all three capacity
                        // entries.
                        LorlaTec.Interface.SendPack sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            capacityInfo.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The read is addressed through the selected pack only, like the other
                        // read commands in this method.
                        LorlaTec.Interface.SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(capacityInfo);
            #endregion
            #region 系统配置-循环次数
            // Group 6 holds the cycle count. Its Write command reads the value back through
            // SystemCfgs[6].Configs[0], which is this entry.
            SystemSettingPack cycleSetting = new SystemSettingPack(BmsInstance);
            cycleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig cyclecount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The arguments 0, 1 and 65535 set the entry's item source; the write command applies
            // its own range check below.
            cyclecount.SetItemSource(0, 1, 65535);
            cyclecount.IsTextBox = true;
            cyclecount.CanWrite = true;
            cyclecount.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The check runs on the calling thread before the connection check and accepts
                // only 0 through 65534. For example, 65534 passes, while 65535 or -1 skips the
                // whole command with no notice. The connection check and the pause, enqueue,
                // resume sequence come after it.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            LorlaTec.Interface.SendPack sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            cycleSetting.Configs.Add(cyclecount);
            result.Add(cycleSetting);
            #endregion     
            #region 系统配置-产品信息
            // Group 7 holds two free-text entries, each with its own write command and no read.
            SystemSettingPack Product = new SystemSettingPack(BmsInstance);
            Product.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig BMSProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText together with IsTextBox marks an entry whose content is taken from
            // SetStrValue rather than the numeric SetValue, which is how the B35 commands below
            // read their text entries.
            BMSProductInfo.IsText = true;
            BMSProductInfo.IsTextBox = true;
            BMSProductInfo.CanWrite = true;
            BMSProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The BMS product-information frame is built by the link from the whole
                        // BMS state.
                        LorlaTec.Interface.SendPack sendPack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            Product.Configs.Add(BMSProductInfo);
            SystemConfig PACEProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACEProductInfo.IsText = true;
            PACEProductInfo.IsTextBox = true;
            PACEProductInfo.CanWrite = true;
            PACEProductInfo.CanWrite = true;
            PACEProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The pack product-information write follows the same sequence with
                        // SetPACKProductInformation.
                        LorlaTec.Interface.SendPack sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            Product.Configs.Add(PACEProductInfo);
            result.Add(Product);
            #endregion
            #region 系统配置-B35模组基本信息
            BootStrapper.Resolve<ConfigManager>();
            // Group 8 is hidden, but it still takes index 8, which the SQLite write relies on. Its
            // seven entries are, in order, current status (0), MAC (1), firmware (2), license (3),
            // rssi (4), ssid (5) and password (6).
            SystemSettingPack B35Info = new SystemSettingPack(BmsInstance);
            B35Info.IsHide = true;
            B35Info.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            SystemConfig current_status = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            current_status.IsText = true;
            current_status.IsTextBox = true;
            B35Info.Configs.Add(current_status);

            SystemConfig MAC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            MAC.IsText = true;
            MAC.IsTextBox = true;
            B35Info.Configs.Add(MAC);

            SystemConfig Firmware_Version = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            Firmware_Version.IsText = true;
            Firmware_Version.IsTextBox = true;
            B35Info.Configs.Add(Firmware_Version);

            // The last four labels are literal strings rather than resource keys, so they are not
            // localized.
            SystemConfig License = new SystemConfig("license", 0, BmsInstance);
            License.IsText = true;
            License.IsTextBox = true;
            B35Info.Configs.Add(License);

            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            B35Info.Configs.Add(rssi);

            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            B35Info.Configs.Add(ssid);

            SystemConfig password = new SystemConfig("password", 0, BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            B35Info.Configs.Add(password);

            B35Info.HasRead = true;
            B35Info.HasWrite = true;
            // The read queues GetSpecialPara for the selected pack in the usual pause, enqueue,
            // resume sequence.
            B35Info.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        LorlaTec.Interface.SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // This write sends nothing to the device and does not check IsConnect. It runs
            // synchronously inside the command and stores the entered module values as one row in
            // a local SQLite table.
            B35Info.Write = new RelayCommand(() =>
            {
                var createTableSql = new StringBuilder();
                // IF NOT EXISTS makes the create statement repeatable, so every write can run it
                // first. Every data column is NOT NULL, and EscapeSqlText supplies an empty string
                // for null values.
                createTableSql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createTableSql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createTableSql.AppendLine("`date_time` DATE NOT NULL,");
                createTableSql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                createTableSql.AppendLine(");");
                // The row count returned by the create statement is ignored; only the insert
                // result decides which notice is shown.
                SQLiteHelper.ExecuteNonQuery(createTableSql.ToString());
                var insertSql = new StringBuilder();
                insertSql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as yyyy-MM-dd HH:mm:ss, for example
                // 2-digit month and 24-hour clock, stored as text in the date_time column.
                insertSql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Configs[1] through Configs[6] map in order to MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password. The current-status entry at index 0 is not
                // stored. Each value is escaped because it is spliced into the statement between
                // single quotes.
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                insertSql.AppendLine(");");

                // A row count above zero counts as success. A return of 0 shows the Fault notice;
                // this branch does not catch exceptions from the helper.
                if (SQLiteHelper.ExecuteNonQuery(insertSql.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            result.Add(B35Info);
            #endregion
            #region 系统配置-B35模组序列号
            // Group 9 is hidden and holds one text entry at Configs[0]. The write command reads
            // that entry through SystemCfgs[9].
            SystemSettingPack B35SN = new SystemSettingPack(BmsInstance);
            B35SN.IsHide = true;
            B35SN.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig cloudkey = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            cloudkey.IsText = true;
            cloudkey.IsTextBox = true;
            B35SN.Configs.Add(cloudkey);
            B35SN.HasRead = true;
            B35SN.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // The read queues GetCloudKey for the selected pack.
                        LorlaTec.Interface.SendPack sendPack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            B35SN.HasWrite = true;
            // The write validates the length on the pool thread before touching polling, so a
            // rejected value never pauses polling.
            B35SN.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Values of 14 or more characters are rejected and exactly 13 are
                        // accepted. SetStrValue must be non-null here because Length is read
                        // directly.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The task runs on a pool thread, so the notice is marshalled to the
                            // UI thread through the dispatcher helper.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;

                        // The link builds the frame from the BMS state, which includes the
                        // validated text.
                        LorlaTec.Interface.SendPack sendPack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);

                    });
                }
            });
            result.Add(B35SN);
            #endregion
            #region 系统配置-B35模组WIFI-蓝牙名称配置
            // Group 10 is hidden and holds the name at Configs[0] and an rssi entry at Configs[1].
            // Only the name is sent by the read command.
            SystemSettingPack B35BTN = new SystemSettingPack(BmsInstance);
            B35BTN.IsHide = true;
            B35BTN.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig bluetoothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            bluetoothName.IsText = true;
            bluetoothName.IsTextBox = true;
            B35BTN.Configs.Add(bluetoothName);
            SystemConfig bluetoothRssi = new SystemConfig("rssi", 0, BmsInstance);
            bluetoothRssi.IsText = true;
            bluetoothRssi.IsTextBox = true;
            B35BTN.Configs.Add(bluetoothRssi);
            B35BTN.HasRead = true;
            // Although registered as a read, this command sends the entered name to the module, in
            // a frame assembled here rather than by the link.
            B35BTN.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name shows a notice and returns before polling is
                        // paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        // The same command byte goes into the frame and into sendPack.Cmd, so the
                        // two must change together.
                        byte cmd = 0x67;
                        string fieldValue = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload layout is a length byte followed by the ASCII bytes. For
                        // example, "Lab1" gives 5 bytes: 4, 'L', 'a', 'b', '1'.
                        byte[] payload = new byte[fieldValue.Length + 1];
                        // The length is cast to a byte, so names longer than 255 characters wrap;
                        // for example, 300 is stored as 44.
                        payload[0] = (byte)fieldValue.Length;
                        // ASCII encoding yields one byte per UTF-16 character, with non-ASCII
                        // characters becoming '?'. The byte count therefore equals
                        // fieldValue.Length and the copy fits the buffer exactly.
                        byte[] fieldBytes = Encoding.ASCII.GetBytes(fieldValue);
                        Array.Copy(fieldBytes, 0, payload, 1, fieldBytes.Length);
                        // The payload and the module sub-command 0x0F04 go into GenB35CMD.
                        // GenCommand then wraps the result with the BMS address and the command
                        // byte to form the frame sent.
                        var moduleCommand = GenB35CMD(payload, 0x0F04);
                        var frame = GenCommand(moduleCommand, bms.Adr, cmd);
                        sendPack.Command = frame;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling stays paused for three seconds after the frame is queued,
                        // blocking this pool thread for that time, before ContinuePolling runs.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(B35BTN);
            #endregion
            #region 系统配置-B35模组WIFI-SSID配置
            // Group 11 is hidden and repeats group 10 for the SSID. It reads
            // SystemCfgs[11].Configs[0] and uses sub-command 0x0F05 with the same payload layout
            // and three-second pause.
            SystemSettingPack B35SSID = new SystemSettingPack(BmsInstance);
            B35SSID.IsHide = true;
            B35SSID.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig ssidName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ssidName.IsText = true;
            ssidName.IsTextBox = true;
            B35SSID.Configs.Add(ssidName);
            SystemConfig ssidRssi = new SystemConfig("rssi", 0, BmsInstance);
            ssidRssi.IsText = true;
            ssidRssi.IsTextBox = true;
            B35SSID.Configs.Add(ssidRssi);
            B35SSID.HasRead = true;
            B35SSID.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID shows a notice and returns before polling is paused, so
                        // nothing is queued.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string fieldValue = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // The layout is the same as the Bluetooth name: one length byte, then one
                        // ASCII byte per character.
                        byte[] payload = new byte[fieldValue.Length + 1];
                        payload[0] = (byte)fieldValue.Length;
                        byte[] fieldBytes = Encoding.ASCII.GetBytes(fieldValue);
                        Array.Copy(fieldBytes, 0, payload, 1, fieldBytes.Length);
                        // Only the sub-command differs from the Bluetooth-name frame; the address
                        // and command byte are the same.
                        var moduleCommand = GenB35CMD(payload, 0x0F05);
                        var frame = GenCommand(moduleCommand, bms.Adr, cmd);
                        sendPack.Command = frame;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(B35SSID);
            #endregion
            #region 系统配置-B35模组WIFI连接
            // Group 12 is hidden and has a literal, non-localized title. It exposes a Connect
            // command instead of read or write, using ssid at Configs[0] and password at
            // Configs[1].
            SystemSettingPack B35Connect = new SystemSettingPack(BmsInstance);
            B35Connect.IsHide = true;
            B35Connect.Title = "Connect Network";
            SystemConfig connectSsid = new SystemConfig("ssid", 0, BmsInstance);
            connectSsid.IsText = true;
            connectSsid.IsTextBox = true;
            B35Connect.Configs.Add(connectSsid);
            SystemConfig connectPassword = new SystemConfig("password", 0, BmsInstance);
            connectPassword.IsText = true;
            connectPassword.IsTextBox = true;
            B35Connect.Configs.Add(connectPassword);
            B35Connect.HasConnect = true;
            B35Connect.Connect = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                LorlaTec.Abstract.CommunicationLink link = BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked first, so with both fields empty only the SSID
                        // notice appears. Both checks return before polling is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", $"Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", $"Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string ssidvalue = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string passwordvalue = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length-prefixed strings are packed back to back. For example, ssid
                        // "ab" and password "xyz" give 7 bytes: 2, 'a', 'b', 3, 'x', 'y', 'z'.
                        byte[] payload = new byte[ssidvalue.Length + passwordvalue.Length + 2];//ssid and password
                        payload[0] = (byte)ssidvalue.Length;

                        byte[] ssidBytes = Encoding.ASCII.GetBytes(ssidvalue);
                        Array.Copy(ssidBytes, 0, payload, 1, ssidBytes.Length);
                        // The password length byte sits right after the SSID bytes, at index
                        // ssidLength + 1 (3 in the example), and the password starts at ssidLength
                        // + 2 (4). Both offsets rely on ASCII producing one byte per character.
                        payload[ssidvalue.Length + 1] = (byte)passwordvalue.Length;
                        byte[] passwordBytes = Encoding.ASCII.GetBytes(passwordvalue);
                        Array.Copy(passwordBytes, 0, payload, ssidvalue.Length + 2, passwordBytes.Length);

                        // The payload is sent with sub-command 0x0F03, wrapped by GenB35CMD and
                        // GenCommand exactly like the name and SSID frames.
                        var moduleCommand = GenB35CMD(payload, 0x0F03);
                        var frame = GenCommand(moduleCommand, bms.Adr, cmd);

                        sendPack.Command = frame;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // As with the other module frames, polling stays paused for three seconds
                        // after queuing.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(B35Connect);
            #endregion
            // The collection is returned in the order built above; the SystemCfgs indices used in
            // the commands assume that order.
            return result;
        }

        /// <summary>
        /// Turns null into an empty string and doubles each single quote, so "O'Neil" becomes
        /// "O''Neil". Nothing else is altered, so the result is only fit for placing between single
        /// quotes in an SQLite statement.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
