/*
 * Builds the settings pages for this RS-232 protocol as an ordered list of titled packs, each
 * holding SystemConfig rows whose commands talk to the connected BMS. Most device commands follow
 * one path: at click time resolve BMS, ConfigManager, TaskManager and the CommunicationLink keyed
 * by the selected protocol name, return if not connected, then on a background task stop polling,
 * build a SendPack, enqueue it and resume polling. Frames come from CommunicationLink builders or
 * are assembled here with GenCommand and GenB35CMD. Commands read typed values back through
 * bms.SystemCfgs[n].Configs[m], whose indexes line up with the order packs and rows are added
 * here.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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
    public partial class TALREBEX_232_GALNETIX_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates fresh packs, rows and commands on every call. Nothing is sent while building;
        /// each device exchange happens only when the user runs one of the commands attached here.
        /// The commands resolve their services when they run, so building the pages needs no
        /// connection.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The order of Add calls on this collection is the page order, and the hard-coded
            // SystemCfgs indexes in the commands below assume it: voltage 0, current 1, battery
            // count 2, start-up current 3, intermittent charge 4, capacity 5, cycles 6, product
            // info 7, then the hidden and password packs 8 to 15.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            // Pack 0 holds the voltage calibration rows; neither row has a read or write command,
            // only calibration.
            SystemSettingPack systemSettingPack_1 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            // The row starts at 0 and is edited as a text box; the calibration frame is built by
            // CommunicationLink from the BMS state when the command runs.
            SystemConfig systemConfig_0_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms =
                        BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                        BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                       BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // With no connection the command returns at once, shows no notice and leaves
                    // polling untouched.
                    if (!bms.IsConnect)
                        return;
                    // StopPolling is called with sync: true, so it is run on a pool thread; doing
                    // it on the calling thread would block the UI while polling winds down.
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // When StopPolling returns false nothing is built or queued, and this code
                        // does not call ContinuePolling on that path either.
                        if (taskManager.StopPolling(sync: true))
                        {
                            // CalibrationReferenceVoltage receives the whole BMS object and
                            // decides itself which values go into the frame.
                            SendPack sendPack = commLink.CalibrationReferenceVoltage(bms);

                            // The frame is queued while polling is stopped; ContinuePolling
                            // follows straight after the enqueue, without waiting for any reply.
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                })
            };

            // Same sequence as the base-voltage row, differing only in the frame builder,
            // CalibrationTotalVoltage.
            SystemConfig systemConfig_0_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                        BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                })
            };


            // Rows are indexed inside a pack by the order they are added here, so the base-voltage
            // row is Configs[0] and total voltage is Configs[1].
            systemSettingPack_1.Configs.Add(systemConfig_0_1);
            systemSettingPack_1.Configs.Add(systemConfig_0_2);

            systemSettingPacks.Add(systemSettingPack_1);

            // Pack 1 holds current calibration; the Reset commands below reach into it as
            // SystemCfgs[1], so it must stay the second pack added.
            SystemSettingPack systemSettingPack_2 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // The charge-current row carries both a calibration command and a reset command; both
            // send the frame from CalibrationChargingCurrent.
            SystemConfig systemConfig_2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, base.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                        BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.CalibrationChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                       BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // SystemCfgs[1].Configs[0] is this charge-current row, by pack and row
                            // order. The zero is written inside the background task, after polling
                            // has stopped and before CalibrationChargingCurrent builds the frame,
                            // so the frame is built from a value of 0.0.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0.0;

                            SendPack sendPack = commLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                })
            };

            // The zero-current row offers calibration only, with no reset, and uses its own
            // builder, CurrentZeroCalibration.
            SystemConfig systemConfig_2_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, base.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                      BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.CurrentZeroCalibration(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                })
            };


            // Discharge current mirrors the charge-current row: calibration plus a reset that
            // zeroes the row first.
            SystemConfig systemConfig_2_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, base.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                        BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.CalibrationDisChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms =
                      BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                      BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                     BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                    if (!bms.IsConnect)
                        return;
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // Configs[2] is the discharge row because the zero-current row sits at
                            // index 1; moving the Add calls below would make this reset clear a
                            // different row.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                            SendPack sendPack = commLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                })
            };


            // This Add order fixes the indexes the two resets use: charge 0, zero 1, discharge 2.
            systemSettingPack_2.Configs.Add(systemConfig_2_1);
            systemSettingPack_2.Configs.Add(systemConfig_2_2);
            systemSettingPack_2.Configs.Add(systemConfig_2_3);

            systemSettingPacks.Add(systemSettingPack_2);

            // Pack 2 has one write-only row for the battery count.
            SystemSettingPack systemSettingPack_3 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };

            SystemConfig systemConfig_3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, base.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms =
                       BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                       BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // The positive test wraps the task instead of returning early; the behaviour
                    // on a missing connection is the same silent no-op.
                    if (bms.IsConnect)
                    {
                        Task task = Task.Factory.StartNew(delegate
                        {
                            if (taskManager.StopPolling(sync: true))
                            {
                                // SetNumberOfBattery takes the whole BMS object and reads what it
                                // needs from it.
                                SendPack sendPack = commLink.SetNumberOfBattery(bms);

                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(sync: true);
                            }
                        });
                    }
                })
            };


            systemSettingPack_3.Configs.Add(systemConfig_3_1);

            systemSettingPacks.Add(systemSettingPack_3);

            // Pack 3 combines the start-up current row with the cell limit checkbox row.
            SystemSettingPack systemSettingPack_4 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // This row is configured with property setters after construction rather than an
            // initializer; the resulting object is set up the same way.
            SystemConfig systemConfig_4_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, base.BmsInstance);
            systemConfig_4_1.SetItemSource(1, 1, 350);
            systemConfig_4_1.CanWrite = true;
            systemConfig_4_1.IsTextBox = true;
            systemConfig_4_1.Write = new RelayCommand(() =>
            {
                BMS bms =
                   BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                  BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                  BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.SetCurrentLimitParameters(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemConfig_4_1.CanRead = true;
            // Read only sends a request frame; nothing here waits for or parses the reply.
            systemConfig_4_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                   BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                   BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                  BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // Unlike the write builder, the read builder takes bms.SelectPack
                            // instead of the whole BMS object.
                            SendPack sendPack = commLink.ReadCurrentLimitParameters(bms.SelectPack);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });


            systemSettingPack_4.Configs.Add(systemConfig_4_1);

            // This row uses the keyed constructor with the key 0x99_0809 and no BMS instance; the
            // Write command finds it again through GlobalMaster.GetSystemConfig with the same key,
            // so both strings must change together.
            SystemConfig systemCellLimitGear_0x99_0809 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            systemCellLimitGear_0x99_0809.SetItemSource(5, 1, 100);
            // As a checkbox the row's state is read through BValue rather than SetValue.
            systemCellLimitGear_0x99_0809.IsCheckBox = true;
            systemCellLimitGear_0x99_0809.CanWrite = true;
            // This Write skips ConfigManager and CommunicationLink and builds its frame with this
            // class's own ControlCommand.
            systemCellLimitGear_0x99_0809.Write = new RelayCommand(() =>
            {
                BMS bms =
                BootStrapper.Resolve<BMS>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // The checkbox picks the category: checked sends CellLimitEnabled,
                            // unchecked sends CellLimitDisabled, both addressed with
                            // bms.SelectPack.
                            SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CellLimitEnabled : ControlCategory.CellLimitDisabled, bms.SelectPack);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });


            systemCellLimitGear_0x99_0809.CanRead = true;
            // Read sends no frame and does not stop polling; when connected it only sets
            // DefaultStatus to true on a pool thread.
            systemCellLimitGear_0x99_0809.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        DefaultStatus = true;
                    });
                }
            });
            systemSettingPack_4.Configs.Add(systemCellLimitGear_0x99_0809);

            systemSettingPacks.Add(systemSettingPack_4);

            // Pack 4 has one combo-box row written through SetCapacityReleasePercentage.
            SystemSettingPack systemSettingPack_5 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            SystemConfig systemConfig_5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, base.BmsInstance);
            systemConfig_5_1.IsComboBox = true;
            systemConfig_5_1.SetItemSource(75, 1, 96);
            systemConfig_5_1.CanWrite = true;
            systemConfig_5_1.Write = new RelayCommand(() =>
            {
                BMS bms =
                 BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                  BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                  BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // The frame builder reads the chosen combo value from the BMS object
                            // itself; this command passes only bms.
                            SendPack sendPack = commLink.SetCapacityReleasePercentage(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });


            systemSettingPack_5.Configs.Add(systemConfig_5_1);

            systemSettingPacks.Add(systemSettingPack_5);

            // Pack 5 holds three capacity text rows with no commands of their own; reading and
            // writing happen through buttons on the pack.
            SystemSettingPack systemSettingPack_6 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            SystemConfig systemConfig_6_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, base.BmsInstance)
            {
                IsTextBox = true
            };

            SystemConfig systemConfig_6_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, base.BmsInstance)
            {
                IsTextBox = true
            };

            SystemConfig systemConfig_6_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, base.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_6.Configs.Add(systemConfig_6_1);
            systemSettingPack_6.Configs.Add(systemConfig_6_2);
            systemSettingPack_6.Configs.Add(systemConfig_6_3);
            // HasRead and HasWrite turn on pack-level buttons, so one Read or Write covers all
            // three rows at once.
            systemSettingPack_6.HasRead = true;
            systemSettingPack_6.HasWrite = true;
            systemSettingPack_6.Write = new RelayCommand(() =>
            {
                BMS bms =
                 BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                  BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                  BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // SetPACKCapacityInfo builds one frame for the whole pack from the BMS
                            // state.
                            SendPack sendPack = commLink.SetPACKCapacityInfo(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });

            systemSettingPack_6.Read = new RelayCommand(() =>
            {
                BMS bms =
                BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                     BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            // The pack read requests capacity info for bms.SelectPack only.
                            SendPack sendPack = commLink.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_6);

            // Pack 6 holds the charge cycle count; its write command indexes it as SystemCfgs[6].
            SystemSettingPack systemSettingPack_7 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            SystemConfig systemConfig_7_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, base.BmsInstance);
            systemConfig_7_1.SetItemSource(0, 1, 65535);
            systemConfig_7_1.IsTextBox = true;
            systemConfig_7_1.CanWrite = true;
            systemConfig_7_1.Write = new RelayCommand(() =>
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                // The range test runs before anything else, including the connection check: 0 up
                // to but not including 65535 is sent, and any other value returns silently with no
                // notice.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager =
                      BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task task = Task.Factory.StartNew(delegate
                        {
                            if (taskManager.StopPolling(sync: true))
                            {
                                // SetNumberOfCharges builds the frame from the BMS object once the
                                // value has passed the range test.
                                SendPack sendPack = commLink.SetNumberOfCharges(bms);

                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(sync: true);
                            }
                        });
                    }
                }
            });


            systemSettingPack_7.Configs.Add(systemConfig_7_1);

            systemSettingPacks.Add(systemSettingPack_7);

            // Pack 7 holds two free-text product information rows, each with its own write
            // command.
            SystemSettingPack systemSettingPack_8 = new SystemSettingPack(base.BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            // IsText marks the row as holding a string, which the text-based commands read back
            // through SetStrValue.
            SystemConfig systemConfig_8_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms =
                     BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                      BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task task = Task.Factory.StartNew(delegate
                        {
                            if (taskManager.StopPolling(sync: true))
                            {
                                // SetBMSProductInformation and SetPACKProductInformation are
                                // separate frames, so each row is written on its own.
                                SendPack sendPack = commLink.SetBMSProductInformation(bms);

                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(sync: true);
                            }
                        });
                    }
                })
            };


            systemSettingPack_8.Configs.Add(systemConfig_8_1);

            SystemConfig systemConfig_8_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms =
                     BootStrapper.Resolve<BMS>();
                    ConfigManager configManager =
                      BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager =
                        BootStrapper.Resolve<TaskManager>();
                    CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task task = Task.Factory.StartNew(delegate
                        {
                            if (taskManager.StopPolling(sync: true))
                            {
                                SendPack sendPack = commLink.SetPACKProductInformation(bms);

                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(sync: true);
                            }
                        });
                    }
                })
            };


            systemSettingPack_8.Configs.Add(systemConfig_8_2);

            systemSettingPacks.Add(systemSettingPack_8);

            ConfigManager ICM = BootStrapper.Resolve<ConfigManager>();

            // Pack 8 is hidden. Its seven rows, in Add order, are status, MAC address, firmware
            // version, license, rssi, ssid and password, and the SQL insert below reads indexes 1
            // to 6 in that order.
            SystemSettingPack systemSettingPack_35_1 = new SystemSettingPack(base.BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")
            };

            SystemConfig systemConfig_35_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_1);

            SystemConfig systemConfig_35_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_2);

            SystemConfig systemConfig_35_1_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_3);

            // These labels are literal strings rather than resource keys, so they are shown
            // untranslated.
            SystemConfig systemConfig_35_1_4 = new SystemConfig("license", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_4);

            SystemConfig systemConfig_35_1_5 = new SystemConfig("rssi", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_5);

            SystemConfig systemConfig_35_1_6 = new SystemConfig("ssid", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };

            SystemConfig systemConfig_35_1_7 = new SystemConfig("password", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };

            // Both rows are created first and added here; the Add order still puts ssid at index 5
            // and password at index 6.
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_6);
            systemSettingPack_35_1.Configs.Add(systemConfig_35_1_7);
            systemSettingPack_35_1.HasRead = true;
            systemSettingPack_35_1.HasWrite = true;
            // Read asks the device for the module values through GetSpecialPara for the selected
            // pack.
            systemSettingPack_35_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                   BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            // Write talks to no device: it does not check the connection or stop polling, and
            // stores the pack's current values in a local SQLite table. It runs on the thread that
            // invokes the command, so the notices are shown directly without dispatching.
            systemSettingPack_35_1.Write = new RelayCommand(() =>
            {
                // Doubling each single quote keeps a value inside its SQL string literal, for
                // example O'Hara becomes O''Hara; a null value becomes an empty string, which
                // satisfies the NOT NULL columns.
                Func<string, string> escape = value => (value ?? string.Empty).Replace("'", "''");

                StringBuilder createSql = new StringBuilder();
                // The table is created on first use; IF NOT EXISTS lets this statement run on
                // every write without failing once the table exists.
                createSql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createSql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createSql.AppendLine("`date_time` DATE NOT NULL,");
                createSql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                createSql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createSql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                createSql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                createSql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                createSql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                createSql.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(createSql.ToString());

                StringBuilder builder = new StringBuilder();
                builder.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in yyyy-MM-dd HH:mm:ss form, quoted as a string
                // literal.
                builder.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Configs[1] to Configs[6] of pack 8 map in order to MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password; the status row at Configs[0] is not stored.
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                builder.AppendLine($"'{escape(base.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                builder.AppendLine(");");

                // A positive result from the insert shows the success notice, anything else shows
                // the fault notice, each for 3.
                if (SQLiteHelper.ExecuteNonQuery(builder.ToString()) > 0) Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                else Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Warning);
            });
            systemSettingPacks.Add(systemSettingPack_35_1);

            // Pack 9 is hidden and holds one string, read with GetCloudKey and written with
            // SetCloudKey.
            SystemSettingPack systemSettingPack_35_2 = new SystemSettingPack(base.BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };

            SystemConfig systemConfig_35_2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_35_2.Configs.Add(systemConfig_35_2_1);
            systemSettingPack_35_2.HasRead = true;
            systemSettingPack_35_2.Read = new RelayCommand(() =>
            {
                BMS bms =
                       BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (taskManager.StopPolling(sync: true))
                        {
                            SendPack sendPack = commLink.GetCloudKey(bms.SelectPack);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPack_35_2.HasWrite = true;
            systemSettingPack_35_2.Write = new RelayCommand(() =>
            {
                BMS bms =
                       BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                       BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // Strings longer than 13 characters are refused with a notice before
                        // polling is stopped, so nothing is sent and polling keeps running.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The length check runs on a pool thread, so the notice is posted to
                            // the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                        }
                        else if (taskManager.StopPolling(sync: true))
                        {
                            // SetCloudKey builds its frame from the BMS object, which holds the
                            // string just checked.
                            SendPack sendPack = commLink.SetCloudKey(bms);

                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_35_2);

            // Pack 10 is hidden; its Read command sends the typed name to the module rather than
            // asking the device for a stored value.
            SystemSettingPack systemSettingPack_85_1 = new SystemSettingPack(base.BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };

            SystemConfig systemConfig_85_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_85_1.Configs.Add(systemConfig_85_1_1);

            SystemConfig systemConfig_85_1_2 = new SystemConfig("rssi", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_85_1.Configs.Add(systemConfig_85_1_2);
            systemSettingPack_85_1.HasRead = true;
            systemSettingPack_85_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                  BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // An empty or null name shows a prompt and returns before polling is
                        // stopped, so polling is not interrupted.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            // If polling cannot be stopped the task ends here without queuing or
                            // resuming.
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            // Frame number 103 is shared by the three hidden module commands; they
                            // differ only in the second argument passed to GenB35CMD.
                            byte inPackNum = 103;
                            string btName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // Payload layout is one length byte followed by the ASCII bytes; for
                            // the name AB the array is 3 bytes long: 2, 0x41, 0x42.
                            byte[] array = new byte[btName.Length + 1];
                            // The length is cast to a byte, so a name of 256 characters or more
                            // wraps the length value.
                            array[0] = (byte)btName.Length;
                            // Encoding.ASCII replaces characters outside ASCII with a question
                            // mark, one byte per character.
                            byte[] strData = Encoding.ASCII.GetBytes(btName);
                            Array.Copy(strData, 0, array, 1, strData.Length);
                            // The payload is first wrapped by GenB35CMD with 3844, then the result
                            // becomes the body of a regular frame.
                            byte[] command = GenB35CMD(array, 3844);
                            // GenCommand adds the device address bms.Adr and frame number 103
                            // around the wrapped payload.
                            byte[] TxData = GenCommand(command, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            // Cmd carries the same number the frame was built with.
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            // Polling stays stopped for three seconds after the frame is queued
                            // and only then resumes; the pool thread is blocked for that time.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });

            systemSettingPacks.Add(systemSettingPack_85_1);

            // Pack 11 is hidden and mirrors pack 10, sending the typed SSID with the same
            // one-length-byte layout.
            SystemSettingPack systemSettingPack_86_1 = new SystemSettingPack(base.BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };

            SystemConfig systemConfig_86_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_86_1.Configs.Add(systemConfig_86_1_1);

            SystemConfig systemConfig_86_1_2 = new SystemConfig("rssi", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_86_1.Configs.Add(systemConfig_86_1_2);
            systemSettingPack_86_1.HasRead = true;
            systemSettingPack_86_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                  BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                      BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // An empty or null SSID shows a prompt and sends nothing; SystemCfgs[11]
                        // is this pack by Add order.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            byte inPackNum = 103;
                            string ssidName = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] array = new byte[ssidName.Length + 1];
                            array[0] = (byte)ssidName.Length;
                            byte[] strData = Encoding.ASCII.GetBytes(ssidName);
                            Array.Copy(strData, 0, array, 1, strData.Length);

                            // Same frame number 103 as the name command, but GenB35CMD receives
                            // 3845 instead of 3844.
                            byte[] command = GenB35CMD(array, 3845);
                            byte[] TxData = GenCommand(command, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_86_1);

            // Pack 12 is hidden, titled with a fixed English string, and uses a Connect button
            // instead of Read or Write.
            SystemSettingPack systemSettingPack_87_1 = new SystemSettingPack(base.BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network"
            };
            SystemConfig systemConfig_87_1_1 = new SystemConfig("ssid", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_87_1.Configs.Add(systemConfig_87_1_1);

            SystemConfig systemConfig_87_1_2 = new SystemConfig("password", 0.0, base.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack_87_1.Configs.Add(systemConfig_87_1_2);
            systemSettingPack_87_1.HasConnect = true;
            systemSettingPack_87_1.Connect = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                     BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // ssid is checked before password, so when both are empty only the ssid
                        // prompt appears; either empty field stops the command before polling is
                        // touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Warning);
                            });
                        }
                        else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            byte inPackNum = 103;
                            string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            string pass = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // Two length-prefixed fields follow each other: for ssid AB and
                            // password xyz the array is 7 bytes: 2, A, B, 3, x, y, z.
                            byte[] array = new byte[ssid.Length + pass.Length + 2];
                            array[0] = (byte)ssid.Length;
                            byte[] strData = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(strData, 0, array, 1, strData.Length);
                            // The second length byte sits right after the ssid bytes at
                            // ssid.Length + 1, and the password bytes start one position later.
                            array[ssid.Length + 1] = (byte)pass.Length;
                            byte[] strData2 = Encoding.ASCII.GetBytes(pass);
                            Array.Copy(strData2, 0, array, ssid.Length + 2, strData2.Length);

                            // Same frame number 103 as the other module commands, with 3843 passed
                            // to GenB35CMD.
                            byte[] command = GenB35CMD(array, 3843);
                            byte[] TxData = GenCommand(command, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_87_1);

            // Packs 13, 14 and 15 are the three compensation tables; NeedPWD marks them as
            // password-protected, and each has a cell selector plus a resistance text box.
            SystemSettingPack systemSettingPack_88_1 = new SystemSettingPack(base.BmsInstance)
            {
                NeedPWD = true,
                Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "1"
            };
            // The cell selector starts at 1.0, so the write guard below passes until the value is
            // set to zero or below.
            SystemConfig systemConfig_88_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1.0, base.BmsInstance)
            {
                IsComboBox = true
            };
            systemConfig_88_1_1.SetItemSource(1, 1, 16);
            systemSettingPack_88_1.Configs.Add(systemConfig_88_1_1);

            SystemConfig systemConfig_88_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_88_1.Configs.Add(systemConfig_88_1_2);
            systemSettingPack_88_1.HasRead = true;
            systemSettingPack_88_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // The compensation reads send an empty payload. Only the frame number
                        // selects which table is read: 240, 242 or 244.
                        if (!taskManager.StopPolling(sync: true)) return;

                        SendPack sendPack = new SendPack();
                        // Read and write numbers come in pairs, the write being the read plus one:
                        // 240 and 241 for this table, 242 and 243, then 244 and 245.
                        byte inPackNum = 240;
                        byte[] array = new byte[0];
                        byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                        sendPack.Command = TxData;
                        sendPack.Cmd = inPackNum;
                        taskManager.Transfer_Enqueue(sendPack);

                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(sync: true);

                    });
                }
            });
            systemSettingPack_88_1.HasWrite = true;
            systemSettingPack_88_1.Write = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                 BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // A cell value of zero or below shows a warning notice and returns before
                        // polling is stopped, so nothing is sent.
                        if (bms.SystemCfgs[13].Configs[0].SetValue <= 0.0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            byte inPackNum = 241;
                            // Four bytes, high byte first: cell number, then resistance times 1000
                            // truncated to an integer. Cell 3 and resistance 0.5 give 0x00, 0x03,
                            // 0x01, 0xF4. Only the low 16 bits of each field survive: a scaled
                            // 70000 (0x11170) is sent as 0x11, 0x70.
                            byte[] array = new byte[4]
                            {
                                 (byte) (((int) bms.SystemCfgs[13].Configs[0].SetValue >> 8) & 0xFF),
                 (byte) ((int) bms.SystemCfgs[13].Configs[0].SetValue & 0xFF),
                 (byte) (((int) (bms.SystemCfgs[13].Configs[1].SetValue * 1000.0) >> 8) & 0xFF),
                 (byte) ((int) (bms.SystemCfgs[13].Configs[1].SetValue * 1000.0) & 0xFF)
                            };
                            byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_88_1);

            // Second compensation table, using SystemCfgs[14] and frame numbers 242 and 243.
            SystemSettingPack systemSettingPack_89_1 = new SystemSettingPack(base.BmsInstance)
            {
                NeedPWD = true,
                Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "2"
            };

            SystemConfig systemConfig_89_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1.0, base.BmsInstance)
            {
                IsComboBox = true
            };

            systemConfig_89_1_1.SetItemSource(1, 1, 16);
            systemSettingPack_89_1.Configs.Add(systemConfig_89_1_1);

            SystemConfig systemConfig_89_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_89_1.Configs.Add(systemConfig_89_1_2);
            systemSettingPack_89_1.HasRead = true;
            systemSettingPack_89_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                    BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(sync: true)) return;

                        SendPack sendPack = new SendPack();
                        // The empty payload means this request differs from the table 1 read only
                        // in its frame number.
                        byte inPackNum = 242;
                        byte[] array = new byte[0];
                        byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                        sendPack.Command = TxData;
                        sendPack.Cmd = inPackNum;
                        taskManager.Transfer_Enqueue(sendPack);

                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(sync: true);

                    });
                }
            });
            systemSettingPack_89_1.HasWrite = true;
            systemSettingPack_89_1.Write = new RelayCommand(() =>
            {
                BMS bms =
                       BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                    BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // Same cell guard as table 1, applied to this pack's cell selector at
                        // SystemCfgs[14].
                        if (bms.SystemCfgs[14].Configs[0].SetValue <= 0.0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            byte inPackNum = 243;
                            // Same four-byte layout as table 1: 16-bit cell number, then 16-bit
                            // resistance times 1000, each high byte first.
                            byte[] array = new byte[4]
                            {
                                 (byte) (((int) bms.SystemCfgs[14].Configs[0].SetValue >> 8) & 0xFF),
                 (byte) ((int) bms.SystemCfgs[14].Configs[0].SetValue & 0xFF),
                 (byte) (((int) (bms.SystemCfgs[14].Configs[1].SetValue * 1000.0) >> 8) & 0xFF),
                 (byte) ((int) (bms.SystemCfgs[14].Configs[1].SetValue * 1000.0) & 0xFF)
                            };
                            byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_89_1);

            // Third compensation table, using SystemCfgs[15] and frame numbers 244 and 245.
            SystemSettingPack systemSettingPack_90_1 = new SystemSettingPack(base.BmsInstance)
            {
                NeedPWD = true,
                Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "3"
            };

            SystemConfig systemConfig_90_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1.0, base.BmsInstance)
            {
                IsComboBox = true
            };
            systemConfig_90_1_1.SetItemSource(1, 1, 16);
            systemSettingPack_90_1.Configs.Add(systemConfig_90_1_1);

            SystemConfig systemConfig_90_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0.0, base.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_90_1.Configs.Add(systemConfig_90_1_2);
            systemSettingPack_90_1.HasRead = true;
            systemSettingPack_90_1.Read = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                    BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        if (!taskManager.StopPolling(sync: true)) return;
                        SendPack sendPack = new SendPack();
                        byte inPackNum = 244;
                        byte[] array = new byte[0];
                        byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                        sendPack.Command = TxData;
                        sendPack.Cmd = inPackNum;
                        taskManager.Transfer_Enqueue(sendPack);

                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(sync: true);
                    });
                }
            });
            systemSettingPack_90_1.HasWrite = true;
            systemSettingPack_90_1.Write = new RelayCommand(() =>
            {
                BMS bms =
                    BootStrapper.Resolve<BMS>();
                ConfigManager configManager =
                    BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager =
                    BootStrapper.Resolve<TaskManager>();
                CommunicationLink commLink =
                   BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task task = Task.Factory.StartNew(delegate
                    {
                        // Same cell guard as the other tables, here on SystemCfgs[15].
                        if (bms.SystemCfgs[15].Configs[0].SetValue <= 0.0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(sync: true)) return;

                            SendPack sendPack = new SendPack();
                            byte inPackNum = 245;
                            // Same four-byte layout as the other two tables, read from this pack's
                            // rows.
                            byte[] array = new byte[4]
                            {
                                 (byte) (((int) bms.SystemCfgs[15].Configs[0].SetValue >> 8) & 0xFF),
                 (byte) ((int) bms.SystemCfgs[15].Configs[0].SetValue & 0xFF),
                 (byte) (((int) (bms.SystemCfgs[15].Configs[1].SetValue * 1000.0) >> 8) & 0xFF),
                 (byte) ((int) (bms.SystemCfgs[15].Configs[1].SetValue * 1000.0) & 0xFF)
                            };
                            byte[] TxData = GenCommand(array, bms.Adr, inPackNum);
                            sendPack.Command = TxData;
                            sendPack.Cmd = inPackNum;
                            taskManager.Transfer_Enqueue(sendPack);

                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(sync: true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack_90_1);

            // The caller receives all sixteen packs in Add order, including the five hidden ones,
            // whose positions the SystemCfgs indexes above depend on.
            return systemSettingPacks;
        }
    }
}
