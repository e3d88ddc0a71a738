/*
 * Builds the settings screen for this RS-232 protocol as an ordered list of groups
 * (SystemSettingPack), each holding entries (SystemConfig) with their titles, input style and
 * Read, Write, Calibration or Reset commands. Most commands follow the same path when run: they
 * look up the BMS, ConfigManager, TaskManager and the CommunicationLink named by
 * ConfigManager.SelectedProtocolName through BootStrapper, and act only if the BMS is connected.
 * On a background task they then stop polling, ask the protocol to build a frame from the BMS
 * state, queue it with the TaskManager and resume polling. The discharge-limit entry is the
 * exception: it builds its frame with this class's own ControlCommand. Some handlers read entries
 * back by position in bms.SystemCfgs, so the order of groups and entries built here matters.
 */
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using System.Collections.ObjectModel;
using LorlaTec.Interface;
using LorlaTec.Common;
using Panuon.UI.Silver;
using Newtonsoft.Json;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V10_50120 : RS232Protocal
    {
        /// <summary>
        /// 生成系统配置包
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups come out in this order, with zero-based positions: voltage 0, current 1,
            // battery count 2, start-up current 3, intermittent charge 4, capacity 5, cycle count
            // 6, product info 7. The Reset and cycle-count handlers below use positions 1 and 6
            // and line up with this order.
            var list = new ObservableCollection<SystemSettingPack>();

            // Each group and entry gets BmsInstance when it is built. The command bodies instead
            // resolve the BMS again from BootStrapper at the moment they run.
            var pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The trailing 0 is the entry's starting value. Every entry built through
            // ResourceManager follows this pattern.
            var config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"),0, BmsInstance);
            config.IsTextBox = true;
            config.CanCalibration = true;
            // Nothing is resolved while the list is built, only when the command runs. This means
            // a protocol chosen later through SelectedProtocolName is the one that builds the
            // frame. The lambda does not capture the reused config variable, so reassigning config
            // below does not affect earlier commands.
            config.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected the command returns at once. Nothing is sent and
                // no message is raised.
                if (bms.IsConnect)
                {
                    // StartNew moves the stop, queue and resume steps off the thread that ran the
                    // command.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling(true) returns false, the handler returns before anything
                        // is queued. ContinuePolling is then also not called, so polling is left
                        // to whatever StopPolling did.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The protocol builds the frame from the whole BMS object, presumably from
                        // the value the user entered for this entry.
                        var sendPack = protocol.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling resumes only after the frame is queued, so the calibration frame
                        // is queued while polling is stopped.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reference voltage is entry 0 of the voltage group and total voltage is entry 1.
            pack.Configs.Add(config);

            // This follows the same calibration flow as the reference voltage, but calls
            // CalibrationTotalVoltage.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"),0, BmsInstance);
            config.IsTextBox = true;
            config.CanCalibration = true;
            config.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendPack = protocol.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);

            // The voltage group is added first, at position 0 of the list.
            list.Add(pack);

            // The current group is added second (position 1). Its entries are charge current 0,
            // zero current 1 and discharge current 2, and the Reset handlers depend on these
            // positions.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Charge current has both a Calibration command and a Reset command. Both end in the
            // same CalibrationChargingCurrent call.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"),0, BmsInstance);
            config.CanCalibration = true;
            config.IsTextBox = true;
            config.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendPack = protocol.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config.CanReset = true;
            // Reset goes through the same stop, queue and resume flow as Calibration. The only
            // difference is that it first sets the entry's value to zero.
            config.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // Position [1] is the current group and Configs[0] its charge-current
                        // entry, as built above. Setting SetValue to 0 before
                        // CalibrationChargingCurrent makes reset send a calibration frame carrying
                        // 0. If groups or entries are reordered, this line writes a different
                        // entry.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var sendPack = protocol.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);

            // Zero current sits between charge and discharge current, which puts discharge current
            // at position 2. It has calibration only, with no reset.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"),0, BmsInstance);
            config.IsTextBox = true;
            config.CanCalibration = true;
            config.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // This entry uses CurrentZeroCalibration in place of the charge and
                        // discharge calibration calls.
                        var sendPack = protocol.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);

            // Discharge current mirrors charge current: it has a Calibration command plus a Reset
            // that zeroes the value first.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"),0, BmsInstance);
            config.CanCalibration = true;
            config.IsTextBox = true;
            config.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendPack = protocol.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config.CanReset = true;
            // This works like the charge-current reset, but zeroes entry 2 of the current group.
            config.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // Configs[2] is the discharge-current entry (third added to the current
                        // group). It is zeroed before CalibrationDisChargingCurrent builds the
                        // frame, so the reset sends 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var sendPack = protocol.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            // The current group is added at position 1.
            list.Add(pack);

            // The battery-count group (position 2) has one text entry that can be written but not
            // read back.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"),0, BmsInstance);
            config.IsTextBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetNumberOfBattery builds its frame from the BMS, in the same way as the
                        // calibration calls.
                        var sendPack = protocol.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            list.Add(pack);

            // The start-up current group (position 3) holds two entries. The first is written and
            // read through the protocol. The second is the discharge on/off entry, which uses this
            // class's own command builder.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"),0, BmsInstance);
            // SetItemSource receives 1, 1 and 350 here. The other entries pass their own triples
            // to the same method.
            config.SetItemSource(1, 1, 350);
            config.CanWrite = true;
            config.IsTextBox = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The write path passes the whole BMS. The read path below passes only
                        // bms.SelectPack.
                        var sendPack = protocol.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reading only queues a request frame. Any reply is handled outside this method.
            config.CanRead = true;
            config.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The read request is addressed by the selected pack, not built from
                        // entered values.
                        var sendPack = protocol.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);

            // This entry uses the other SystemConfig constructor, with the key "0x99_0809" and a
            // title from GlobalMaster. The same key is used below to look the entry up again.
            config = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"),0);
            config.SetItemSource(5, 1, 100);
            config.IsCheckBox = true;
            config.CanWrite = true;
            // This Write resolves only the BMS and TaskManager. It does not use ConfigManager or a
            // CommunicationLink, because the frame comes from this protocol's own ControlCommand.
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The checkbox state decides the command. If BValue of the "0x99_0809"
                        // entry is true it sends DischarageON, otherwise DischarageOFF. In both
                        // cases the frame is addressed to bms.SelectPack.
                        var sendPack = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.DischarageON : ControlCategory.DischarageOFF), bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config.CanRead = true;
            // Read does not stop polling or queue any frame. When the BMS is connected it only
            // sets DefaultStatus on a background task.
            config.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            pack.Configs.Add(config);
            // The start-up current group is added at position 3.
            list.Add(pack);

            // The intermittent-charge group (position 4) shows its single entry as a combo box,
            // not a text box.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"),0, BmsInstance);
            config.IsComboBox = true;
            // The combo box entry gets its item source from 75, 1 and 96.
            config.SetItemSource(75, 1, 96);
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetCapacityReleasePercentage builds its frame from the BMS and goes
                        // through the same stop, queue and resume flow.
                        var sendPack = protocol.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            list.Add(pack);

            // The capacity group (position 5) has three text entries: remaining, full and design
            // capacity. None of them has its own command.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"),0, BmsInstance);
            config.IsTextBox = true;
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"),0, BmsInstance);
            config.IsTextBox = true;
            pack.Configs.Add(config);
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"),0, BmsInstance);
            config.IsTextBox = true;
            pack.Configs.Add(config);
            // Reading and writing happen per group here, not per entry. HasRead and HasWrite set
            // on the pack together with its Read and Write commands cover all three values at
            // once.
            pack.HasRead = true;
            pack.HasWrite = true;
            pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // One frame built by SetPACKCapacityInfo carries the group's values
                        // together.
                        var sendPack = protocol.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The group-level read asks for capacity info of the selected pack. The request uses
            // the same stop, queue and resume flow as the writes.
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendPack = protocol.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The capacity group is added at position 5.
            list.Add(pack);

            // The cycle-count group sits at position 6 of the list, and its handler reads it back
            // from there.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"),0, BmsInstance);
            // The entry's item source is given 0, 1 and 65535.
            config.SetItemSource(0, 1, 65535);
            config.IsTextBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs before anything else is resolved and before the connection
                // test. Position [6] is the cycle-count group and Configs[0] its only entry.
                // Values 0 through 65534 pass. For example, 65535 or -1 returns without sending,
                // while 65534 continues.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                {
                    return;
                }
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetNumberOfCharges is called only after the range check has passed and
                        // the BMS is connected.
                        var sendPack = protocol.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            list.Add(pack);

            // The product-info group (position 7) holds two write-only text entries, one for the
            // BMS and one for the pack. Each is sent by its own protocol call.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"),0, BmsInstance);
            // IsText is set alongside IsTextBox on both product-info entries only. No other entry
            // in this method sets it.
            config.IsText = true;
            config.IsTextBox = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetBMSProductInformation builds the BMS information frame from the BMS
                        // object.
                        var sendPack = protocol.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            // The pack product-info entry is built the same way as the BMS one, but sends through
            // SetPACKProductInformation.
            config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"),0, BmsInstance);
            config.IsText = true;
            config.IsTextBox = true;
            config.CanWrite = true;
            config.CanWrite = true;
            config.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendPack = protocol.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(config);
            list.Add(pack);
            // The list is returned with its groups in the order they were added. Each RelayCommand
            // is created once here and does all its lookups only when executed.
            return list;
        }
    }
}
