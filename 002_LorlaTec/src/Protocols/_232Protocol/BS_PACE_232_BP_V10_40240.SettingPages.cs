/*
 * Builds the calibration and settings menu for this RS-232 battery protocol as a list of titled
 * setting packs. Each pack holds configuration entries whose buttons are bound to RelayCommands.
 * Nearly every command follows one pattern: at click time it resolves the BMS, ConfigManager and
 * TaskManager from BootStrapper, plus the CommunicationLink registered under the selected protocol
 * name. Then, only while the BMS is connected, a background task stops polling, enqueues one
 * SendPack built by the link, and resumes polling. Some commands reach back into bms.SystemCfgs by
 * fixed pack and entry positions, so the order in which packs and entries are added here is part
 * of their behaviour.
 */
using GalaSoft.MvvmLight.Command;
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
public partial class BS_PACE_232_BP_V10_40240 : Abstract.RS232Protocal
	{
		/// <summary>
		/// 生成标定菜单
		/// </summary>
		/// <returns></returns>
		public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
		{
			// Packs are appended in a fixed order, giving positions 0 to 7: voltage, current,
			// battery number, start-up current, intermittent charge, capacity, cycle count and
			// product information. The Reset and cycle-count commands below index bms.SystemCfgs
			// by these positions.
			ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

			SystemSettingPack voltageSys = new SystemSettingPack(BmsInstance)
			{
				Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),

			};
            // Base-voltage entry is a text box with a Calibration button. The command passes the
            // whole bms to the link, not this entry's value or label.
            SystemConfig baseVoltage = new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is pressed, not when the menu is
                    // built, so each click uses the BMS, configuration and selected protocol
                    // current at that moment.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    // The link is looked up by the selected protocol name, so a protocol switch
                    // changes which CommunicationLink builds the pack without rebuilding this
                    // menu.
                    var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // When the BMS is not connected, the click does nothing and gives no feedback.
                    if (bms.IsConnect)
                    {
                        // The exchange runs on a thread-pool task, so StopPolling and the enqueue
                        // do not block the thread that invoked the command.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is halted with isInterrupted set before the pack is queued.
                            // If StopPolling reports failure, the task returns without enqueuing
                            // anything and without calling ContinuePolling.
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            // The link turns the bms state into a reference-voltage calibration
                            // pack.
                            SendPack pack = _link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);

                            // Polling resumes right after enqueueing; nothing in this task waits
                            // for or reads a reply to the calibration pack.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            voltageSys.Configs.Add(baseVoltage);

            // Total-voltage entry uses the same stop, enqueue and resume sequence as the base
            // voltage, with CalibrationTotalVoltage building the pack.
            SystemConfig totalVoltage = new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            SendPack pack = _link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            voltageSys.Configs.Add(totalVoltage);


            // The voltage pack becomes position 0 in the returned collection.
            systemSettingPacks.Add(voltageSys);

            // Current pack, position 1. Its entries are added as charge current (0), zero current
            // (1) and discharge current (2), the positions the Reset commands rely on.
            SystemSettingPack currentSys = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),

			};

            SystemConfig chargeCurrent = new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            SendPack pack = _link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })

            };
            // Charge current also offers Reset, which reuses the charging-current calibration
            // after setting the entry's value to zero.
            chargeCurrent.CanReset = true;
            chargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }

                        // Position [1][0] is where this method places chargeCurrent, so moving
                        // packs or entries changes which entry this line reaches. SetValue is
                        // written inside the task after polling has stopped, just before the pack
                        // is built.
                        var d = bms.SystemCfgs[1].Configs[0];
                        d.SetValue = 0;
                        // This is the same CalibrationChargingCurrent call the Calibration command
                        // makes. A reset differs from a calibration only by the zero written just
                        // above.
                        SendPack pack = _link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);

                    });
                }
            });
            currentSys.Configs.Add(chargeCurrent);

            // Zero-current entry has Calibration only and no Reset; CurrentZeroCalibration builds
            // its pack.
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            SendPack pack = _link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            currentSys.Configs.Add(zeroCurrent);

            // Discharge-current entry mirrors charge current: Calibration, plus a Reset that first
            // zeroes its value.
            SystemConfig disChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            SendPack pack = _link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            disChargeCurrent.CanReset = true;
            disChargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }

                        // Index [1][2] is where disChargeCurrent sits: the third entry of the
                        // current pack, after chargeCurrent and zeroCurrent.
                        var d = bms.SystemCfgs[1].Configs[2];
                        d.SetValue = 0;
                        SendPack pack = _link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);

                    });
                }
            });
            currentSys.Configs.Add(disChargeCurrent);
            // Current pack is appended as position 1, which the Reset indices above depend on.
            systemSettingPacks.Add(currentSys);




            // Battery-number pack, position 2, with a single writable text entry.
            SystemSettingPack setBatteryNum = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),

			};

            SystemConfig batteryNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                 {
                     var bms = BootStrapper.Resolve<BMS>();
                     var config = BootStrapper.Resolve<ConfigManager>();
                     var taskManager = BootStrapper.Resolve<TaskManager>();

                     var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                     if (bms.IsConnect)
                     {
                         Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }
                            // This entry writes rather than calibrates: SetNumberOfBattery builds
                            // the pack from bms.
                            SendPack pack = _link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                     }
                 })
            };
            setBatteryNum.Configs.Add(batteryNum);
            systemSettingPacks.Add(setBatteryNum);

            // Start-up current pack, position 3. It holds the start-up current entry and the
            // limit-gear check box.
            SystemSettingPack currentSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),

			};

            SystemConfig startCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startCurrent.SetItemSource(1, 1, 350);
            startCurrent.CanWrite = true;
            startCurrent.IsTextBox = true;
            // Write sends a SetCurrentLimitParameters pack built from the whole bms.
            startCurrent.Write = new RelayCommand(() =>
                     {
                         var bms = BootStrapper.Resolve<BMS>();
                         var config = BootStrapper.Resolve<ConfigManager>();
                         var taskManager = BootStrapper.Resolve<TaskManager>();

                         var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                         if (bms.IsConnect)
                         {
                             Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(isInterrupted: true))
                                {
                                    return;
                                }
                                SendPack pack = _link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            });
                         }
                     });
            startCurrent.CanRead = true;
            startCurrent.Read = new RelayCommand(() =>
                     {
                         var bms = BootStrapper.Resolve<BMS>();
                         var config = BootStrapper.Resolve<ConfigManager>();
                         var taskManager = BootStrapper.Resolve<TaskManager>();

                         var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                         if (bms.IsConnect)
                         {
                             Task.Factory.StartNew(() =>
                             {
                                 if (!taskManager.StopPolling(isInterrupted: true))
                                 {
                                     return;
                                 }
                                 // Reads pass only bms.SelectPack, whereas writes pass the whole
                                 // bms. Nothing in this task consumes the reply.
                                 SendPack pack = _link.ReadCurrentLimitParameters(bms.SelectPack);
                                 taskManager.Transfer_Enqueue(pack);
                                 taskManager.ContinuePolling(true);
                             });
                         }
                     });
            currentSetting.Configs.Add(startCurrent);
            // Limit gear is built with a different constructor: a key string, a title taken from
            // GlobalMaster instead of ResourceManager, and 0, with no BmsInstance. Its Write looks
            // the entry up again by that same key through GlobalMaster.GetSystemConfig.
            SystemConfig limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Only BMS and TaskManager are resolved here. No CommunicationLink is needed
                    // because the pack comes from this protocol's own ControlCommand.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(isInterrupted: true))
                            {
                                return;
                            }

                            // The entry's BValue picks the control category: true sends
                            // LimitGearOn, false sends LimitGearOff, addressed to bms.SelectPack.
                            SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitGearOn : ControlCategory.LimitGearOff,
                                       bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends nothing and does not stop polling. When connected, it only sets
                    // DefaultStatus to true on a background task.
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            // SetItemSource and IsCheckBox are applied after the initializer; the Write command
            // reads this entry's boolean state through BValue.
            limitGear.SetItemSource(5, 1, 100);
            limitGear.IsCheckBox = true;

            currentSetting.Configs.Add(limitGear);
            // Start-up current pack becomes position 3.
            systemSettingPacks.Add(currentSetting);


            SystemSettingPack releaseSettting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),

			};

            // Intermittent-charge pack, position 4, has one combo-box entry with a single Write
            // command and no Read.
            SystemConfig intermitentlelese = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermitentlelese.IsComboBox = true;
            intermitentlelese.SetItemSource(75, 1, 96);
            intermitentlelese.CanWrite = true;
            intermitentlelese.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }
                        // SetCapacityReleasePercentage builds the pack from bms; this command
                        // makes no value check of its own.
                        SendPack pack = _link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            releaseSettting.Configs.Add(intermitentlelese);
            systemSettingPacks.Add(releaseSettting);

            // Capacity pack, position 5: remaining, full and design capacity text boxes with no
            // commands of their own. Reading and writing happen for the whole pack through the
            // pack-level buttons.
            SystemSettingPack eleSettting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),

			};

            SystemConfig Rcapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            eleSettting.Configs.Add(Rcapacity);


            SystemConfig ecapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            eleSettting.Configs.Add(ecapacity);


            SystemConfig designc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            eleSettting.Configs.Add(designc);

            // These pack-level flags and commands cover all three capacity entries together.
            eleSettting.HasRead = true;
            eleSettting.HasWrite = true;
            eleSettting.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }

                        // A single SetPACKCapacityInfo pack is queued for the whole group; the
                        // entries have no separate write.
                        SendPack pack = _link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            eleSettting.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }

                        // The read passes bms.SelectPack and queues one GetPACKCapacityInfo
                        // request for all three capacity values.
                        SendPack pack = _link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(eleSettting);

            // Cycle-count pack, position 6. Its Write command reads the value back through
            // bms.SystemCfgs[6].
            SystemSettingPack circleSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),

			};

            SystemConfig circleCount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The upper argument 65535 equals ushort.MaxValue, which the Write guard rejects, so
            // 65534 is the highest value that gets sent.
            circleCount.SetItemSource(0, 1, 65535);
            circleCount.IsTextBox = true;
            circleCount.CanWrite = true;
            circleCount.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The guard runs before any connection check and on the invoking thread. A
                // SetValue of 65535 or more, or below 0, returns silently: 70000 and -1 are
                // dropped, while 1200 continues. Index [6][0] is circleCount, the first entry of
                // the seventh pack added here.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= ushort.MaxValue || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                {
                    return;
                }
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }
                        // SetNumberOfCharges builds the pack from bms, once the range guard has
                        // passed and polling has stopped.
                        SendPack pack = _link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            circleSetting.Configs.Add(circleCount);
            systemSettingPacks.Add(circleSetting);

            // Product-information pack, position 7 and the last one. It holds the BMS and PACE
            // entries, each with its own Write.
            SystemSettingPack iDSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),

			};

            // IsText is set only on this entry and the PACE entry in this menu; both also use
            // IsTextBox.
            SystemConfig BMSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            BMSID.IsText = true;
            BMSID.IsTextBox = true;
            BMSID.CanWrite = true;
            BMSID.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }
                        // SetBMSProductInformation builds the pack from bms; this command does no
                        // length or content check.
                        SendPack pack = _link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            iDSetting.Configs.Add(BMSID);

            SystemConfig PACEID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACEID.IsText = true;
            PACEID.IsTextBox = true;
            PACEID.CanWrite = true;
            PACEID.CanWrite = true;
            PACEID.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();

                var _link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(isInterrupted: true))
                        {
                            return;
                        }
                        // SetPACKProductInformation is used here, the pack counterpart of the BMS
                        // product-information write.
                        SendPack pack = _link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            iDSetting.Configs.Add(PACEID);

            systemSettingPacks.Add(iDSetting);
            // The collection is returned without being stored here. The position-based lookups in
            // the commands need the packs to keep this order.
            return systemSettingPacks;
        }
    }
}
