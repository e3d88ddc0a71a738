/*
 * Builds the system-setting groups that the settings screen shows for this protocol and wires each
 * editable entry to a command that talks to the connected BMS. Each SystemSettingPack holds
 * SystemConfig entries. When a command runs, it resolves the shared BMS, ConfigManager and
 * TaskManager, plus the CommunicationLink registered under the selected protocol name. If the BMS
 * reports a connection, a background task stops polling, enqueues one frame and resumes polling.
 * Two reset commands and one write command look up entries by position in bms.SystemCfgs. That
 * makes the order in which packs and entries are added here part of the contract.
 */
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols
{
    public partial class TALREBEX_232_RENNOLIA_V14 : RS232Protocal
    {
        #region 系统设置命令，只适用于预留了系统设置接口的BMS上位机

        /// <summary>
        /// Returns a new collection on every call with nine packs in a fixed order: voltage,
        /// current, battery count, start-up current, intermittent charge, capacity, cycle count,
        /// product info and temperature-band cycle counts. Nothing is sent while the packs are
        /// built. Frames are produced only when a user invokes one of the attached commands.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Filled pack by pack below and returned unchanged at the end, so callers get packs at
            // indices 0 to 8 in the order they are added.
            ObservableCollection<SystemSettingPack> systemSettingPack_s = new ObservableCollection<SystemSettingPack>();

            // The variable item is reused for every group. Each group starts with a new
            // SystemSettingPack, so reassigning item after Add leaves the earlier packs and their
            // configs untouched.
            SystemSettingPack item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The base-voltage entry can only be calibrated. Its Calibration command sends the
            // frame from CalibrationReferenceVoltage and has no read or write command.
            var item1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Services are resolved when the command runs, not when the pack is built. The
                    // command therefore acts on whatever BMS instance the container returns at
                    // that moment, not on the BmsInstance passed to the constructors.
                    var bms = Service.BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    // The link is looked up by configManager.SelectedProtocolName. If the user
                    // changes the selected protocol, the frame builder changes with it, even
                    // though these packs belong to this protocol class.
                    CommunicationLink communicationLink = BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    // The connection is checked once, before the task starts. When IsConnect is
                    // false the press does nothing and shows no message, and the flag is not
                    // checked again inside the task.
                    if (bms.IsConnect)
                    {
                        // Work runs off the invoking thread, and the returned task is discarded.
                        // The command returns at once, and nothing here awaits the task or
                        // observes whether it failed.
                        _ = Task.Factory.StartNew(() =>
                        {
                            // Polling must be stopped before a frame is queued. If StopPolling
                            // returns false the task ends without enqueuing anything and without
                            // calling ContinuePolling.
                            if (!taskManager.StopPolling())
                                return;

                            // The frame is built only after polling has stopped, so it reads the
                            // BMS values as they stand at that point, then it is queued ahead of
                            // the call that resumes polling.
                            var senPack = communicationLink.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            // Polling resumes as soon as the frame is queued. ContinuePolling does
                            // not wait for any reply here.
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            item.Configs.Add(item1);

            // Total-voltage calibration follows the same stop, enqueue, resume sequence as the
            // base voltage, but builds its frame with CalibrationTotalVoltage.
            var item2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = Service.BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            item.Configs.Add(item2);
            systemSettingPack_s.Add(item);

            // The second pack, at index 1, groups the current settings. The reset commands below
            // rely on that index.
            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // The charge-current entry has both Calibration and Reset. Both commands send a frame
            // built by CalibrationChargingCurrent and differ only in whether the value is zeroed
            // first.
            var item3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }) { },
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Reset resolves its services the same way as Calibration. The only difference
                    // is the zeroing step inside the task before the frame is built.
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            // Pack 1 is the current pack and entry 0 is the charge-current item,
                            // because item3 is the first entry added to it. The value is zeroed
                            // after polling stops and before the frame is built. Inserting a pack
                            // before the current pack, or an entry ahead of item3, would make this
                            // zero a different setting.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var senPack = communicationLink.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            item.Configs.Add(item3);

            // The zero-current entry sits at index 1 of the current pack. It can be calibrated
            // through CurrentZeroCalibration but has no reset.
            var item4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            item.Configs.Add(item4);

            // Discharge current mirrors charge current. It is calibrated with
            // CalibrationDisChargingCurrent and reset by zeroing its value first.
            var item5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // Index 2 points at item5 because item3 and item4 are added before it.
                            // For example, Configs[0] is charge current, Configs[1] is zero
                            // current and Configs[2] is discharge current.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var senPack = communicationLink.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            item.Configs.Add(item5);
            systemSettingPack_s.Add(item);

            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // The battery-count entry is write-only. Its command builds the frame with
            // SetNumberOfBattery from the whole BMS object, with no range check in this file.
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            });
            systemSettingPack_s.Add(item);

            #region 设置充电电流限制

            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            // The start-up current entry is configured step by step instead of with an
            // initializer, and it gets both a write and a read command.
            var item7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The item source is set from (1, 1, 350). Nothing in this file checks the value
            // against those numbers before writing.
            item7.SetItemSource(1, 1, 350);
            item7.CanWrite = true;
            item7.IsTextBox = true;
            item7.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The write builds its frame from the whole BMS object with
                        // SetCurrentLimitParameters. The read below passes only the selected pack
                        // number.
                        var senPack = communicationLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item7.CanRead = true;
            item7.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        // As in every command here, the read is dropped without resuming polling
                        // when StopPolling fails.
                        if (!taskManager.StopPolling())
                            return;
                        // Reading asks for the current-limit parameters of the pack chosen in
                        // SelectPack, cast to byte.
                        var senPack = communicationLink.ReadCurrentLimitParameters((byte)bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item.Configs.Add(item7);

            // The limit-gear entry uses a different constructor. It takes a string key, a label
            // from GlobalMaster and 0, and no BmsInstance. The same key string is used again in
            // the Write command below, so both places must change together.
            SystemConfig item8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new[] { "SysConfig_LimitGear" }), 0);
            // The item source is set from (5, 1, 100) even though the entry is shown as a check
            // box.
            item8.SetItemSource(5, 1, 100);
            item8.IsCheckBox = true;
            item8.CanWrite = true;
            item8.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // This command resolves only the BMS and the TaskManager. It builds its frame with
                // this protocol's own ControlCommand rather than with a CommunicationLink.
                var bms = BootStrapper.Resolve<Model.BMS>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();

                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The check box state is read back through GlobalMaster by the same key. A
                        // true BValue sends ControlCategory.Control and false sends
                        // ControlCategory.Release, both addressed to bms.SelectPack without a byte
                        // cast.
                        var senPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Control : ControlCategory.Release, bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item8.CanRead = true;
            // Read for this entry sends no frame and does not touch polling. It only sets
            // DefaultStatus to true on a background task, and only when the BMS reports a
            // connection.
            item8.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();

                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            item.Configs.Add(item8);
            systemSettingPack_s.Add(item);
            #endregion

            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            // The intermittent-charge limit is a combo box. Its choices come from
            // SetItemSource(75, 1, 96), and the chosen value is written with
            // SetCapacityReleasePercentage.
            var item9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            item9.IsComboBox = true;
            item9.SetItemSource(75, 1, 96);
            item9.CanWrite = true;
            item9.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The frame builder receives the whole BMS object, so it must find the
                        // chosen value there rather than in item9 directly.
                        var senPack = communicationLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item.Configs.Add(item9);
            systemSettingPack_s.Add(item);


            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // These three capacity entries have no commands of their own. They are read and
            // written together through the pack-level Read and Write set below.
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            // HasRead and HasWrite enable the pack-level commands. Without these flags the Read
            // and Write assigned below would have no entry point on this pack.
            item.HasRead = true;
            item.HasWrite = true;
            item.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // Write sends the capacity information built from the whole BMS object
                        // with SetPACKCapacityInfo.
                        var senPack = communicationLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // Read requests capacity information for the selected pack only. The
                        // (byte) cast keeps the low 8 bits in an unchecked context, so a
                        // SelectPack of 256 would be sent as 0.
                        var senPack = communicationLink.GetPACKCapacityInfo((byte)bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack_s.Add(item);


            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // The cycle-count pack is added seventh, at index 6. Its write command depends on that
            // index.
            var item10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source runs up to 65535, but the write guard below accepts only values from
            // 0 to 65534.
            item10.SetItemSource(0, 1, 65535);
            item10.IsTextBox = true;
            item10.CanWrite = true;
            item10.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                // The guard reads pack 6, entry 0, which is item10 in the order built here. A
                // SetValue of 65534 is sent, while 65535 or -1 makes the press do nothing. Range
                // and connection are checked together, before any task starts.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0 && bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The frame is built from the whole BMS object with SetNumberOfCharges
                        // after the range check has passed.
                        var senPack = communicationLink.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            item.Configs.Add(item10);
            systemSettingPack_s.Add(item);

            item = new SystemSettingPack(BmsInstance);
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // Both product-info entries are text entries (IsText) and write-only. Each has its own
            // frame builder: SetBMSProductInformation here and SetPACKProductInformation for the
            // second entry.
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            });
            // The second product-info entry follows the same pattern but builds its frame with
            // SetPACKProductInformation.
            item.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<Model.BMS>();
                    var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                    var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                    CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var senPack = communicationLink.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(senPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            });
            systemSettingPack_s.Add(item);


            item = new SystemSettingPack(BmsInstance);
            // This pack reuses the SysConfig_Circle title of the cycle-count pack, so two packs
            // share the same title. This one sits at index 8.
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // Each label is a fixed temperature band prefixed to the cycle-count text. The
            // interpolated strings have no placeholders, so they are plain literals. The five
            // entries are display-only text boxes.
            item.Configs.Add(new SystemConfig($"-20℃-0℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig($"0℃-15℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig($"15℃-35℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig($"35℃-50℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            item.Configs.Add(new SystemConfig($"50℃-60℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true
            });
            // Only HasRead is set. The pack can be refreshed from the device but has no write
            // command.
            item.HasRead = true;
            item.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<Model.BMS>();
                var configManager = Service.BootStrapper.Resolve<Model.ConfigManager>();
                var taskManager = BootStrapper.Resolve<Model.TaskManager>();
                CommunicationLink communicationLink = Service.BootStrapper.Resolve<Abstract.CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // Read fetches the band counts for the selected pack with GetSpecialPara,
                        // using the same byte cast as the other pack-scoped reads.
                        var senPack = communicationLink.GetSpecialPara((byte)bms.SelectPack);
                        taskManager.Transfer_Enqueue(senPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack_s.Add(item);

            // The caller receives all nine packs. Commands that use fixed indices expect this
            // order to stay unchanged.
            return systemSettingPack_s;
        }
        #endregion
    }
}
