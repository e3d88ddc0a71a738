/*
 * Builds the setting pages for this RS-485 protocol variant. GenSettingPack passes the base
 * parameter page through WithOverChargeDelay. GenSystemSettingPack assembles twelve titled groups
 * of SystemConfig entries, each wired to calibration, reset, read or write commands. When a
 * command runs, it resolves the current BMS and TaskManager, and in most cases the
 * CommunicationLink for the selected protocol. If the BMS is connected, it starts a background
 * task that pauses polling, builds one SendPack, queues it with Transfer_Enqueue and resumes
 * polling. Several handlers read entries by position, as SystemCfgs[n].Configs[m], so the order in
 * which groups and entries are added here is part of how they work.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UnitsNet;
using static LorlaTec.Common.GlobalMaster;
using LorlaTec.Service;
using LorlaTec.Common;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V14 : RS485Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答的第四个值过充延时（BmsCfgs[1] 的 3 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds its page first, and the collection that WithOverChargeDelay
            // returns is handed back unchanged. Any entry the base class creates reaches the
            // caller only through that helper.
            return WithOverChargeDelay(base.GenSettingPack());
        }

        /// <summary>
        /// Each call returns a new collection of twelve groups. Handlers below index
        /// result.SystemCfgs by position: 1 is the current group, 6 the cycle group, 8 the
        /// temporary-limit group and 10 the high-temperature group. Those positions line up with
        /// the order in which the groups are added here, so inserting, removing or reordering a
        /// group shifts what those handlers read and write.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var ret = new ObservableCollection<SystemSettingPack>();
            // Group 0 holds two voltage entries. Both offer only a Calibration command, with no
            // separate read or write.
            var sd = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),

            };

            // The base-voltage entry, position 0 in this group. Its calibration frame comes from
            // CalibrationReferenceVoltage on the link.
            var config2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built. The link is looked up by SelectedProtocolName, so it matches the
                    // protocol selected at the moment of the click.
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    // Connection is checked once, on the calling thread, before the task starts.
                    // When the BMS is not connected, the command does nothing and shows nothing,
                    // and the flag is not checked again inside the task.
                    if (result.IsConnect)
                    {
                        // The stop, queue and resume sequence runs on a background task, so the
                        // command handler returns at once.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is paused before the frame is built and queued. If
                            // StopPolling reports false, the task ends here: nothing is sent, and
                            // ContinuePolling is not called either.
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link builds the calibration frame from the resolved BMS. In
                            // every handler of this method the local is named voltage, whatever
                            // the frame carries.
                            var voltage = arg.CalibrationReferenceVoltage(result);
                            taskManager.Transfer_Enqueue(voltage);
                            // Polling is resumed right after the frame is queued. Every handler in
                            // this method ends with this same queue-then-resume pair.
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };
            // The total-voltage entry, position 1 in this group. It follows the same pause, build,
            // queue and resume sequence, with CalibrationTotalVoltage building the frame.
            var config1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var voltage = arg.CalibrationTotalVoltage(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };
            // Base voltage is added before total voltage, so they sit at Configs[0] and Configs[1]
            // of group 0.
            sd.Configs.Add(config2);
            sd.Configs.Add(config1);
            ret.Add(sd);
            // Group 1 holds the current entries in a fixed order: charge current at 0, zero
            // current at 1 and discharge current at 2. The two Reset handlers below depend on that
            // order.
            var se = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),

            };

            // The charge-current entry offers both Calibration and Reset. Both send the frame from
            // CalibrationChargingCurrent; they differ only in the value in place when that frame
            // is built.
            var config14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The charge-current calibration frame is built from whatever the BMS
                            // state holds when the task reaches this line.
                            var voltage = arg.CalibrationChargingCurrent(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Reset writes 0 into SystemCfgs[1].Configs[0], the charge-current
                            // entry, after polling is paused. It then sends the same calibration
                            // frame, so a reset is a charge-current calibration built with the
                            // value 0.
                            result.SystemCfgs[1].Configs[0].SetValue = 0;

                            var voltage = arg.CalibrationChargingCurrent(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };
            // The zero-current entry has a Calibration command only, with no Reset.
            // CurrentZeroCalibration builds its frame.
            var config15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var voltage = arg.CurrentZeroCalibration(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };
            // The discharge-current entry mirrors the charge-current entry, with both Calibration
            // and Reset going through CalibrationDisChargingCurrent.
            var config16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            var voltage = arg.CalibrationDisChargingCurrent(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SystemCfgs[1].Configs[2] is the discharge-current entry, the third
                            // one added to the current group. Zeroing it before building the frame
                            // turns the calibration into a reset.
                            result.SystemCfgs[1].Configs[2].SetValue = 0;

                            var voltage = arg.CalibrationDisChargingCurrent(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };

            // This add order fixes the indices used by the Reset handlers above: 0 for charge, 1
            // for zero and 2 for discharge.
            se.Configs.Add(config14);
            se.Configs.Add(config15);
            se.Configs.Add(config16);

            ret.Add(se);



            // Group 2 holds a single battery-count entry with a Write command only.
            var sh = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),

            };

            var configf1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetNumberOfBattery builds the frame from the resolved BMS, and the
                            // frame is queued while polling is paused.
                            var voltage = arg.SetNumberOfBattery(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };

            sh.Configs.Add(configf1);

            ret.Add(sh);


            // Group 3 has two entries. Startup current is written and read through the link, while
            // the limit-gear checkbox is written through this class's own ControlCommand.
            var sq = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),

            };
            var config17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            config17.SetItemSource(1, 1, 230);
            config17.CanWrite = true;
            config17.IsTextBox = true;
            // The write passes the whole BMS to SetCurrentLimitParameters. The read below passes
            // only result.SelectPack, so a read targets the selected pack.
            config17.Write = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var voltage = arg.SetCurrentLimitParameters(result);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            config17.CanRead = true;
            config17.Read = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var voltage = arg.ReadCurrentLimitParameters(result.SelectPack);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            // This entry uses a constructor that takes the string key "0x99_0809" and no
            // BmsInstance. The Write handler finds the entry again by that same key through
            // GetSystemConfig, so the two strings must stay identical.
            var config18 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(nameof(StringResourceKeys.SysConfig_LimitGear)), 0);
            config18.SetItemSource(5, 1, 100);
            config18.IsCheckBox = true;
            config18.CanWrite = true;
            // This write resolves no ConfigManager or CommunicationLink. The frame comes from
            // ControlCommand in this class.
            config18.Write = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // A checked box (BValue true) sends the 充放电开启 category and an unchecked
                        // box sends 充放电关闭. Either way, the command is addressed to
                        // result.SelectPack.
                        var voltage = ControlCommand(GetSystemConfig("0x99_0809").BValue ? ControlCategory.充放电开启 : ControlCategory.充放电关闭, result.SelectPack);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            config18.CanRead = true;
            // This Read sends no frame. It only sets DefaultStatus to true on a background task,
            // without pausing polling or touching the TaskManager.
            config18.Read = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();

                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                        return;
                    });
                }

            });

            sq.Configs.Add(config17);
            sq.Configs.Add(config18);

            ret.Add(sq);

            // Group 4 holds one combo-box entry, filled by SetItemSource(75, 1, 96). Its Write
            // sends the frame from SetCapacityReleasePercentage.
            var sr = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),

            };

            var fg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            fg1.IsComboBox = true;
            fg1.SetItemSource(75, 1, 96);
            fg1.CanWrite = true;
            fg1.Write = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The frame is built from the resolved BMS once polling is paused, as in
                        // the other link-based handlers.
                        var voltage = arg.SetCapacityReleasePercentage(result);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });

            sr.Configs.Add(fg1);

            ret.Add(sr);


            // Group 5 holds three capacity entries that have no commands of their own. Reading and
            // writing happen at group level through HasRead, HasWrite and the group's Read and
            // Write.
            var ss = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            var config20 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            var config21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            var config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };


            ss.Configs.Add(config20);
            ss.Configs.Add(config21);
            ss.Configs.Add(config22);
            ss.HasRead = true;
            ss.HasWrite = true;
            // The group write sends one frame from SetPACKCapacityInfo, built from the resolved
            // BMS, instead of one frame per entry.
            ss.Write = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var voltage = arg.SetPACKCapacityInfo(result);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            // The group read sends GetPACKCapacityInfo for result.SelectPack, so it asks only the
            // selected pack.
            ss.Read = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var voltage = arg.GetPACKCapacityInfo(result.SelectPack);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }

            });
            ret.Add(ss);


            // Group 6 holds the charge-cycle counter. It is the seventh group added, which is why
            // the Write guard reads SystemCfgs[6].
            var st = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),

            };

            var config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            config23.SetItemSource(0, 1, 65535);
            config23.IsTextBox = true;
            config23.CanWrite = true;
            config23.Write = new RelayCommand(() =>
            {
                var result = BootStrapper.Resolve<BMS>();
                // This range guard runs before the connection check and before any task starts. A
                // value from 0 to 65534 passes; 65535 or -1 makes the command return silently with
                // no frame and no polling pause.
                if (!(result.SystemCfgs[6].Configs[0].SetValue < 65535 && result.SystemCfgs[6].Configs[0].SetValue >= 0)) return;
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetNumberOfCharges builds the frame from the resolved BMS, which already
                        // holds the value the guard accepted.
                        var voltage = arg.SetNumberOfCharges(result);
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }
            });

            st.Configs.Add(config23);

            ret.Add(st);
            // Group 7 holds two free-text product-information entries (IsText). Each has its own
            // Write and no Read.
            var su = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),

            };

            var config24 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The BMS product-information frame comes from
                            // SetBMSProductInformation.
                            var voltage = arg.SetBMSProductInformation(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })

            };
            var config25 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var result = BootStrapper.Resolve<BMS>();
                    var arg1 = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                    if (result.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The pack product-information frame comes from
                            // SetPACKProductInformation.
                            var voltage = arg.SetPACKProductInformation(result);
                            taskManager.Transfer_Enqueue(voltage);
                            taskManager.ContinuePolling(true);
                            return;
                        });


                    }

                })
            };

            su.Configs.Add(config24);
            su.Configs.Add(config25);
            ret.Add(su);

            // Group 8 holds the temporary limits in a fixed order: enable checkbox at 0, charge
            // cut-off SOC at 1, discharge cut-off SOC at 2, charge cut-off voltage at 3 and
            // discharge cut-off voltage at 4. The 0xF0 payload below reads them by these
            // positions.
            var sv = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_TemporarySetting")
            };
            var config26 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(StringResourceKeys.IsEnable)), 0, BmsInstance)
            {
                IsCheckBox = true,
                CheckBoxLowContent = string.Empty,
                CheckBoxHightContent = string.Empty
            };
            var config27 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_SOC"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var config28 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_SOC"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var config29 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_Voltage"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var config30 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_Voltage"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            sv.Configs.Add(config26);
            sv.Configs.Add(config27);
            sv.Configs.Add(config28);
            sv.Configs.Add(config29);
            sv.Configs.Add(config30);
            sv.HasRead = true;
            sv.Read = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // This read does not go through the link. It frames command 0xF2 with an
                        // empty payload itself.
                        SendPack voltage = new SendPack();
                        byte cmd = 0xF2;
                        // GenCommand wraps the payload with the BMS address result.Adr and the
                        // command byte. The SendPack then carries both the framed bytes in Command
                        // and the bare command byte in Cmd.
                        byte[] command = GenCommand(new byte[0], result.Adr, cmd);
                        voltage.Command = command;
                        voltage.Cmd = cmd;
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            sv.HasWrite = true;
            sv.Write = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack voltage = new SendPack();
                        byte cmd = 0xF0;
                        // The 0xF0 payload has seven bytes: charge SOC, discharge SOC, charge
                        // voltage divided by 10 as two big-endian bytes, discharge voltage divided
                        // by 10 likewise, and the enable flag. For example, a charge voltage of
                        // 3650 becomes 365 (0x016D) and is sent as 0x01, 0x6D. The division is
                        // integer division, so 3659 is also sent as 365. Each byte cast keeps only
                        // the low 8 bits.
                        byte[] command = GenCommand(new byte[7]
                        {
                            (byte)(int)result.SystemCfgs[8].Configs[1].SetValue,
                            (byte)(int)result.SystemCfgs[8].Configs[2].SetValue,
                        (byte)((int)result.SystemCfgs[8].Configs[3].SetValue/10>>8),
                         (byte)((int)result.SystemCfgs[8].Configs[3].SetValue/10),
                         (byte)((int)result.SystemCfgs[8].Configs[4].SetValue/10>>8),
                         (byte)((int)result.SystemCfgs[8].Configs[4].SetValue/10),

                        (byte)(result.SystemCfgs[8].Configs[0].BValue ==true?1:0),


                        }, result.Adr, cmd);
                        voltage.Command = command;
                        voltage.Cmd = cmd;
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            ret.Add(sv);

            // Group 9 holds one record-count entry and offers only a group-level Read.
            var sw = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum"),

            };
            var config31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            sw.Configs.Add(config31);
            sw.HasRead = true;
            sw.Read = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack voltage = new SendPack();
                        // The record count is requested with command 0xF3 and an empty payload,
                        // framed directly through GenCommand.
                        byte cmd = 0xF3;
                        byte[] command = GenCommand(new byte[0], result.Adr, cmd);
                        voltage.Command = command;
                        voltage.Cmd = cmd;
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            ret.Add(sw);

            // Group 10 holds the high-temperature settings in a fixed order: enable checkbox at 0,
            // warning level at 1 and protection level at 2. The 0xF4 payload reads them by these
            // positions.
            var sb = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey(nameof(StringResourceKeys.SysConfig_HighTemperature)),

            };
            var config33 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(StringResourceKeys.IsEnable)), 0, BmsInstance)
            {
                IsCheckBox = true,
                CheckBoxLowContent = string.Empty,
                CheckBoxHightContent = string.Empty,
            };
            var config34 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighTemperatureWarning"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            var config35 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(nameof(StringResourceKeys.SysConfig_HighTemperatureProtect)), 0, BmsInstance)
            {
                IsTextBox = true
            };
            sb.Configs.Add(config33);
            sb.Configs.Add(config34);
            sb.Configs.Add(config35);
            sb.HasRead = true;
            sb.Read = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack voltage = new SendPack();
                        // The high-temperature settings are requested with command 0xF5 and an
                        // empty payload.
                        byte cmd = 0xF5;
                        byte[] command = GenCommand(new byte[0], result.Adr, cmd);
                        voltage.Command = command;
                        voltage.Cmd = cmd;
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            sb.HasWrite = true;
            sb.Write = new RelayCommand(() => {
                var result = BootStrapper.Resolve<BMS>();
                var arg1 = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var arg = BootStrapper.Resolve<CommunicationLink>(arg1.SelectedProtocolName);
                if (result.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack voltage = new SendPack();
                        byte cmd = 0xF4;
                        // The 0xF4 payload has five bytes: the enable flag, then the warning and
                        // protection values, each computed as (value + 273) * 10, truncated to int
                        // and sent high byte first. For example, 60 gives 3330 (0x0D02), sent as
                        // 0x0D, 0x02, and -20 gives 2530, sent as 0x09, 0xE2.
                        byte[] command = GenCommand(new byte[5]
                        {
                            (byte)(result.SystemCfgs[10].Configs[0].BValue ==true?1:0),
                            (byte)((int)((result.SystemCfgs[10].Configs[1].SetValue+273)*10)>>8),
                            (byte)(int)((result.SystemCfgs[10].Configs[1].SetValue+273)*10),
                            (byte)((int)((result.SystemCfgs[10].Configs[2].SetValue+273)*10)>>8),
                            (byte)(int)((result.SystemCfgs[10].Configs[2].SetValue+273)*10),
                        }, result.Adr, cmd);
                        voltage.Command = command;
                        voltage.Cmd = cmd;
                        taskManager.Transfer_Enqueue(voltage);
                        taskManager.ContinuePolling(true);
                        return;
                    });


                }

            });
            ret.Add(sb);

            // Group 11 is the heating page. The enable checkbox is added first, then the open
            // temperature and the close temperature.
            var so = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey(nameof(StringResourceKeys.MO_Heating)),

            };

            // This label is built by passing two resource keys, Open and TemperatureHeader, to
            // GlobalMaster.GetStringResourceByKey. The close-temperature label below uses Close in
            // the same way.
            var config38 = new SystemConfig(GlobalMaster.GetStringResourceByKey(nameof(StringResourceKeys.Open), nameof(StringResourceKeys.TemperatureHeader)),
                0, BmsInstance)
            {

                IsTextBox = true,

            };

            var config39 = new SystemConfig(GlobalMaster.GetStringResourceByKey(nameof(StringResourceKeys.Close), nameof(StringResourceKeys.TemperatureHeader)),
                0, BmsInstance)
            {

                IsTextBox = true,

            };

            var config1e = new SystemConfig(GlobalMaster.GetStringResourceByKey(nameof(StringResourceKeys.IsEnable)), 0, BmsInstance)
            {
                IsCheckBox = true,
                CheckBoxLowContent = string.Empty,
                CheckBoxHightContent = string.Empty

            };

            so.Configs.Add(config1e);
            so.Configs.Add(config38);
            so.Configs.Add(config39);
            so.HasRead = true;
            // Unlike the other handlers, the heating commands use this class's BmsInstance instead
            // of a resolved BMS. They build their frames with GetHeating and SetHeating from this
            // class rather than through the link.
            so.Read = new RelayCommand(() => {
                var result = BootStrapper.Resolve<TaskManager>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!result.StopPolling(true))
                            return;
                        var arg2 = GetHeating(BmsInstance.Adr);
                        // A separate task raises ShowSuccess for one second as soon as the read
                        // frame is built, before it is queued and whatever the BMS replies. The
                        // Thread.Sleep blocks only that inner task.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                        result.Transfer_Enqueue(arg2);
                        result.ContinuePolling(true);
                        return;
                    });
                }
            });
            so.HasWrite = true;
            so.Write = new RelayCommand(() => {
                var result = BootStrapper.Resolve<TaskManager>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!result.StopPolling(true))
                            return;
                        // SetHeating builds the write frame from BmsInstance, and the frame is
                        // queued while polling is paused.
                        var arg2 = SetHeating(BmsInstance);

                        result.Transfer_Enqueue(arg2);
                        result.ContinuePolling(true);
                        return;
                    });
                }
            });
            ret.Add(so);
            // The caller receives the groups in the order they were added, from group 0 (voltage)
            // to group 11 (heating).
            return ret;
        }


        /// <summary>
        /// The language keys this page names (the dictionaries hold them under these names).
        /// </summary>
        private enum StringResourceKeys
        {
            /// <summary>
            /// The key strings are produced with nameof, so renaming a member here changes the key
            /// that is looked up.
            /// </summary>
            Close,
            IsEnable,
            MO_Heating,
            Open,
            SysConfig_HighTemperature,
            SysConfig_HighTemperatureProtect,
            SysConfig_LimitGear,
            TemperatureHeader,
        }
    }

}
