/*
 * Builds the settings page for this RS-232 protocol. GenSystemSettingPack returns an ordered
 * collection of titled groups: voltage, current, battery count, startup current, intermittent
 * charge, capacity, cycle count and product info. Each group holds entries whose labels come from
 * string resources. Most buttons follow one pattern: at click time they resolve the BMS, config
 * manager, task manager and the communication link registered under the selected protocol name. If
 * the BMS is connected, they start a background task that pauses polling, enqueues one SendPack
 * built by the link and resumes polling. Some handlers reach entries by group and entry index, so
 * the order of the Add calls matters.
 */
using System.Collections.ObjectModel;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_ZENRILIO30628_V10 : RS232Protocal
    {
        /// <summary>
        /// 生产系统设置信息
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in this order: 0 voltage, 1 current, 2 battery count, 3 startup
            // current, 4 intermittent charge, 5 capacity, 6 cycle count, 7 product info. The
            // indices used on bms.SystemCfgs below (1 and 6) match the current and cycle-count
            // groups in this order.
            ObservableCollection<SystemSettingPack> PackConfig = new ObservableCollection<SystemSettingPack>();
            SystemSettingPack Voltage = new SystemSettingPack(BmsInstance);
            Voltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            //标准电压设置
            SystemConfig BaseVoltageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            // Group 0 entry 0. A text box whose only action is Calibrate; it has no Read, Write or
            // Reset.
            BaseVoltageConfig.IsTextBox = true;
            BaseVoltageConfig.CanCalibration = true;
            // The lambda is only stored here and runs when the button fires, so building the page
            // sends nothing to the device.
            BaseVoltageConfig.Calibration = new RelayCommand(
                () =>
                {
                    // Services are resolved on every click, not captured when the page is built,
                    // so the link always matches the protocol currently named in
                    // ConfigManager.SelectedProtocolName.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing and gives no feedback.
                    if (bms.IsConnect)
                    {
                        // The serial exchange runs on a thread-pool task, so the UI thread is not
                        // blocked. The returned Task is discarded, so nothing here observes its
                        // completion or exceptions.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is paused first. If StopPolling returns false, the task
                            // leaves without enqueuing and without calling ContinuePolling, so a
                            // failed pause never leads to a resume.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The link builds the reference-voltage calibration frame from the
                            // whole BMS object; no value from this entry is passed to it directly.
                            SendPack cmd = link.CalibrationReferenceVoltage(bms);

                            taskManager.Transfer_Enqueue(cmd);

                            // Polling resumes right after the frame is queued; when the frame
                            // actually goes out is up to TaskManager.
                            taskManager.ContinuePolling(true);


                        });

                    }
                }
            );
            //总压校准
            SystemConfig basetota3Config = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            basetota3Config.IsTextBox = true;
            basetota3Config.CanCalibration = true;
            basetota3Config.Calibration = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Total-voltage calibration uses the same pause, enqueue and resume
                            // steps as the reference voltage; only the frame built by the link
                            // differs.
                            SendPack cmd = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
            // Both voltage entries sit in group 0: reference voltage is entry 0 and total voltage
            // is entry 1.
            Voltage.Configs.Add(BaseVoltageConfig);
            Voltage.Configs.Add(basetota3Config);
            PackConfig.Add(Voltage);
            // Group 1 holds charge current, zero current and discharge current, in that order. The
            // Reset handlers below depend on that order through their entry indices.
            SystemSettingPack Current = new SystemSettingPack(BmsInstance);
            Current.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            //充电电流校准
            SystemConfig ChargerConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            ChargerConfig.CanCalibration = true;
            ChargerConfig.IsTextBox = true;
            ChargerConfig.Calibration = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // CalibrationChargingCurrent is also what the Reset button below
                            // sends, after it zeroes the set value.
                            SendPack cmd = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            // Besides Calibrate, the charge entry gets a Reset button.
            ChargerConfig.CanReset = true;
            ChargerConfig.Reset = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reset zeroes the set value of group 1 entry 0, which in the order
                            // built here is this charge-current entry. It then sends the same
                            // frame as Calibrate. For example, a set value of 5 becomes 0 before
                            // CalibrationChargingCurrent(bms) is called. The write happens on the
                            // background thread, after polling has been paused.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack cmd = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            Current.Configs.Add(ChargerConfig);
            //零位校准
            SystemConfig ZeroCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            // Zero-current calibration is entry 1 of group 1, between charge and discharge, and
            // has no Reset.
            ZeroCurrentConfig.IsTextBox = true;
            ZeroCurrentConfig.CanCalibration = true;
            ZeroCurrentConfig.Calibration = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack cmd = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            // Added after the charge entry and before the discharge entry, which is what makes the
            // discharge entry index 2.
            Current.Configs.Add(ZeroCurrentConfig);
            //放电电流校正
            SystemConfig DisChargerConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            DisChargerConfig.CanCalibration = true;
            DisChargerConfig.IsTextBox = true;
            DisChargerConfig.Calibration = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The discharge Reset below reuses this same
                            // CalibrationDisChargingCurrent call.
                            SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            DisChargerConfig.CanReset = true;
            DisChargerConfig.Reset = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Index 2, not 1, because the zero-current entry was added at position
                            // 1. Adding or removing an entry in this group ahead of the discharge
                            // entry would make this reset zero a different entry.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            Current.Configs.Add(DisChargerConfig);
            PackConfig.Add(Current);
            // Group 2 holds a single writable text box for the battery count; it has no Read
            // command.
            SystemSettingPack nums = new SystemSettingPack(BmsInstance);
            nums.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            //BMS生产信息设置
            SystemConfig BmsSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            BmsSet.IsTextBox = true;

            BmsSet.CanWrite = true;
            BmsSet.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfBattery takes only the BMS object, so anything it sends
                            // must come from that object.
                            SendPack cmd = link.SetNumberOfBattery(bms);

                            taskManager.Transfer_Enqueue(cmd);


                            taskManager.ContinuePolling(true);
                        });


                    }
                }
            );


            nums.Configs.Add(BmsSet);
            PackConfig.Add(nums);
            // Group 3 mixes a text-box entry that is written and read through the link with a
            // checkbox entry handled by this protocol class itself.
            SystemSettingPack currentConfig = new SystemSettingPack(BmsInstance);
            currentConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            //启动充电电流设置
            SystemConfig startupchargerConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startupchargerConfig.SetItemSource(1, 1, 350);
            startupchargerConfig.CanWrite = true;
            startupchargerConfig.IsTextBox = true;
            startupchargerConfig.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Write sends the current-limit parameters frame built from the whole
                            // BMS object.
                            SendPack cmd = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            startupchargerConfig.CanRead = true;
            // Read passes only the selected pack, while the write passes the whole BMS. No reply
            // is awaited or applied in this lambda.
            startupchargerConfig.Read = new RelayCommand(
               () =>
               {
                   var bms = BootStrapper.Resolve<BMS>();
                   var cfg = BootStrapper.Resolve<ConfigManager>();
                   var taskManager = BootStrapper.Resolve<TaskManager>();
                   var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                   if (bms.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                       {
                           if (!taskManager.StopPolling(true))
                           {
                               return;
                           }
                           SendPack cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                           taskManager.Transfer_Enqueue(cmd);
                           taskManager.ContinuePolling(true);
                       });
                   }
               }
           );
            currentConfig.Configs.Add(startupchargerConfig);
            //限流档位
            SystemConfig limitgearConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitgearConfig.SetItemSource(5, 1, 100);
            limitgearConfig.IsCheckBox = true;
            limitgearConfig.CanWrite = true;
           // The write uses this class's ControlCommand instead of the link, so it resolves
           // neither ConfigManager nor CommunicationLink.
           limitgearConfig.Write = new RelayCommand(
               () =>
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
                           // The checkbox state picks the command: BValue true sends
                           // ControlCategory.过充开 and false sends ControlCategory.过充关, addressed to
                           // the selected pack. BValue is read inside the background task, so the
                           // state at that moment is what gets sent.
                           var sendpack =
                               ControlCommand(
                                   (GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.过充开 : ControlCategory.过充关),
                                   bms.SelectPack);
                           taskManager.Transfer_Enqueue(sendpack);
                           taskManager.ContinuePolling(true);
                       });
                   }
               }
           );
            limitgearConfig.CanRead = true;
            // Read sends nothing to the device. When connected, it only sets DefaultStatus to true
            // on a background task, without pausing polling.
            limitgearConfig.Read = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                }

                );
            currentConfig.Configs.Add(limitgearConfig);
            PackConfig.Add(currentConfig);
            // Group 4 has one combo box for the intermittent charge limit, written through
            // SetCapacityReleasePercentage and with no Read.
            SystemSettingPack intermittentConfig = new SystemSettingPack(BmsInstance);
            intermittentConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            //间歇充电限值
            SystemConfig IntermitentChargeLimitConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            IntermitentChargeLimitConfig.IsComboBox = true;
            IntermitentChargeLimitConfig.SetItemSource(75, 1, 96);
            IntermitentChargeLimitConfig.CanWrite = true;
            IntermitentChargeLimitConfig.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The combo selection is not passed in; SetCapacityReleasePercentage
                            // receives the whole BMS object.
                            SendPack cmd = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            intermittentConfig.Configs.Add(IntermitentChargeLimitConfig);
            PackConfig.Add(intermittentConfig);
            // Group 5 attaches Write and Read to the group, not to the entries. The three capacity
            // text boxes (remaining, full, design) have no commands of their own and are sent or
            // fetched together.
            SystemSettingPack capacityConfig = new SystemSettingPack(BmsInstance);
            capacityConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            //剩余容量
            SystemConfig RemainingCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            RemainingCapacityConfig.IsTextBox = true;
            capacityConfig.Configs.Add(RemainingCapacityConfig);
            //满充容量
            SystemConfig fullCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacityConfig.IsTextBox = true;
            capacityConfig.Configs.Add(fullCapacityConfig);
            //设计容量
            SystemConfig designConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designConfig.IsTextBox = true;
            capacityConfig.Configs.Add(designConfig);
            // HasWrite and HasRead are set on the group, which is where the Write and Read
            // commands below are attached.
            capacityConfig.HasWrite = true;
            capacityConfig.HasRead = true;
            capacityConfig.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // One frame carries the capacity information built from the BMS
                            // object, covering all three entries of the group at once.
                            SendPack cmd = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            capacityConfig.Read = new RelayCommand(
                () =>
                {

                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // The read targets only the selected pack, matching the other Read
                            // commands in this method.
                            SendPack cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            PackConfig.Add(capacityConfig);
            // Group 6 is the cycle count. Its write handler reads bms.SystemCfgs[6].Configs[0],
            // which is this entry in the order built here.
            SystemSettingPack CircleConfig = new SystemSettingPack(BmsInstance);
            CircleConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            //循环次数
            SystemConfig CirCleTimesConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            CirCleTimesConfig.SetItemSource(0, 1, 65535);
            CirCleTimesConfig.IsTextBox = true;
            CirCleTimesConfig.CanWrite = true;
            CirCleTimesConfig.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // The range check runs before the connection check and before any task starts.
                    // Values from 0 to 65534 pass; 65535 or a negative value makes the click do
                    // nothing.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var cfg = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Reached only for values that passed the range check and only
                                // with the BMS connected.
                                SendPack cmd = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling(true);
                            });
                        }

                    }
                }
            );
            CircleConfig.Configs.Add(CirCleTimesConfig);
            PackConfig.Add(CircleConfig);
            // Group 7 has two free-text entries, BMS and pack product information, each written by
            // its own link call; neither has a Read.
            SystemSettingPack product = new SystemSettingPack(BmsInstance);
            product.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            //BMS产品信息
            SystemConfig BMSProduct = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // These two product entries are the only ones in this method that also set IsText
            // alongside IsTextBox.
            BMSProduct.IsText = true;
            BMSProduct.IsTextBox = true;
            BMSProduct.CanWrite = true;
            BMSProduct.Write = new RelayCommand(
               () =>
               {
                   var bms = BootStrapper.Resolve<BMS>();
                   var cfg = BootStrapper.Resolve<ConfigManager>();
                   var taskManager = BootStrapper.Resolve<TaskManager>();
                   var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                   if (bms.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                       {
                           if (!taskManager.StopPolling(true))
                           {
                               return;
                           }
                           SendPack cmd = link.SetBMSProductInformation(bms);
                           taskManager.Transfer_Enqueue(cmd);
                           taskManager.ContinuePolling(true);
                       });
                   }
               }
           );
            product.Configs.Add(BMSProduct);
            //Pack产品信息
            SystemConfig PACKProduct = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PACKProduct.IsText = true;
            PACKProduct.IsTextBox = true;
            PACKProduct.CanWrite = true;
            PACKProduct.CanWrite = true;
            PACKProduct.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Same pattern as the BMS product entry, sending
                            // SetPACKProductInformation instead.
                            SendPack cmd = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            );
            product.Configs.Add(PACKProduct);
            PackConfig.Add(product);
            // The caller receives the groups in the order they were added; nothing is sent to the
            // device until one of the stored commands runs.
            return PackConfig;
        }



    }
}
