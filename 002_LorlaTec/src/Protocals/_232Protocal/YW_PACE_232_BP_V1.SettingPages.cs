/*
 * Builds the settings page for this RS232 battery-management protocol as an ordered collection of
 * setting groups: voltage, current, battery count, startup current limit, intermittent charge,
 * capacity, cycle count and product information. Each group is a SystemSettingPack holding
 * SystemConfig rows, and rows or groups get RelayCommands for calibrate, reset, write or read.
 * Every command resolves the BMS, ConfigManager, TaskManager and the CommunicationLink registered
 * under the selected protocol name when it runs. If the BMS is connected, a background task stops
 * polling, asks the link for a command, enqueues it and resumes polling. Several commands read
 * MyBMS.SystemCfgs by fixed index, and those indexes match the positions at which groups and rows
 * are added here.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight.Command;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using UnitsNet;

namespace LorlaTec.Protocals._232Protocal
{
    public partial class YW_PACE_232_BP_V1 : RS232Protocal
    {
        /// <summary>
        /// Creates a fresh collection on each call, with new packs, rows and command delegates, and
        /// returns it. Nothing is sent to the device while it is built; traffic happens only when
        /// one of the attached commands executes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack>  GenSystemSettingPack()
        {
            // Groups are appended in a fixed order, so a group's position in this collection is
            // its index: voltage 0, current 1, battery count 2, startup current 3, intermittent
            // charge 4, capacity 5, cycle count 6, product info 7.
            ObservableCollection<SystemSettingPack> ss = new ObservableCollection<SystemSettingPack>();

            // Every pack and row receives the same BMSInstance as the object it belongs to.
            SystemSettingPack SysC1 = new SystemSettingPack(BMSInstance);
            SysC1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig SysC1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BMSInstance);
            SysC1_1.IsTextBox = true;

            // CanCalibration enables the calibrate action for the row, and Calibration supplies
            // the command that runs when it is used.
            SysC1_1.CanCalibration = true;
            SysC1_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // The services are resolved inside the command rather than captured while the page
                // is built. Each click therefore uses the BMS and protocol selection that are
                // current at that moment.
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the selected protocol name, so the command object is
                // built by whichever CommunicationLink is registered under that name at click
                // time.
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                // When the BMS is not connected the command returns without doing anything and
                // without any message to the user.
                if (MyBMS.IsConnect == true)
                {
                    // The exchange runs on a thread-pool task, so the UI thread does not wait for
                    // StopPolling or for the command to be built.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before building or
                        // queuing anything and does not call ContinuePolling itself.
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // The link builds the reference-voltage calibration command from the MyBMS
                        // state that exists when the task runs, including whatever value is
                        // currently in the row.
                        var cmd = link.CalibrationReferenceVoltage(MyBMS);

                        // The command is queued while polling is stopped, and polling resumes only
                        // after that. Every command in this method keeps this stop, enqueue,
                        // continue order.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC1.Configs.Add(SysC1_1);

            // The total-voltage row follows the same calibration pattern as the base-voltage row
            // but asks the link for a total-voltage calibration command.
            SystemConfig SysC1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BMSInstance);
            SysC1_2.IsTextBox = true;
            SysC1_2.CanCalibration = true;
            SysC1_2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        var cmd = link.CalibrationTotalVoltage(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC1.Configs.Add(SysC1_2);
            // The voltage group becomes position 0 of the returned collection.
            ss.Add(SysC1);


            SystemSettingPack SysC2 = new SystemSettingPack(BMSInstance);
            SysC2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Rows are added to the current group in the order charge, zero, discharge, which
            // gives them positions 0, 1 and 2. The reset commands below depend on those positions.
            SystemConfig SysC2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BMSInstance);

            SysC2_1.CanCalibration = true;
            SysC2_1.IsTextBox = true;
            SysC2_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the charging-current calibration command from the current state
                        // of MyBMS.
                        var cmd = link.CalibrationChargingCurrent(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            // Reset sends the same charging-current calibration command as the calibrate action,
            // but zeroes the row's value first.
            SysC2_1.CanReset = true;
            SysC2_1.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // SystemCfgs[1].Configs[0] is group 1 (current), row 0 (charge current),
                        // which is the row built just above. Setting it to 0 before building the
                        // command makes the link calibrate with zero instead of the typed value.
                        // For example, if 12 had been entered, the command is built with 0, and
                        // the row also shows 0 afterwards.
                        MyBMS.SystemCfgs[1].Configs[0].SetValue = 0;

                        var cmd = link.CalibrationChargingCurrent(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC2.Configs.Add(SysC2_1);


            // The zero-current row has a calibrate action only and no reset.
            SystemConfig SysC2_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BMSInstance);
            SysC2_2.IsTextBox = true;
            SysC2_2.CanCalibration = true;
            SysC2_2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the current-zero calibration command from MyBMS, following the
                        // same stop, enqueue, continue sequence.
                        var cmd = link.CurrentZeroCalibration(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC2.Configs.Add(SysC2_2);

            // The discharge-current row is the third row of the current group, at position 2.
            SystemConfig SysC2_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BMSInstance);

            SysC2_3.CanCalibration = true;
            SysC2_3.IsTextBox = true;
            SysC2_3.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the discharging-current calibration command from the current
                        // state of MyBMS.
                        var cmd = link.CalibrationDisChargingCurrent(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            // Reset works like the charge-current reset: it zeroes the row's value and then sends
            // the discharge calibration command.
            SysC2_3.CanReset = true;
            SysC2_3.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // SystemCfgs[1].Configs[2] is group 1, row 2, the discharge-current row.
                        // Its value is overwritten with 0 before the command is built.
                        MyBMS.SystemCfgs[1].Configs[2].SetValue = 0;

                        var cmd = link.CalibrationDisChargingCurrent(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC2.Configs.Add(SysC2_3);
            // The current group becomes position 1, and indexes [1].Configs[0] and [1].Configs[2]
            // point into this group.
            ss.Add(SysC2);

            SystemSettingPack SysC3 = new SystemSettingPack(BMSInstance);
            SysC3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // The battery-count group has one row and offers a write action only, with no read.
            SystemConfig SysC3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BMSInstance);

            SysC3_1.IsTextBox = true;
            SysC3_1.CanWrite = true;
            SysC3_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // Builds the battery-count command from MyBMS, which includes the value
                        // the user typed into this row.
                        var cmd = link.SetNumberOfBattery(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC3.Configs.Add(SysC3_1);
            // The battery-count group becomes position 2.
            ss.Add(SysC3);


            SystemSettingPack SysC4 = new SystemSettingPack(BMSInstance);
            SysC4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig SysC4_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BMSInstance);
            // The arguments to SetItemSource differ from row to row (1, 1, 350 here) and are
            // passed to SystemConfig as they stand.
            SysC4_1.SetItemSource(1, 1, 350);
            SysC4_1.CanWrite = true;
            SysC4_1.IsTextBox = true;
            SysC4_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Write builds the current-limit parameters command from the whole MyBMS
                        // state.
                        var cmd = link.SetCurrentLimitParameters(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Read builds its command from MyBMS.SelectPack only, so it targets the pack currently
            // selected, while the write above passes the whole BMS.
            SysC4_1.CanRead = true;
            SysC4_1.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        var cmd = link.ReadCurrentLimitParameters(MyBMS.SelectPack);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC4.Configs.Add(SysC4_1);

            // The limit-gear row is shown as a checkbox and is the second row of group 3, at
            // position 1.
            SystemConfig SysC4_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0, BMSInstance);
            SysC4_2.SetItemSource(5, 1, 100);
            SysC4_2.IsCheckBox = true;
            SysC4_2.CanWrite = true;
            SysC4_2.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // SystemCfgs[3].Configs[1] is this limit-gear row. The comparison with
                        // true sends CurrentLimitControOn when the box is checked, and any other
                        // value sends CurrentLimitControOff. The command is addressed to the
                        // selected pack.
                        var cmd = link.ControlCommand(MyBMS.SystemCfgs[3].Configs[1].BValue == true ? ControlCategory.CurrentLimitControOn : ControlCategory.CurrentLimitControOff, MyBMS.SelectPack);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC4.Configs.Add(SysC4_2);
            // The startup-current group becomes position 3, which matches the [3] index used by
            // the limit-gear write.
            ss.Add(SysC4);


            SystemSettingPack SysC5 = new SystemSettingPack(BMSInstance);
            SysC5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            // This row sets no IsTextBox, unlike most rows here, and it has a write action only.
            SystemConfig SysC5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BMSInstance);
            SysC5_1.SetItemSource(75, 1, 96);
            SysC5_1.CanWrite = true;
            SysC5_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the capacity-release-percentage command from MyBMS.
                        var cmd = link.SetCapacityReleasePercentage(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC5.Configs.Add(SysC5_1);
            // The intermittent-charge group becomes position 4.
            ss.Add(SysC5);

            SystemSettingPack SysC6 = new SystemSettingPack(BMSInstance);
            SysC6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity rows (remaining, full, design) carry no commands of their own.
            // Reading and writing happen through the group-level commands set below.
            SystemConfig SysC6_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BMSInstance);
            SysC6_1.IsTextBox = true;

            SysC6.Configs.Add(SysC6_1);
            SystemConfig SysC6_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BMSInstance);
            SysC6_2.IsTextBox = true;

            SysC6.Configs.Add(SysC6_2);
            SystemConfig SysC6_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BMSInstance);
            SysC6_3.IsTextBox = true;

            SysC6.Configs.Add(SysC6_3);
            // HasRead and HasWrite put read and write actions on the capacity group as a whole,
            // and its Write and Read properties are set instead of any row's.
            SysC6.HasRead = true;
            SysC6.HasWrite = true;
            SysC6.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the pack-capacity command from the whole MyBMS. Whatever the
                        // three capacity rows hold at that moment is what the link has available.
                        var cmd = link.SetPACKCapacityInfo(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            SysC6.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // The read targets MyBMS.SelectPack, so capacity is requested for the
                        // currently selected pack only.
                        var cmd = link.GetPACKCapacityInfo(MyBMS.SelectPack);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // The capacity group becomes position 5.
            ss.Add(SysC6);

            SystemSettingPack SysC7 = new SystemSettingPack(BMSInstance);
            SysC7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig SysC7_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BMSInstance);

            // The cycle-count row gets the range arguments 0, 1 and 65535 and is written with the
            // check below.
            SysC7_1.SetItemSource(0, 1, 65535);
            SysC7_1.IsTextBox = true;
            SysC7_1.CanWrite = true;
            SysC7_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is group 6, row 0, the cycle-count row. The check runs
                // on the calling thread before anything else is resolved. A value of 1200 passes,
                // while -1 or 65535 fails the check, and the command then does nothing and gives
                // no message.
                if (MyBMS.SystemCfgs[6].Configs[0].SetValue < 65535 && MyBMS.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (MyBMS.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }

                            // Builds the number-of-charges command from MyBMS once the value has
                            // passed the range check.
                            var cmd = link.SetNumberOfCharges(MyBMS);

                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });

            SysC7.Configs.Add(SysC7_1);
            // The cycle group becomes position 6, matching the [6] index in the range check.
            ss.Add(SysC7);



            SystemSettingPack SysC8 = new SystemSettingPack(BMSInstance);
            SysC8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig SysC8_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BMSInstance);
            // IsText together with IsTextBox marks the product-information rows as text input
            // rather than numeric input.
            SysC8_1.IsText = true;
            SysC8_1.IsTextBox = true;
            SysC8_1.CanWrite = true;
            SysC8_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the BMS product-information command from MyBMS, which carries the
                        // text entered in this row.
                        var cmd = link.SetBMSProductInformation(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC8.Configs.Add(SysC8_1);
            // The pack product-information row works like the BMS row but asks the link for a pack
            // product-information command.
            SystemConfig SysC8_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BMSInstance);
            SysC8_2.IsText = true;
            SysC8_2.IsTextBox = true;
            SysC8_2.CanWrite = true;
            SysC8_2.CanWrite = true;
            SysC8_2.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS MyBMS = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (MyBMS.IsConnect == true)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Builds the pack product-information command from MyBMS, using the same
                        // stop, enqueue, continue sequence as the other writes.
                        var cmd = link.SetPACKProductInformation(MyBMS);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
                }
            });

            SysC8.Configs.Add(SysC8_2);

            // The product-information group is added last, at position 7.
            ss.Add(SysC8);

            // Returns the groups in the order they were added. The fixed SystemCfgs indexes above
            // rely on that order.
            return ss;
        }
    }
}
