/*
 * Builds the settings screen for this RS-232 protocol as an ordered list of titled packs, each
 * holding entries that can be shown as a text box, combo box or checkbox and may carry
 * Calibration, Reset, Write or Read commands. Most commands follow one sequence. They resolve the
 * BMS, TaskManager and the CommunicationLink registered under the selected protocol name. If
 * connected, they start a background task that stops polling, enqueues one frame and resumes
 * polling. Several handlers reach back into the built packs by position through bms.SystemCfgs, so
 * the order of packs and entries here is part of the contract.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight.Command;
using log4net;
using Newtonsoft.Json;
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
    public partial class TALREBEX_232_DC_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Returns nine packs in a fixed order: voltage 0, current 1, battery count 2, current
        /// limit 3, intermittent charge 4, capacity 5, cycle count 6, product info 7, ADR 8. The
        /// handlers read SystemCfgs[1], [6] and [8] by those positions, so inserting, removing or
        /// reordering packs or entries here shifts what they touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are added to this collection in the order shown, and that order produces the
            // positions the handlers below index into.
            var settingPack = new ObservableCollection<SystemSettingPack>();


            // Voltage pack at position 0, holding two calibration-only entries and no Write or
            // Read.
            var vetSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            // Base voltage entry is a text box with only a Calibration command, which sends the
            // reference-voltage calibration frame.
            var BaseVolage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built, so a protocol switched after building is still honoured.
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by the currently selected protocol name, so the frame
                    // is built by whichever link that name maps to when the button is pressed.
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // When not connected the command does nothing and gives no feedback.
                    if (bms.IsConnect)
                    {
                        // Moves the stop, enqueue and resume sequence off the thread that invoked
                        // the command.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the task returns before building a
                            // frame and does not call ContinuePolling either.
                            if (!taskManager.StopPolling(true)) return;

                            // The frame is built from the BMS object's state at this moment, after
                            // polling has stopped.
                            var cmd = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            // Polling resumes only after the frame has been queued, so the
                            // calibration frame is enqueued while polling is paused.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            // Total voltage entry uses the same sequence, but the link builds a total-voltage
            // calibration frame.
            var totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;


                            var cmd = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };



            // Base voltage goes in at Configs[0] and total voltage at Configs[1].
            vetSettingPack.Configs.Add(BaseVolage);
            vetSettingPack.Configs.Add(totalVoltage); 

            settingPack.Add(vetSettingPack);

            // Current pack at position 1. The Reset handlers below index SystemCfgs[1] directly.
            var currentSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // Charge current entry becomes Configs[0] of the current pack and has both Calibration
            // and Reset.
            var chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;


                            // The calibration frame comes from the link's charging-current builder
                            // using the whole BMS object.
                            var cmd = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // Reset writes 0 into SystemCfgs[1].Configs[0], the charge-current
                            // entry by this method's order. It then builds the same charge-current
                            // calibration frame, so a reset is the calibration path run after the
                            // set value is cleared. The value is cleared only after polling has
                            // stopped.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var cmd = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };


            // Zero-current entry becomes Configs[1]. It has only Calibration, which asks the link
            // for the current zero-point frame.
            var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;


                            var cmd = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };


            // Discharge current entry becomes Configs[2] and, like charge current, has both
            // Calibration and Reset.
            var disCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;


                            var cmd = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // Clears SystemCfgs[1].Configs[2], the discharge entry, before
                            // building the discharge calibration frame. If zero-current were moved
                            // after this entry, index 2 would clear the wrong value.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var cmd = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };

            // This add order (charge, zero, discharge) must stay in line with the indices 0 and 2
            // used by the two Reset handlers.
            currentSettingPack.Configs.Add(chargeCurrent);
            currentSettingPack.Configs.Add(zeroCurrent);
            currentSettingPack.Configs.Add(disCurrent);

            settingPack.Add(currentSettingPack);

            // Battery-count pack at position 2, with one writable text-box entry.
            var BMSSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var BMSNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The battery-count frame is built by the link from the whole BMS
                            // object. No range is set on this entry here.
                            var cmd = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })

            };
            BMSSettingPack.Configs.Add(BMSNum);
            settingPack.Add(BMSSettingPack);

            // Start-up current limit pack at position 3, holding the limit value and the limit
            // on/off checkbox.
            var LimitSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // Limit current entry can both Write and Read, each sent as its own frame.
            var limitCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // The write frame is built from the whole BMS object.
                            var cmd = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // The read request is built only from bms.SelectPack, so it asks for
                            // the currently selected pack's limit parameters.
                            var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };
            // Gives the limit entry its item source with the arguments 1, 1 and 350.
            limitCurrent.SetItemSource(1, 1, 350);

            // Built through a different constructor: a key string, a label fetched from
            // GlobalMaster and 0, with no BmsInstance. The same key is used by the Write handler
            // to look this entry up again.
            var defaultStatus = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0)
            {
                // Write-only from the device's side: CanWrite sends a frame, but Read below sends
                // nothing.
                CanWrite = true,
                IsCheckBox = true,
                Write = new RelayCommand(() =>
                {
                    // Only BMS and TaskManager are resolved, because this frame is built by the
                    // class's own ControlCommand and not by a CommunicationLink.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;


                            // The checkbox state is read back through GlobalMaster by key. Checked
                            // sends ControlCategory.limit and unchecked sends unlimit, both
                            // addressed to the selected pack.
                            var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.limit : ControlCategory.unlimit, bms.SelectPack);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read does not stop polling or enqueue any frame. When connected it only sets
                    // this protocol's DefaultStatus to true on a background task.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            // The checkbox entry is still given an item source, with the arguments 5, 1 and 100.
            defaultStatus.SetItemSource(5, 1, 100);

            LimitSettingPack.Configs.Add(limitCurrent);
            LimitSettingPack.Configs.Add(defaultStatus);

            settingPack.Add(LimitSettingPack);

            // Intermittent-charge pack at position 4, holding one combo-box entry.
            var remainingWorkTimeSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // Combo-box entry with only Write. Its choices come from the item source set below.
            var remainWorkTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The link builds the capacity-release percentage frame from the whole
                            // BMS object, including the value chosen in the combo box.
                            var cmd = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // The combo box is given the arguments 75, 1 and 96 as its item source.
            remainWorkTime.SetItemSource(75, 1, 96);

            remainingWorkTimeSettingPack.Configs.Add(remainWorkTime);

            settingPack.Add(remainingWorkTimeSettingPack);


            // Capacity pack at position 5. Unlike the other packs, reading and writing are done
            // once for the whole pack, not per entry.
            var electricitySettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            // Remaining, full and design capacity entries carry no commands of their own. The
            // pack-level Read and Write below handle all three together.
            var remainingElectricity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };

            var fullElectricity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };

            var designElectricity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            // These become Configs[0] to Configs[2] of the capacity pack, in this order:
            // remaining, full, design.
            electricitySettingPack.Configs.Add(remainingElectricity);
            electricitySettingPack.Configs.Add(fullElectricity);
            electricitySettingPack.Configs.Add(designElectricity);

            // Both flags are set so the pack shows its shared Read and Write commands. The
            // entries' own Can* flags are left unset.
            electricitySettingPack.HasRead = true;
            electricitySettingPack.HasWrite = true;



            electricitySettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // One frame carries the pack capacity information, built by the link from
                        // the whole BMS object.
                        var cmd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            electricitySettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The read request covers only the selected pack, mirroring the
                        // limit-current Read.
                        var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            settingPack.Add(electricitySettingPack);


            // Cycle-count pack at position 6. Its Write handler checks SystemCfgs[6].Configs[0],
            // which is the entry created here.
            var circleSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            var circle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // Range guard before anything is resolved. For example, 500 passes and is
                    // sent. A value of 65535 (ushort.MaxValue) or a negative value fails the
                    // check, and the command silently does nothing.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;
                                // The link builds the number-of-charges frame from the whole BMS
                                // object after the guard has passed.
                                var cmd = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(cmd);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
                })
            };
            // The item source is given 0, 1 and ushort.MaxValue as its arguments.
            circle.SetItemSource(0, 1, ushort.MaxValue);

            circleSettingPack.Configs.Add(circle);

            settingPack.Add(circleSettingPack);



            // Product information pack at position 7, with two writable text entries.
            var productInfoSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText is set alongside IsTextBox on both product-info entries, unlike the numeric
            // text boxes above.
            var BMSInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The BMS product-information frame is built by the link from the
                            // whole BMS object.
                            var cmd = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            var PackInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The PACK product-information entry uses the same sequence with the
                            // link's PACK builder.
                            var cmd = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(cmd);

                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // BMS info becomes Configs[0] and PACK info Configs[1]. Neither has a Read command.
            productInfoSettingPack.Configs.Add(BMSInfo);
            productInfoSettingPack.Configs.Add(PackInfo);
            settingPack.Add(productInfoSettingPack);

            // ADR pack at position 8. Its pack-level Write reads SystemCfgs[8].Configs[0] and [1],
            // which are the two entries added here.
            var ADRSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRSetting")
            };

            // The address entry has no command of its own and is given 0, 1 and 63 as its item
            // source. It is sent through the pack Write.
            var ADr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRSetting"), 0, BmsInstance);
            ADr.SetItemSource(0, 1, 63);
            ADRSettingPack.Configs.Add(ADr);

            // The auto-address checkbox becomes Configs[1]. The pack Write tests its BValue.
            var adrAuto = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ADRAutoSetting"), 0, BmsInstance);
            adrAuto.SetItemSource(5, 1, 100);
            adrAuto.IsCheckBox = true;
            

            ADRSettingPack.Configs.Add(adrAuto);

            // Only HasWrite is set for this pack, so it exposes a Write but no Read.
            ADRSettingPack.HasWrite = true;
            // This Write builds its frame itself, using the class's GenCommand instead of a
            // CommunicationLink method, and wraps it in a SendPack.
            ADRSettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        byte[] ba = new byte[1];
                        SendPack sendPack = new SendPack();
                        // A checked auto box takes precedence, and any typed address is ignored.
                        if (bms.SystemCfgs[8].Configs[1].BValue)
                        {
                            // With auto checked, the payload is the single byte 0xFF.
                            ba = new byte[] { 0xff };
                        }
                        else
                        {
                            // Otherwise the payload is the address entry's value cast to one byte.
                            // For example, a set value of 12 gives the payload { 0x0C }.
                            ba = new byte[] { (byte)bms.SystemCfgs[8].Configs[0].SetValue };
                        }
                        // The command code 0x91 is passed to GenCommand and also stored on the
                        // SendPack.
                        var cmd = (byte)0x91;
                        // The frame is addressed with the BMS's current Adr, so the frame carrying
                        // the new address goes to the address in use now.
                        var cmdBuffer = GenCommand(ba, bms.Adr, cmd);
                        // The SendPack gets both the full frame bytes and the bare command code
                        // before it is queued.
                        sendPack.Command = cmdBuffer;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling resumes right after the frame is queued, the same as in the
                        // link-built commands.
                        taskManager.ContinuePolling(true);
                    });
                }
            });


            settingPack.Add(ADRSettingPack);
            // Returns the nine packs in the order whose positions the handlers above depend on.
            return settingPack;
        }
    }
}
