/*
 * Builds the settings screen model for this protocol. GenSystemSettingPack returns an ordered
 * collection of SystemSettingPack groups, and each group holds SystemConfig entries whose
 * RelayCommands talk to the device. Most commands follow one pattern: resolve BMS, ConfigManager,
 * TaskManager and the CommunicationLink for the selected protocol, check the connection, then on a
 * background task pause polling, enqueue one request packet and resume polling. Several handlers
 * reach into bms.SystemCfgs by numeric position, and those indices line up with the order in which
 * packs and configs are added here. A few hidden packs build raw packets with GenB35CMD and
 * GenCommand, and one write stores module fields in a local SQLite table instead of sending them.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Bson;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControlCategory = LorlaTec.Interface.ControlCategory;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT039_DORRAZO_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Builds every settings group in a fixed order and returns them as one collection. The
        /// order matters: packs end up at positions 0 through 13 (voltage, current, cell count,
        /// start-up current, intermittent charge, capacity, cycle count, product info, module info,
        /// module SN, Bluetooth, SSID, network connect, fan). Handlers below index bms.SystemCfgs
        /// with those same numbers, so inserting, removing or reordering an Add call moves the
        /// targets of those indices.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Result collection. Every pack built below is added to it, so a pack's index is the
            // number of packs added before it.
            var systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            // Pack 0 holds the two voltage calibration entries. Both entries use text boxes and
            // only expose a Calibration command, with no read or write.
            var VoltageSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // Calibration entry for the base voltage. The initial value 0 is passed to the
            // constructor along with the shared BmsInstance.
            var fenshuSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the button is clicked rather than captured
                    // when the pack is built. The CommunicationLink is looked up by
                    // ConfigManager.SelectedProtocolName, so the packet builder always belongs to
                    // the protocol selected at the moment of the click.
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    // When the BMS is not connected the click does nothing and shows no message.
                    if (bms.IsConnect)
                    {
                        // The exchange runs on a thread-pool task so the UI thread is not blocked
                        // while polling is paused.
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) reports whether polling was paused. Only when it
                            // returns true is a packet built, queued and polling resumed. On
                            // false, nothing is sent and this handler does not call
                            // ContinuePolling.
                            if (t.StopPolling(true))
                            {
                                // The link builds the calibration request from the bms state.
                                // Transfer_Enqueue only queues the packet, so polling resumes
                                // right after queuing rather than after a reply arrives.
                                var pack = link.CalibrationReferenceVoltage(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // Calibration entry for total voltage. It follows the same stop, enqueue and resume
            // sequence, with the packet built by CalibrationTotalVoltage.
            var totalVoltageSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.CalibrationTotalVoltage(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            VoltageSettingPack.Configs.Add(fenshuSetting);
            VoltageSettingPack.Configs.Add(totalVoltageSetting);
            systemSettingPacks.Add(VoltageSettingPack);

            // Pack 1 holds the current calibrations. The Reset handlers below write to
            // bms.SystemCfgs[1], which is this pack when SystemCfgs holds the collection built
            // here.
            var currentSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge-current entry, at Configs[0] of pack 1. It offers both Calibration and Reset,
            // and both send a packet from CalibrationChargingCurrent.
            var chargingCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.CalibrationChargingCurrent(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset reuses the calibration packet builder. The difference is that it first
                    // overwrites the entry's SetValue, so a builder reading that config sees the
                    // zeroed value.
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                // 将实际电流校准值设置为0
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                var pack = link.CalibrationChargingCurrent(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // Zero-current entry, at Configs[1] of pack 1. It only has Calibration, which sends
            // CurrentZeroCalibration.
            var zeroCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.CurrentZeroCalibration(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // Discharge-current entry, at Configs[2] of pack 1. Its Reset below zeroes Configs[2],
            // so moving this Add would make Reset clear a different entry.
            var disChargingCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.CalibrationDisChargingCurrent(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                // 将实际电流校准值设置为0
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                // The zeroing above happens inside the task after StopPolling
                                // succeeds, so the value only changes when a packet is actually
                                // sent.
                                var pack = link.CalibrationDisChargingCurrent(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // The add order fixes the indices the two Reset handlers use: charging is 0,
            // zero-current is 1 and discharging is 2.
            currentSettingPack.Configs.Add(chargingCurrentSetting);
            currentSettingPack.Configs.Add(zeroCurrentSetting);
            currentSettingPack.Configs.Add(disChargingCurrentSetting);
            systemSettingPacks.Add(currentSettingPack);

            // Pack 2 holds the number-of-cells setting, which has a Write command only.
            var BatteryNumberSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // On Write, the link builds the packet through SetNumberOfBattery, which receives the
            // whole bms object rather than a single value.
            var batteryNumSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.SetNumberOfBattery(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            BatteryNumberSettingPack.Configs.Add(batteryNumSetting);
            systemSettingPacks.Add(BatteryNumberSettingPack);

            // Pack 3 groups the start-up current value and the limit-gear checkbox.
            var BMSStartUpCurSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // The start-up current entry has both Write and Read. Write passes the bms to
            // SetCurrentLimitParameters, while Read passes only bms.SelectPack to
            // ReadCurrentLimitParameters.
            var BMSStartUpCurSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.SetCurrentLimitParameters(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                // Read requests take bms.SelectPack rather than the whole bms,
                                // matching the other read builders in this method.
                                var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // Sets the item source for the start-up current entry to 1, 1, 350. The same
            // three-number form is used for the other ranged entries below.
            BMSStartUpCurSetting.SetItemSource(1, 1, 350);
            // The checkbox is built with the string key "0x99_0809" and a label from GlobalMaster.
            // It does not receive BmsInstance. Its Write looks the entry up again through
            // GlobalMaster.GetSystemConfig with that same key, so the key must stay identical in
            // both places.
            var BMSStartUpGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var t = BootStrapper.Resolve<TaskManager>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                // The checkbox state chooses the control category: when checked it
                                // sends Start_T5_0809, and when unchecked it sends
                                // Failure_T6_0809. This uses this class's own ControlCommand
                                // rather than the link's.
                                var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Start_T5_0809 : ControlCategory.Failure_T6_0809, bms.SelectPack);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Read sends nothing to the device. It only sets DefaultStatus to true
                            // on a background task, and only when connected.
                            DefaultStatus = true;
                        });
                    }
                })
            };
            // Item source for the gear checkbox is 5, 1, 100.
            BMSStartUpGear.SetItemSource(5, 1, 100);
            BMSStartUpCurSettingPack.Configs.Add(BMSStartUpCurSetting);
            BMSStartUpCurSettingPack.Configs.Add(BMSStartUpGear);
            systemSettingPacks.Add(BMSStartUpCurSettingPack);

            var disChargeStartupCurrentPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // Pack 4 has a single combo-box entry whose Write sends SetCapacityReleasePercentage
            // built from the bms.
            var disChargeStartupCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.SetCapacityReleasePercentage(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                })
            };
            // The combo box is filled using 75, 1, 96.
            disChargeStartupCurrentSetting.SetItemSource(75, 1, 96);
            disChargeStartupCurrentPack.Configs.Add(disChargeStartupCurrentSetting);
            systemSettingPacks.Add(disChargeStartupCurrentPack);

            // Pack 5 holds three capacity text boxes with no commands of their own. Reading and
            // writing happen once for the whole pack through the pack-level Read and Write below.
            var PowerPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            var RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var FullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            PowerPack.Configs.Add(RemainingCapacity);
            PowerPack.Configs.Add(FullCapacity);
            PowerPack.Configs.Add(DesignCapacity);
            // HasRead and HasWrite make the pack-level buttons available. The RelayCommands
            // assigned afterwards supply their actions.
            PowerPack.HasRead = true;
            PowerPack.HasWrite = true;
            // A single write sends all three capacities together in one SetPACKCapacityInfo packet
            // built from the bms.
            PowerPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            var pack = link.SetPACKCapacityInfo(bms);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            // Pack-level read asks for the capacity info of the selected pack through
            // GetPACKCapacityInfo.
            PowerPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(PowerPack);

            // Pack 6 holds the cycle-count entry, whose Write checks its range against
            // bms.SystemCfgs[6].
            var ircleSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var ircleSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // Write proceeds only for values 0 through 65534. A value of 65535 or a
                    // negative value makes the click return silently, before the services are
                    // resolved and before the connection is checked.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var c = BootStrapper.Resolve<ConfigManager>();
                        var t = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (t.StopPolling(true))
                                {
                                    var pack = link.SetNumberOfCharges(bms);
                                    t.Transfer_Enqueue(pack);
                                    t.ContinuePolling(true);
                                }
                            });
                        }
                    }
                })
            };
            // The item source goes up to ushort.MaxValue (65535), which is one more than the
            // highest value the Write check above lets through.
            ircleSetting.SetItemSource(0, 1, ushort.MaxValue);
            ircleSettingPack.Configs.Add(ircleSetting);
            systemSettingPacks.Add(ircleSettingPack);

            // Pack 7 holds the two product-information text entries. Each has its own Write.
            var InformationSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText together with IsTextBox marks this as a string entry. The BMS product info is
            // sent through SetBMSProductInformation.
            var BatteryInformationCheck = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.SetBMSProductInformation(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
            };
            // PACK product information is written through SetPACKProductInformation. Apart from
            // the builder, it follows the same flow as the BMS entry.
            var PackInformationCheck = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var c = BootStrapper.Resolve<ConfigManager>();
                    var t = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (t.StopPolling(true))
                            {
                                var pack = link.SetPACKProductInformation(bms);
                                t.Transfer_Enqueue(pack);
                                t.ContinuePolling(true);
                            }
                        });
                    }
                }),
            };
            InformationSettingPack.Configs.Add(BatteryInformationCheck);
            InformationSettingPack.Configs.Add(PackInformationCheck);
            systemSettingPacks.Add(InformationSettingPack);

            // Pack 8 is hidden and gathers module status and network fields. Its Write stores them
            // locally instead of sending a packet.
            var B35ModuleInfoPack = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")
            };
            // Configs[0] is the module status and is not included in the stored row. Configs[1] to
            // Configs[6] (MAC, firmware, license, rssi, ssid, password) map in that order onto the
            // insert columns below.
            var CurrentState = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            // Entries from here on use literal captions instead of resource keys, so these labels
            // are not translated.
            var license = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var password = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35ModuleInfoPack.Configs.Add(CurrentState);
            B35ModuleInfoPack.Configs.Add(MACAddress);
            B35ModuleInfoPack.Configs.Add(FirmwareVersion);
            B35ModuleInfoPack.Configs.Add(license);
            B35ModuleInfoPack.Configs.Add(rssi);
            B35ModuleInfoPack.Configs.Add(ssid);
            B35ModuleInfoPack.Configs.Add(password);
            // Pack 8 enables both Read and Write at pack level, and later adds a Connect button
            // titled "Reset".
            B35ModuleInfoPack.HasRead = true;
            B35ModuleInfoPack.HasWrite = true;
            // Read fetches module parameters for the selected pack with GetSpecialPara.
            B35ModuleInfoPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            var pack = link.GetSpecialPara(bms.SelectPack);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            // Write does not check the connection and does not touch polling. It runs
            // synchronously on the calling thread, creating the table if needed and inserting one
            // row.
            B35ModuleInfoPack.Write = new RelayCommand(() =>
            {
                //sql

                StringBuilder sb = new StringBuilder();
                // The table keeps an autoincrement Id plus a timestamp and six NOT NULL text
                // columns. That is why every inserted value goes through the quote helper, which
                // turns null into an empty string.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");

                // The create statement runs on every Write. IF NOT EXISTS makes it a no-op once
                // the table exists.
                SQLiteHelper.ExecuteNonQuery(sb.ToString());

                // Replaces a null value with an empty string and doubles each single quote so the
                // value stays inside its SQL string literal. For example, ab'c becomes ab''c.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                StringBuilder sb2 = new StringBuilder();
                sb2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as year-month-day hours:minutes:seconds in
                // 24-hour form, and written as a quoted string.
                sb2.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // These six values come from bms.SystemCfgs[8], which matches pack 8 only while
                // the pack order above is kept. Their order must match the column list in the
                // INSERT line.
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                sb2.AppendLine($"'{quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                sb2.AppendLine(");");
                // ExecuteNonQuery's return value is treated as the affected-row count. A result
                // above 0 shows the success notice, and anything else shows the fault notice. Both
                // notices stay up for 3 seconds.
                if (SQLiteHelper.ExecuteNonQuery(sb2.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            // HasConnect turns on a third pack-level button. Its caption is overridden to "Reset".
            B35ModuleInfoPack.HasConnect = true;
            B35ModuleInfoPack.ConnectTitle = "Reset";
            B35ModuleInfoPack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            // The Reset button sends the link's control command with category
                            // B35_Wifi_Disable for the selected pack.
                            var pack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettingPacks.Add(B35ModuleInfoPack);


            // Pack 9 is hidden and holds one serial-number text entry, with pack-level Read and
            // Write.
            var B35ModuleSNPack = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            var B35ModuleSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35ModuleSNPack.Configs.Add(B35ModuleSN);
            B35ModuleSNPack.HasRead = true;
            // Read requests the key through GetCloudKey for the selected pack.
            B35ModuleSNPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            var pack = link.GetCloudKey(bms.SelectPack);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            B35ModuleSNPack.HasWrite = true;
            B35ModuleSNPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Values longer than 13 characters are rejected before polling is paused.
                        // For example, 14 characters stops here, while 13 goes on to SetCloudKey.
                        // A null SetStrValue would throw at .Length.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this check runs
                            // inside the background task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (t.StopPolling(true))
                        {
                            var pack = link.SetCloudKey(bms);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(B35ModuleSNPack);


            #region 20231009新增协议
            // Pack 10 is hidden. Its Read sends the Bluetooth name typed by the user and builds
            // the frame by hand instead of through the link.
            var BtSettingPack = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };
            var btname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var renssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            BtSettingPack.Configs.Add(btname);
            BtSettingPack.Configs.Add(renssi);
            BtSettingPack.HasRead = true;
            BtSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty name shows a prompt on the UI thread and returns before polling
                        // is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // If polling cannot be paused, the handler returns without sending and
                        // without calling ContinuePolling.
                        if (!t.StopPolling(true)) return;
                        SendPack Pack = new SendPack();
                        // The same command id is passed to GenCommand and stored in Pack.Cmd, and
                        // the other hand-built handlers below use it the same way.
                        byte Cid_Get = 0x67;
                        string temp = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the ASCII bytes of the name.
                        // For example, "AB" becomes 2, 0x41, 0x42. The buffer size assumes one
                        // byte per character.
                        byte[] Data = new byte[temp.Length + 1];
                        Data[0] = (byte)temp.Length;
                        byte[] stringB = System.Text.Encoding.ASCII.GetBytes(temp);
                        Array.Copy(stringB, 0, Data, 1, stringB.Length);
                        // The hex text "0f04" parses to 0x0F04 (3844). GenB35CMD wraps the payload
                        // with that value, and GenCommand then frames the result with the BMS
                        // address.
                        byte[] CMDData = GenB35CMD(Data, (ushort)(int.Parse("0f04", System.Globalization.NumberStyles.AllowHexSpecifier)));
                        byte[] Command = GenCommand(CMDData, bms.Adr, Cid_Get);
                        Pack.Command = Command;
                        Pack.Cmd = Cid_Get;
                        t.Transfer_Enqueue(Pack);
                        // Polling stays paused for 3 seconds after the packet is queued, unlike
                        // the link-based handlers, which resume right away.
                        Thread.Sleep(3000);
                        t.ContinuePolling(true);
                    });
                }
            });

            systemSettingPacks.Add(BtSettingPack);

            // Pack 11 is hidden and mirrors pack 10. It reads its text from bms.SystemCfgs[11] and
            // uses 0x0F05 in place of 0x0F04.
            var SSIDSettingPack = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };
            var ssidd = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var renssid = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            SSIDSettingPack.Configs.Add(ssidd);
            SSIDSettingPack.Configs.Add(renssid);
            SSIDSettingPack.HasRead = true;
            SSIDSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID returns early with a prompt on the UI thread, so polling
                        // is never paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!t.StopPolling(true)) return;
                        SendPack Pack = new SendPack();
                        byte Cid_Get = 0x67;
                        string temp = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] Data = new byte[temp.Length + 1];
                        Data[0] = (byte)temp.Length;
                        byte[] stringB = System.Text.Encoding.ASCII.GetBytes(temp);
                        Array.Copy(stringB, 0, Data, 1, stringB.Length);
                        // "0f05" parses to 0x0F05 (3845). The payload layout is the same as in the
                        // Bluetooth read: a length byte followed by the ASCII bytes.
                        byte[] CMDData = GenB35CMD(Data, (ushort)(int.Parse("0f05", System.Globalization.NumberStyles.AllowHexSpecifier)));
                        byte[] Command = GenCommand(CMDData, bms.Adr, Cid_Get);
                        Pack.Command = Command;
                        Pack.Cmd = Cid_Get;
                        t.Transfer_Enqueue(Pack);
                        Thread.Sleep(3000);
                        t.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(SSIDSettingPack);

            // Pack 12 is hidden and has only a Connect button, which sends the SSID and password
            // from bms.SystemCfgs[12] together in one frame.
            var ConnectNetSettingPack = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network"
            };
            var connectSsid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            var connectPassword = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };

            ConnectNetSettingPack.Configs.Add(connectSsid);
            ConnectNetSettingPack.Configs.Add(connectPassword);
            ConnectNetSettingPack.HasConnect = true;
            ConnectNetSettingPack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var c = BootStrapper.Resolve<ConfigManager>();
                var t = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(c.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be filled in. The SSID is checked first, then the
                        // password, and each failure shows its own prompt and returns before
                        // polling is paused.
                        if(string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Polling is paused only after both fields have passed validation.
                        if (!t.StopPolling(true)) return;
                        SendPack Pack = new SendPack();
                        byte Cid_Get = 0x67;
                        string temp = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string temp2 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The buffer holds two length-prefixed strings. For ssid "ab" and password
                        // "xyz", the size is 2+3+2=7 and the content is 2,'a','b',3,'x','y','z'.
                        byte[] Data = new byte[temp.Length + temp2.Length + 2];
                        Data[0] = (byte)temp.Length;
                        byte[] stringA = System.Text.Encoding.ASCII.GetBytes(temp);
                        Array.Copy(stringA, 0, Data, 1, stringA.Length);
                        // The password's length byte goes right after the SSID bytes, at index
                        // ssid length + 1 (3 in the example), and its characters start one byte
                        // later.
                        Data[temp.Length + 1] = (byte)temp2.Length;
                        byte[] stringB = System.Text.Encoding.ASCII.GetBytes(temp2);
                        Array.Copy(stringB, 0, Data, temp.Length + 2, stringB.Length);
                        // "0f03" parses to 0x0F03 (3843). The frame is then built and queued the
                        // same way as in the two hidden read packs, including the 3-second hold
                        // before polling resumes.
                        byte[] CMDData = GenB35CMD(Data, (ushort)(int.Parse("0f03", System.Globalization.NumberStyles.AllowHexSpecifier)));
                        byte[] Command = GenCommand(CMDData, bms.Adr, Cid_Get);
                        Pack.Command = Command;
                        Pack.Cmd = Cid_Get;
                        t.Transfer_Enqueue(Pack);
                        Thread.Sleep(3000);
                        t.ContinuePolling(true);
                    });
                }
            });

            systemSettingPacks.Add(ConnectNetSettingPack);

            #endregion

            #region 风扇设置
            // Pack 13 holds the fan on and off temperatures. Its title and labels are built from
            // several resource keys through GlobalMaster, with ℃ appended to each label.
            var fanTemperaturePack = new SystemSettingPack(BmsInstance)
            {
                Title = GlobalMaster.GetStringResourceByKey("Fan", "Setting"),
            };
            // Neither temperature entry has its own command. Both are read and written through the
            // pack-level buttons below.
            var fanOpenTemperatureSetting = new SystemConfig($"{GlobalMaster.GetStringResourceByKey("Fan", "Open", "Temperature")}℃", 0, BmsInstance)
            {
                IsTextBox = true,
            };
            var fanCloseTemperatureSetting = new SystemConfig($"{GlobalMaster.GetStringResourceByKey("Fan", "Close", "Temperature")}℃", 0, BmsInstance)
            {
                IsTextBox = true,
            };
            fanTemperaturePack.Configs.Add(fanOpenTemperatureSetting);
            fanTemperaturePack.Configs.Add(fanCloseTemperatureSetting);
            fanTemperaturePack.HasRead = true;
            fanTemperaturePack.HasWrite = true;
            // Fan Read and Write resolve only BMS and TaskManager, because the packets come from
            // this class's own GetFanTemperature and SetFanTemperature instead of a
            // CommunicationLink.
            fanTemperaturePack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var t = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            // The read request targets bms.SelectPack.
                            var pack = GetFanTemperature(bms.SelectPack);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            fanTemperaturePack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var t = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (t.StopPolling(true))
                        {
                            // The write packet is built from the whole bms, from which
                            // SetFanTemperature takes its values.
                            var pack = SetFanTemperature(bms);
                            t.Transfer_Enqueue(pack);
                            t.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(fanTemperaturePack);
            #endregion 风扇设置

            // Returns all 14 packs in the order they were added. The hidden ones (8 through 12)
            // are included too, with IsHide set to true.
            return systemSettingPacks;
        }
    }
}
