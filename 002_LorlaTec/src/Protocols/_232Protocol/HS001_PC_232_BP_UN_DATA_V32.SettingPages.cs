/*
 * Builds the settings pages for one serial BMS protocol and decodes its status bytes into readable
 * text. GenSystemSettingPack returns an ordered collection of setting packs, and each pack holds
 * configs whose Read, Write, Calibration, Reset or Connect commands are wired inline. Most
 * commands resolve the BMS, TaskManager and CommunicationLink when they run, check the connection,
 * and then on a worker task pause polling, queue one SendPack and resume polling. Several hidden
 * module pages instead build their frames with GenB35CMD and GenCommand, and one saves fields to a
 * local SQLite table. Handlers find their values by pack position, so the position of each pack in
 * the returned collection is shared state. The private Get*Str helpers map set bits of warning,
 * protection and charge-control bytes to comma-separated localized names.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using LorlaTec;
    using LorlaTec.Abstract;
    using LorlaTec.Common;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;
    using Panuon.UI.Silver;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class HS001_PC_232_BP_UN_DATA_V32 : RS232Protocal
    {
        /// <summary>
        /// Builds every settings page for this protocol. Handlers reach the values by position
        /// (SystemCfgs[1], [6], [8] to [13]), so the order in which packs are added here is part of
        /// the contract: inserting, removing or reordering a pack or config shifts those indexes
        /// and makes a handler read or write the wrong field.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The collection is filled in display order and returned unchanged. Each
            // collection.Add below fixes the index of a pack: the voltage pack built next is index
            // 0 and the equilibrium pack at the end is index 13.
            ObservableCollection<SystemSettingPack> collection = new ObservableCollection<SystemSettingPack>();
            // Pack index 0 holds the two voltage calibration configs. No handler addresses this
            // pack by index, but it must stay first so that every later pack keeps the index its
            // handlers hard-code.
            SystemSettingPack item = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // The config starts at 0.0. With CanCalibration set, it carries a calibration command
            // (assigned below) and has no write command.
            SystemConfig config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, base.BmsInstance);
            config.IsTextBox = true;
            config.CanCalibration = true;
            // Services are resolved inside the command, when it runs, not when the page is built.
            // The CommunicationLink is therefore the one registered under the protocol name that
            // ConfigManager has selected at the moment of the click.
            config.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                // The connection check runs on the calling thread before any task starts. When the
                // BMS is not connected, the click does nothing and shows no notice.
                if (instance.IsConnect)
                {
                    // Each handler runs on a worker task so the serial exchange does not block the
                    // UI thread. The pattern is stop polling, enqueue one command, then resume
                    // polling. The command is sent only if StopPolling reports success; otherwise
                    // nothing is sent and polling is not resumed by this handler.
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // The link returns a ready SendPack for reference-voltage calibration,
                            // taking the whole BMS instance as input. This handler does not send
                            // the pack itself: it only queues it with TaskManager.
                            SendPack cmd = communication.CalibrationReferenceVoltage(instance);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // Added first, so the reference-voltage config is Configs[0] of pack 0.
            item.Configs.Add(config);
            // Total-voltage calibration is Configs[1] of pack 0. Its handler follows the same
            // resolve, check, stop, enqueue and resume sequence and differs only in calling
            // CalibrationTotalVoltage.
            SystemConfig item2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, base.BmsInstance) {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.CalibrationTotalVoltage(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            item.Configs.Add(item2);
            // Pack 0 is complete. The current pack added next becomes index 1, which is the index
            // both Reset handlers below hard-code.
            collection.Add(item);
            // Pack index 1 holds three current configs in a fixed order: charge current at
            // Configs[0], zero current at Configs[1] and discharge current at Configs[2].
            SystemSettingPack pack2 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge current offers both calibration and reset. Both commands end in the same
            // CalibrationChargingCurrent call and differ only in whether the stored value is
            // forced to 0.0 first.
            SystemConfig config3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, base.BmsInstance) {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.CalibrationChargingCurrent(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    // The reset closure resolves its own services, separately from the calibration
                    // closure above. The two share nothing except the BMS and TaskManager they
                    // each resolve.
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                // Reset writes 0 into the charge-current config (pack index 1,
                                // config 0) before building the same calibration command, so the
                                // device receives a calibration with a zero reference value. The
                                // index must keep pointing at config3.
                                instance.SystemCfgs[1].Configs[0].SetValue = 0.0;
                                // The value written just above is in place before
                                // CalibrationChargingCurrent builds its pack, because both steps
                                // run in order on the same worker task.
                                SendPack cmd = link.CalibrationChargingCurrent(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack2.Configs.Add(config3);
            // Zero-current calibration has no reset and calls CurrentZeroCalibration. It must stay
            // between the charge and discharge configs so that discharge current stays at
            // Configs[2], the index its reset handler uses.
            SystemConfig config4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, base.BmsInstance) {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                // Like the other calibration calls, this passes the whole BMS
                                // instance and queues the returned pack without waiting for a
                                // reply.
                                SendPack cmd = link.CurrentZeroCalibration(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack2.Configs.Add(config4);
            // Discharge current mirrors the charge-current config: calibrate and reset both call
            // CalibrationDisChargingCurrent, and reset first zeroes Configs[2] of pack 1.
            SystemConfig config5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, base.BmsInstance) {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.CalibrationDisChargingCurrent(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                // Same reset scheme for discharge current. Index 2 within pack 1
                                // is config5 because the zero-current config sits at index 1
                                // between them.
                                instance.SystemCfgs[1].Configs[2].SetValue = 0.0;
                                SendPack cmd = link.CalibrationDisChargingCurrent(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack2.Configs.Add(config5);
            collection.Add(pack2);
            // Pack index 2 holds the battery-count setting. Its single config is written, not
            // calibrated.
            SystemSettingPack item3 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // No item range is set on this config, and the handler makes no value check before
            // building SetNumberOfBattery from the whole instance.
            SystemConfig config2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, base.BmsInstance) {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.SetNumberOfBattery(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            item3.Configs.Add(config2);
            collection.Add(item3);
            // Pack index 3 pairs the start-up current value (Configs[0]) with the limit-gear
            // checkbox (Configs[1]).
            SystemSettingPack pack3 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            SystemConfig config6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, base.BmsInstance);
            // Limits the start-up current input to 1 to 350 in steps of 1.
            config6.SetItemSource(1.0, 1.0, 350.0);
            config6.CanWrite = true;
            config6.IsTextBox = true;
            config6.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // Write and Read here use a pair of link calls. The write passes the
                            // whole BMS instance, while the read below passes only the selected
                            // pack number.
                            SendPack cmd = link.SetCurrentLimitParameters(instance);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            config6.CanRead = true;
            // Read only queues the request. Nothing in this handler waits for a reply or updates
            // the config.
            config6.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            SendPack cmd = link.ReadCurrentLimitParameters(instance.SelectPack);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            pack3.Configs.Add(config6);
            // This config is keyed by the string "0x99_0809" rather than tied to BmsInstance. Its
            // Write handler looks it up again through GlobalMaster.GetSystemConfig with the same
            // key, so the key must stay identical in both places.
            SystemConfig config7 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0.0);
            // A 5 to 100 range in steps of 1 is set even though the config is shown as a checkbox.
            // The Write handler reads only the checkbox state, BValue.
            config7.SetItemSource(5.0, 1.0, 100.0);
            config7.IsCheckBox = true;
            config7.CanWrite = true;
            // This handler resolves only BMS and TaskManager. The packet comes from the protocol's
            // own ControlCommand, addressed with the selected pack number, not from a
            // CommunicationLink method.
            config7.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // The checkbox state selects between the set and cancel control
                            // commands. A checked box sends STARTCURRENTSET, an unchecked one
                            // sends STARTCURRENTCANCEL.
                            SendPack cmd = base.ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.STARTCURRENTSET : ControlCategory.STARTCURRENTCANCEL, bms.SelectPack);
                            // The checkbox state is read inside the task when the command is
                            // built, so it reflects the box at send time rather than at the moment
                            // of the click.
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            config7.CanRead = true;
            // Unlike the other Read commands, this one does not stop or resume polling, because it
            // queues nothing.
            config7.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        // Read sends nothing over the link; it only sets DefaultStatus on the
                        // protocol from a worker task.
                        base.DefaultStatus = true;
                    });
                }
            }, false);
            // Pack 3 is complete, with start-up current at Configs[0] and limit gear at
            // Configs[1].
            pack3.Configs.Add(config7);
            collection.Add(pack3);
            // Pack index 4 holds the intermittent-charge limit, a single combo-box config.
            SystemSettingPack pack4 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            SystemConfig config8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, base.BmsInstance) {
                IsComboBox = true
            };
            // The combo box offers whole percentages from 75 to 96.
            config8.SetItemSource(75.0, 1.0, 96.0);
            // The write sends whatever value is selected in the combo box. This handler adds no
            // range check of its own.
            config8.CanWrite = true;
            config8.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // SetCapacityReleasePercentage builds the pack from the whole BMS
                            // instance.
                            SendPack cmd = link.SetCapacityReleasePercentage(instance);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            pack4.Configs.Add(config8);
            collection.Add(pack4);
            // Pack index 5 holds three capacity configs with no commands of their own: remaining
            // at Configs[0], full at Configs[1] and design at Configs[2].
            SystemSettingPack item4 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            SystemConfig config9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, base.BmsInstance) {
                IsTextBox = true
            };
            // Remaining capacity is added first, so it is Configs[0] of pack 5.
            item4.Configs.Add(config9);
            SystemConfig config10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, base.BmsInstance) {
                IsTextBox = true
            };
            item4.Configs.Add(config10);
            SystemConfig config11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, base.BmsInstance) {
                IsTextBox = true
            };
            // Design capacity is added last, so it is Configs[2] of pack 5.
            item4.Configs.Add(config11);
            // Capacity read and write act on the whole pack, all three capacity fields together,
            // rather than on individual configs.
            item4.HasRead = true;
            item4.HasWrite = true;
            // The pack-level write passes the whole instance to SetPACKCapacityInfo, so all three
            // capacity fields go out through one command.
            item4.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            SendPack cmd = link.SetPACKCapacityInfo(instance);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // The pack-level read passes only the selected pack number to GetPACKCapacityInfo,
            // mirroring the read/write split of the start-up current config.
            item4.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            SendPack cmd = link.GetPACKCapacityInfo(instance.SelectPack);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            collection.Add(item4);
            // Pack index 6 holds the cycle count. This index is the one the Write handler below
            // reads back as SystemCfgs[6].
            SystemSettingPack pack5 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig config12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, base.BmsInstance);
            // The selectable range reaches 65535, but the Write check below uses a strict upper
            // bound. 65535 itself is therefore rejected silently, and so is any negative value,
            // with no notice shown.
            config12.SetItemSource(0.0, 1.0, 65535.0);
            config12.IsTextBox = true;
            config12.CanWrite = true;
            config12.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                // The range check runs before any other service is resolved and before the
                // connection check. For example, 1200 passes both bounds and continues, while
                // 70000 fails and the click ends with nothing queued.
                BMS instance = BootStrapper.Resolve<BMS>();
                // Pack index 6 is the cycle-count pack; this reads the value the user entered.
                if ((instance.SystemCfgs[6].Configs[0].SetValue < 65535.0) && (instance.SystemCfgs[6].Configs[0].SetValue >= 0.0))
                {
                    // These services are resolved only after the value has passed the range check.
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                // SetNumberOfCharges takes the whole BMS instance, so the value
                                // checked above is the one it works from.
                                SendPack cmd = link.SetNumberOfCharges(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }
            }, false);
            pack5.Configs.Add(config12);
            collection.Add(pack5);
            // Pack index 7 holds two product-information text fields, each written on its own: BMS
            // at Configs[0] and PACK at Configs[1].
            SystemSettingPack pack6 = new SystemSettingPack(base.BmsInstance) {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText is set together with IsTextBox. Every config in this method whose value is
            // read through SetStrValue carries this pair.
            SystemConfig config13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.SetBMSProductInformation(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack6.Configs.Add(config13);
            // PACK product information is Configs[1] of pack 7 and is written with
            // SetPACKProductInformation.
            SystemConfig config14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack cmd = link.SetPACKProductInformation(instance);
                                taskControl.Transfer_Enqueue(cmd);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack6.Configs.Add(config14);
            collection.Add(pack6);
            // The resolved ConfigManager is discarded; the call has no effect on the packs built
            // here.
            BootStrapper.Resolve<ConfigManager>();
            // The hidden module packs (indexes 8 to 11) come next. Their handlers address them as
            // SystemCfgs[8] to [12], counting from this pack.
            SystemSettingPack pack7 = new SystemSettingPack(base.BmsInstance) {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")
            };
            // Pack index 8 starts with this status config at Configs[0]. The INSERT in the Write
            // handler relies on the order that follows: MAC at 1, firmware at 2, license at 3,
            // rssi at 4, ssid at 5 and password at 6.
            SystemConfig config15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config15);
            SystemConfig config16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config16);
            SystemConfig config17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config17);
            // The titles of this config and the three after it are literal strings, not resource
            // keys, so they read the same in every language.
            SystemConfig config18 = new SystemConfig("license", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config18);
            SystemConfig config19 = new SystemConfig("rssi", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config19);
            SystemConfig config20 = new SystemConfig("ssid", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config20);
            SystemConfig config21 = new SystemConfig("password", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack7.Configs.Add(config21);
            // Read and write are attached to the pack, not to its configs. None of the seven
            // configs carries a command of its own.
            pack7.HasRead = true;
            pack7.HasWrite = true;
            pack7.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // GetSpecialPara receives only the selected pack number. Nothing in
                            // this handler maps a reply into the seven configs.
                            SendPack cmd = link.GetSpecialPara(instance.SelectPack);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // Write does not talk to the device. It saves the displayed module fields (configs 1
            // to 6 of pack index 8; config 0, the status, is not stored) as one row in a local
            // SQLite table, creating the table first if it does not exist.
            pack7.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                // This command runs directly on the calling thread. It has no IsConnect check, no
                // task and no polling pause, because it only touches the local database.
                StringBuilder builder = new StringBuilder();
                // The CREATE runs on every click. IF NOT EXISTS makes repeated runs harmless and
                // leaves an existing table's columns as they are.
                builder.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                builder.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                builder.AppendLine("`date_time` DATE NOT NULL,");
                builder.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`License` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`Password` VARCHAR(80) NOT NULL");
                builder.AppendLine(");");
                // The return value of the CREATE is ignored. Only the INSERT result below decides
                // which notice appears. Both calls pass an empty parameter array.
                SQLiteHelper.ExecuteNonQuery(builder.ToString(), new object[0]);
                StringBuilder builder2 = new StringBuilder();
                // The column list must match, in order, the seven values appended below: the
                // timestamp, then configs 1 to 6 of pack 8.
                builder2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as "yyyy-MM-dd HH:mm:ss". For example, 3
                // PM on 5 March 2024 becomes "2024-03-05 15:00:00".
                builder2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Values are spliced into the SQL text as literals. A null value becomes an empty
                // string, and each single quote is doubled so the literal stays closed: O'Hara
                // becomes 'O''Hara'. Empty strings still satisfy the NOT NULL columns.
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                // Every value line except the last ends in a comma. For example, a firmware value
                // of V1.2 produces the line 'V1.2',.
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''") + "',");
                // The password value is the last one, so its line has no trailing comma before the
                // closing parenthesis on the next line.
                builder2.AppendLine("'" + (base.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''") + "'");
                builder2.AppendLine(");");
                // A positive affected-row count counts as saved. The success notice uses the
                // Warning icon.
                if (SQLiteHelper.ExecuteNonQuery(builder2.ToString(), new object[0]) > 0)
                {
                    // The notice strings are looked up when the command runs, so they follow the
                    // current language.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Warning);
                }
                else
                {
                    // An affected-row count of zero or less shows the Fault text as an error
                    // notice.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Error);
                }
            }, false);
            // Module info is added as index 8. The values saved above come from base.BmsInstance,
            // whereas the other handlers use the BMS resolved at click time.
            collection.Add(pack7);
            // Pack index 9 is hidden and holds one serial-number config, read with GetCloudKey and
            // written with SetCloudKey.
            SystemSettingPack pack8 = new SystemSettingPack(base.BmsInstance) {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            SystemConfig config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack8.Configs.Add(config22);
            pack8.HasRead = true;
            pack8.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        if (taskControl.StopPolling(true))
                        {
                            // Like the other pack reads, this passes only the selected pack
                            // number.
                            SendPack cmd = link.GetCloudKey(instance.SelectPack);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            pack8.HasWrite = true;
            // The write is used only while connected. Its length check runs inside the task before
            // StopPolling, so a refused value leaves polling running. For example, a 13-character
            // value passes and a 14-character value is refused.
            pack8.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        // The serial number is limited to 13 characters. A longer value raises an
                        // error notice on the UI thread and nothing is sent. A null SetStrValue
                        // here would throw inside the task.
                        if (instance.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The code is running on a worker task, so the notice is handed to the
                            // UI thread. CheckBeginInvokeOnUI queues it there without waiting for
                            // it.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else if (taskControl.StopPolling(true))
                        {
                            // SetCloudKey takes the whole instance and so sends the value that
                            // passed the length check above.
                            SendPack cmd = link.SetCloudKey(instance);
                            taskControl.Transfer_Enqueue(cmd);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // The serial-number pack is added as index 9, the index its Write handler checks.
            collection.Add(pack8);
            // Pack index 10 is hidden and holds the Bluetooth name (Configs[0]) and rssi
            // (Configs[1]). Its Read command sends the typed name as the payload of a query frame.
            SystemSettingPack pack9 = new SystemSettingPack(base.BmsInstance) {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };
            SystemConfig config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack9.Configs.Add(config23);
            SystemConfig config24 = new SystemConfig("rssi", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack9.Configs.Add(config24);
            pack9.HasRead = true;
            pack9.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        // An empty or null value is refused here, before .Length below.
                        if (string.IsNullOrEmpty(instance.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // A failed StopPolling ends the task before any bytes are built, so
                            // nothing is queued and polling is not resumed here.
                            if (!taskControl.StopPolling(true)) return;
                            // The SendPack is filled by hand: Command gets the framed bytes and
                            // Cmd the bare command byte 0x67.
                            SendPack pack = new SendPack();
                            byte cmd = 0x67;
                            string setStrValue = instance.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is a length-prefixed ASCII string: one length byte
                            // followed by the characters. For example, "AB" becomes 02 41 42. The
                            // length is cast to a byte, so names of 256 or more characters wrap
                            // around in the prefix. ASCII encoding gives one byte per char, which
                            // keeps the copied length equal to the prefix.
                            byte[] sourceArray = new byte[setStrValue.Length + 1];
                            sourceArray[0] = (byte) setStrValue.Length;
                            // Encoding.ASCII replaces each character outside ASCII with '?', so é
                            // is sent as 0x3F. The byte count still equals the character count.
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            Array.Copy(bytes, 0, sourceArray, 1, bytes.Length);
                            // The payload is wrapped with GenB35CMD under sub-code 0xf04, then
                            // framed by GenCommand with command 0x67 and the BMS address.
                            byte[] data = base.GenB35CMD(sourceArray, 0xf04);
                            // The frame is addressed with instance.Adr, the same address the
                            // equilibrium write below uses.
                            pack.Command = base.GenCommand(data, instance.Adr, cmd);
                            pack.Cmd = cmd;
                            taskControl.Transfer_Enqueue(pack);
                            // The handler waits 3000 ms (0xbb8) before resuming polling, which
                            // leaves the module time to answer.
                            Thread.Sleep(0xbb8);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // The Bluetooth pack is added as index 10, which is the index its Read handler uses.
            collection.Add(pack9);
            // Pack index 11 is hidden and holds the SSID (Configs[0]) and rssi (Configs[1]). Its
            // Read command sends the typed SSID.
            SystemSettingPack pack10 = new SystemSettingPack(base.BmsInstance) {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };
            SystemConfig config25 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack10.Configs.Add(config25);
            SystemConfig config26 = new SystemConfig("rssi", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack10.Configs.Add(config26);
            pack10.HasRead = true;
            pack10.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        // An empty or null SSID shows a notice built from the PleaseInput text
                        // followed by the SSID text, and queues nothing.
                        if (string.IsNullOrEmpty(instance.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // The input check above runs before polling is touched, so a refused
                            // SSID leaves polling running.
                            if (!taskControl.StopPolling(true)) return;
                            SendPack pack = new SendPack();
                            byte cmd = 0x67;
                            string setStrValue = instance.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] sourceArray = new byte[setStrValue.Length + 1];
                            sourceArray[0] = (byte) setStrValue.Length;
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            // The SSID payload uses the same layout as the name query: for
                            // example, "net" becomes 03 6E 65 74.
                            Array.Copy(bytes, 0, sourceArray, 1, bytes.Length);
                            // Same framing as the name query, but with sub-code 0xf05 and the SSID
                            // taken from pack index 11.
                            byte[] data = base.GenB35CMD(sourceArray, 0xf05);
                            pack.Command = base.GenCommand(data, instance.Adr, cmd);
                            pack.Cmd = cmd;
                            taskControl.Transfer_Enqueue(pack);
                            // The worker task blocks for the 3000 ms wait before polling resumes,
                            // so polling stays paused during the wait.
                            Thread.Sleep(0xbb8);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // The SSID pack is added as index 11, which its Read handler uses.
            collection.Add(pack10);
            // Pack index 12 is hidden and uses HasConnect/Connect instead of read or write. Its
            // literal title "Connect Network" is reused as the title of its notices.
            SystemSettingPack pack11 = new SystemSettingPack(base.BmsInstance) {
                IsHide = true,
                Title = "Connect Network"
            };
            // The ssid config is Configs[0] of pack 12 and the password config is Configs[1], the
            // two fields the Connect handler checks and sends.
            SystemConfig config27 = new SystemConfig("ssid", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack11.Configs.Add(config27);
            SystemConfig config28 = new SystemConfig("password", 0.0, base.BmsInstance) {
                IsText = true,
                IsTextBox = true
            };
            pack11.Configs.Add(config28);
            pack11.HasConnect = true;
            pack11.Connect = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                BMS instance = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (instance.IsConnect)
                {
                    Task.Factory.StartNew(delegate {
                        // Both ssid and password must be non-empty before anything is sent; each
                        // missing field gets its own notice.
                        if (string.IsNullOrEmpty(instance.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(instance.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // Polling is paused only after both fields have passed the checks
                            // above.
                            if (!taskControl.StopPolling(true)) return;
                            SendPack pack = new SendPack();
                            byte cmd = 0x67;
                            // Each field is read once into a local, so the length bytes and the
                            // copied bytes come from the same strings even if the config changes
                            // during the task.
                            string setStrValue = instance.SystemCfgs[12].Configs[0].SetStrValue;
                            string password = instance.SystemCfgs[12].Configs[1].SetStrValue;
                            // The payload carries two length-prefixed strings back to back: [len
                            // ssid][ssid][len pwd][pwd]. For example, ssid "ab" with password
                            // "xyz" gives 02 61 62 03 78 79 7A, 7 bytes (2 + 3 + 2).
                            byte[] sourceArray = new byte[(setStrValue.Length + password.Length) + 2];
                            sourceArray[0] = (byte) setStrValue.Length;
                            byte[] bytes = Encoding.ASCII.GetBytes(setStrValue);
                            Array.Copy(bytes, 0, sourceArray, 1, bytes.Length);
                            // The password's length byte sits immediately after the SSID bytes, at
                            // offset ssid length + 1.
                            sourceArray[setStrValue.Length + 1] = (byte) password.Length;
                            byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
                            // The password bytes start two bytes past the SSID length, after the
                            // SSID bytes and the password's length byte. With the "ab"/"xyz"
                            // example, they start at offset 4.
                            Array.Copy(passwordBytes, 0, sourceArray, setStrValue.Length + 2, passwordBytes.Length);
                            // The combined payload is wrapped under sub-code 0xf03, then framed
                            // with command 0x67 and instance.Adr like the other module frames.
                            byte[] data = base.GenB35CMD(sourceArray, 0xf03);
                            pack.Command = base.GenCommand(data, instance.Adr, cmd);
                            pack.Cmd = cmd;
                            taskControl.Transfer_Enqueue(pack);
                            // The same 3000 ms wait follows, after which polling resumes.
                            Thread.Sleep(0xbb8);
                            taskControl.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            // The connect pack is added as index 12.
            collection.Add(pack11);
            // Pack index 13 is shown (IsHide is false) and holds the equilibrium switch, which
            // both of its handlers read as SystemCfgs[13].
            SystemSettingPack pack12 = new SystemSettingPack(base.BmsInstance) {
                IsHide = false,
                Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus")
            };
            // "Off" and "On" are the labels for the two checkbox states. The Write handler reads
            // only BValue.
            SystemConfig config29 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0.0, base.BmsInstance) {
                CanWrite = true,
                IsCheckBox = true,
                CheckBoxLowContent = "Off",
                CheckBoxHightContent = "On",
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack pack = new SendPack();
                                // The payload is a single byte, 1 for On and 0 for Off, sent with
                                // command 0x6a.
                                byte[] sourceArray = new byte[] { (byte) (instance.SystemCfgs[13].Configs[0].BValue ? 1 : 0) };
                                // Writing uses command 0x6a and reading uses 0x6b. Both build
                                // their frames with GenCommand rather than through the link.
                                byte cmd = 0x6a;
                                pack.Command = base.GenCommand(sourceArray, instance.Adr, cmd);
                                pack.Cmd = cmd;
                                taskControl.Transfer_Enqueue(pack);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false),
                CanRead = true,
                Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate {
                    BMS instance = BootStrapper.Resolve<BMS>();
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskControl = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (instance.IsConnect)
                    {
                        Task.Factory.StartNew(delegate {
                            if (taskControl.StopPolling(true))
                            {
                                SendPack pack = new SendPack();
                                byte cmd = 0x6b;
                                // The read request has an empty payload and is addressed with
                                // SelectPack rather than Adr, unlike the write above.
                                byte[] buffer = base.GenCommand(new byte[0], instance.SelectPack, cmd);
                                // The framed bytes are stored unchanged. Cmd keeps the bare
                                // command byte alongside them, the same pairing used by the other
                                // hand-built packs.
                                pack.Command = buffer;
                                pack.Cmd = cmd;
                                taskControl.Transfer_Enqueue(pack);
                                taskControl.ContinuePolling(true);
                            }
                        });
                    }
                }, false)
            };
            pack12.Configs.Add(config29);
            // The equilibrium pack is the last one added.
            collection.Add(pack12);
            // The returned collection holds 14 packs: indexes 0 to 7 are shown, 8 to 12 are hidden
            // and 13 is shown.
            return collection;
        }

        /// <summary>
        /// Decodes the second warning byte into a comma-separated list of localized names, checking
        /// bit 3 before bit 0 so that order is the display order; any other set bit is ignored.
        /// </summary>
        private string GetWarning2Str(byte v)
        {
            // Each matched name is appended with a trailing comma, which the clean-up below
            // removes. For example, v = 0x09 sets bits 3 and 0 and yields the HostSlave text, a
            // comma, then the CHGOC text.
            string str = "";
            // The mask 1 << 3 is 8, so only bit 3 is tested here.
            if ((v & (1 << 3)) == (1 << 3))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("HostSlave")},";
            }
            // Bit 0 uses the CHGOC key, the same key GetProtect2Str uses for its bit 0.
            if ((v & 1) == 1)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CHGOC")},";
            }
            // The clean-up is skipped when nothing matched, and the fallback below handles that
            // case.
            if (!string.IsNullOrEmpty(str))
            {
                // Each appended name ends with a comma, so only the trailing one must go; the ",,"
                // replacement merges doubled commas, for example from a resource string that
                // itself ends with a comma.
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            // If no checked bit is set, or every matched resource came back empty, the result
            // falls back to the localized "None" text rather than an empty string.
            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }


        /// <summary>
        /// Decodes the first warning byte from bit 7 down to bit 1; bits 5 and 0 are not checked.
        /// For example, 0x88 yields the DSGOC text, then the OTW text.
        /// </summary>
        private string GetWarning1Str(byte v)
        {
            // For example, v = 0x9E sets bits 7, 4, 3, 2 and 1 and yields all five names in the
            // order DSGOC, UTW, OTW, UVW, OVW.
            string str = "";
            // 128 is bit 7, the highest bit of the byte.
            if ((v & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("DSGOC")},";
            }

            // Bit 4 looks up the low-temperature key "UTW", bit 2 the under-voltage key "UVW".
            if ((v & (1 << 4)) == (1 << 4))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UTW")},";
            }

            if ((v & (1 << 3)) == (1 << 3))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OTW")},";
            }

            if ((v & (1 << 2)) == (1 << 2))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UVW")},";
            }

            // 1 << 1 is 2, so bit 1 maps to the OVW key.
            if ((v & (1 << 1)) == (1 << 1))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OVW")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            // A byte with only unchecked bits set, such as 0x21 (bits 5 and 0), reaches this point
            // empty and returns the None text.
            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// Decodes the second protection byte from bit 5 down to bit 0; bits 7, 6, 2 and 1 are not
        /// checked.
        /// </summary>
        private string GetProtect2Str(byte v)
        {
            // For example, v = 0x38 sets bits 5, 4 and 3 and yields TripUnit, MOSError and
            // SystemError, in that order.
            string str = "";
            if ((v & (1 << 5)) == (1 << 5))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("TripUnit")},";
            }

            if ((v & (1 << 4)) == (1 << 4))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("MOSError")},";
            }

            if ((v & (1 << 3)) == 1 << 3)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("SystemError")},";
            }

            // Bit 0 shares the CHGOC key with GetWarning2Str.
            if ((v & 1) == 1)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CHGOC")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                // A value with only unchecked bits set, such as 0xC6 (bits 7, 6, 2 and 1), returns
                // the None text.
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// Decodes the first protection byte in the same bit layout as the first warning byte,
        /// using the protection keys instead.
        /// </summary>
        private string GetProtect1Str(byte v)
        {
            // For example, v = 0x12 sets bits 4 and 1 and yields the UTP text, then the OVP text.
            string str = "";
            if ((v & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("DSGOC")},";
            }

            if ((v & (1 << 4)) == 1 << 4)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UTP")},";
            }

            if ((v & (1 << 3)) == 1 << 3)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OTP")},";
            }

            if ((v & (1 << 2)) == 1 << 2)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UVP")},";
            }

            // The literal mask 2 is bit 1, the same bit that 1 << 1 tests in GetWarning1Str.
            if ((v & 2) == 2)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OVP")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// Only lowByte is read, bits 7 down to 4; highByte does not affect the result. For example,
        /// lowByte = 0xC0 gives the ForbidCHG text, then the ForbidDSG text.
        /// </summary>
        private string GetChargeCMDStr(byte highByte, byte lowByte)
        {
            // Because only bits 7 to 4 are tested, lowByte = 0x0F returns the None text whatever
            // highByte holds.
            string str = "";
            if ((lowByte & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("ForbidCHG")},";
            }

            // 64 is bit 6, which maps to ForbidDSG. It is checked after bit 7, so ForbidCHG comes
            // first in the output.
            if ((lowByte & 64) == 64)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("ForbidDSG")},";
            }

            // Bits 5 and 4 map to two separate keys, CompulsionCHG1 and CompulsionCHG2. With both
            // set, as in lowByte 0x30, both names appear in that order.
            if ((lowByte & (1 << 5)) == 1 << 5)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1")},";
            }

            if ((lowByte & (1 << 4)) == 1 << 4)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                // When no tested bit is set, or every matched resource came back empty, the result
                // is the localized None text rather than an empty string.
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }
    }
}
