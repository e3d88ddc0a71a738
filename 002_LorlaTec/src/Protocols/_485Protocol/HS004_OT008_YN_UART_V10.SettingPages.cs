/*
 * Builds the battery-management settings page as seven titled groups: voltage calibration, current
 * calibration, cell count, start-up current limit, intermittent charge, capacity, charge cycles
 * and product information. Each group is a SystemSettingPack that holds SystemConfig rows labelled
 * from string resources, and rows or groups that talk to the device carry RelayCommands. Almost
 * every command takes the same path: resolve the BMS, config manager, task manager and the link
 * for the selected protocol, do nothing when disconnected, then on a worker task halt polling,
 * build a SendPack, queue it and resume polling. Reset and cycle-count commands read values
 * through bms.SystemCfgs by group and row index, so they depend on the order in which this method
 * adds things.
 */
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class HS004_OT008_YN_UART_V10 : RS485Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, filled in a fixed order: voltage, current, cell
        /// count, current limit, intermittent charge, capacity, cycles, product information.
        /// Nothing is sent to the device here; commands only run when the UI invokes them later.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Group position in this collection matters: if bms.SystemCfgs holds the groups in
            // this order, index 1 is the current group and index 6 is the cycle group used by the
            // commands below.
            ObservableCollection<SystemSettingPack> systemPackGroups = new ObservableCollection<SystemSettingPack>();
            #region 校准
            // First group holds the two voltage calibrations; neither row has a write or read
            // command, only a calibration action.
            var systemSettingVoltage = new SystemSettingPack(this.BmsInstance);
            systemSettingVoltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Every row starts at 0.0 and is bound to this protocol's BMS instance; the shown
            // value is replaced later by whatever the device or the user supplies.
            var systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, this.BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // The command body runs each time the user clicks, not when the page is built, so the
            // services and protocol name are looked up fresh on each click.
            systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Resolved through the container at click time, so a change of selected protocol
                // between building the page and clicking is picked up here.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the protocol name chosen in the config manager; the
                // SendPack it builds decides the frame format for this command.
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                // When the device is not connected the click does nothing and gives the user no
                // message.
                if (bms.IsConnect == true)
                {
                    // Runs off the UI thread because halting polling and queueing a frame may wait
                    // on the serial link.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // The command is queued only after polling has halted; if StopPolling
                        // reports failure the task returns at once, nothing is sent and
                        // ContinuePolling is not called, so polling stays as StopPolling left it.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The link builds the reference-voltage calibration frame from the current
                        // state of bms, which includes the value typed into this row.
                        SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                        // Queueing hands the frame to the task manager; this call does not wait
                        // for a reply from the device.
                        taskManager.Transfer_Enqueue(sendPack);
                        // Resuming polling right after queueing lets regular reads carry on once
                        // the queued frame has been handled by the task manager.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingVoltage.Configs.Add(systemConfig);

            // Total-voltage calibration uses the same stop, enqueue, resume sequence as the
            // reference voltage, differing only in the link method that builds the frame.
            var systemConfigS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, this.BmsInstance);
            systemConfigS.IsTextBox = true;
            systemConfigS.CanCalibration = true;
            systemConfigS.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The frame comes from CalibrationTotalVoltage, so the link reads the
                        // total-voltage value from bms when building it.
                        SendPack sendPack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingVoltage.Configs.Add(systemConfigS);
            // The voltage group goes in first, at index 0, before any row of the current group
            // exists.
            systemPackGroups.Add(systemSettingVoltage);

            // Second group, index 1; rows are added in the order charge current, zero current,
            // discharge current, so their row indices are 0, 1 and 2.
            var systemSettingCurrent = new SystemSettingPack(this.BmsInstance);
            systemSettingCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // Charge-current row offers both calibration and reset; reset reuses the calibration
            // frame after forcing the value to zero.
            var systemConfigCharging = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, this.BmsInstance);
            systemConfigCharging.CanCalibration = true;
            systemConfigCharging.IsTextBox = true;
            systemConfigCharging.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Calibration sends whatever charge-current value bms holds at the time
                        // the task runs, not the value at the moment of the click.
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Setting CanReset without a Reset command would leave the button with nothing to run,
            // so both are assigned together.
            systemConfigCharging.CanReset = true;
            // Reset takes the same path as calibration but overwrites the stored value first, so
            // the device receives a calibration frame carrying zero.
            systemConfigCharging.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Row [1].[0] is the charge-current row if bms.SystemCfgs mirrors the
                        // order built here; reordering groups or rows would make this reset zero a
                        // different setting. The write happens after polling stops, on the worker
                        // thread.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        // Same builder as the calibration command; with SetValue forced to 0 the
                        // frame carries a zero charge-current value, for example a typed 12.5 is
                        // discarded and 0 is sent.
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingCurrent.Configs.Add(systemConfigCharging);

            // Zero-current row sits at index 1 of the current group and has calibration only, no
            // reset.
            var systemConfigZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, this.BmsInstance);
            systemConfigZero.IsTextBox = true;
            systemConfigZero.CanCalibration = true;
            systemConfigZero.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // CurrentZeroCalibration builds its own frame from bms; the typed value in
                        // this row is whatever the link chooses to read from bms.
                        SendPack sendPack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingCurrent.Configs.Add(systemConfigZero);

            // Discharge-current row, index 2 of the current group, mirrors the charge-current row
            // with calibration and reset.
            var systemConfigSb = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, this.BmsInstance);
            systemConfigSb.CanCalibration = true;
            systemConfigSb.IsTextBox = true;
            systemConfigSb.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reset mirrors the charge-current reset but zeroes row 2 rather than row 0.
            systemConfigSb.CanReset = true;
            systemConfigSb.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Index pair [1].[2] points at the discharge-current row under the same
                        // ordering rule; adding a row before it in the current group would shift
                        // the target.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingCurrent.Configs.Add(systemConfigSb);
            // Current group is added second, giving it index 1, which the two reset commands above
            // rely on.
            systemPackGroups.Add(systemSettingCurrent);
            #endregion

            #region 设置
            // Third group holds a single writable cell-count row with no read command, so its
            // value only moves from the page to the device.
            var systemSettingPackNumberOfBattery = new SystemSettingPack(this.BmsInstance);
            systemSettingPackNumberOfBattery.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            // Text box entry; no range is set for this row here, so any check on the number is
            // left to the link's SetNumberOfBattery.
            var systemConfigNumberOfBatteryInPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, this.BmsInstance);
            systemConfigNumberOfBatteryInPack.IsTextBox = true;
            systemConfigNumberOfBatteryInPack.CanWrite = true;
            systemConfigNumberOfBatteryInPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetNumberOfBattery takes the whole bms and picks the value it needs from
                        // it.
                        SendPack sendPack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPackNumberOfBattery.Configs.Add(systemConfigNumberOfBatteryInPack);
            systemPackGroups.Add(systemSettingPackNumberOfBattery);

            // Fourth group pairs the start-up current value with the limit-gear switch; the two
            // rows use different command paths.
            var systemSettingPackCurrentLimitParameters = new SystemSettingPack(this.BmsInstance);
            systemSettingPackCurrentLimitParameters.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var systemConfigStartUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, this.BmsInstance);
            // Item source is set with the arguments 1, 1 and 350 while the row is also marked as a
            // text box.
            systemConfigStartUpCurrent.SetItemSource(1,1,350);
            systemConfigStartUpCurrent.CanWrite = true;
            systemConfigStartUpCurrent.IsTextBox = true;
            // Writing sends the current-limit parameters built from the whole bms state.
            systemConfigStartUpCurrent.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfigStartUpCurrent.CanRead = true;
            // Reading targets only the selected pack: ReadCurrentLimitParameters receives
            // bms.SelectPack rather than bms, so the request goes to that one pack.
            systemConfigStartUpCurrent.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Only the request is queued here; the value shown in the row changes only
                        // when some other code handles the device's reply.
                        SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPackCurrentLimitParameters.Configs.Add(systemConfigStartUpCurrent);

            // Unlike the other rows, this one is created with a string key and GlobalMaster
            // resources and is not bound to BmsInstance; the same key is used in the write command
            // to look the row up again.
            var systemConfigLimitGearEnable = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            // Item source arguments are 5, 1 and 100 even though the row is shown as a check box.
            systemConfigLimitGearEnable.SetItemSource(5,1,100);
            systemConfigLimitGearEnable.IsCheckBox = true;
            systemConfigLimitGearEnable.CanWrite = true;
            // Does not use a CommunicationLink: the frame comes from this protocol's own
            // ControlCommand, so no config manager or link lookup is needed.
            systemConfigLimitGearEnable.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Check box state chooses the command: BValue true sends
                        // LimitingGearEnable, false sends LimitingGearDisable, both addressed to
                        // the selected pack. The key string must match the one given to the
                        // constructor or the lookup will not find this row.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitingGearEnable : ControlCategory.LimitingGearDisable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfigLimitGearEnable.CanRead = true;
            // Read does not stop polling or queue any frame; it only sets a flag on this protocol
            // object.
            systemConfigLimitGearEnable.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // DefaultStatus is set on a worker task after the connection check; what
                        // the flag triggers is decided by code that reads it.
                        DefaultStatus = true;
                    });
                }
            });
            systemSettingPackCurrentLimitParameters.Configs.Add(systemConfigLimitGearEnable);

            systemPackGroups.Add(systemSettingPackCurrentLimitParameters);

            // Fifth group holds one combo box row for the intermittent-charge limit.
            var systemSettingPackIntermitentCharge = new SystemSettingPack(this.BmsInstance);
            systemSettingPackIntermitentCharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var systemConfigPackIntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, this.BmsInstance);
            // Combo box items come from SetItemSource with 75, 1 and 96.
            systemConfigPackIntermitentChargeLimit.IsComboBox = true;
            systemConfigPackIntermitentChargeLimit.SetItemSource(75, 1, 96);
            systemConfigPackIntermitentChargeLimit.CanWrite = true;
            systemConfigPackIntermitentChargeLimit.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The selected value reaches the device through
                        // SetCapacityReleasePercentage, which builds its frame from bms.
                        SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPackIntermitentCharge.Configs.Add(systemConfigPackIntermitentChargeLimit);
            systemPackGroups.Add(systemSettingPackIntermitentCharge);
            #endregion

            #region 电量
            // Sixth group, index 5; its three rows have no commands of their own, and reading and
            // writing are done for the whole group at once.
            var systemSettingPackCapacityInfo = new SystemSettingPack(this.BmsInstance);
            systemSettingPackCapacityInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            var systemConfigRemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, this.BmsInstance);
            systemConfigRemainingCapacity.IsTextBox = true;
            systemSettingPackCapacityInfo.Configs.Add(systemConfigRemainingCapacity);

            var systemConfigSumCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, this.BmsInstance);
            systemConfigSumCapacity.IsTextBox = true;
            systemSettingPackCapacityInfo.Configs.Add(systemConfigSumCapacity);

            var systemConfigDesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, this.BmsInstance);
            systemConfigDesignCapacity.IsTextBox = true;
            systemSettingPackCapacityInfo.Configs.Add(systemConfigDesignCapacity);
            // HasRead and HasWrite turn on group-level buttons, which run the Read and Write
            // commands assigned to the group below.
            systemSettingPackCapacityInfo.HasRead = true;
            systemSettingPackCapacityInfo.HasWrite = true;
            // One write sends remaining, full and design capacity together through
            // SetPACKCapacityInfo, so all three rows should hold valid values before writing.
            systemSettingPackCapacityInfo.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Group read asks the selected pack for its capacity info; filling the three rows from
            // the reply is handled outside this method.
            systemSettingPackCapacityInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Passes bms.SelectPack, as the current-limit read does, so only the
                        // chosen pack is queried.
                        SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Capacity group added as index 5, leaving the cycle group at index 6.
            systemPackGroups.Add(systemSettingPackCapacityInfo);
            #endregion

            #region 循环
            // Seventh group, index 6; its write command reads its own row back through
            // bms.SystemCfgs[6].
            var systemSettingPackCircle = new SystemSettingPack(this.BmsInstance);
            systemSettingPackCircle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            var systemConfigCircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, this.BmsInstance);
            // Item source arguments are 0, 1 and 65535 for the cycle-count row.
            systemConfigCircleTimes.SetItemSource(0, 1, 65535);
            systemConfigCircleTimes.IsTextBox = true;
            systemConfigCircleTimes.CanWrite = true;
            // Checks the value range before resolving anything else, so an out-of-range value
            // exits without touching the connection or polling.
            systemConfigCircleTimes.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Accepts 0 through 65534: 65534 passes, while 65535 or -1 fail the check and the
                // click does nothing. The index pair [6].[0] assumes this group is seventh and
                // this row first.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect == true)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfCharges builds its frame from bms, which holds the value
                            // checked just above.
                            SendPack sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSettingPackCircle.Configs.Add(systemConfigCircleTimes);
            systemPackGroups.Add(systemSettingPackCircle);
            #endregion

            #region 产品信息
            // Last group holds two free-text product information rows, both write-only.
            var systemSettingPackProductInformation = new SystemSettingPack(this.BmsInstance);
            systemSettingPackProductInformation.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            var systemConfigBmsProductInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, this.BmsInstance);
            // IsText and IsTextBox are both set, so the row takes text rather than a number, with
            // 0.0 only as the starting value.
            systemConfigBmsProductInformation.IsText = true;
            systemConfigBmsProductInformation.IsTextBox = true;
            systemConfigBmsProductInformation.CanWrite = true;
            systemConfigBmsProductInformation.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetBMSProductInformation takes the whole bms and reads the entered text
                        // from it.
                        SendPack sendPack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPackProductInformation.Configs.Add(systemConfigBmsProductInformation);

            // Pack product information row is set up like the BMS one but sends through
            // SetPACKProductInformation.
            var systemConfigPackProductInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, this.BmsInstance);
            systemConfigPackProductInformation.IsText = true;
            systemConfigPackProductInformation.IsTextBox = true;
            systemConfigPackProductInformation.CanWrite = true;
            systemConfigPackProductInformation.CanWrite = true;
            systemConfigPackProductInformation.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Uses the same stop, enqueue, resume sequence; if StopPolling fails the
                        // text is not sent.
                        SendPack sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPackProductInformation.Configs.Add(systemConfigPackProductInformation);
            systemPackGroups.Add(systemSettingPackProductInformation);
            #endregion
            // The returned collection holds the seven groups in the order added; callers that
            // index into it depend on that order.
            return systemPackGroups;
        }
    }
}
