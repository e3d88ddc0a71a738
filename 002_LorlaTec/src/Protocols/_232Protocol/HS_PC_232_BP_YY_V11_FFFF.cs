/*
 * Builds the settings page for an RS-232 battery-management protocol as titled groups
 * (SystemSettingPack) of entries (SystemConfig), each bound to BmsInstance and labelled from
 * string resources. Entries and groups carry MVVM Light RelayCommands to calibrate, reset, read or
 * write. Most device commands resolve the BMS, TaskManager and a CommunicationLink, the link
 * picked by ConfigManager.SelectedProtocolName, only when they run. When the BMS reports a
 * connection, a background task stops polling, enqueues the SendPack built by the link (or by
 * ControlCommand), then resumes polling. The order in which groups and entries are added matters:
 * the reset and cycle-count commands reach values through fixed positions in bms.SystemCfgs that
 * line up with that order.
 */
using System.Threading.Tasks;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Service;

using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using System.Collections.ObjectModel;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS_PC_232_BP_YY_V11_FFFF : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, and building it sends nothing: device traffic
        /// starts only when a bound command runs. Groups go in this order: voltage (0), current
        /// (1), cell count (2), startup current and limit gear (3), intermittent charge (4),
        /// capacity (5), charge cycles (6), product info (7), protection gear (8), calibration
        /// values (9). The reset and cycle-count commands use positions 1 and 6, so inserting or
        /// reordering groups changes what they touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> pack = new ObservableCollection<SystemSettingPack>();
            // Voltage group: its two entries have only a Calibration command; no Read or Write is
            // attached.
            SystemSettingPack Voltage = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Base-voltage entry. Its calibration asks the BMS to calibrate the reference voltage,
            // using whatever value the model holds when the command runs.
            SystemConfig BaseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    // Services are resolved inside the command, not when the page is built, so
                    // each click uses the BMS, task manager and link registered at that moment.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is resolved by the protocol name selected in ConfigManager at click
                    // time. The frame therefore comes from whichever protocol is selected then,
                    // not necessarily from this class.
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    // The connection check runs on the thread that invoked the command, before any
                    // task starts. When the BMS is not connected the click does nothing and shows
                    // no message.
                    if (bms.IsConnect)
                    {
                        // Moves the stop-send-resume sequence onto a thread-pool task, so the
                        // caller does not wait for polling to stop. The command returns before the
                        // frame is queued.
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) must succeed before a frame is queued, which keeps
                            // the calibration frame from interleaving with polling traffic. When
                            // it returns false, nothing is sent and ContinuePolling is skipped.
                            if (taskManager.StopPolling(true))
                            {
                                // The link builds the frame from the whole bms object rather than
                                // from this entry, so the value to send must already be in the BMS
                                // model.
                                SendPack pack = link.CalibrationReferenceVoltage(bms);
                                // The frame is enqueued before polling resumes, so it sits in the
                                // transfer queue ahead of the next polling cycle.
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            Voltage.Configs.Add(BaseVoltage);
            // Total-voltage entry: the same stop, enqueue and resume sequence as the base-voltage
            // calibration. Only the link method that builds the frame differs.
            SystemConfig TotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The total-voltage calibration frame is also built from the whole
                                // bms object.
                                SendPack pack = link.CalibrationTotalVoltage(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })//对总压进行校准
            };
            Voltage.Configs.Add(TotalVoltage);
            pack.Add(Voltage);
            // Current group, position 1 in the returned collection. Its entries are at positions 0
            // (charge), 1 (zero point) and 2 (discharge), and the two Reset commands below rely on
            // those positions.
            SystemSettingPack Current = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge-current entry. It carries both a Calibration and a Reset command, and both
            // build their frame with CalibrationChargingCurrent.
            SystemConfig ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager g = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(g.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Calibration sends the current model value as is. Reset below
                                // first forces that value to zero.
                                SendPack pack = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),//充电电流校准
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager g = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(g.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        // The zeroing happens on the background task after polling has stopped,
                        // not at the moment the button is pressed.
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // SystemCfgs[1].Configs[0] lines up with the second group added
                                // here (current) and its first entry (charge current). Example:
                                // moving the zero-current entry before charge current would make
                                // this line zero the zero-point value instead.
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                // The same builder as the Calibration command. With SetValue at 0,
                                // the frame carries a zero charge-current calibration.
                                SendPack pack = link.CalibrationChargingCurrent(bms);//充电电流回零
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            Current.Configs.Add(ChargeCurrent);
            // Zero-point entry. It has a calibration command only, built by
            // CurrentZeroCalibration, and no Reset, because it already targets the zero point.
            SystemConfig ZeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager g = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(g.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = link.CurrentZeroCalibration(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })//电流零点校准
            };
            Current.Configs.Add(ZeroCurrent);
            // Discharge-current entry. It mirrors charge current, with Calibration and Reset both
            // built by CalibrationDisChargingCurrent.
            SystemConfig DisChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager g = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(g.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),//放电电流校准
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager g = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(g.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Configs[2] is the third entry in the current group (after charge
                                // and zero current), which is this discharge entry. The value is
                                // zeroed before the frame is built, as in the charge reset.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack pack = link.CalibrationDisChargingCurrent(bms);//放电电流回零
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            Current.Configs.Add(DisChargeCurrent);
            pack.Add(Current);
            // Cell-count group with a single write-only entry.
            SystemSettingPack BmsBuildFun = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            SystemConfig BMS_NUM_Setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager num = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // SetNumberOfBattery reads the count from the bms model. This
                                // entry has no Read, so the value is never requested back from the
                                // device here.
                                SendPack pack = link.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            BmsBuildFun.Configs.Add(BMS_NUM_Setting);
            pack.Add(BmsBuildFun);
            // Group holding the startup-current entry and the current-limit gear checkbox,
            // position 3 in the returned collection.
            SystemSettingPack pACK = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // Startup-current entry with both Write and Read. The write frame is built from the
            // whole bms, while the read frame is addressed with bms.SelectPack only.
            SystemConfig startup = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, this.BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // SetCurrentLimitParameters takes the whole bms, so it may carry
                                // more than this one field.
                                SendPack pack = link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Read queues a request frame for the selected pack and returns
                                // without waiting for a reply. The entry's value does not change
                                // inside this command.
                                SendPack pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            startup.SetItemSource(1, 1, 350);
            // Unlike the other entries, this one is built with a string key, a label from
            // GlobalMaster and no BmsInstance. Its Write looks itself up again by the same key
            // through GlobalMaster.GetSystemConfig, so the two strings must stay identical.
            SystemConfig currentLimitedGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Only BMS and TaskManager are resolved, because the frame comes from this
                    // protocol's own ControlCommand rather than from a CommunicationLink.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // BValue picks the control category: true sends
                                // CurrentLimitedGearOpen and false sends CurrentLimitedGearClose.
                                // Either way the command is addressed to bms.SelectPack.
                                SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CurrentLimitedGearOpen : ControlCategory.CurrentLimitedGearClose, bms.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Read sends nothing to the device and does not stop polling. It only sets
                    // DefaultStatus on this protocol object from a background task, and only while
                    // the BMS reports a connection.
                    BMS bms = BootStrapper.Resolve<BMS>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            currentLimitedGear.SetItemSource(5, 1, 100);
            pACK.Configs.Add(startup);
            pACK.Configs.Add(currentLimitedGear);
            pack.Add(pACK);

            // Intermittent-charge group with a single write-only combo box entry.
            SystemSettingPack IntermittentCharging = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // This is a combo box rather than a text box, and it has no Read command.
            // SetCapacityReleasePercentage builds the frame from the bms model.
            SystemConfig IntermittentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, this.BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = link.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            IntermittentChargeLimit.SetItemSource(75, 1, 96);
            IntermittentCharging.Configs.Add(IntermittentChargeLimit);
            pack.Add(IntermittentCharging);

            // Capacity group. Its three entries have no commands of their own: reading and writing
            // happen for the group as a whole, through the Read and Write assigned to the group
            // after it is filled.
            SystemSettingPack CapacityInfoSettingFun = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            SystemConfig RemianingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, this.BmsInstance)
            {
                IsTextBox = true
            };

            SystemConfig FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, this.BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, this.BmsInstance)
            {
                IsTextBox = true
            };

            CapacityInfoSettingFun.Configs.Add(RemianingCapacity);
            CapacityInfoSettingFun.Configs.Add(FullyCapacity);
            CapacityInfoSettingFun.Configs.Add(DesignCapacity);
            // The group-level HasRead and HasWrite flags pair with the group's Read and Write
            // commands below. These are set on the group, not on its entries.
            CapacityInfoSettingFun.HasRead = true;
            CapacityInfoSettingFun.HasWrite = true;
            // Group write: one SetPACKCapacityInfo frame built from the whole bms, rather than one
            // frame per capacity entry.
            CapacityInfoSettingFun.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager soc = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(soc.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            // Group read: one request for the selected pack covers all three capacity values.
            CapacityInfoSettingFun.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            pack.Add(CapacityInfoSettingFun);
            // Charge-cycle group, position 6 in the returned collection. The write guard below
            // reads its first entry by that position.
            SystemSettingPack recycledPack = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            SystemConfig chargeCyclesNumber = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(()=>
                {
                    // The BMS is resolved first because the range check needs it. The other
                    // services and the connection check come only after the value passes.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // Only values from 0 to 65534 are sent, and anything else is dropped silently.
                    // Example: 1200 passes and a SetNumberOfCharges frame is queued, while -1 or
                    // 65535 sends nothing. SystemCfgs[6].Configs[0] lines up with this entry as
                    // the seventh group's first entry.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                        // The connection check happens only after the range check passes, so an
                        // out-of-range value is dropped whether or not the BMS is connected.
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (taskManager.StopPolling(true))
                                {
                                    SendPack pack = link.SetNumberOfCharges(bms);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling(true);
                                }
                            });
                        }
                    }
                })
            };
            chargeCyclesNumber.SetItemSource(0, 1, 65535);
            recycledPack.Configs.Add(chargeCyclesNumber);
            pack.Add(recycledPack);

            // Product-information group: two write-only text entries, one for the BMS and one for
            // the pack.
            SystemSettingPack otherInformation = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            SystemConfig BMSProductionInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager acin = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(acin.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // SetBMSProductInformation builds the frame from the bms model.
                                // This entry has no Read, so product text is not fetched back
                                // here.
                                SendPack pack = link.SetBMSProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };

            SystemConfig PACKProductionInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager adrs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(adrs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The pack product information goes out through its own link
                                // method, separate from the BMS product frame above.
                                SendPack pack = link.SetPACKProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            otherInformation.Configs.Add(BMSProductionInfo);
            otherInformation.Configs.Add(PACKProductionInfo);
            pack.Add(otherInformation);

            // Protection-gear group with one checkbox entry that can be both read and written.
            SystemSettingPack protectGear = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Soldershts")
            };

            SystemConfig StrictGearOpen0x99_145 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Soldershts"), 0.0, this.BmsInstance)
            {
                IsCheckBox = true,
                CanWrite = true,
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager avvi = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(avvi.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The status request is addressed to the selected pack only.
                                SendPack pack = link.GetSoldershtsStatus(bms.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }),
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {

                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager avvk = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(avvk.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Write builds the status frame from the whole bms, unlike Read,
                                // which passes only SelectPack.
                                SendPack pack = link.SetSoldershtsStatus(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            StrictGearOpen0x99_145.SetItemSource(5, 1, 100);
            protectGear.Configs.Add(StrictGearOpen0x99_145);
            pack.Add(protectGear);

            // Calibration-value group: five text entries read and written together through
            // group-level commands, like the capacity group. The entries go in this order: voltage
            // down, SOC down, SOC setting down, voltage up, SOC up.
            SystemSettingPack calibrationInfo = new SystemSettingPack(this.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CalibrationValue")
            };

            SystemConfig ValueVoltageDown = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CalibrationValueVoltageDown"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
            };

            SystemConfig ValueSocDown = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CalibrationValueSOCDown"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
            };

            SystemConfig CalibrationSettingValueSocDown = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CalibrationSettingValueSOCDown"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
            };

            SystemConfig ValueVoltageUp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CalibrationValueVoltageUp"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
            };

            SystemConfig ValueSocUp = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CalibrationValueSOCUp"), 0.0, this.BmsInstance)
            {
                IsTextBox = true,
            };

            calibrationInfo.Configs.Add(ValueVoltageDown);
            calibrationInfo.Configs.Add(ValueSocDown);
            calibrationInfo.Configs.Add(CalibrationSettingValueSocDown);
            calibrationInfo.Configs.Add(ValueVoltageUp);
            calibrationInfo.Configs.Add(ValueSocUp);


            calibrationInfo.HasRead = true;
            calibrationInfo.HasWrite = true;
            // One SetCalibrationParameters frame carries the group's write, built from the whole
            // bms.
            calibrationInfo.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager avvm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(avvm.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = link.SetCalibrationParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // One GetCalibrationParameters request for the selected pack covers the whole group's
            // read.
            calibrationInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager avvo = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(avvo.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = link.GetCalibrationParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            pack.Add(calibrationInfo);
            // The caller receives the groups in the order they were added. Positions 1 and 6 are
            // where the current reset commands and the cycle-count guard look up their values.
            return pack;
        }
    }
}
