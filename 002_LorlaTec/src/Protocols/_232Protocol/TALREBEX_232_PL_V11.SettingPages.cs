/*
 * Builds the system settings page for this RS-232 protocol as a list of SystemSettingPack groups,
 * each holding SystemConfig rows whose RelayCommands read, write, calibrate or reset values. Most
 * commands follow one path. On click they resolve the BMS, the TaskManager and the
 * CommunicationLink for the currently selected protocol. If the BMS is connected, a pool thread
 * stops polling, queues one SendPack and resumes polling. Several handlers read rows back as
 * SystemCfgs[i].Configs[j], and those indexes line up with the order in which packs and rows are
 * added here. The module-info pack saves its fields to a local SQLite table, and the Bluetooth and
 * SSID reads build their frames with this class's own GenB35CMD and GenCommand.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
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
    public partial class TALREBEX_232_PL_V11 : RS232Protocal
    {
        /// <summary>
        /// 电压行：AnalyseData 另把 0xC8、0xCA 的应答放在 [4]、[5]。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            return PLVoltageRows();
        }

        /// <summary>
        /// Runs the base parameter read first and ReadPLVoltageRows second, so the PL voltage-row
        /// requests follow whatever the base class queues.
        /// </summary>
        public override void GetParamSetting()
        {
            base.GetParamSetting();
            ReadPLVoltageRows();
        }

        /// <summary>
        /// 系统配置页面命令
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Order of ss.Add calls matters: by position, 0 is voltage, 1 current, 2 battery
            // count, 3 start-up current, 4 intermittent charge, 5 capacity, 6 cycle count, 7
            // product info, 8 module info, 9 module SN, 10 Bluetooth and 11 SSID, and the
            // hard-coded SystemCfgs indexes below match these positions.
            ObservableCollection<SystemSettingPack> ss = new ObservableCollection<SystemSettingPack>();
            //电压
            var syspack_voltage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // Reference-voltage row is a text box with only a calibration action, so no Read or
            // Write command is attached and the row reaches the device only through
            // CalibrationReferenceVoltage.
            var sysconfig_basevoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved on every click, not captured when the page is built,
                    // so the CommunicationLink used is the one registered under the protocol name
                    // selected at click time, not necessarily this class.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);

                    // IsConnect is checked once on the UI thread; when false the click does
                    // nothing and shows no message, and a disconnect after this check is not seen
                    // by the task.
                    if (bms.IsConnect)
                    {
                        // StopPolling, building the pack and queuing it all run on a pool thread,
                        // off the UI thread that invoked the command.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // When StopPolling returns false, no pack is built and ContinuePolling
                            // is not called, so polling is left however StopPolling left it.
                            if (taskManager.StopPolling(true))
                            {
                                // CalibrationReferenceVoltage receives the whole BMS object, not a
                                // single value, and returns the pack to queue.
                                var pack = commLink.CalibrationReferenceVoltage(bms);
                                taskManager.Transfer_Enqueue(pack);

                                // Keeping ContinuePolling inside the same if pairs every
                                // successful StopPolling(true) with one ContinuePolling(true); it
                                // runs as soon as Transfer_Enqueue returns, with no wait for a
                                // reply in this method.
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_voltage.Configs.Add(sysconfig_basevoltage);

            // Total-voltage row repeats the stop, enqueue and resume sequence of the
            // reference-voltage row, but builds its pack with CalibrationTotalVoltage.
            var sysconfig_totalvoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.CalibrationTotalVoltage(bms);
                                taskManager.Transfer_Enqueue(pack);

                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // Total voltage is added second, so it is row 1 of the voltage pack.
            syspack_voltage.Configs.Add(sysconfig_totalvoltage);

            // Voltage pack goes in first and is therefore SystemCfgs[0] by position.
            ss.Add(syspack_voltage);

            //电流
            var syspack_current = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            // Charge-current row carries both Calibration and Reset; both send a
            // CalibrationChargingCurrent pack and differ only in whether the row value is zeroed
            // first.
            var sysconfig_currentcharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // By the build order here, SystemCfgs[1].Configs[0] is this
                                // charge-current row (pack 1, row 0). Reset is therefore a
                                // calibration sent after SetValue is forced to 0: a field showing
                                // 25 becomes 0 before CalibrationChargingCurrent is called with
                                // the BMS.
                                var changeCfg = bms.SystemCfgs[1].Configs[0];
                                changeCfg.SetValue = 0;
                                var pack = commLink.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
            };
            syspack_current.Configs.Add(sysconfig_currentcharge);


            // Zero-current row has only a calibration action, CurrentZeroCalibration. Because it
            // sits between the charge and discharge rows, the discharge reset below must use
            // Configs[2].
            var sysconfig_zerocurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.CurrentZeroCalibration(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_current.Configs.Add(sysconfig_zerocurrent);


            // Discharge-current row mirrors the charge-current row, with
            // CalibrationDisChargingCurrent used for both calibrate and reset.
            var sysconfig_discurrentcharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Pack 1 rows are charge 0, zero 1 and discharge 2, so this zeroes
                                // the discharge row. Inserting a row above it in this pack would
                                // make reset zero a different field.
                                var changeCfg = bms.SystemCfgs[1].Configs[2];
                                changeCfg.SetValue = 0;
                                var pack = commLink.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_current.Configs.Add(sysconfig_discurrentcharge);

            // Current pack goes in second and is SystemCfgs[1], which the two reset handlers above
            // rely on.
            ss.Add(syspack_current);

            var syspack_bms = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };

            // Battery-count pack has a single writable text row whose Write calls
            // SetNumberOfBattery with the whole BMS; it has no Read.
            var sysconfig_bmscharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_bms.Configs.Add(sysconfig_bmscharge);
            ss.Add(syspack_bms);

            //电流参数 
            var syspack_current_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };

            // Start-up current row: Write sends SetCurrentLimitParameters built from the whole
            // BMS, while Read passes only bms.SelectPack to ReadCurrentLimitParameters.
            var sysconfig_current_chg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // bms.SelectPack is evaluated inside the task, so the request
                                // targets whichever pack is selected when the task runs, not when
                                // the button was clicked.
                                var pack = commLink.ReadCurrentLimitParameters(bms.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
            };
            sysconfig_current_chg.SetItemSource(1, 1, 350);
            syspack_current_cfg.Configs.Add(sysconfig_current_chg);

            // Limit-gear check box uses the key-and-name constructor without BmsInstance. The
            // string "0x99_0809" given here is the same key the Write handler passes to
            // GlobalMaster.GetSystemConfig to read the box state back.
            var sysconfig_current_limit_chg = new SystemConfig("0x99_0809", LorlaTec.Common.GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // No CommunicationLink is resolved here because the pack comes from this
                    // class's own ControlCommand.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // BValue true sends ControlCategory.ONPACK and false sends OFFPACK
                                // for the selected pack. The check box state is read on the pool
                                // thread at send time, not at click time.
                                var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ONPACK : ControlCategory.OFFPACK, bms.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends nothing to the device; while connected it only sets DefaultStatus
                    // to true from a pool thread.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            sysconfig_current_limit_chg.SetItemSource(5, 1, 100);
            syspack_current_cfg.Configs.Add(sysconfig_current_limit_chg);
            ss.Add(syspack_current_cfg);

            //间歇充电设置
            var syspack_time_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            // Intermittent-charge limit is a combo box whose Write calls
            // SetCapacityReleasePercentage with the BMS; it has no Read.
            var sysconfig_time_chg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            sysconfig_time_chg.SetItemSource(75, 1, 96);
            syspack_time_cfg.Configs.Add(sysconfig_time_chg);
            ss.Add(syspack_time_cfg);

            //电量设置
            var syspack_power = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };

            // Remaining, full and design capacity rows have no commands of their own; the
            // pack-level Read and Write assigned below act on all three together.
            var sysconfig_remaincap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            syspack_power.Configs.Add(sysconfig_remaincap);

            var sysconfig_fullcap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            syspack_power.Configs.Add(sysconfig_fullcap);

            var sysconfig_designcap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            syspack_power.Configs.Add(sysconfig_designcap);

            // HasRead and HasWrite turn on the pack-level buttons whose commands are assigned
            // next.
            syspack_power.HasRead = true;
            syspack_power.HasWrite = true;
            syspack_power.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // SetPACKCapacityInfo receives the whole BMS, while the Read below
                            // sends GetPACKCapacityInfo for the selected pack only.
                            var pack = commLink.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // No code in this handler copies a reply into the three capacity rows; it only queues
            // the request.
            syspack_power.Read = new RelayCommand((() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = commLink.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }));
            ss.Add(syspack_power);

            //循环设置
            var syspack_looping = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };

            // Cycle-count row validates the entered value before resolving any other service or
            // starting a task.
            var sysconfig_loopingtimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // SystemCfgs[6].Configs[0] is this row. Values 0 through 65534 pass; 65535
                    // fails the "< 65535" test, and any negative value fails ">= 0", in both cases
                    // with nothing sent and no message.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (taskManager.StopPolling(true))
                                {
                                    var pack = commLink.SetNumberOfCharges(bms);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling(true);
                                }
                            });
                        }
                    }
                })
            };
            sysconfig_loopingtimes.SetItemSource(0, 1, 65535);
            syspack_looping.Configs.Add(sysconfig_loopingtimes);
            ss.Add(syspack_looping);

            //生产信息
            var syspack_product = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") 
            };

            // Product-info rows are marked IsText and are write-only. The BMS row calls
            // SetBMSProductInformation and the pack row below calls SetPACKProductInformation,
            // each with the whole BMS.
            var sysconfig_bms_product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.SetBMSProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_product.Configs.Add(sysconfig_bms_product);

            var sysconfig_battery_product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var pack = commLink.SetPACKProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            syspack_product.Configs.Add(sysconfig_battery_product);
            ss.Add(syspack_product);

            ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();

            // Hidden pack of module fields. Its Read asks the device through GetSpecialPara, but
            // its Write stores the current field values in a local SQLite table and sends nothing
            // to the device.
            var syspack_configModuleInfo = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            // Row order fixes the indexes used by Write: 0 status, 1 MAC, 2 firmware, 3 license, 4
            // rssi, 5 ssid, 6 password. The status row at 0 is not saved.
            var sysconfig_ModuleStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_ModuleStatus);
            var sysconfig_MacAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_MacAddress);
            var sysconfig_FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_FirmwareVersion);
            // The license, rssi, ssid and password labels are literal strings rather than resource
            // keys, so they are not translated.
            var sysconfig_License = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_License);
            var sysconfig_rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_rssi);
            var sysconfig_ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_ssid);
            var sysconfig_password = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            syspack_configModuleInfo.Configs.Add(sysconfig_password);
            syspack_configModuleInfo.HasRead = true;
            syspack_configModuleInfo.HasWrite = true;
            syspack_configModuleInfo.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // GetSpecialPara is sent for the selected pack; this handler does not
                            // copy the reply into the rows.
                            var pack = commLink.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // Runs directly on the calling UI thread, with no IsConnect check and no polling stop,
            // because it only touches the local database.
            syspack_configModuleInfo.Write = new RelayCommand(() =>
            {
                //写入此条信息到数据库
                StringBuilder cmd = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS makes every click safe to repeat at the schema level:
                // the first write creates the table and later writes leave it unchanged. All value
                // columns are NOT NULL VARCHAR(80).
                cmd.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                cmd.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                cmd.AppendLine("`date_time` DATE NOT NULL,");
                cmd.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                cmd.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                cmd.AppendLine("`License` VARCHAR(80) NOT NULL,");
                cmd.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                cmd.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                cmd.AppendLine("`Password` VARCHAR(80) NOT NULL");
                cmd.AppendLine(");");

                // The return value of the create statement is not checked; only the insert result
                // decides which notice appears.
                SQLiteHelper.ExecuteNonQuery(cmd.ToString());
                // quote maps null to an empty string, so the NOT NULL columns receive '' rather
                // than a null, and it doubles single quotes inside SQL literals, so a'b becomes
                // a''b.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                StringBuilder insertCmd = new StringBuilder();
                insertCmd.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Timestamp is local time in yyyy-MM-dd HH:mm:ss form, written as a quoted text
                // literal into date_time.
                insertCmd.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Pack 8 rows 1 through 6 map in order onto MacAddress, FirmwareVersion, License,
                // rssi, ssid and Password. Moving a row in the pack changes which value lands in
                // which column.
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                insertCmd.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                insertCmd.AppendLine(");");

                // Any affected-row count above 0 shows the success notice; 0 or less shows the
                // Fault notice, both titled with the WriteParameter resource.
                if (SQLiteHelper.ExecuteNonQuery(insertCmd.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }

            });
            ss.Add(syspack_configModuleInfo);

            // Hidden pack for the module serial: Read sends GetCloudKey for the selected pack, and
            // Write sends SetCloudKey built from the whole BMS.
            var sysconfig_configModuleTest = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };
            var sysconfig_B35ModuleSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            sysconfig_configModuleTest.Configs.Add(sysconfig_B35ModuleSN);
            sysconfig_configModuleTest.HasRead = true;
            sysconfig_configModuleTest.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = commLink.GetCloudKey(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            sysconfig_configModuleTest.HasWrite = true;
            sysconfig_configModuleTest.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Length check runs before StopPolling, so a rejected value leaves polling
                        // untouched. A 13-character serial passes and 14 characters fail.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this code runs on
                            // a pool thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (taskManager.StopPolling(true))
                        {
                            var pack = commLink.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ss.Add(sysconfig_configModuleTest);

            // Hidden Bluetooth pack: the name typed into row 0 is sent to the module by Read, and
            // the rssi row has no command of its own.
            var sysconfig_configBlueTooth = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };

            var sysconfig_BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            sysconfig_configBlueTooth.Configs.Add(sysconfig_BlueToothName);
            var sysconfig_BlueToothrssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            sysconfig_configBlueTooth.Configs.Add(sysconfig_BlueToothrssi);

            sysconfig_configBlueTooth.HasRead = true;
            sysconfig_configBlueTooth.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // SystemCfgs[10].Configs[0] is the name box above. Null or empty input
                        // shows a prompt on the UI thread and ends before polling is stopped.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        // Polling is stopped only after the input check passes; if StopPolling
                        // fails, the task ends without sending anything.
                        if (!taskManager.StopPolling(true)) return;
                        // The pack is assembled here with this class's helpers rather than through
                        // a CommunicationLink method.
                        LorlaTec.Interface.SendPack pack = new LorlaTec.Interface.SendPack()
                        {
                        };
                        byte cmd = 0x67;
                        var srt = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // Payload is a length byte followed by the name's ASCII bytes: "AB12"
                        // gives [0x04, 0x41, 0x42, 0x31, 0x32]. The length is cast to byte, so the
                        // prefix matches the real length only for names up to 255 characters.
                        byte[] tempData = new byte[srt.Length + 1];
                        tempData[0] = (byte)srt.Length;
                        // For plain ASCII text temp.Length equals srt.Length, so the copy at
                        // offset 1 fills tempData exactly.
                        var temp = Encoding.ASCII.GetBytes(srt);
                        Array.Copy(temp, 0, tempData, 1, temp.Length);
                        // GenB35CMD wraps the payload with 0xf04, then GenCommand frames it for
                        // bms.Adr with command byte 0x67. The SSID read below differs only in
                        // using 0xf05 and pack 11.
                        var B35Cmd = GenB35CMD(tempData, 0xf04);
                        var cc = GenCommand(B35Cmd, bms.Adr, cmd);
                        pack.Command = cc;
                        // Cmd holds the same 0x67 byte that was passed to GenCommand, next to the
                        // full frame in Command.
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // Polling stays stopped for 3000 ms after queuing, unlike the handlers
                        // above that resume at once, and this pool thread stays blocked for that
                        // time.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            ss.Add(sysconfig_configBlueTooth);


            // SSID pack repeats the Bluetooth flow: a required text box in row 0, an rssi row with
            // no command, and a Read that sends the typed value.
            var sysconfig_configSSID = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };

            var ssid = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            sysconfig_configSSID.Configs.Add(ssid);
            var sysconfig_SSIDrssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            sysconfig_configSSID.Configs.Add(sysconfig_SSIDrssi);

            sysconfig_configSSID.HasRead = true;
            sysconfig_configSSID.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager con = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink = BootStrapper.Resolve<CommunicationLink>(con.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(new Action(() =>
                    {
                        // Pack 11, row 0 is the SSID box above; null or empty input is refused
                        // with a prompt before polling stops.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(
                                    ResourceManager.Current.GetStringResourceByKey("PleaseInput") +
                                    ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        LorlaTec.Interface.SendPack pack = new LorlaTec.Interface.SendPack()
                        {
                        };
                        byte cmd = 0x67;
                        var srt = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same length-prefixed ASCII payload as the Bluetooth read, so "net1"
                        // becomes [0x04, 0x6E, 0x65, 0x74, 0x31].
                        byte[] tempData = new byte[srt.Length + 1];
                        tempData[0] = (byte)srt.Length;
                        var temp = Encoding.ASCII.GetBytes(srt);
                        Array.Copy(temp, 0, tempData, 1, temp.Length);
                        // 0xf05 is the only value in this frame that differs from the Bluetooth
                        // read, which uses 0xf04.
                        var B35Cmd = GenB35CMD(tempData, 0xf05);
                        var cc = GenCommand(B35Cmd, bms.Adr, cmd);
                        pack.Command = cc;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // The same 3000 ms hold as the Bluetooth read keeps polling paused after
                        // the SSID pack is queued.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    }));
                }
            });
            ss.Add(sysconfig_configSSID);
            // A new collection with new commands is built on every call; nothing is cached in this
            // method.
            return ss;
        }
    }
}
