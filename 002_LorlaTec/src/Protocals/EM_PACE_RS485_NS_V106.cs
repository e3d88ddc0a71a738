/*
 * Builds the settings screen model for one RS485 protocol. It is a list of titled setting groups,
 * each holding configuration entries shown as text boxes, check boxes or text. Calibration, reset,
 * read and write commands are attached either to single entries or to whole groups. Every command
 * follows the same path: when run, it resolves the current BMS, the configuration manager, the
 * task manager and the communication link registered under the selected protocol name, and it does
 * nothing if the BMS is not connected. Otherwise a background task stops polling, enqueues a
 * packet built by the link from the BMS or its address, and resumes polling. Several commands
 * reach back into bms.SystemCfgs by fixed group and entry indexes, so the order in which groups
 * and entries are added matters.
 */
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Threading.Tasks;

namespace LorlaTec.Protocals
{
    /// <summary>
    /// Supplies its own settings layout by overriding GenSystemSettingPack from RS485Protocal.
    /// </summary>
    public class EM_PACE_RS485_NS_V106: RS485Protocal
    {
        /// <summary>
        /// Returns a new collection on every call. Packs and entries are constructed with
        /// this.BMSInstance, but the commands built below act on the BMS resolved from BootStrapper
        /// when they run, not on this.BMSInstance.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Fourteen groups are added to this collection at the end, in a fixed order; nothing
            // is added before then.
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> systemSettingPack = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();

            // Each group starts with only a localized title. Its entries and any group-level
            // commands are attached further down, and it reaches the returned collection only when
            // it is added at the end.
            SystemSettingPack SyconfigVol = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };

