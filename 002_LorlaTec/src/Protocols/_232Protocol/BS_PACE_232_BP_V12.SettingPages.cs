/*
 * Builds the settings pages for this RS-232 BMS protocol: eight titled groups of configuration
 * items, each item wired to commands that send calibration, write or read frames to the connected
 * BMS. Every command follows one shape. It resolves the BMS, task manager and protocol link at
 * execution time and does nothing unless the BMS is connected. On a background task it stops
 * polling, builds a frame, queues it for transfer and resumes polling. Some commands find their
 * own item by its position in the returned collection, so the order in which groups and items are
 * added is part of how the code works.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
    public partial class BS_PACE_232_BP_V12 : RS232Protocal
    {
        /// <summary>
        /// Returns a fresh collection in this fixed order: voltage, current, battery count, startup
        /// current, intermittent charge, capacity, cycle count and product info, at indexes 0 to 7.
        /// The reset and cycle-count commands below read bms.SystemCfgs by these indexes, so
        /// inserting or reordering groups shifts them.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Each Add call on settingPacks appends, so the order of the Add calls below fixes
            // each group's index.
            var settingPacks = new ObservableCollection<SystemSettingPack>();

            #region  Voltage
            // Group titles and item labels are looked up by resource key once, when this method
            // runs.
            var voltage_pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            //基础电压校准
            var basevoltagecfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // The services are resolved inside the command, each time it executes, not
                    // when the page is built.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is resolved by the selected protocol name, so the frame builder
                    // matches the protocol currently chosen in the configuration manager.
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // While disconnected the command returns silently. No frame is built and
                    // polling is left untouched.
                    if (bms.IsConnect)
                    {
                        // The work runs on a thread-pool task that nobody awaits, so the command
                        // returns at once and the UI thread is not blocked by the serial exchange.
                        var task = Task.Factory.StartNew(() =>
                        {
                            // Polling is paused first so the calibration frame is not queued in
                            // the middle of poll traffic. If StopPolling reports failure, the task
                            // ends without sending and without calling ContinuePolling.
                            if (!taskManager.StopPolling())
                                return;
                            // The frame is built from the BMS object as it is at this moment, so
                            // it carries whatever that object holds for this item when the command
                            // runs.
                            var pack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            // Polling resumes only after the frame has been queued.
                            // Transfer_Enqueue queues the frame, so the reply may still be pending
                            // at this point.
                            taskManager.ContinuePolling();
                        });
                    }
                }),
            };
            // The base-voltage item is at index 0 of the voltage group and total voltage at index
            // 1.
            voltage_pack.Configs.Add(basevoltagecfg);
            //总压校准
            var totalvoltagecfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Same stop, enqueue and resume sequence as base-voltage calibration,
                            // with the total-voltage frame builder.
                            var pack = link.CalibrationTotalVoltage(bms);

                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
            };
            voltage_pack.Configs.Add(totalvoltagecfg);
            settingPacks.Add(voltage_pack);
            #endregion

            #region Current

            var current_pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };
            // Charge current is added first, so it sits at index 0 of the current group. The reset
            // command below relies on that position.
            var chgcurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Reset reuses the charge-current calibration frame builder. It stores zero as
                    // the item's value first, so the frame is built with zero instead of the
                    // user's entry.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Index [1] is the current group, added second after voltage, and
                            // Configs[0] is the charge-current item. For example, if an item were
                            // inserted before chgcurrent, this line would zero that item and the
                            // charge frame would carry the old value.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),

            };
            current_pack.Configs.Add(chgcurrent);
            // The zero-current item goes in between charge and discharge at index 1. It has
            // calibration only, with no reset.
            var No_flowcurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Builds the zero-current calibration frame from the BMS object.
                            // Unlike the resets, this command sets no value first.
                            var pack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),

            };
            current_pack.Configs.Add(No_flowcurrent);
            // Discharge current is added third, at index 2 of the current group. The discharge
            // reset depends on that index.
            var dischgcurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Configs[2] reaches the discharge item only because the zero-current
                            // item occupies index 1. The value is zeroed before the discharge
                            // calibration frame is built, so that frame carries zero.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),

            };
            current_pack.Configs.Add(dischgcurrent);
            settingPacks.Add(current_pack);
            #endregion

            #region BMS_PACK_NUM
            var bmsPack_pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),

            };
            // The initial value is passed as an explicit double. The item is write-only and has no
            // read command.
            var bmsPack_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var currentBMS = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (currentBMS.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The battery-count frame is built from the whole BMS object, the same
                            // input the calibration builders receive.
                            var pack = link.SetNumberOfBattery(currentBMS);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();

                        });
                    }
                })
            };
            bmsPack_pack.Configs.Add(bmsPack_cfg);
            settingPacks.Add(bmsPack_pack);
            #endregion

            #region LimitCurrent
            var current_limitpack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };

            // The startup-current item is built step by step instead of with an object
            // initializer. Its three SetItemSource arguments are 1, 1 and 230.
            var limit_current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            limit_current.SetItemSource(1, 1, 230);
            limit_current.CanWrite = true;
            limit_current.IsTextBox = true;
            limit_current.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The write frame is built from the whole BMS object.
                        var pack = link.SetCurrentLimitParameters(currentBMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            limit_current.CanRead = true;
            // Unlike the write, the read frame is built from currentBMS.SelectPack alone, so it
            // targets only the currently selected pack.
            limit_current.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        var pack = link.ReadCurrentLimitParameters(currentBMS.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            current_limitpack.Configs.Add(limit_current);


            // This item uses a different constructor: a string key, a label from GlobalMaster, and
            // no BMS instance. The write command finds the item again through GlobalMaster by the
            // same key, so the two strings must stay identical.
            var limitchg = new SystemConfig("0x99_0809",GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitchg.SetItemSource(5, 1, 100);
            // Shown as a checkbox. Its boolean value, read back through GlobalMaster, chooses
            // which control category the write sends.
            limitchg.IsCheckBox = true;
            limitchg.CanWrite = true;
            limitchg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                // This write resolves no ConfigManager or link. The frame comes from this class's
                // own ControlCommand method, not from a CommunicationLink.
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                       

                        if (!taskManager.StopPolling())
                        return;
                            // The category is chosen at execution time. For example, with the box
                            // checked BValue is true and the frame uses CellControl; unchecked, it
                            // uses CellBalance. Either way the frame is for the selected pack
                            // only.
                            var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CellControl : ControlCategory.CellBalance, currentBMS.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        
                    });
                }
            });
            limitchg.CanRead = true;
            // This read sends no frame and does not pause polling. When connected, it only sets
            // DefaultStatus to true on a background task.
            limitchg.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            // The limit-gear item is the second item in the startup-current group, after
            // limit_current.
            current_limitpack.Configs.Add(limitchg);

            settingPacks.Add(current_limitpack);
            #endregion
            #region  interir_charging

            var interir_limitpack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };

            // The intermittent-charge limit is offered as a combo box. Its items come from
            // SetItemSource called with 75, 1 and 96.
            var interir_limitpack_one_value = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            interir_limitpack_one_value.IsComboBox = true;
            interir_limitpack_one_value.SetItemSource(75, 1, 96);
            interir_limitpack_one_value.CanWrite = true;
            interir_limitpack_one_value.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Builds the capacity-release percentage frame from the whole BMS object.
                        // This item has no read command.
                        var pack = link.SetCapacityReleasePercentage(currentBMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            interir_limitpack.Configs.Add(interir_limitpack_one_value);
            settingPacks.Add(interir_limitpack);
            #endregion

            #region SOC_SOH

            //SOC_SOH
            var SOCSetting_Pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            // The remaining, full and design capacity items have no commands of their own. They
            // are added to the group in that order, at indexes 0, 1 and 2.
            var Remaining = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            var FULL = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            var design = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            SOCSetting_Pack.Configs.Add(Remaining);
            SOCSetting_Pack.Configs.Add(FULL);
            SOCSetting_Pack.Configs.Add(design);
            // Read and write are attached to the whole group through HasRead and HasWrite, so one
            // frame covers all three capacity items instead of one frame per item.
            SOCSetting_Pack.HasRead = true;
            SOCSetting_Pack.HasWrite = true;
            SOCSetting_Pack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The write frame is built from the whole BMS object, so it takes in
                        // whatever state the three capacity items carry there.
                        var pack = link.SetPACKCapacityInfo(currentBMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            SOCSetting_Pack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // As with the startup-current read, the capacity read targets only the
                        // selected pack.
                        var pack = link.GetPACKCapacityInfo(currentBMS.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            settingPacks.Add(SOCSetting_Pack);
            #endregion

            #region  Cycle Number


            var CycleNumber_Pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };

            var SOCCycle_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), (double)0, BmsInstance);
            // SetItemSource is given an upper argument of 65535, the largest value an unsigned
            // 16-bit field can hold.
            SOCCycle_cfg.SetItemSource(0, 1, 65535);
            SOCCycle_cfg.IsTextBox = true;
            SOCCycle_cfg.CanWrite = true;
            SOCCycle_cfg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Only the BMS is resolved before the range check. The other services are resolved
                // only when the value passes.
                var currentBMS = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is the cycle group, the seventh group added, and Configs[0] is its
                // only item. The check accepts 0 through 65534: for example, 1200 passes, while
                // 65535 or -1 makes the command return without a frame, without pausing polling
                // and without any message. The range check comes before the connection check, so
                // an out-of-range value is dropped even while connected.
                if (currentBMS.SystemCfgs[6].Configs[0].SetValue < 65535 && currentBMS.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (currentBMS.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The cycle-count frame is built from the whole BMS object, not from
                            // the checked value directly.
                            var pack = link.SetNumberOfCharges(currentBMS);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });

            CycleNumber_Pack.Configs.Add(SOCCycle_cfg);
            settingPacks.Add(CycleNumber_Pack);
            #endregion


            #region Product_Info


            var SOCProduct_Pack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };


            // IsText marks the product-info item as text content, although its initial value is
            // the number 0.
            var BMS_product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), (double)0, BmsInstance);
            BMS_product.IsText = true;
            BMS_product.IsTextBox = true;
            BMS_product.CanWrite = true;
            BMS_product.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Builds the BMS product-information frame from the whole BMS object.
                        var pack = link.SetBMSProductInformation(currentBMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            SOCProduct_Pack.Configs.Add(BMS_product);

            // The pack product-info item is set up like the BMS one and added after it, at index 1
            // of the product group.
            var PACK_product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), (double)0, BmsInstance);
            PACK_product.IsText = true;
            PACK_product.IsTextBox = true;
            PACK_product.CanWrite = true;
            PACK_product.CanWrite = true;
            PACK_product.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var currentBMS = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (currentBMS.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Builds the pack product-information frame from the whole BMS object.
                        var pack = link.SetPACKProductInformation(currentBMS);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            SOCProduct_Pack.Configs.Add(PACK_product);

            // The product group is added last, so it is at index 7.
            settingPacks.Add(SOCProduct_Pack);

            #endregion

            // Nothing is sent while the pages are built. Frames go out only when a bound command
            // executes.
            return settingPacks;
        }
    }
}
