/*
 * Builds the settings screen for this RS232 protocol as a list of eight groups
 * (`SystemSettingPack`), each holding `SystemConfig` entries whose calibration, reset, read and
 * write commands talk to the connected device. Every device command resolves the `BMS`,
 * `ConfigManager`, `TaskManager` and the selected `CommunicationLink` from `BootStrapper` when
 * clicked and does nothing unless `IsConnect` is true. On a background task it then stops polling,
 * has the link build a frame from the values held in `bmsInstance`, hands that frame to
 * `Transfer_Enqueue` and resumes polling. Some reset and write handlers read values back through
 * `bmsInstance.SystemCfgs[pack].Configs[item]`, and those indexes line up with the order in which
 * packs and entries are added below.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols
{
    public partial class TALREBEX_232_BP_V24 : RS232Protocal
    {


        /// <summary>
        /// Returns a new collection on each call, with groups in a fixed order: voltage, current,
        /// slave count, start-up current, intermittent charge, capacity, cycle count and product
        /// information. Entries are created with `BmsInstance`, except the limit-gear entry, which
        /// is registered under a string key through `GlobalMaster`. Handlers that index
        /// `SystemCfgs` by position depend on this order, so inserting, removing or reordering a
        /// group or entry shifts what those handlers read and write.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in the order shown. A group's position here is its first index
            // in `SystemCfgs[...]` where handlers look values up by position.
            var result = new ObservableCollection<SystemSettingPack>();
            // First group, at index 0, holds the two voltage calibration entries.
            var start = new SystemSettingPack(BmsInstance)
            {
                //显示标题
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // Reference-voltage entry, shown as a text box with only a calibration action. It has
            // no read or write command.
            var parm = new SystemConfig(
             ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved inside the command, at click time, not when the page
                    // is built. The link is looked up by `SelectedProtocolName`, so it follows
                    // whichever protocol is selected when the button is pressed.
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // When the device is not connected, the click returns silently and queues
                    // nothing.
                    if (bmsInstance.IsConnect)
                    {
                        // The serial exchange runs off the UI thread, so the command returns at
                        // once and no completion or result is reported back here.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling must be halted before a one-off frame is queued. If
                            // `StopPolling` returns false, the task exits early and
                            // `ContinuePolling` is not called either.
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // The link builds the calibration frame from the values currently held
                            // in `bmsInstance`, so the text box value must already be bound into
                            // the model when this runs.
                            var flag = _instance.CalibrationReferenceVoltage(bmsInstance);
                            // The frame is only queued here. Sending it and handling the reply are
                            // left to `TaskManager`.
                            taskManager.Transfer_Enqueue(flag);

                            // Polling is resumed right after the frame is queued, not after the
                            // device answers.
                            taskManager.ContinuePolling(true);

                        });

                    }
                })
            };
            // Entry 0 of group 0.
            start.Configs.Add(parm);

            // Total-voltage calibration entry. It follows the same stop, build, enqueue and resume
            // sequence, using `CalibrationTotalVoltage` instead.
            var sys57_Value = new SystemConfig(
              ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送
                            // Frame built from the total-voltage value in `bmsInstance`.
                            var flag = _instance.CalibrationTotalVoltage(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);

                            taskManager.ContinuePolling(true);

                        });

                    }
                })
            };
            // Entry 1 of group 0.
            start.Configs.Add(sys57_Value);

            result.Add(start);

            // Second group, at index 1, holds the charge, zero and discharge current entries in
            // that order. The two reset handlers below rely on that order.
            var start2 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            // Charge-current entry at `SystemCfgs[1].Configs[0]`. It offers both calibration and
            // reset.
            var sys58_Vale = new SystemConfig(
               ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // Sends whatever charge-current value the user has entered.
                            var flag = _instance.CalibrationChargingCurrent(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);
                            taskManager.ContinuePolling(true);

                        });

                    }
                }),
                CanReset = true,
                 Reset= new RelayCommand(() => {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // `[1]` is this current group and `[0]` is the charge-current entry,
                            // the first one added to it. The value is cleared before the frame is
                            // built, so the frame carries 0 instead of the typed value. If these
                            // entries are reordered, this line clears a different setting.
                            bmsInstance.SystemCfgs[1].Configs[0].SetValue = 0;  //清零
                            // Same builder as calibration, now reading the zeroed value.
                            var flag = _instance.CalibrationChargingCurrent(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);
                            taskManager.ContinuePolling(true);

                        });

                    }
                })
            };
            // Index 0 within group 1.
            start2.Configs.Add(sys58_Vale);

            // Zero-current entry at `SystemCfgs[1].Configs[1]`. It calibrates through
            // `CurrentZeroCalibration` and has no reset.
            var sys59_Vale = new SystemConfig(
               ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // Frame built by the link's zero-current method from `bmsInstance`.
                            var flag = _instance.CurrentZeroCalibration(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);
                            taskManager.ContinuePolling(true);

                        });
                    }
                })
            };
            // Index 1 within group 1.
            start2.Configs.Add(sys59_Vale);

            // Discharge-current entry at `SystemCfgs[1].Configs[2]`. Like the charge entry, it has
            // calibration plus a reset that reuses the calibration frame.
            var sys60_Vale = new SystemConfig(
             ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // Sends the discharge-current value the user entered.
                            var flag = _instance.CalibrationDisChargingCurrent(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);
                            taskManager.ContinuePolling(true);

                        });
                    }
                }),
                CanReset=true,
                Reset = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送
                            // `Configs[2]` is this discharge entry, the third one added to group
                            // 1. Zeroing it makes the following frame carry 0. It depends on the
                            // zero-current entry staying at position 1.
                            bmsInstance.SystemCfgs[1].Configs[2].SetValue = 0;//清零
                            // Built after the value is cleared, so the cleared value is what gets
                            // sent.
                            var flag = _instance.CalibrationDisChargingCurrent(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);
                            taskManager.ContinuePolling(true);

                        });
                    }
                })
            };
            // Index 2 within group 1.
            start2.Configs.Add(sys60_Vale);

            // Current group stored at index 1, which matches the `SystemCfgs[1]` used by both
            // resets.
            result.Add(start2);


            // 从机设置信息
            var start3 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };

            // Group index 2 has a single write-only text entry, sent through `SetNumberOfBattery`.
            var sys128_Vale = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true, //文本
                CanWrite = true, //可写
                Write = new RelayCommand(() =>
                {
                    var bmsInstance = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                    if (bmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;//先停止技术发送

                            // The link reads the count to send from `bmsInstance`.
                            var flag = _instance.SetNumberOfBattery(bmsInstance);
                            taskManager.Transfer_Enqueue(flag);

                            taskManager.ContinuePolling(true);

                        });


                    }
                }),
            };

             // Entry 0 of group 2.
             start3.Configs.Add(sys128_Vale);
            result.Add(start3);

            //启动电流设置
            var start4 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            // Start-up current entry in group index 3. It is built with the constructor and then
            // configured by property, offering both read and write.
            var parm_get = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Item source is set with the arguments 1, 1 and 350.
            parm_get.SetItemSource(1, 1, 350);

            parm_get.CanWrite = true;
            parm_get.IsTextBox = true;
            parm_get.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
      
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return; //先停止技术发送
                        // Write passes the whole `bmsInstance` to the link.
                        var flag = _instance.SetCurrentLimitParameters( bmsInstance);
                        taskManager.Transfer_Enqueue(flag);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            parm_get.CanRead = true;
            parm_get.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return; //先停止技术发送
                        // Read passes only `bmsInstance.SelectPack`, so it targets the currently
                        // selected pack. The reply is not handled here.
                        var flag = _instance.ReadCurrentLimitParameters(bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(flag);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Entry 0 of group 3.
            start4.Configs.Add(parm_get);

            // Limit-gear entry, built differently from the rest. It is created with a string key
            // and a `GlobalMaster` string lookup, without `BmsInstance`. Its Write looks the entry
            // back up through the same key, so the two occurrences of "0x99_0809" must stay
            // identical.
            var parm_set = new SystemConfig("0x99_0809",
                GlobalMaster.GetStringResourceByKey(new string[1] { "SysConfig_LimitGear" }),0);
            // Item source arguments are 5, 1 and 100. The entry shows as a check box.
            parm_set.SetItemSource(5, 1, 100);
            parm_set.IsCheckBox = true;
            parm_set.CanWrite = true;
            parm_set.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//先停止技术发送
                        // The check box state chooses the command. When `BValue` is true this
                        // sends `LimitCurrentStart`, otherwise `LimitCurrentStop`. The frame comes
                        // from this protocol's own `ControlCommand`, addressed to the selected
                        // pack, not from the link.
                        var flag = ControlCommand(
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitCurrentStart : ControlCategory.LimitCurrentStop, bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(flag);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            parm_set.CanRead = true;
            // Read sends no frame and does not pause polling. When connected, it only sets
            // `DefaultStatus` to true on a background task.
            parm_set.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus =true;
                    });
                }
            });
            // Entry 1 of group 3.
            start4.Configs.Add(parm_set);

            result.Add(start4);


            // 间歇充电电量
            var start5 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            // Group index 4 holds one combo-box entry that can only be written.
            var parm_charge = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true
            };
            // Item source arguments are 75, 1 and 96.
            parm_charge.SetItemSource(75, 1, 96);
            parm_charge.CanWrite = true;
            parm_charge.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;//先停止技术发送

                        // The link builds the frame from the value chosen in `bmsInstance`.
                        var flag = _instance.SetCapacityReleasePercentage(bmsInstance);
                        taskManager.Transfer_Enqueue(flag);

                        taskManager.ContinuePolling(true);

                    });
                }
            });
            start5.Configs.Add(parm_charge);

            result.Add(start5);

            // 电量相关信息
            var start6 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            // Group index 5 holds three capacity text boxes with no commands of their own. Reading
            // and writing are done for the whole group by the group-level commands below.
            var parm_Electricity = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            start6.Configs.Add(parm_Electricity);


            var parm_complete = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            start6.Configs.Add(parm_complete);

            var parm_design = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            start6.Configs.Add(parm_design);

            // Group-level flags, so a single Read or Write covers all three capacity entries
            // together.
            start6.HasRead = true;
            start6.HasWrite = true;

            start6.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;//先停止技术发送

                        // One frame carries the pack capacity information taken from
                        // `bmsInstance`.
                        var flag = _instance.SetPACKCapacityInfo(bmsInstance);
                        taskManager.Transfer_Enqueue(flag);

                        taskManager.ContinuePolling(true);

                    });
                }
            });

            // Group read, addressed to the selected pack.
            start6.Read = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;//先停止技术发送

                        // Only `SelectPack` is passed. Filling the three boxes from the reply
                        // happens elsewhere.
                        var flag = _instance.GetPACKCapacityInfo( bmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(flag);

                        taskManager.ContinuePolling(true);

                    });
                }
            });
            // Capacity group stored at index 5.
            result.Add(start6);


            // 循环次数
            var start7 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            // Cycle-count entry in group index 6. That index is why its write handler checks
            // `SystemCfgs[6].Configs[0]`.
            var parm_cyc = new SystemConfig(
            ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // Item source arguments are 0, 1 and 65535.
            parm_cyc.SetItemSource(0, 1, 65535);

            parm_cyc.IsTextBox = true;
            parm_cyc.CanWrite = true;
            parm_cyc.Write = new RelayCommand(() =>
            {
                var bmsInstance = BootStrapper.Resolve<BMS>();
                // Range check runs on the calling thread, before the connection check. Values from
                // 0 up to 65534 pass. For example, 1200 goes on to be sent, while -1 or 65535
                // returns with nothing queued. The `[6]` index assumes this group is still the
                // seventh one added.
                if (!(bmsInstance.SystemCfgs[6].Configs[0].SetValue < 65535 && bmsInstance.SystemCfgs[6].Configs[0].SetValue >= 0))
                {
                    return;
                }
             
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;//先停止技术发送

                        // The link reads the checked count from `bmsInstance`.
                        var flag = _instance.SetNumberOfCharges(bmsInstance);
                        taskManager.Transfer_Enqueue(flag);

                        taskManager.ContinuePolling(true);

                    });
                }
            });

            start7.Configs.Add(parm_cyc);
            // Cycle group at index 6.
            result.Add(start7);


            // 设备相关信息
            var start8 = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            {
                // BMS product information entry. It is a writable text-type input, sent with
                // `SetBMSProductInformation`.
                var cs1 = new SystemConfig(
             ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
                {
                    //文本
                    IsText = true,
                    //输入框
                    IsTextBox = true,
                    //可写
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bmsInstance = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bmsInstance.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;//先停止技术发送

                                // Frame built from the BMS information held in `bmsInstance`.
                                var flag = _instance.SetBMSProductInformation(bmsInstance);
                                taskManager.Transfer_Enqueue(flag);

                                taskManager.ContinuePolling(true);

                            });
                        }
                    })
                };
                start8.Configs.Add(cs1);


                // Second text entry. Same pattern, but sent through `SetPACKProductInformation`.
                var cs2 = new SystemConfig(
             ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
                {
                    //文本
                    IsText = true,
                    //输入框
                    IsTextBox = true,
                    //可写
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bmsInstance = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var _instance = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                        if (bmsInstance.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;//先停止技术发送

                                // Frame built from the pack information held in `bmsInstance`.
                                var flag = _instance.SetPACKProductInformation(bmsInstance);
                                taskManager.Transfer_Enqueue(flag);

                                taskManager.ContinuePolling(true);

                            });
                        }
                    })
                };
                start8.Configs.Add(cs2);

                // Added inside the nested block, as the last group at index 7.
                result.Add(start8);


            }

            // The caller receives a collection whose commands resolve their services only when
            // invoked, so building it sends nothing to the device.
            return result;
        }
    }
}