            SystemSettingPack SyconfigCur = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            SystemSettingPack SyconfigBMSNumber = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };

            SystemSettingPack SyconfigStartUpCurrent = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };

            SystemSettingPack SyconfigIACurrent = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };

            SystemSettingPack SyconfigElec = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };

            SystemSettingPack SyconfigCycle = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };

            SystemSettingPack SyconfigProductInfo = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };

            SystemSettingPack IPParaSet = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("IPPara"),
            };

            SystemSettingPack SendCycl = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard"),
            };

            SystemSettingPack SatNumBrd = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"),
            };

            SystemSettingPack Mileage = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("Mileage"),
            };

            SystemSettingPack CloudKeyPwd = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword"),
            };

            SystemSettingPack CalibSmallCurr = new SystemSettingPack(this.BMSInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent"),
            };

            // Base voltage entry: a text box with a calibration command and no read, write or
            // reset. The link builds the calibration packet from the whole bms object, not from
            // this entry.
            SystemConfig Config1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BMSInstance)
            {
                IsTextBox = true,

                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the list is
                    // built. The link is looked up by configMgr.SelectedProtocolName, so it
                    // matches whichever protocol is selected at that moment.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    // When the BMS is disconnected the command returns quietly: no task is started
                    // and polling is left alone.
                    if ( bms.IsConnect )
                    {
                        // The exchange runs on a thread-pool task, so the thread that raised the
                        // command does not wait on StopPolling or the enqueue.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the task ends without enqueuing
                            // anything and without calling ContinuePolling. A task that did not
                            // stop polling therefore never resumes it.
                            if (!tskMgr.StopPolling()) { return; }
                            // The packet is enqueued only while polling is halted. Every other
                            // command in this method repeats this stop, enqueue, resume sequence.
                            tskMgr.Transfer_Enqueue(link.CalibrationReferenceVoltage(bms));
                            // Reached only on the path where StopPolling returned true, so each
                            // resume is paired with a successful stop.
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            // Total voltage entry: same shape as the base voltage entry. It differs only in the
            // link call that builds the calibration packet.
            SystemConfig Config2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BMSInstance)
            {
                IsTextBox = true,

                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.CalibrationTotalVoltage(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };

            // Charge current entry. It is added first to the current group, which is why its own
            // Reset addresses it as bms.SystemCfgs[1].Configs[0]. It carries both Calibration and
            // Reset.
            SystemConfig Config4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BMSInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.CalibrationChargingCurrent(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),

                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if ( !tskMgr.StopPolling()) { return; }

                            // Reset is Calibration with a zero value. The entry's SetValue is
                            // cleared inside the task after polling stops, and only then is the
                            // same calibration packet built from bms. Example: an entered value of
                            // 5 becomes 0 before CalibrationChargingCurrent runs. If StopPolling
                            // fails, the value is not cleared.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            tskMgr.Transfer_Enqueue(link.CalibrationChargingCurrent(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            // Zero current entry: calibration only, using the link's current-zero calibration
            // packet. It sits at index 1 of the current group, between the two entries that have
            // Reset.
            SystemConfig Config5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BMSInstance)
            {
                IsTextBox = true,

                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.CurrentZeroCalibration(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            // Discharge current entry. It is added third to the current group, which matches the
            // Configs[2] index its own Reset uses.
            SystemConfig Config8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BMSInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.CalibrationDisChargingCurrent(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }

                            // As in the charge current Reset, zeroing happens only after polling
                            // stops. If StopPolling fails, the stored value stays as it was and
                            // nothing is sent.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            tskMgr.Transfer_Enqueue(link.CalibrationDisChargingCurrent(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };

            // Entry order inside each group fixes its Configs indexes. The voltage group holds
            // base voltage at 0 and total voltage at 1.
            SyconfigVol.Configs.Add(Config1);
            SyconfigVol.Configs.Add(Config2);

            // Current group indexes: charge current 0, zero current 1, discharge current 2.
            // Reordering these lines would make the Reset commands zero the wrong entry.
            SyconfigCur.Configs.Add(Config4);
            SyconfigCur.Configs.Add(Config5);
            SyconfigCur.Configs.Add(Config8);

            // Cell count entry: write only. The link builds the packet from the whole bms object
            // through SetNumberOfBattery.
            SystemConfig Config12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BMSInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.SetNumberOfBattery(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };

            SyconfigBMSNumber.Configs.Add(Config12);

            // Start-up current entry with both directions. Write sends SetCurrentLimitParameters
            // built from bms, while Read asks with only bms.Adr.
            SystemConfig Config13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BMSInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.SetCurrentLimitParameters(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),

                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Read is built like Write but passes only the address. This command only
                    // enqueues the request; nothing here handles a reply.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.ReadCurrentLimitParameters(bms.Adr));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            Config13.SetItemSource(1, 1, 350);
            // Limit gear check box. It is added second to the start-up group, so
            // SystemCfgs[3].Configs[1] in its Write reads this entry's own BValue.
            SystemConfig Config14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0, this.BMSInstance)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            // A ticked box sends ControlCategory.Start and an unticked one sends
                            // StopCharging, both addressed by bms.Adr. BValue is read inside the
                            // task after polling stops, so the state at that moment is what gets
                            // sent.
                            tskMgr.Transfer_Enqueue(link.ControlCommand(bms.SystemCfgs[3].Configs[1].BValue ? Interface.ControlCategory.Start : Interface.ControlCategory.StopCharging, bms.Adr));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            Config14.SetItemSource(5, 1, 100);
            SyconfigStartUpCurrent.Configs.Add(Config13);
            SyconfigStartUpCurrent.Configs.Add(Config14);

            // Intermittent charge limit: write only, with neither the text box nor the check box
            // flag set. Its item source is set just below from 75, 1 and 96.
            SystemConfig Config15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BMSInstance)
            {
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            tskMgr.Transfer_Enqueue(link.SetCapacityReleasePercentage(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            Config15.SetItemSource(75, 1, 96);
            SyconfigIACurrent.Configs.Add(Config15);

            // The three capacity entries carry no commands of their own. The group reads and
            // writes them together through the commands attached below.
            SystemConfig Config16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BMSInstance);
            Config16.IsTextBox = true;
            SystemConfig Config17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BMSInstance);
            Config17.IsTextBox = true;
            SystemConfig Config18 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BMSInstance);
            Config18.IsTextBox = true;
            SyconfigElec.Configs.Add(Config16);
            SyconfigElec.Configs.Add(Config17);
            SyconfigElec.Configs.Add(Config18);

            // The group-level flags are set together with the Read and Write commands assigned
            // right after; both are filled in before the group is added to the collection.
            SyconfigElec.HasRead = true;
            SyconfigElec.HasWrite = true;
            // Write sends the pack capacity info built from the whole bms in one packet. Read,
            // below, asks by address only.
            SyconfigElec.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.SetPACKCapacityInfo(bms));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            // Reads capacity info by address. Like every command here, it does nothing while
            // disconnected.
            SyconfigElec.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.GetPACKCapacityInfo(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });

            // Cycle count entry. It is the only entry in the group that becomes SystemCfgs[6],
            // which is the index its Write checks.
            SystemConfig Config19 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BMSInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // The range check runs before the connection check and before the other
                    // services are resolved, so out-of-range values are dropped even when offline.
                    // It accepts 0 through 65534: 65534 passes, while 65535 fails the strict
                    // less-than and -1 fails the lower bound. Both of those return with nothing
                    // sent.
                    if ( !(bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0) )
                    {
                        return;
                    }
                    ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                    if ( bms.IsConnect )
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tskMgr.StopPolling()) { return; }
                            // Only reached for values that passed the range check above.
                            tskMgr.Transfer_Enqueue(link.SetNumberOfCharges(bms));
                            tskMgr.ContinuePolling();
                        });
                    }
                }),
            };
            Config19.SetItemSource(0, 1, 65535);
            SyconfigCycle.Configs.Add(Config19);

            // Product info entry: a text entry, write only. It sits alone in the group that
            // becomes SystemCfgs[7].
            SystemConfig Config20 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BMSInstance);
            Config20.IsText = true;
            Config20.IsTextBox = true;
            Config20.CanWrite = true;
            Config20.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        // Unlike the other writes, the link also receives the entry itself. It is
                        // fetched through bms.SystemCfgs[7].Configs[0], not through the Config20
                        // variable.
                        tskMgr.Transfer_Enqueue(link.SetPACKProductInformation(bms, bms.SystemCfgs[7].Configs[0]));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            SyconfigProductInfo.Configs.Add(Config20);

            // IP parameter group: a check box entry followed by two text entries for address and
            // port. All three are read and written together by the group commands.
            SystemConfig Config21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0, this.BMSInstance);
            Config21.SetItemSource(5, 1, 100);
            Config21.IsCheckBox = true;
            SystemConfig Config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, this.BMSInstance);
            Config22.IsTextBox = true;
            Config22.IsText = true;
            SystemConfig Config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, this.BMSInstance);
            Config23.IsTextBox = true;
            Config23.IsText = true;
            IPParaSet.Configs.Add(Config21);
            IPParaSet.Configs.Add(Config22);
            IPParaSet.Configs.Add(Config23);
            IPParaSet.HasRead = true;
            IPParaSet.HasWrite = true;
            IPParaSet.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        // SetIPParameter gets the whole bms, while the Read below gets only
                        // bms.Adr.
                        tskMgr.Transfer_Enqueue(link.SetIPParameter(bms));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            IPParaSet.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.GetIPParameter(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });

            // The send interval entries use literal titles instead of resource keys, so the same
            // text is shown whatever strings ResourceManager holds.
            SystemConfig Config26 = new SystemConfig("Sport_HZ", 0, this.BMSInstance)
            {
                IsTextBox = true
            };
            SystemConfig Config27 = new SystemConfig("Static_HZ", 0, this.BMSInstance)
            {
                IsTextBox = true
            };
            SystemConfig Config28 = new SystemConfig("Idle_HZ", 0, this.BMSInstance)
            {
                IsTextBox = true
            };
            SendCycl.Configs.Add(Config26);
            SendCycl.Configs.Add(Config27);
            SendCycl.Configs.Add(Config28);
            // Like the capacity and IP groups, the three intervals have no per-entry commands and
            // are read and written as a set by the group commands.
            SendCycl.HasRead = true;
            SendCycl.HasWrite = true;
            SendCycl.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.SetSendIntervalOfBoard(bms));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            SendCycl.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.GetSendIntervalOfBoard(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            // Satellite count entry: read only, with a Read command and no Write. Its title reuses
            // the same resource key as its group.
            SystemConfig Config30 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, this.BMSInstance);
            Config30.IsTextBox = true;
            Config30.CanRead = true;
            Config30.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        // Only the address is sent, as with every read in this method.
                        tskMgr.Transfer_Enqueue(link.GetSatelliteNumOfBoard(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            SatNumBrd.Configs.Add(Config30);

            // Mileage entry, with both a per-entry Read and Write, like the start-up current
            // entry. The read sends bms.Adr and the write sends the whole bms.
            SystemConfig Config31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, this.BMSInstance);
            Config31.IsTextBox = true;
            Config31.CanRead = true;
            Config31.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.GetMileage(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            Config31.CanWrite = true;
            Config31.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.SetMileage(bms));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            Mileage.Configs.Add(Config31);

            // Cloud key and password are text entries handled together by the group commands
            // below.
            SystemConfig Config33 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0, this.BMSInstance);
            Config33.IsTextBox = true;
            Config33.IsText = true;
            SystemConfig Config34 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0, this.BMSInstance);
            Config34.IsTextBox = true;
            Config34.IsText = true;
            CloudKeyPwd.Configs.Add(Config33);
            CloudKeyPwd.Configs.Add(Config34);
            CloudKeyPwd.HasRead = true;
            CloudKeyPwd.HasWrite = true;
            CloudKeyPwd.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if ( bms.IsConnect )
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        tskMgr.Transfer_Enqueue(link.SetCloudKey(bms));
                        tskMgr.ContinuePolling();
                    });
                }
            });
            CloudKeyPwd.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        // The request packet is built once, and the same instance is enqueued
                        // twice, 1500 ms apart.
                        var tempPack = link.GetCloudKey(bms.Adr);
                        tskMgr.Transfer_Enqueue(tempPack);
                        // Thread.Sleep blocks only this pool thread. Polling stays stopped for the
                        // whole pause, so the second request is enqueued before ContinuePolling.
                        System.Threading.Thread.Sleep(1500);
                        tskMgr.Transfer_Enqueue(tempPack);
                        // Polling resumes only after both enqueues, so this read keeps polling off
                        // for at least 1.5 seconds after StopPolling succeeds.
                        tskMgr.ContinuePolling();
                    });
                }
            });

            // Small-current calibration group: read only. HasRead is set and HasWrite is not, and
            // neither entry has commands of its own.
            SystemConfig Config35 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0, this.BMSInstance);
            Config35.IsTextBox = true;
            SystemConfig Config36 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0, this.BMSInstance);
            Config36.IsTextBox = true;
            CalibSmallCurr.Configs.Add(Config35);
            CalibSmallCurr.Configs.Add(Config36);
            CalibSmallCurr.HasRead = true;
            CalibSmallCurr.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configMgr = BootStrapper.Resolve<ConfigManager>();
                TaskManager tskMgr = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configMgr.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tskMgr.StopPolling()) { return; }
                        // The group read asks by address for both small-current values at once.
                        tskMgr.Transfer_Enqueue(link.GetCalibrateSmallCurrent(bms.Adr));
                        tskMgr.ContinuePolling();
                    });
                }
            });

            // This order sets both the display order and the SystemCfgs indexes 1, 3, 6 and 7 used
            // above.
            systemSettingPack.Add(SyconfigVol);
            systemSettingPack.Add(SyconfigCur);
            systemSettingPack.Add(SyconfigBMSNumber);
            systemSettingPack.Add(SyconfigStartUpCurrent);
            systemSettingPack.Add(SyconfigIACurrent);
            systemSettingPack.Add(SyconfigElec);
            systemSettingPack.Add(SyconfigCycle);
            systemSettingPack.Add(SyconfigProductInfo);
            systemSettingPack.Add(IPParaSet);
            systemSettingPack.Add(SendCycl);
            systemSettingPack.Add(SatNumBrd);
            systemSettingPack.Add(Mileage);
            systemSettingPack.Add(CloudKeyPwd);
            systemSettingPack.Add(CalibSmallCurr);

            // The collection is returned without being stored on this object.
            return systemSettingPack;
        }
    }
}
