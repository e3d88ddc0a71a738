/*
 * Builds the two setting-page models for one RS-485 battery protocol. The parameter page is the
 * base page passed through two extension steps. The system page is assembled here as an ordered
 * list of titled groups of SystemConfig entries. Each command, when invoked, resolves the BMS,
 * TaskManager and CommunicationLink and, on a background task, pauses polling, enqueues one
 * SendPack and resumes polling. Nothing is sent while the BMS is disconnected or when polling
 * cannot be stopped. Some commands reach entries through bms.SystemCfgs by position, so the order
 * in which groups and entries are added here has to stay in step with those indexes.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_FD_V10 : RS485Protocal
    {
        /// <summary>
        /// 参数页：告警恢复帧 0xE8/0xE9 的充电、放电过流告警恢复值（BmsCfgs[0] 的 3 项、[2] 的 6 项），均衡参数 0xB6 的第三个值（[3] 的 4 项），告警恢复帧末尾的 4 个值（BmsCfgs[4]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base page goes through two stages: WithCurrentWarningRecovery receives
            // base.GenSettingPack() first, and its result is passed to WithRecoveryTail with the
            // argument 4. Swapping the nesting changes which step works on the other's output.
            return WithRecoveryTail(WithCurrentWarningRecovery(base.GenSettingPack()), 4);
        }

        /// <summary>
        /// Builds a fresh collection on every call, with groups in this order: voltage, current,
        /// basic settings, start-up current, intermittent charge, capacity, cycle count and product
        /// information. The current group therefore sits at index 1 and the cycle group at index 6,
        /// positions that the reset and cycle-count commands below read directly.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            // Groups and entries are bound to BmsInstance when built, while every command below
            // resolves the BMS again from BootStrapper at the moment it runs.
            SystemSettingPack pack1 = new SystemSettingPack(BmsInstance);
            //电压
            pack1.Title =
                ResourceManager.Current.GetStringResourceByKey(
                    "SysConfig_Voltage");
            // sub is reused for every entry. Each object is added to its group before the variable
            // is reassigned, so earlier entries keep their settings. Any lambda that referred to
            // sub would see whatever entry was assigned last, because lambdas capture the
            // variable.
            SystemConfig sub;
            sub = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey(
                "SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
            };
            // The pattern shared by all commands here resolves dependencies at invocation, not
            // when the page is built, so the CommunicationLink follows whatever protocol name
            // ConfigManager has selected at that time. When bms.IsConnect is false the command
            // does nothing and reports nothing. Otherwise the work moves to a background task and
            // the caller returns at once.
            sub.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Polling is stopped before the frame is built and queued. If StopPolling
                        // reports failure, the task returns without sending and without calling
                        // ContinuePolling.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The frame is built from bms after polling has stopped, so it reflects
                        // the values held at that moment.
                        SendPack pack = com.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        // Polling resumes right after the pack is enqueued; nothing here waits for
                        // a reply from the device.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(sub);
            sub = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey(
                "SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            // Same sequence as the base-voltage entry, with the frame coming from
            // CalibrationTotalVoltage instead.
            sub.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack pack = com.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(sub);
            systemSettingPacks.Add(pack1);
            
            //电流
            SystemSettingPack pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title =
                ResourceManager.Current.GetStringResourceByKey(
                    "SysConfig_Current");
            // The charge-current entry is the first entry of group 1, which is the position its
            // reset command below addresses.
            sub = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey(
                    "SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };
            sub.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack pack = com.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Reset sends the same charge-current calibration frame as Calibration, but only after
            // forcing this entry's set value to zero.
            sub.CanReset = true;
            sub.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] matches the charge-current entry by the build
                        // order above (group 1, first entry). The zero is written inside the task,
                        // after polling has stopped and before the frame is built. For example, a
                        // set value of 50 becomes 0, and then CalibrationChargingCurrent is called
                        // exactly as in Calibration.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack pack = com.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(sub);
            // The zero-current entry is added second and so takes Configs[1], which shifts the
            // discharge entry to Configs[2].
            sub = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey(
                    "SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            sub.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Zero-point calibration has only a Calibration command; unlike the charge
                        // and discharge entries, no Reset is assigned.
                        SendPack pack = com.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            pack2.Configs.Add(sub);

            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0,
                BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };
            // Discharge calibration follows the same stop, build, enqueue and resume sequence,
            // using CalibrationDisChargingCurrent.
            sub.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack pack = com.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sub.CanReset = true;
            sub.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is the discharge-current entry: charge is 0, zero current is
                        // 1 and discharge is 2 in the current group. Inserting an entry earlier in
                        // that group would make this reset zero a different entry.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack pack = com.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(sub);
            systemSettingPacks.Add(pack2);
            
            //基础设置
            SystemSettingPack pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title =
                ResourceManager.Current.GetStringResourceByKey(
                    "SysConfig_BMS_NUM_Setting");
            // The battery-count entry has only a Write command, so this entry never requests the
            // value from the device.
            sub = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey(
                "SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true
            };
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The frame is built from bms after polling stops, so it reflects the
                        // value set at that moment.
                        SendPack pack = com.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack3.Configs.Add(sub);
            systemSettingPacks.Add(pack3);

            //启动电流
            SystemSettingPack pack4 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                CanRead = true
            };
            sub.SetItemSource(1, 1, 350);
            // The entry is added to its group before Write and Read are assigned. The group holds
            // the same object, so the assignments below still take effect.
            pack4.Configs.Add(sub);
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The write frame for the current-limit parameters is built from the whole
                        // bms object.
                        SendPack pack = com.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sub.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The matching read request needs only the device address, bms.Adr.
                        SendPack pack = com.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // This entry uses the constructor that takes a string key. The Write command finds the
            // entry again through GlobalMaster.GetSystemConfig with the same literal, so the two
            // strings must stay identical.
            sub = new SystemConfig("0x99_0809"
                , GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                CanWrite = true,
                CanRead = true,
                IsCheckBox = true
            };
            sub.SetItemSource(5, 1, 100);
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The checkbox state is looked up by key rather than through sub. sub is a
                        // captured local that is reassigned for later entries, so when the command
                        // runs it would point to the last product-information entry. BValue true
                        // sends ControlCategory.HighCurrent and false sends LowCurrent. The frame
                        // comes from this protocol's own ControlCommand, not from the
                        // CommunicationLink.
                        SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.HighCurrent : ControlCategory.LowCurrent, bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Read sends no frame and does not touch polling. It only sets DefaultStatus to true
            // on a background task, and only while the BMS is connected.
            sub.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            pack4.Configs.Add(sub);
            systemSettingPacks.Add(pack4);

            //间歇充电门限设置
            SystemSettingPack pack5 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // The intermittent-charge limit is shown as a combo box, and its Write command sends
            // SetCapacityReleasePercentage built from bms.
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                CanRead = true
            };
            sub.SetItemSource(75, 1, 96);
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The percentage frame is built from bms after polling has stopped, like
                        // every other write here.
                        SendPack pack = com.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack5.Configs.Add(sub);
            systemSettingPacks.Add(pack5);

            //电量百分比
            SystemSettingPack packx = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            // The three capacity entries carry no commands of their own; the group-level Read and
            // Write below act on all of them together.
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0,
                BmsInstance)
            {
                IsTextBox = true,
            };
            packx.Configs.Add(sub);
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0,
                BmsInstance)
            {
                IsTextBox = true,
            };
            packx.Configs.Add(sub);

            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0,
                BmsInstance)
            {
                IsTextBox = true,
            };
            packx.Configs.Add(sub);

            packx.HasRead = true;
            packx.HasWrite = true;

            // The write is attached to the group rather than to an entry, so one action sends all
            // capacity values at once.
            packx.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // A single frame from SetPACKCapacityInfo covers the whole capacity group.
                        SendPack pack = com.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            packx.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The capacity read request is built only from the address; no entry
                        // values go into it.
                        SendPack pack = com.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(packx);
            
            SystemSettingPack pack6 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            // The cycle-count entry is the first entry of group 6, the position the Write guard
            // below checks.
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true
            };
            sub.SetItemSource(0, 1, 65535);
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The guard accepts only 0 to 65534. A set value of 65535 or any negative value
                // returns without a frame and without any message. Unlike the other commands, this
                // range check runs before the connection check. For example, 1200 passes and
                // SetNumberOfCharges is sent, while 65535 is dropped.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The charge-count frame is built from bms, after both the range check
                            // and a successful StopPolling.
                            SendPack pack = com.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            pack6.Configs.Add(sub);
            systemSettingPacks.Add(pack6);


            //序列号
            SystemSettingPack pack7 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Both product-information entries are text entries that can only be written. This one
            // sends SetBMSProductInformation.
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true
            };
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The BMS product-information frame is built from bms once polling has
                        // stopped.
                        SendPack pack = com.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack7.Configs.Add(sub);
            // The second text entry follows the same pattern but sends SetPACKProductInformation.
            sub = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true
            };
            sub.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager conn = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var com = BootStrapper.Resolve<CommunicationLink>(conn.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack pack = com.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack7.Configs.Add(sub);
            systemSettingPacks.Add(pack7);
            // Returns the groups in the order they were added. Nothing is cached, so each call
            // creates new entries and new commands.
            return systemSettingPacks;
        }
    }
}
