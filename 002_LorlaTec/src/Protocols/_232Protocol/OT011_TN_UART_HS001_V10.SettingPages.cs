/*
 * Builds the calibration and settings menu for this serial protocol as an ordered list of setting
 * groups, each holding setting entries whose buttons are MvvmLight RelayCommands. Most commands
 * follow one path: when pressed they resolve the BMS, task manager and communication link from
 * BootStrapper and check the connection. On a separate task they then pause polling, enqueue one
 * SendPack and resume polling. The order in which groups and entries are added matters, because
 * some commands reach values back through bms.SystemCfgs by position rather than through the entry
 * they belong to.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using LorlaTec.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT011_TN_UART_HS001_V10 : RS232Protocal
    {
        #region 设定菜单


        /// <summary>
        /// 标定菜单
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in a fixed order: voltage, current, battery count, start-up
            // current, intermittent charge, capacity, cycle count and product info. Commands below
            // index bms.SystemCfgs by these positions, for example [1] for current and [6] for
            // cycle count.
            var retList = new ObservableCollection<SystemSettingPack>();
            #region 电压
            // Each group and most entries are constructed with BmsInstance, while the commands
            // resolve a BMS from BootStrapper only when they run.
            var voltagePack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            }; 
            // Base-voltage entry: a text box whose Calibration command sends the reference-voltage
            // calibration frame the link builds from the BMS.
            var vBV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is pressed, not when the menu is
                    // built. The link is looked up by whatever protocol name ConfigManager holds
                    // at that moment, so a protocol switch after building is picked up.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // If the BMS is not connected, the command returns without doing anything and
                    // without any feedback.
                    if (bms.IsConnect)
                    {
                        // The stop, enqueue and resume steps run as a separate task, so the thread
                        // that executed the command does not wait for polling to stop.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // StopPolling must return true before anything is sent. On false the
                            // task returns without enqueueing and without calling ContinuePolling,
                            // so the request is dropped silently.
                            if (!taskManager.StopPolling(true)) return;
                            // The link turns the BMS state into a single SendPack. Building and
                            // enqueueing both happen between StopPolling and ContinuePolling, so
                            // the frame is queued while polling is paused.
                            SendPack pack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            // Polling is resumed right after enqueueing; nothing here waits for
                            // the device's reply.
                            taskManager.ContinuePolling(true);
                        });

                    }
                }, false)
            };
            voltagePack.Configs.Add(vBV);

            // Total-voltage calibration uses the same resolve, connection check, pause, send and
            // resume sequence, with CalibrationTotalVoltage building the frame.
            var vTV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });

                    }
                }, false)
            };
            voltagePack.Configs.Add(vTV);
            // The voltage group becomes index 0 of the returned list.
            retList.Add(voltagePack);
            #endregion
            #region 电流
            // Current group, index 1 of the returned list. Its entries are added as charge current
            // (0), zero current (1) and discharge current (2), the positions the two reset
            // commands below depend on.
            var curentPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge-current entry with both calibration and reset. Both send the frame from
            // CalibrationChargingCurrent; they differ only in whether the set value is first
            // forced to zero.
            var cCC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });

                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset resolves the same services as calibration and takes the same path,
                    // with one extra step after polling stops.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Zeroes SystemCfgs[1].Configs[0], which by the build order here is
                            // the charge-current entry, before the frame is built, so sending a
                            // calibration with 0 acts as the reset. This runs only after
                            // StopPolling succeeds, so a failed stop leaves the value unchanged.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // Adding charge current first gives it position 0 in the current group.
            curentPack.Configs.Add(cCC);
            // Zero-current entry: calibration only, with no reset. It sends the frame from
            // CurrentZeroCalibration.
            var cCZ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // Zero current takes position 1, which places discharge current at position 2.
            curentPack.Configs.Add(cCZ);
            // Discharge-current entry mirrors the charge-current one, using
            // CalibrationDisChargingCurrent for both calibration and reset.
            var cDCC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Index 2 reaches the discharge-current entry only because zero
                            // current sits between charge and discharge. Inserting or reordering
                            // entries in this group would make this reset zero a different value.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            curentPack.Configs.Add(cDCC);
            retList.Add(curentPack);
            #endregion
            #region BMS数量设置
            // Battery-count group, index 2, holding a single text entry with a write command and
            // no read command.
            var num = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var BS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The battery-count frame is built from the whole BMS object, like the
                            // calibration frames.
                            SendPack pack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            num.Configs.Add(BS);
            retList.Add(num);
            #endregion
            #region 启动电流限值设定
            // Start-up current group, index 3. It holds a numeric current limit and an on/off
            // limit mode.
            var startCurrent = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // Limit-current entry with both write and read. Writing sends
            // SetCurrentLimitParameters built from the BMS; reading requests the values back.
            var DSD = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                CanRead = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false),
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The read request is built for bms.SelectPack, whereas the write
                            // command passes the whole BMS object.
                            SendPack pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // The item source is set after the initializer with 1, 1 and 350. Neither command
            // checks the entered value against these numbers.
            DSD.SetItemSource(1, 1, 350);
            startCurrent.Configs.Add(DSD);

            // Unlike the other entries, this one is created with the string key "0x99_0809" and
            // GlobalMaster text instead of BmsInstance. The Write command fetches it again through
            // GlobalMaster by the same key, so both strings must stay identical.
            var limitTime = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                CanWrite = true,
                CanRead = true,
                IsCheckBox = true,
                Write = new RelayCommand(() =>
                {
                    // This command resolves neither ConfigManager nor CommunicationLink, because
                    // the frame comes from ControlCommand on this class.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The check box state BValue picks the control category: true sends
                            // CurrentLimit_Working_Mode_ON and false sends
                            // Current_Limit_Working_Mode_OFF, both addressed to bms.SelectPack.
                            // The value is read after polling stops, not when the button is
                            // pressed.
                            SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.CurrentLimit_Working_Mode_ON : ControlCategory.Current_Limit_Working_Mode_OFF, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false),
                Read = new RelayCommand(() =>
                {
                    // Read sends nothing to the device. When connected, it only sets DefaultStatus
                    // to true on a separate task, without pausing or resuming polling.
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() => 
                        {
                            DefaultStatus = true;
                        });
                    }
                }, false)
            };
            // The limit-mode entry gets its own item source of 5, 1 and 100, separate from the
            // limit current above.
            limitTime.SetItemSource(5, 1, 100);
            startCurrent.Configs.Add(limitTime);
            // The start-up group is added only after both of its entries, so its index stays 3
            // regardless of its entry count.
            retList.Add(startCurrent);
            #endregion
            #region 间歇充电设置
            // Intermittent charge group, index 4, holding one combo box entry that can be written
            // but not read.
            var InterimentCharge = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            var ICL = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetCapacityReleasePercentage builds the frame from the BMS object,
                            // following the same pause, send and resume sequence.
                            SendPack pack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            // The combo box item source is given 75, 1 and 96 after the entry is created.
            ICL.SetItemSource(75, 1, 96);
            InterimentCharge.Configs.Add(ICL);
            retList.Add(InterimentCharge);
            #endregion
            #region 电量信息
            // Capacity group, index 5. Its three text entries have no commands of their own. Read
            // and write are attached to the group instead, so one SendPack carries or requests all
            // three capacity values together.
            var ele = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            var RC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            ele.Configs.Add(RC);
            var FC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            ele.Configs.Add(FC);
            var DC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            ele.Configs.Add(DC);
            // Both flags are set on the group, alongside the group-level Write and Read commands
            // assigned next.
            ele.HasRead = true;
            ele.HasWrite = true;
            ele.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetPACKCapacityInfo builds one frame from the BMS object for the
                        // remaining, full and design capacity values.
                        SendPack pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            ele.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Reading targets bms.SelectPack, while the write above passes the whole
                        // BMS object.
                        SendPack pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            retList.Add(ele);
            #endregion
            #region 圈数测量
            // Cycle-count group, index 6, which is the index the write command below reads back
            // through SystemCfgs.
            var Circle = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var sdc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // Only set values from 0 through 65534 pass. For example, 65534 is sent, while
                    // 65535 or -1 returns silently before any service is resolved. The value is
                    // read from SystemCfgs[6].Configs[0], which by the build order is this entry,
                    // and the range is checked before the connection check.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535
                    && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;
                                // SetNumberOfCharges builds the frame from the BMS object once the
                                // range check and connection check have both passed.
                                SendPack pack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
                }, false)
            };
            // The item source for the cycle count is given 0, 1 and 65535.
            sdc.SetItemSource(0, 1, 65535);
            Circle.Configs.Add(sdc);
            retList.Add(Circle);
            #endregion
            #region 产品信息
            // Product info group, index 7, the last in the list. Both of its entries are text
            // entries (IsText) that can be written but have no read command.
            var productinfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            var bmspinfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // BMS-level product text is sent with SetBMSProductInformation, and
                            // the pack-level entry below uses SetPACKProductInformation, so each
                            // entry writes its own frame.
                            SendPack pack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            productinfo.Configs.Add(bmspinfo);
            var packpinfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance) 
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The pack-level frame is built from the same BMS object, after
                            // polling has stopped, like every other write here.
                            SendPack pack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false)
            };
            productinfo.Configs.Add(packpinfo);
            retList.Add(productinfo);
            #endregion
            // A new collection with eight groups is built on every call, and this method keeps no
            // reference to it.
            return retList;
        }


        #endregion
    }
}
