/*
 * Builds this protocol's system-settings page as an ordered list of eight titled groups, each
 * holding settings labelled from localized resource strings and wired to commands. Most commands
 * follow one path when clicked: they resolve the BMS, the task manager and the communication link
 * for the protocol currently selected in ConfigManager, and do nothing when the BMS is not
 * connected. Otherwise, on a background task, they stop polling, ask the link for a command frame,
 * enqueue it and resume polling. A few handlers reach settings by numeric position, so the order
 * in which groups and settings are added here is part of how those handlers work.
 */
using Autofac;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class DM_PACE_RS485_YZ_V1 : RS485Protocal
    {
        /// <summary>
        /// Creates a new collection and new setting objects on each call, in a fixed group order:
        /// voltage, current, battery number, start-up current, intermittent charge, capacity, cycle
        /// count and product info. Building only wires up commands; nothing is sent to the device
        /// until a command runs.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The index-based lookups further down, group 1 and group 6, match the positions the
            // current and cycle-count groups get when they are added to this collection.
            ObservableCollection<SystemSettingPack> systemSetting = new ObservableCollection<SystemSettingPack>();
            {
                // Group 0, voltage. Both of its settings offer only a Calibration command, with no
                // Read or Write.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
                    setting.IsTextBox = true;
                    setting.CanCalibration = true;
                    // Dependencies are resolved inside the handler on every click, not when the
                    // page is built, so the link always matches the protocol name ConfigManager
                    // holds at the moment of the click.
                    setting.Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                var task_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected, the click returns without any work or message.
                // The check runs on the thread that executes the command, before any task is
                // started.
                if (bms.IsConnect)
                        {
                            // The exchange runs on a thread-pool task, so the command handler
                            // returns without waiting for the transfer.
                            Task.Factory.StartNew(() =>
                            {
                                // The frame is enqueued only when StopPolling(true) reports
                                // success. On false, the task returns without sending anything and
                                // without calling ContinuePolling.
                                if (!task_mgr.StopPolling(true)) return;
                        // Across the handlers in this method, only this frame-building call
                        // changes; the stop, enqueue and resume sequence around it is the same
                        // each time.
                        var cmd = link.CalibrationReferenceVoltage(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                // Enqueue and resume happen back to back, so this task never waits
                                // for a reply from the device.
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }

                {
                    // Same sequence as the base voltage entry, but the link builds a total-voltage
                    // calibration frame instead.
                    SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
                    setting.IsTextBox = true;
                    setting.CanCalibration = true;
                    setting.Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                var cmd = link.CalibrationTotalVoltage(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                // Added first, so the voltage group sits at index 0 of the result.
                systemSetting.Add(packSetting);
            }

            {
                // Group 1, current. Its settings are added in this order: charge current (entry
                // 0), zero current (entry 1) and discharge current (entry 2). The Reset handlers
                // below address entries 0 and 2 of group 1 by number, so inserting or reordering
                // settings here changes what they zero.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
                    setting.CanCalibration = true;
                    setting.IsTextBox = true;
                    // Calibration for charge current sends the frame built by
                    // CalibrationChargingCurrent from the whole bms object.
                    setting.Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                var cmd = link.CalibrationChargingCurrent(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    // Reset is offered for the charge and discharge current settings only; zero
                    // current has calibration alone.
                    setting.CanReset = true;
                    setting.Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                //重置
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                // Reset reuses the calibration frame builder. It differs from the
                                // Calibration button only by the set value zeroed on the line
                                // above.
                                var cmd = link.CalibrationChargingCurrent(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
            {
                // Zero current offers only Calibration, and its frame comes from
                // CurrentZeroCalibration.
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
                    setting.IsTextBox = true;
                    setting.CanCalibration = true;
                    setting.Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                var cmd = link.CurrentZeroCalibration(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
                    setting.CanCalibration = true;
                    setting.IsTextBox = true;
                    setting.Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // Discharge calibration uses its own builder,
                                // CalibrationDisChargingCurrent, with the same stop, enqueue and
                                // resume sequence.
                                var cmd = link.CalibrationDisChargingCurrent(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    setting.CanReset = true;
                    setting.Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // Entry 2 of group 1 is the discharge-current setting because zero
                                // current sits between it and charge current at entry 1. Adding a
                                // setting before it would make this line zero a different entry.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                var cmd = link.CalibrationDisChargingCurrent(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                // Added second, so the current group is index 1, the index the Reset handlers
                // above rely on.
                systemSetting.Add(packSetting);
            }

            {
                // Group 2, battery count. It has a Write command only, so the value can be sent to
                // the device but not fetched from it.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
                    setting.IsTextBox = true;
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // The battery-number frame is built from the whole bms object,
                                // like the other write builders.
                                var cmd = link.SetNumberOfBattery(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                 
                }
                systemSetting.Add(packSetting);
            }

            {
                // Group 3 holds a numeric start-up current setting and a checkbox setting. The
                // checkbox setting is the only one in this method built with a string key instead
                // of BmsInstance.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
                {
                    SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
                    // The item source arguments are (1, 1, 350). Unlike the cycle-count handler
                    // below, this Write does not check the entered value itself before sending.
                    setting.SetItemSource(1, 1, 350);
                    setting.CanWrite = true;
                    setting.IsTextBox = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // Write passes the whole bms object to SetCurrentLimitParameters,
                                // while Read below passes only bms.Adr to
                                // ReadCurrentLimitParameters.
                                var cmd = link.SetCurrentLimitParameters(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    setting.CanRead = true;
                    setting.Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // Read still stops and resumes polling around the query, the same
                                // way the writes do.
                                var cmd = link.ReadCurrentLimitParameters(bms.Adr);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                {
                    // Built from the key "0x99_0809" and a GlobalMaster resource rather than
                    // BmsInstance. Write looks up the same key through
                    // GlobalMaster.GetSystemConfig, so the two strings must stay identical.
                    SystemConfig setting = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
                    setting.SetItemSource(5, 1, 100);
                    // Shown as a checkbox, so its boolean BValue, not a numeric set value, decides
                    // which frame Write sends.
                    setting.IsCheckBox = true;
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        // This handler needs no ConfigManager or link, because the frame comes
                        // from this protocol's own ControlCommand.
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // A checked box sends D1handOpenLimitedFunction and an unchecked
                                // one sends D1handCloseLimitedFunction, both with bms.Adr. BValue
                                // is read when the task runs, not at the moment of the click.
                                var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.D1handOpenLimitedFunction : ControlCategory.D1handCloseLimitedFunction, bms.Adr);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    setting.CanRead = true;
                    setting.Read = new RelayCommand(() =>
                    {
                        // Read here does not build a frame or touch polling. When connected, it
                        // only sets DefaultStatus to true on a background task.
                        var bms = BootStrapper.Resolve<BMS>();
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                DefaultStatus = true;
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                // Added fourth, so this group is index 3.
                systemSetting.Add(packSetting);
            }

            {
                // Group 4, intermittent charge limit. The value is picked from a combo box whose
                // item source arguments are (0x4b, 1, 0x60), and only Write is offered.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
                {
                    SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
                    setting.IsComboBox = true;
                    setting.SetItemSource(0x4b, 1, 0x60);
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // The capacity release percentage frame is built from the whole
                                // bms object.
                                var cmd = link.SetCapacityReleasePercentage(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                systemSetting.Add(packSetting);
            }

            {
                // Group 5, capacity. Its three text-box settings get no commands of their own; the
                // group-level Read and Write below act on all three together.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
                setting.IsTextBox = true;
                packSetting.Configs.Add(setting);
                }
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
                setting.IsTextBox = true;
                packSetting.Configs.Add(setting);
                }
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
                    setting.IsTextBox = true;
                    packSetting.Configs.Add(setting);
                }
                // HasRead and HasWrite are set on the group itself. This is the only group in the
                // method that carries its own Read and Write commands.
                packSetting.HasRead = true;
                packSetting.HasWrite = true;
                packSetting.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var task_mgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task_mgr.StopPolling(true)) return;
                            // Remaining, full and design capacity travel in one frame built by
                            // SetPACKCapacityInfo from the whole bms object.
                            var cmd = link.SetPACKCapacityInfo(bms);
                            task_mgr.Transfer_Enqueue(cmd);
                            task_mgr.ContinuePolling(true);
                        });
                    }
                });
                // The group-level read asks for all three capacity values at once through
                // GetPACKCapacityInfo, given only bms.Adr.
                packSetting.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var task_mgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!task_mgr.StopPolling(true)) return;
                            var cmd = link.GetPACKCapacityInfo(bms.Adr);
                            task_mgr.Transfer_Enqueue(cmd);
                            task_mgr.ContinuePolling(true);
                        });
                    }
                });
                systemSetting.Add(packSetting);
            }

            {
                // Group 6, cycle count. The Write handler below reads its value back by the
                // position this group gets here.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
                // The item source arguments are (0, 1, 65535). Write below applies its own bounds
                // check on the stored set value.
                setting.SetItemSource(0, 1, 65535);
                    setting.IsTextBox = true;
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        // The value is taken by position: group 6, entry 0, which in this method's
                        // build order is this cycle-count setting. Values from 0 to 65534 go on to
                        // the send step. For example, 1200 is sent, while -1 or 65535 make the
                        // click do nothing. This range check runs before the connection check.
                        if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                        {
                            var config = BootStrapper.Resolve<ConfigManager>();
                            var task_mgr = BootStrapper.Resolve<TaskManager>();
                            var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                            if (bms.IsConnect)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!task_mgr.StopPolling(true)) return;
                                    // Only after both checks pass is the charge count frame built
                                    // from bms, within the usual stop, enqueue and resume
                                    // sequence.
                                    var cmd = link.SetNumberOfCharges(bms);
                                    task_mgr.Transfer_Enqueue(cmd);
                                    task_mgr.ContinuePolling(true);
                                });
                            }
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                // Added seventh, so this group is index 6, matching the lookup in the Write
                // handler above.
                systemSetting.Add(packSetting);
            }


            {
                // Group 7, product information. It holds two text settings marked IsText, each
                // written through its own link call, and neither has a Read command.
                SystemSettingPack packSetting = new SystemSettingPack(BmsInstance);
                packSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
                    setting.IsText = true;
                    setting.IsTextBox = true;
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // BMS product information is written by SetBMSProductInformation,
                                // from the whole bms object.
                                var cmd = link.SetBMSProductInformation(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
            {
                SystemConfig setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
                    setting.IsText = true;
                    setting.IsTextBox = true;
                    setting.CanWrite = true;
                    setting.CanWrite = true;
                    setting.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var task_mgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!task_mgr.StopPolling(true)) return;
                                // Pack product information is written by
                                // SetPACKProductInformation, also from the whole bms object.
                                var cmd = link.SetPACKProductInformation(bms);
                                task_mgr.Transfer_Enqueue(cmd);
                                task_mgr.ContinuePolling(true);
                            });
                        }
                    });
                    packSetting.Configs.Add(setting);
                }
                systemSetting.Add(packSetting);
            }

            // Returns the eight groups in insertion order. The positional lookups in the handlers
            // above depend on that order.
            return systemSetting;
        }
    }
}
