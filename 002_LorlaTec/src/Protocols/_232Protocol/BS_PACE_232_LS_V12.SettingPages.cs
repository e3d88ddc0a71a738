/*
 * Builds the setting pages for this RS-232 protocol: GenFormConfig2 returns the temperature
 * threshold rows, and GenSystemSettingPack returns an ordered list of eight SystemSettingPack
 * groups whose SystemConfig rows are bound to BmsInstance. Rows, and in one case a whole pack,
 * carry RelayCommands for calibration, reset, read or write. Every command checks bMS.IsConnect
 * and does nothing when it is false. Most of them then, on a background task, stop polling,
 * enqueue one SendPack built by the CommunicationLink or by ControlCommand, and resume polling.
 * The reset and cycle-count commands reach their rows by position in bMS.SystemCfgs, so the order
 * in which packs and rows are added here is part of their behaviour.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V12 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 按 ControlEnum 放值：0xDD 为 CharTemperatureHighDischarge、EnvTempHighDischarge，0xDF 为
        /// CharTemperatureHighContinued、EnvTempHighContinued，0xE1 为 TempLowCharge，0xE7 为
        /// CharTemperatureLowCharge、EnvTempLowCharge。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The tuple order is the row order passed to TemperatureRows. 0xE1 appears once, with
            // index 0. 0xDD, 0xDF and 0xE7 each appear twice, with indexes 1 and 2, which matches
            // the two fields the summary lists for each of them. The boolean is false for the four
            // high-temperature groups (0xDD, 0xDF) and true for the three low-temperature groups
            // (0xE1, 0xE7).
            return TemperatureRows((GroupTitle(0xDD, 1, "OTP"), false), (GroupTitle(0xDF, 1, "OTP"), false),
                (GroupTitle(0xDD, 2, "ENVIR_HIGH_TEMP_GUARD"), false), (GroupTitle(0xDF, 2, "ENVIR_HIGH_TEMP_GUARD"), false), (GroupTitle(0xE1, 0, "UTP"), true),
                (GroupTitle(0xE7, 2, "ENVIR_LOW_TEMP_GUARD"), true), (GroupTitle(0xE7, 1, "UTP"), true));
        }

        /// <summary>
        /// Packs are added in a fixed order, and later code indexes that order: 0 voltage, 1
        /// current, 2 cell count, 3 start-up current, 4 intermittent charge, 5 capacity, 6 cycle
        /// count, 7 product info. Each pack is built in its own brace block, so the local names
        /// systemSettingPack and systemConfig can be reused without clashing.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The collection starts empty and receives exactly one pack per top-level block below.
            // It is returned as is, with no sorting or filtering.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            {
                // Pack 0 holds the voltage calibration rows. Both rows are text boxes with a
                // Calibration command and no write or read command.
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // The title is looked up once, at build time, through ResourceManager.Current.
                // Switching the resource set later does not change an already built pack.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
                {
                    // The third argument ties the row to BmsInstance. The commands, however,
                    // resolve their own BMS from BootStrapper each time they run.
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    // Only the flags and commands assigned inside a row's own block apply to it.
                    // This row gets calibration but no Reset, Read or Write.
                    systemConfig.CanCalibration = true;
                    systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        // The services are resolved when the button is pressed, not when the page
                        // is built. The command therefore uses whatever BMS and TaskManager the
                        // container holds at that moment.
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        // The link is looked up by configManager.SelectedProtocolName. The
                        // calibration frame is therefore built by the link registered for the
                        // protocol selected at click time.
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        // When the BMS is not connected, the command returns silently: no task is
                        // started, polling is not touched and nothing is enqueued.
                        if (bMS.IsConnect)
                        {
                            // The work runs on a pool task so that the calling thread, normally
                            // the UI command thread, is not held while polling is stopped.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                // StopPolling(true) must succeed before anything is sent. On
                                // false, the task leaves without enqueuing and without calling
                                // ContinuePolling.
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The link receives the whole BMS object, not a single value. The
                                // frame is built from whatever that object holds when the task
                                // runs, which can be later than the click.
                                SendPack sendPack = communicationLink.CalibrationReferenceVoltage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                // Polling resumes right after the frame is queued. This command
                                // does not wait for the device's reply before returning.
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    // The total-voltage row repeats the base-voltage pattern. The only difference
                    // is that its frame comes from CalibrationTotalVoltage.
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    systemConfig.CanCalibration = true;
                    systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                SendPack sendPack = communicationLink.CalibrationTotalVoltage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }


            {
                // Pack 1 holds the current rows in the order charge (Configs[0]), zero
                // (Configs[1]) and discharge (Configs[2]). The Reset commands below write to those
                // positions directly.
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
                {
                    //充电电流
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
                    // The charge-current row gets both a Calibration command and a Reset command.
                    systemConfig.CanCalibration = true;
                    systemConfig.IsTextBox = true;
                    systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The calibration frame is built from the BMS state at run time,
                                // including the value the user entered in this row.
                                SendPack sendPack = communicationLink.CalibrationChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    // Reset reuses the charge-current calibration frame with the entered value
                    // forced to zero first.
                    systemConfig.CanReset = true;
                    systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // This zeroes bMS.SystemCfgs[1].Configs[0], the charge-current row
                                // if SystemCfgs follows the order built here. Example: the user
                                // typed 12.5; after a successful StopPolling the value becomes 0
                                // and the same CalibrationChargingCurrent frame is sent. If
                                // StopPolling fails, the 12.5 is left untouched.
                                bMS.SystemCfgs[1].Configs[0].SetValue = 0d;
                                SendPack sendPack = communicationLink.CalibrationChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    //0电流
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
                    // The zero-current row has only a Calibration command, with no Reset, because
                    // the frame it sends already targets zero current.
                    systemConfig.IsTextBox = true;
                    systemConfig.CanCalibration = true;
                    systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // CurrentZeroCalibration receives the same BMS object as the other
                                // calibration calls. Its frame is independent of the charge and
                                // discharge rows' reset logic.
                                SendPack sendPack = communicationLink.CurrentZeroCalibration(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    //放电电流
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
                    // The discharge row mirrors the charge row: its Calibration sends
                    // CalibrationDisChargingCurrent, and its Reset zeroes its value before sending
                    // the same frame.
                    systemConfig.CanCalibration = true;
                    systemConfig.IsTextBox = true;
                    systemConfig.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // This uses the discharge counterpart of the link's current
                                // calibration. Charge and discharge are separate frames, not one
                                // frame with a sign.
                                SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemConfig.CanReset = true;
                    systemConfig.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Configs[2] is the third row of pack 1, the discharge row. The
                                // integer 0 is widened to the row's SetValue type. Moving the
                                // zero-current row would make this reset clear a different row.
                                bMS.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack sendPack = communicationLink.CalibrationDisChargingCurrent(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                // Pack 2 holds a single cell-count row. That row is written with Write, not
                // calibrated.
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
                {
                    //串数设置
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    // CanWrite and Write replace the calibration pair used above. The row has no
                    // Read command, so the count is only ever pushed to the device.
                    systemConfig.CanWrite = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // SetNumberOfBattery builds its frame from the BMS state. The
                                // typed count is taken from there, not passed in as an argument.
                                SendPack sendPack = communicationLink.SetNumberOfBattery(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // Pack 3 holds the start-up current row and the limit-gear checkbox row.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
                {
                    //启动电流
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
                    // The start-up current row is given the item source 1, 1, 350, in the same
                    // three-argument form used for the other constrained rows below.
                    systemConfig.SetItemSource(1d, 1d, 350d);
                    systemConfig.CanWrite = true;
                    systemConfig.IsTextBox = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Writing this single row sends the link's current-limit parameter
                                // frame. What else that frame carries is decided by
                                // SetCurrentLimitParameters from the BMS state.
                                SendPack sendPack = communicationLink.SetCurrentLimitParameters(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    // This is the first row with a Read command. Unlike the write path, it
                    // addresses bMS.SelectPack.
                    systemConfig.CanRead = true;
                    systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The read request is built for the selected pack only, and this
                                // command just enqueues it. Nothing here copies a reply into the
                                // row.
                                SendPack sendPack = communicationLink.ReadCurrentLimitParameters(bMS.SelectPack);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    //限流挡位
                    SystemConfig systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
                    // The limit-gear row is created with the key "0x99_0809" through GlobalMaster,
                    // not with BmsInstance. Its Write looks the row up again with the same
                    // literal, so both strings must stay identical.
                    systemConfig.SetItemSource(5d, 1d, 100d);
                    // This is the only checkbox row in these packs. Its Write uses the row's
                    // BValue, not a numeric SetValue.
                    systemConfig.IsCheckBox = true;
                    systemConfig.CanWrite = true;
                    // Write resolves only BMS and TaskManager. The frame comes from this
                    // protocol's own ControlCommand, not from a CommunicationLink.
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The category is chosen from the checkbox state: a checked row
                                // (BValue true) sends ControlCategory.开启保护板 and an unchecked row
                                // sends ControlCategory.关闭保护板, both addressed to bMS.SelectPack.
                                SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.开启保护板 : ControlCategory.关闭保护板, bMS.SelectPack);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemConfig.CanRead = true;
                    // Read does not stop polling and enqueues no frame. It only sets the
                    // protocol's DefaultStatus flag on a pool task, and only when connected.
                    systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                DefaultStatus=true;
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // Pack 4 holds one combo-box row for the intermittent-charge limit, written
                // through SetCapacityReleasePercentage.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
                {
                    //间歇充电下限
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
                    // IsComboBox makes this the only drop-down row. Its item source is 75, 1, 96,
                    // given as integers.
                    systemConfig.IsComboBox = true;
                    systemConfig.SetItemSource(75, 1, 96);
                    systemConfig.CanWrite = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The selected combo value reaches the device through the BMS
                                // state read by SetCapacityReleasePercentage. No value is passed
                                // to the call directly.
                                SendPack sendPack = communicationLink.SetCapacityReleasePercentage(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // Pack 5 groups the remaining, full and design capacity rows. None of them has its
                // own command, and reading and writing happen for the whole pack at once.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
                {
                    //电池组剩余容量
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    // These rows set only IsTextBox. Without a pack-level command they would have
                    // no way to reach the device.
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    //电池组满容量
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    //电池组设计容量
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
                    systemConfig.IsTextBox = true;
                    systemSettingPack.Configs.Add(systemConfig);
                }
                // HasRead and HasWrite are set together with the pack's Read and Write commands.
                // This is the only pack that carries commands of its own.
                systemSettingPack.HasRead = true;
                systemSettingPack.HasWrite = true;
                systemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // One SetPACKCapacityInfo frame covers the pack, rather than one frame
                            // per capacity row.
                            SendPack sendPack = communicationLink.SetPACKCapacityInfo(bMS);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bMS = BootStrapper.Resolve<BMS>();
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bMS.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The capacity read targets bMS.SelectPack, just as the start-up
                            // current read does, while the write is built from the whole BMS.
                            SendPack sendPack = communicationLink.GetPACKCapacityInfo(bMS.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // Pack 6 holds the cycle-count row. Its write command indexes bMS.SystemCfgs[6]
                // and so depends on this pack staying seventh.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
                {
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
                    // The third argument is ushort.MaxValue, the same constant the write check
                    // compares against.
                    systemConfig.SetItemSource(0d, 1d, ushort.MaxValue);
                    systemConfig.IsTextBox = true;
                    systemConfig.CanWrite = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        // The check accepts 0 <= SetValue < 65535 and runs before the connection
                        // test. Example: 300 passes, while 65535 or -1 skip everything with no
                        // message. Services are resolved only after the value passes.
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        //1.检查循环次数
                        if (bMS.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bMS.SystemCfgs[6].Configs[0].SetValue >= 0)
                        {
                            ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();

                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                            if (bMS.IsConnect)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling(true))
                                    {
                                        return;
                                    }
                                    // The frame is built from the BMS state, so it carries the
                                    // SetValue that passed the check above, unless that value
                                    // changes before the task runs.
                                    SendPack sendPack = communicationLink.SetNumberOfCharges(bMS);
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            {
                SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
                // Pack 7 holds two free-text product-information rows, one for the BMS and one for
                // the PACK, both write-only.
                systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
                {
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
                    // IsText together with IsTextBox marks the value as text, not a number. The
                    // link's product-information builders read it from the BMS state.
                    systemConfig.IsText = true;
                    systemConfig.IsTextBox = true;
                    systemConfig.CanWrite = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Only the BMS product-information frame is sent here. The PACK
                                // row below sends its own, separate frame.
                                SendPack sendPack = communicationLink.SetBMSProductInformation(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                {
                    SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
                    systemConfig.IsText = true;
                    systemConfig.IsTextBox = true;
                    systemConfig.CanWrite = true;
                    systemConfig.CanWrite = true;
                    systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                    {
                        BMS bMS = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bMS.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // This uses the PACK variant of the product-information write. It
                                // follows the same stop, enqueue and resume sequence as the BMS
                                // row.
                                SendPack sendPack = communicationLink.SetPACKProductInformation(bMS);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                    systemSettingPack.Configs.Add(systemConfig);
                }
                systemSettingPacks.Add(systemSettingPack);
            }
            // The list is returned in construction order. The positional lookups in the reset and
            // cycle-count commands rely on this order if SystemCfgs is filled from it.
            return systemSettingPacks;
        }
    }
}
