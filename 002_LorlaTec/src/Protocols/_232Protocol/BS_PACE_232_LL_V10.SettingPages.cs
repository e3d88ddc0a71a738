/*
 * Builds the system-settings page for this RS-232 protocol as an ordered collection of titled
 * SystemSettingPack groups, each holding SystemConfig items. The groups cover voltage and current
 * calibration, battery count, startup current and limit gear, intermittent charge limit, capacity,
 * cycle count and product information. Most items, plus the capacity group as a whole, carry
 * RelayCommands. When a command runs, it resolves the BMS, TaskManager and, in most cases, the
 * CommunicationLink. If the BMS is connected, a background task stops polling, enqueues the
 * SendPack for that setting and resumes polling. Reset and cycle-count commands read items by
 * position through bms.SystemCfgs, so the order of groups and items here matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LL_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统配置组
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            #region 电量调节
            // Positions in this collection come only from the order of the Add calls below.
            // Position 1 is the current group and position 6 is the cycle group, the same
            // positions the reset and cycle-count commands index in bms.SystemCfgs.
            ObservableCollection<SystemSettingPack> sps = new ObservableCollection<SystemSettingPack>();
            // Group at position 0 holds the two voltage calibrations. Neither item has a write,
            // read or reset command, only Calibration.
            SystemSettingPack sp1 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Base voltage item. Its Calibration command sends the reference-voltage calibration
            // packet built by the link from the whole BMS object.
            SystemConfig sc188 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built. The link is looked up by cm.SelectedProtocolName, so a protocol
                    // selected after page creation is still the one used.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    // When the BMS is not connected the command returns without any message or
                    // packet, and no background task is started.
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) must succeed before anything is queued. On false
                            // the task returns early, sends nothing and does not call
                            // ContinuePolling, leaving polling in whatever state TaskManager left
                            // it.
                            if (!tm.StopPolling(true))
                                return;
                            // The link builds the packet from the current BMS state. Whatever
                            // value the user entered must already be in the BMS model when the
                            // command fires.
                            SendPack sp = link.CalibrationReferenceVoltage(bms);
                            tm.Transfer_Enqueue(sp);
                            // Polling resumes right after the packet is queued, so the calibration
                            // packet enters the transfer queue ahead of any new poll requests.
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp1.Configs.Add(sc188);

            // Total voltage calibration follows the same stop, enqueue, resume sequence, but
            // builds its packet with CalibrationTotalVoltage.
            SystemConfig sc189 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.CalibrationTotalVoltage(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp1.Configs.Add(sc189);
            // Adding sp1 first puts the voltage group at position 0.
            sps.Add(sp1);

            // Current group, added at position 1. Its items sit at Configs[0] charge, Configs[1]
            // zero and Configs[2] discharge, the indices the two Reset commands rely on.
            SystemSettingPack sp2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge current item. It has both Calibration and Reset, and both send
            // CalibrationChargingCurrent; they differ only in the value left in the model.
            SystemConfig sc190 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.CalibrationChargingCurrent(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // Reset forces SystemCfgs[1].Configs[0] to 0, the position of this
                            // charge-current item, and then sends the ordinary charging-current
                            // calibration. A reset is therefore a calibration with value 0. The
                            // write happens after StopPolling succeeds, so an aborted stop leaves
                            // the entered value untouched.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack sp = link.CalibrationChargingCurrent(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp2.Configs.Add(sc190);

            // Zero-current item offers calibration only, with no reset. Its packet comes from
            // CurrentZeroCalibration.
            SystemConfig sc191 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.CurrentZeroCalibration(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            // Must stay the second item of the current group; otherwise the discharge reset index
            // below would point at the wrong item.
            sp2.Configs.Add(sc191);

            // Discharge current item mirrors the charge item: calibration plus a reset that zeroes
            // the value before sending the same discharge calibration.
            SystemConfig sc192 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.CalibrationDisChargingCurrent(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // Configs[2] in group 1 is the discharge item added below this one.
                            // Moving items in this group would make the reset clear a different
                            // setting.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack sp = link.CalibrationDisChargingCurrent(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp2.Configs.Add(sc192);
            sps.Add(sp2);
            #endregion

            #region 容量调节
            // Battery-count group at position 2, with one writable text box and no read command.
            SystemSettingPack sp3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            SystemConfig sc255 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // SetNumberOfBattery takes the whole BMS. The count is taken from the
                            // model, not from a command argument.
                            SendPack sp = link.SetNumberOfBattery(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp3.Configs.Add(sc255);

            sps.Add(sp3);
            #endregion

            #region 硬件配置
            // Startup current group at position 3. It holds the startup-current text box and the
            // limit-gear check box.
            SystemSettingPack sp4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            SystemConfig sc193 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // Write sends the current limit parameters built from the full BMS
                            // model.
                            SendPack sp = link.SetCurrentLimitParameters(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // Read passes only bms.SelectPack, so the request targets the
                            // currently selected pack. The reply is handled by code outside this
                            // method.
                            SendPack sp = link.ReadCurrentLimitParameters(bms.SelectPack);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sc193.SetItemSource(1, 1, 350);
            sp4.Configs.Add(sc193);
            // Unlike the other items, this one is built from a string key and a GlobalMaster
            // resource instead of BmsInstance. Its Write command looks up the same "0x99_0809" key
            // through GlobalMaster.GetSystemConfig, so the two strings must stay identical.
            SystemConfig sc193_1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                CanWrite = true,
                IsCheckBox = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // Only the BMS and TaskManager are resolved here. The packet comes from this
                    // class's own ControlCommand method rather than from the CommunicationLink.
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // The check box state picks the command. A BValue of true sends
                            // ControlCategory.打开限流, false sends ControlCategory.关闭限流, and both are
                            // addressed to bms.SelectPack.
                            SendPack sp = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.打开限流 : ControlCategory.关闭限流, bms.SelectPack);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // Read sends no packet and does not stop polling. When connected it only sets
                    // DefaultStatus to true on a background task.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                })
            };
            sc193_1.SetItemSource(5, 1, 100);
            sp4.Configs.Add(sc193_1);
            // Adding sp4 puts the startup current group at position 3.
            sps.Add(sp4);
            #endregion

            #region 其他
            // Intermittent-charge group at position 4, holding a single combo-box item.
            SystemSettingPack sp5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // IsComboBox makes this the only drop-down in the page. The SetItemSource call below
            // supplies its entries.
            SystemConfig sc202 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // The selected value is sent through SetCapacityReleasePercentage,
                            // which builds the packet from the whole BMS.
                            SendPack sp = link.SetCapacityReleasePercentage(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sc202.SetItemSource(75, 1, 96);
            sp5.Configs.Add(sc202);
            sps.Add(sp5);

            // Capacity group at position 5. Its three text boxes (remaining, full and design
            // capacity) have no commands of their own.
            SystemSettingPack sp6 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            SystemConfig sc203 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            sp6.Configs.Add(sc203);
            SystemConfig sc204 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            sp6.Configs.Add(sc204);
            SystemConfig sc205 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            sp6.Configs.Add(sc205);
            // HasRead and HasWrite enable group-level buttons. The Read and Write commands
            // assigned next act on all three capacity values in one packet rather than per item.
            sp6.HasRead = true;
            sp6.HasWrite = true;
            sp6.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        // One write packet carries the pack capacity information from the BMS
                        // model for all three items together.
                        SendPack sp = link.SetPACKCapacityInfo(bms);
                        tm.Transfer_Enqueue(sp);
                        tm.ContinuePolling(true);
                    });
            });
            sp6.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager tm = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        // Read requests capacity info for bms.SelectPack only. Results arrive
                        // through whatever handles the reply, not through this command.
                        SendPack sp = link.GetPACKCapacityInfo(bms.SelectPack);
                        tm.Transfer_Enqueue(sp);
                        tm.ContinuePolling(true);
                    });
            });
            sps.Add(sp6);

            // Cycle group at position 6. Its single item is Configs[0], the index the write
            // command checks.
            SystemSettingPack sp7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig sc99 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // Range check before anything else: SetValue must be at least 0 and below
                    // 65535. For example, 1200 is sent, while 65535 or -1 makes the command do
                    // nothing, with no message and without touching polling.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                        TaskManager tm = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        // The connection test comes after the range check. An out-of-range value
                        // is ignored even while connected.
                        if (bms.IsConnect)
                            Task.Factory.StartNew(() =>
                            {
                                if (!tm.StopPolling(true))
                                    return;
                                // SetNumberOfCharges reads the cycle count from the BMS model, the
                                // same value that passed the range check above.
                                SendPack sp = link.SetNumberOfCharges(bms);
                                tm.Transfer_Enqueue(sp);
                                tm.ContinuePolling(true);
                            });
                    }
                })
            };
            sc99.SetItemSource(0, 1, 65535);
            sp7.Configs.Add(sc99);
            sps.Add(sp7);

            // Product information group at position 7, the last group. Both items are free-text,
            // write-only entries.
            SystemSettingPack sp8 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // IsText together with IsTextBox marks a text value instead of a number. Write sends
            // it through SetBMSProductInformation.
            SystemConfig sc238 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.SetBMSProductInformation(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp8.Configs.Add(sc238);
            // Pack product information works the same way as the BMS entry above, but sends
            // through SetPACKProductInformation.
            SystemConfig sc239 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager tm = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            SendPack sp = link.SetPACKProductInformation(bms);
                            tm.Transfer_Enqueue(sp);
                            tm.ContinuePolling(true);
                        });
                })
            };
            sp8.Configs.Add(sc239);
            sps.Add(sp8);
            #endregion

            // Returns the eight groups in the order they were added: voltage, current, battery
            // count, startup current, intermittent charge, capacity, cycle count and product
            // information.
            return sps;
        }

        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }
    }
}
