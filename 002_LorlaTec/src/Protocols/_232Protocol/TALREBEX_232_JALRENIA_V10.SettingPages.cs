/*
 * Builds the settings pages for this RS-232 protocol as an ordered collection of SystemSettingPack
 * groups, each holding SystemConfig entries whose Read, Write, Calibration or Reset commands act
 * on the connected BMS. Almost every command follows one path: resolve the BMS, the TaskManager
 * and the CommunicationLink named by ConfigManager.SelectedProtocolName, do nothing when the BMS
 * is not connected, and otherwise, on a thread-pool task, pause polling, enqueue one SendPack and
 * resume polling. Where handlers read values back through bmS.SystemCfgs[n].Configs[m], the
 * indices used match the order in which packs and configs are added here. The B35 and difference
 * packs build raw frames with GenB35CMD and GenCommand, and one B35 write stores fields in SQLite
 * instead of sending them.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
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
using System.Windows;
using System.Windows.Controls;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_JALRENIA_V10 : RS232Protocal
    {
        /// <summary>
        /// Prepares a value for embedding inside a single-quoted SQL literal by doubling every
        /// single quote. A null input becomes an empty string, so the NOT NULL columns of the
        /// module table still receive a value.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Example: the input it's becomes it''s, which SQLite reads back as it's inside '...';
            // a value with no quotes is returned unchanged.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Creates the full page list from scratch on each call, with new command objects. Packs
        /// are added in a fixed order: voltage, current, battery count, start-up current,
        /// intermittent charge, capacity, cycle count, product info, the B35 module packs, then the
        /// voltage and temperature difference pack. Handlers further down rely on that order when
        /// they index SystemCfgs.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The collection that is returned; its order is also the order of positions used by
            // the SystemCfgs[n] lookups below.
            ObservableCollection<SystemSettingPack> observableCollection = new ObservableCollection<SystemSettingPack>();

            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Base voltage entry; it exposes only a calibration action, which asks the
            // CommunicationLink for a reference-voltage calibration frame built from the whole BMS
            // object.
            SystemConfig base_voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built, so a change of SelectedProtocolName between runs picks up a different
                    // CommunicationLink.
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    // When the BMS is not connected the command returns silently: no task is
                    // started and no notice is shown.
                    if (bmS.IsConnect)
                    {
                        // The pause, enqueue and resume steps run on a thread-pool task rather
                        // than on the thread that invoked the command.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be paused, the handler gives up before building a
                            // frame, so nothing is queued and ContinuePolling is not called.
                            if (!taskManager.StopPolling(true)) return;

                            SendPack item3 = communicationLink.CalibrationReferenceVoltage(bmS);
                            // The frame is only queued here; the TaskManager sends it after this
                            // task returns.
                            taskManager.Transfer_Enqueue(item3);
                            // Polling is resumed right after queueing, without waiting for any
                            // reply to the calibration frame.
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack.Configs.Add(base_voltage);

            // Total-voltage entry; same calibration path as the base voltage, but with the frame
            // from CalibrationTotalVoltage.
            SystemConfig system_total_voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            SendPack item3 = communicationLink.CalibrationTotalVoltage(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack.Configs.Add(system_total_voltage);
            observableCollection.Add(systemSettingPack);

            // Current pack; it sits at position 1 of the collection, which is why the reset
            // handlers below write into SystemCfgs[1].
            SystemSettingPack systemSettingPack1 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge-current entry at Configs[0] of the current pack, with both a calibration and
            // a reset action that use the same CalibrationChargingCurrent frame.
            SystemConfig current_zero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            SendPack item3 = communicationLink.CalibrationChargingCurrent(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // The reset resolves the same services as the calibration and differs from it
                    // only in forcing the value to zero first.
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // Writes 0 into this same entry (current pack, first config) before
                            // the frame is built, so the reset sends a charging-current
                            // calibration with a value of zero. The zero is set only after polling
                            // is paused; when StopPolling fails the entry keeps its old value.
                            bmS.SystemCfgs[1].Configs[0].SetValue = 0;

                            SendPack item3 = communicationLink.CalibrationChargingCurrent(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack1.Configs.Add(current_zero);

            // Zero-current entry at Configs[1]; it has a calibration action only, which uses
            // CurrentZeroCalibration.
            SystemConfig zero_current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            SendPack item3 = communicationLink.CurrentZeroCalibration(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack1.Configs.Add(zero_current);

            // Discharge-current entry at Configs[2] of the current pack, mirroring the
            // charge-current entry with CalibrationDisChargingCurrent.
            SystemConfig discurrent_zero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            SendPack item3 = communicationLink.CalibrationDisChargingCurrent(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // Index 2 points back at this discharge entry, so the reset sends a
                            // discharging-current calibration carrying 0.
                            bmS.SystemCfgs[1].Configs[2].SetValue = 0;

                            SendPack item3 = communicationLink.CalibrationDisChargingCurrent(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack1.Configs.Add(discurrent_zero);
            observableCollection.Add(systemSettingPack1);



            // Battery-count pack at position 2; its single entry is write-only.
            SystemSettingPack systemSettingPack5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // Writing passes the whole BMS object to SetNumberOfBattery, which builds the frame
            // from it.
            SystemConfig pack_bmsnumber = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack item3 = communicationLink.SetNumberOfBattery(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack5.Configs.Add(pack_bmsnumber);
            observableCollection.Add(systemSettingPack5);
           

            // Start-up current pack at position 3, holding the start-up current entry and the
            // checkbox entry that follows it.
            SystemSettingPack systemSettingPack6 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // This entry is set up through separate assignments instead of an initializer; it gets
            // an item source plus both read and write actions.
            SystemConfig start_current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            start_current.SetItemSource(1d, 1, 350);
            start_current.CanWrite = true;
            start_current.IsTextBox = true;
            start_current.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // Writes take the whole BMS object, while the read below takes only
                        // bmS.SelectPack.
                        SendPack item3 = communicationLink.SetCurrentLimitParameters(bmS);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            start_current.CanRead = true;
            start_current.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The read frame is built for the selected pack only.
                        SendPack item3 = communicationLink.ReadCurrentLimitParameters(bmS.SelectPack);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            systemSettingPack6.Configs.Add(start_current);


            // Built with the other constructor: a key string, a label from GlobalMaster and no BMS
            // instance. The key string is what the write handler uses to look this entry up again
            // through GlobalMaster.
            SystemConfig zong_limit = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            zong_limit.SetItemSource(5d, 1, 100);
            zong_limit.IsCheckBox = true;
            zong_limit.CanWrite = true;
            zong_limit.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // A checked box selects ControlCategory.openprechg and an unchecked one
                        // closeprechg; the state is read when the task runs, not when the command
                        // is bound.
                        var con = GlobalMaster.GetSystemConfig("0x99_0809").BValue ?ControlCategory.openprechg : ControlCategory.closeprechg;
                        // The frame comes from this protocol's own ControlCommand for the selected
                        // pack rather than from the CommunicationLink.
                        SendPack item3 = this.ControlCommand(con , bmS.SelectPack);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            zong_limit.CanRead = true;
            zong_limit.Read = new RelayCommand(() =>
            {
                // Only the BMS is resolved here, because this read builds no frame.
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    // The read neither pauses polling nor queues anything; it only sets the base
                    // class's DefaultStatus to true on a thread-pool task.
                    Task.Factory.StartNew(() =>
                    {
                        base.DefaultStatus = true;
                    });
                }
            }, false);
            systemSettingPack6.Configs.Add(zong_limit);

            observableCollection.Add(systemSettingPack6);

            // Intermittent-charge pack at position 4; its one entry is a combo box whose choices
            // come from SetItemSource(75, 1, 96).
            SystemSettingPack systemSettingPack7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            SystemConfig chong_limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
            chong_limit.IsComboBox = true;
            chong_limit.SetItemSource(75, 1, 96);
            chong_limit.CanWrite = true;
            chong_limit.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The chosen combo value travels inside the BMS object passed to
                        // SetCapacityReleasePercentage.
                        SendPack item3 = communicationLink.SetCapacityReleasePercentage(bmS);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            systemSettingPack7.Configs.Add(chong_limit);

            observableCollection.Add(systemSettingPack7);

            // Capacity pack at position 5. Its three text boxes have no actions of their own; read
            // and write are attached to the pack, so a single command covers all three values.
            SystemSettingPack systemSettingPack2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            SystemConfig residual_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack2.Configs.Add(residual_capacity);
            SystemConfig full_charge_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack2.Configs.Add(full_charge_capacity);
            SystemConfig design_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack2.Configs.Add(design_capacity);

            // Both flags are set so the pack shows pack-level read and write actions, wired below.
            systemSettingPack2.HasRead = true;
            systemSettingPack2.HasWrite = true;
            systemSettingPack2.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // One frame carries the pack capacity information, built from the whole
                        // BMS object.
                        SendPack item3 = communicationLink.SetPACKCapacityInfo(bmS);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);

            systemSettingPack2.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The read asks for capacity information for the selected pack only.
                        SendPack item3 = communicationLink.GetPACKCapacityInfo(bmS.SelectPack);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);

            observableCollection.Add(systemSettingPack2);



            // Cycle-count pack at position 6; the write handler reads its value back through
            // SystemCfgs[6].
            SystemSettingPack systemSettingPack4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig circles_times = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            circles_times.SetItemSource(0, 1, 65535);
            circles_times.IsTextBox = true;
            circles_times.CanWrite = true;
            circles_times.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                // The value is checked before any service beyond the BMS is resolved. Only values
                // from 0 to 65534 go on; anything else, 65535 included, makes the command return
                // with no notice and no frame.
                if (bmS.SystemCfgs[6].Configs[0].SetValue < 65535
                    && bmS.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // The frame is built from the whole BMS object, which carries the
                            // cycle count just checked.
                            SendPack item3 = communicationLink.SetNumberOfCharges(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }
            }, false);
            systemSettingPack4.Configs.Add(circles_times);

            observableCollection.Add(systemSettingPack4);



            // Product-information pack at position 7, with two text-valued entries, each written
            // on its own.
            SystemSettingPack systemSettingPack3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            // IsText marks the entry as holding a string value, as the other string entries in
            // this method are marked.
            SystemConfig bmsinfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // BMS product information is sent from the whole BMS object.
                            SendPack item3 = communicationLink.SetBMSProductInformation(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack3.Configs.Add(bmsinfo);

            SystemConfig pack_productinfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bmS = BootStrapper.Resolve<BMS>();

                    ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                    if (bmS.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // PACK product information uses its own frame builder, separate from
                            // the BMS one above.
                            SendPack item3 = communicationLink.SetPACKProductInformation(bmS);
                            taskManager.Transfer_Enqueue(item3);
                            taskManager.ContinuePolling(true);
                            return;
                        });
                    }
                }, false)
            };
            systemSettingPack3.Configs.Add(pack_productinfo);

            
            observableCollection.Add(systemSettingPack3);


            var iconfigManager = BootStrapper.Resolve<ConfigManager>();

            #region 专用参数 B35
            // First B35 pack, at position 8, and flagged IsHide like the other B35 module packs.
            // The order of its seven configs matters: the write handler stores Configs[1] to
            // Configs[6] by position.
            SystemSettingPack systemSettingPack8 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")
            };

            // Configs[0]; the SQLite write below skips this entry.
            SystemConfig module_cellvoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(module_cellvoltage);
            // Configs[1], saved into the MacAddress column.
            SystemConfig module_voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(module_voltage);

            // Configs[2], saved into the FirmwareVersion column.
            SystemConfig firmwareversion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(firmwareversion);
            // Configs[3]; from here on the labels are literal strings, not resource keys, so they
            // are shown as written.
            SystemConfig license = new SystemConfig("license", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(license);

            // Configs[4], saved into the rssi column.
            SystemConfig rssi = new SystemConfig("rssi", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(rssi);

            // Configs[5], saved into the ssid column.
            SystemConfig ssid = new SystemConfig("ssid", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(ssid);

            // Configs[6], saved into the Password column.
            SystemConfig password = new SystemConfig("password", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack8.Configs.Add(password);

            systemSettingPack8.HasRead = true;
            systemSettingPack8.HasWrite = true;
            // Reading fetches every module field in one request built by GetSpecialPara for the
            // selected pack.
            systemSettingPack8.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        SendPack item3 = communicationLink.GetSpecialPara(bmS.SelectPack);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            // This write sends nothing to the BMS: it runs on the invoking thread, checks no
            // connection, leaves polling alone and appends one row to a local SQLite table. It
            // reads from BmsInstance rather than a resolved BMS.
            systemSettingPack8.Write = new RelayCommand(() =>
            {
                StringBuilder createTableSQL = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets the statement run on every write; it creates the
                // table the first time and does nothing once the table is there.
                createTableSQL.AppendLine($"CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createTableSQL.AppendLine($"`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createTableSQL.AppendLine($"`date_time` DATE NOT NULL,");
                createTableSQL.AppendLine($"`MacAddress` VARCHAR(80) NOT NULL,");
                createTableSQL.AppendLine($"`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createTableSQL.AppendLine($"`License` VARCHAR(80) NOT NULL,");
                createTableSQL.AppendLine($"`rssi` VARCHAR(80) NOT NULL,");
                createTableSQL.AppendLine($"`ssid` VARCHAR(80) NOT NULL,");
                createTableSQL.AppendLine($"`Password` VARCHAR(80) NOT NULL");
                createTableSQL.AppendLine($");");
                // The result of the create statement is not checked; only the insert count below
                // decides which notice is shown.
                SQLiteHelper.ExecuteNonQuery(createTableSQL.ToString());

                StringBuilder sQuery = new StringBuilder();
                sQuery.AppendLine($"INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Local time, formatted so that, for example, a write at 14:05:09 on the first of
                // March becomes 'yyyy-03-01 14:05:09' with the year filled in.
                sQuery.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Each field goes through EscapeSqlText and is wrapped in single quotes; the six
                // values are taken by position in the order MAC, firmware, license, rssi, ssid,
                // password.
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                sQuery.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                sQuery.AppendLine($");");
                // ExecuteNonQuery's count decides the notice: a positive count shows success and
                // zero or less shows the fault notice.
                int cnt = SQLiteHelper.ExecuteNonQuery(sQuery.ToString());
                // Notice.Show is called directly because this handler does not leave the invoking
                // thread.
                if (cnt > 0)
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
            }, false);

            observableCollection.Add(systemSettingPack8);

            // Second B35 pack at position 9, with one serial-number text entry read and written
            // through the cloud-key frames.
            SystemSettingPack systemSettingPack9 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            SystemConfig sn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack9.Configs.Add(sn);
            systemSettingPack9.HasRead = true;
            systemSettingPack9.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The read requests the cloud key for the selected pack.
                        SendPack item3 = communicationLink.GetCloudKey(bmS.SelectPack);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            systemSettingPack9.HasWrite = true;
            systemSettingPack9.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs before StopPolling, so a rejected value leaves
                        // polling untouched. Example: a 13-character value is sent, a 14-character
                        // one only produces the LengthErr notice.
                        if (bmS.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The task runs off the UI thread, so the notice is marshalled through
                            // DispatcherHelper before it is shown.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }

                        if (!taskManager.StopPolling(true)) return;

                        // The accepted value reaches the frame through the BMS object passed to
                        // SetCloudKey.
                        SendPack item3 = communicationLink.SetCloudKey(bmS);
                        taskManager.Transfer_Enqueue(item3);
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            observableCollection.Add(systemSettingPack9);


            

            // Third B35 pack at position 10; its read action sends the name typed into Configs[0].
            SystemSettingPack systemSettingPack11 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName")
            };

            // Configs[0] holds the name that the read handler sends; Configs[1] holds the rssi
            // value.
            SystemConfig bluetoothname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance)
            {                
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack11.Configs.Add(bluetoothname);
            SystemConfig rssibluetooh = new SystemConfig("rssi", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack11.Configs.Add(rssibluetooh);
            systemSettingPack11.HasRead = true;
            systemSettingPack11.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name aborts the request and shows a prompt instead.
                        if (string.IsNullOrEmpty(bmS.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;

                        /////组包发送
                        SendPack item = new SendPack();
                        // The command byte is set here and stored on the SendPack below as well as
                        // inside the frame.
                        byte Cmd = Convert.ToByte(0x67);
                        string bluevalue = bmS.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the name bytes, so it is one
                        // byte longer than the name.
                        byte[] send = new byte[bluevalue.Length + 1];
                        // The cast keeps only the low 8 bits of the length, so names up to 255
                        // characters are described exactly; a 256-character name would give a
                        // length byte of 0.
                        send[0] = (byte)bluevalue.Length;
                        // Encoding.ASCII gives one byte per character, so cmdbytes fills the rest
                        // of the array exactly; characters outside ASCII become '?'. Example: the
                        // name AB gives the payload 0x02, 0x41, 0x42.
                        byte[] cmdbytes = System.Text.Encoding.ASCII.GetBytes(bluevalue);
                        System.Array.Copy(cmdbytes, 0, send, 1, cmdbytes.Length);
                        // The payload is first wrapped by GenB35CMD with 3844, and that result is
                        // then wrapped by GenCommand with the BMS address and the command byte.
                        var cmd = GenB35CMD(send, 3844);
                        var cmd1 = GenCommand(cmd, bmS.Adr, Cmd);
                        item.Command = cmd1;
                        item.Cmd = Cmd;
                        // The raw frame is queued directly instead of going through the
                        // CommunicationLink.
                        taskManager.Transfer_Enqueue(item);

                        // Polling stays paused for three seconds after queueing, unlike most
                        // handlers, which resume at once.
                        Thread.Sleep(3000);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            observableCollection.Add(systemSettingPack11);







            // Fourth B35 pack at position 11; it mirrors the Bluetooth pack, with the SSID value
            // in Configs[0] and rssi in Configs[1].
            SystemSettingPack systemSettingPack10 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID")
            };
            SystemConfig ssidname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack10.Configs.Add(ssidname);
            SystemConfig rssissid = new SystemConfig("rssi", 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            systemSettingPack10.Configs.Add(rssissid);
            systemSettingPack10.HasRead = true;
            systemSettingPack10.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The same empty or null check as for the Bluetooth name, here applied to
                        // the SSID entry.
                        if (string.IsNullOrEmpty(bmS.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID")
                                , ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;

                        /////组包发送
                        SendPack item = new SendPack();
                        byte Cmd = Convert.ToByte(0x67);
                        // The SSID is encoded exactly like the Bluetooth name: a length byte, then
                        // its ASCII bytes.
                        string bluevalue = bmS.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] send = new byte[bluevalue.Length + 1];
                        send[0] = (byte)bluevalue.Length;
                        byte[] cmdbytes = System.Text.Encoding.ASCII.GetBytes(bluevalue);
                        System.Array.Copy(cmdbytes, 0, send, 1, cmdbytes.Length);
                        // Only the value passed to GenB35CMD differs from the Bluetooth read: 3845
                        // instead of 3844.
                        var cmd = GenB35CMD(send, 3845);
                        var cmd1 = GenCommand(cmd, bmS.Adr, Cmd);
                        item.Command = cmd1;
                        item.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(item);

                        // Polling stays paused for three seconds after queueing, as in the
                        // Bluetooth read.
                        Thread.Sleep(3000);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            observableCollection.Add(systemSettingPack10);
            #endregion




            #region 压差温差参数 B35
            // Difference pack at position 12, holding six numeric entries whose order fixes the
            // byte layout of the write frame.
            SystemSettingPack systemSettingPack_VOLTEMP = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("VolTemDiff")
            };

            // Configs[0] and Configs[1] are sent as whole numbers, Configs[2] scaled by 10.
            SystemConfig v_warn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("VolDiffWarning"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(v_warn);
            SystemConfig v_protect = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("VolDiffProtect"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(v_protect);
            SystemConfig v_delay = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("VolDiffDelay"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(v_delay);

            // Configs[3] and Configs[4] are offset by 273 and scaled by 10; Configs[5] is scaled
            // by 10 only.
            SystemConfig t_warn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("TemDiffWarning"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(t_warn);
            SystemConfig t_protect = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("TemDiffProtect"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(t_protect);
            SystemConfig t_delay = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("TemDiffDelay"), 0, this.BmsInstance)
            {
                IsTextBox = true
            };
            systemSettingPack_VOLTEMP.Configs.Add(t_delay);
            systemSettingPack_VOLTEMP.HasRead = true;
            systemSettingPack_VOLTEMP.Read = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        /////组包发送
                        SendPack item = new SendPack();
                        // The read uses command byte 0xc7 with an empty payload, so GenCommand
                        // receives only the address and the command.
                        byte Cmd = Convert.ToByte(0xc7);
                        byte[] send = new byte[0];                        
                        var cmd1 = GenCommand(send, bmS.Adr, Cmd);
                        item.Command = cmd1;
                        item.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(item);

                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            systemSettingPack_VOLTEMP.HasWrite = true;
            systemSettingPack_VOLTEMP.Write = new RelayCommand(() =>
            {
                BMS bmS = BootStrapper.Resolve<BMS>();

                ConfigManager readWritePCConfigManager = BootStrapper.Resolve<ConfigManager>();

                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(readWritePCConfigManager.SelectedProtocolName);

                if (bmS.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        /////组包发送
                        SendPack item = new SendPack();
                        // The write uses command byte 0xc8, distinct from the 0xc7 read.
                        byte Cmd = Convert.ToByte(0xc8);
                        // Twelve bytes hold six 16-bit values, high byte first, in the order of
                        // the pack's configs.
                        byte[] send = new byte[12];
                        // The value is cast to int, dropping any fraction, and split into high and
                        // low bytes. Example: 300 is 0x012C, so send[0] is 0x01 and send[1] is
                        // 0x2C. Only the low 16 bits survive, so -1 goes out as 0xFFFF.
                        send[0] = (byte)((int)bmS.SystemCfgs[12].Configs[0].SetValue >> 8);
                        send[1] = (byte)((int)bmS.SystemCfgs[12].Configs[0].SetValue);
                        send[2] = (byte)((int)bmS.SystemCfgs[12].Configs[1].SetValue >> 8);
                        send[3] = (byte)((int)bmS.SystemCfgs[12].Configs[1].SetValue);
                        // The third value is scaled by 10 before the int cast, so 2.7 is sent as
                        // 27 (0x001B).
                        send[4] = (byte)((int)(bmS.SystemCfgs[12].Configs[2].SetValue * 10) >> 8);
                        send[5] = (byte)((int)(bmS.SystemCfgs[12].Configs[2].SetValue * 10));
                        // 273 is added before scaling and casting. Example: 25 gives (25 + 273) *
                        // 10 = 2980 = 0x0BA4, so send[6] is 0x0B and send[7] is 0xA4.
                        send[6] = (byte)((int)((bmS.SystemCfgs[12].Configs[3].SetValue + 273) * 10) >> 8);
                        send[7] = (byte)((int)((bmS.SystemCfgs[12].Configs[3].SetValue + 273) * 10));
                        send[8] = (byte)((int)((bmS.SystemCfgs[12].Configs[4].SetValue + 273) * 10) >> 8);
                        send[9] = (byte)((int)((bmS.SystemCfgs[12].Configs[4].SetValue + 273) * 10));
                        // The sixth value uses the same scale-then-cast rule as the third. A
                        // value of 3 goes out as 30.
                        send[10] = (byte)((int)(bmS.SystemCfgs[12].Configs[5].SetValue * 10) >> 8);
                        send[11] = (byte)((int)(bmS.SystemCfgs[12].Configs[5].SetValue * 10));
                        // This frame gets no GenB35CMD wrapper; the payload goes straight into
                        // GenCommand with the BMS address.
                        var cmd1 = GenCommand(send, bmS.Adr, Cmd);
                        item.Command = cmd1;
                        item.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(item);

                        // Unlike the B35 reads, polling resumes straight after the write frame is
                        // queued.
                        taskManager.ContinuePolling(true);
                        return;
                    });
                }
            }, false);
            observableCollection.Add(systemSettingPack_VOLTEMP);


            #endregion


            // All thirteen packs are returned in the order they were added, which the index-based
            // handlers above depend on.
            return observableCollection;
        }


    }
}
