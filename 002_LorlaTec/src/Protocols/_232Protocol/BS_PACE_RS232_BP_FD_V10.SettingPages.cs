/*
 * Builds the system-settings page for this RS232 protocol as an ordered collection of titled
 * groups, each holding SystemConfig entries whose RelayCommands calibrate, reset, read or write
 * values on the connected BMS. Most commands run the same way when invoked. They resolve the BMS,
 * ConfigManager, TaskManager and the CommunicationLink registered under the currently selected
 * protocol name. If the BMS reports a connection, they start a background task that stops polling,
 * asks the link for a SendPack, enqueues it and resumes polling. The current-limit gear entry
 * builds its packet through this class's ControlCommand instead, and the communication-lock group
 * hands sub-coded packets to GlobalMaster without touching polling. Two commands read
 * bms.SystemCfgs by fixed index, and those indices match the positions at which groups and entries
 * are added here.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BSPACE_RS232_BP_FD_V1.0
    /// </summary>
    public partial class BS_PACE_RS232_BP_FD_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统配置包
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are added in this order: voltage calibration 0, current 1, module count 2,
            // current limit 3, intermittent charge 4, capacity 5, cycle count 6, product info 7,
            // communication lock 8. The fixed indices used by the Reset and cycle-count commands
            // below correspond to positions 1 and 6.
            ObservableCollection<SystemSettingPack> collection = new ObservableCollection<SystemSettingPack>();
            #region 系统校准
            // Voltage group: both entries are text boxes that expose only a Calibration command,
            // with no Read or Write.
            SystemSettingPack calibration = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            SystemConfig voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built. The link is therefore looked up by whichever protocol name is
                    // selected at the moment of the click.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    // When the BMS is not connected the command returns at once, sends nothing and
                    // gives no feedback.
                    if (bms.IsConnect)
                    {
                        // The exchange runs on a pool thread, so the command returns immediately
                        // and the caller does not wait for the packet to be queued.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is halted before the calibration packet is queued. If
                            // StopPolling reports failure, the task exits without enqueuing and
                            // without calling ContinuePolling.
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationReferenceVoltage(bms);  // 参考电压校准
                            taskManager.Transfer_Enqueue(pack);
                            // Polling resumes right after the packet is queued; nothing here waits
                            // for a reply first.
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Uses the same stop, enqueue and resume sequence as the reference-voltage entry, but
            // the link builds a total-voltage calibration packet.
            SystemConfig totalvoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationTotalVoltage(bms);  // 总压校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };

            calibration.Configs.Add(voltage);
            calibration.Configs.Add(totalvoltage);
            collection.Add(calibration);
            #endregion
            #region 电流校准
            // Current group: entries are added as charge current (index 0), zero current (1) and
            // discharge current (2). The two Reset commands address entries by these positions.
            SystemSettingPack current = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // The charge-current entry offers both Calibration and Reset. Both send the packet
            // built by CalibrationChargingCurrent; Reset first forces the entry's SetValue to 0.
            SystemConfig chargecur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationChargingCurrent(bms);  // 充电校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
                ,
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Indices [1] and [0] match the current group and its first entry,
                            // charge current, in the collection built here. The zero is assigned
                            // before CalibrationChargingCurrent is called, so it is the value
                            // present when the packet is built.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;   // 置0 -->当前充电电流
                            SendPack pack = link.CalibrationChargingCurrent(bms);  // 充电校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Zero-drift calibration has no Reset; it only sends the packet from
            // CurrentZeroCalibration.
            SystemConfig zerocur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CurrentZeroCalibration(bms);  // 电流0漂校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // Mirrors the charge-current entry with the same Calibration/Reset pair, but the
            // packets come from CalibrationDisChargingCurrent.
            SystemConfig discure = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.CalibrationDisChargingCurrent(bms);  // 放电校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
                ,
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Index [2] is the discharge entry, third in the current group after
                            // charge and zero current. Inserting or reordering entries in that
                            // group would make this Reset zero a different setting.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;   // 置0 -->当前放电电流
                            SendPack pack = link.CalibrationDisChargingCurrent(bms);  // 放电校准
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // This Add order fixes the positions 0, 1 and 2 that the Reset commands above depend
            // on.
            current.Configs.Add(chargecur);
            current.Configs.Add(zerocur);
            current.Configs.Add(discure);
            collection.Add(current);
            #endregion
            #region 模组数量设置
            SystemSettingPack bmsNum = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };

            // The battery-count entry is write-only; SetNumberOfBattery builds its packet from the
            // whole BMS object.
            SystemConfig bat_cat_num = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetNumberOfBattery(bms);  // 电池数量设置
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            bmsNum.Configs.Add(bat_cat_num);
            collection.Add(bmsNum);
            #endregion
            #region 限流参数设置
            SystemSettingPack currentLimit = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // The start-up current limit works in both directions. Write passes the whole BMS to
            // SetCurrentLimitParameters, while Read passes only bms.SelectPack to
            // ReadCurrentLimitParameters, the same split the capacity group uses.
            SystemConfig curlimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
                ,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // This command only queues the read request; it does not wait for or
                            // parse the device's answer.
                            SendPack pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            curlimit.SetItemSource(1, 1, 350);

            // The gear entry uses the key-based constructor with key 0x99_0809 and no BmsInstance.
            // Its Write command looks up the same key through GlobalMaster.GetSystemConfig to get
            // the checkbox state.
            SystemConfig proGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
               IsCheckBox = true,
               CanWrite = true,
               Write = new RelayCommand(()=> {
                   var bms = BootStrapper.Resolve<BMS>();
                   var taskManager = BootStrapper.Resolve<TaskManager>();
                   // Unlike the other entries, this one resolves no ConfigManager or
                   // CommunicationLink, because the packet comes from this protocol class's own
                   // ControlCommand.
                   if (bms.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                          
                            // The checkbox's BValue selects the control category. Checked sends
                            // RunCurrLimited and unchecked sends StopCurrLimited, each addressed
                            // to the selected pack.
                            SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue? ControlCategory.RunCurrLimited : ControlCategory.StopCurrLimited, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                   }
                })
                ,
                CanRead = true,
                Read = new RelayCommand(()=> {
                    // Read sends nothing to the device. When connected, it only sets DefaultStatus
                    // to true on a background task, without stopping or resuming polling.
                    var bms = BootStrapper.Resolve<BMS>();
                   if (bms.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                   } 
                })
            };
            proGear.SetItemSource(5, 1, 100);
            
            currentLimit.Configs.Add(curlimit);
            currentLimit.Configs.Add(proGear);
            collection.Add(currentLimit);
            #endregion
            #region 间歇充电设置
            SystemSettingPack intermittentchgsetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // The intermittent-charge limit is a write-only combo box;
            // SetCapacityReleasePercentage builds its packet from the whole BMS.
            SystemConfig intermittentchglimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            intermittentchglimit.SetItemSource(75, 1, 96);

            intermittentchgsetting.Configs.Add(intermittentchglimit);
            collection.Add(intermittentchgsetting);
            #endregion 
            #region 电量信息
            // The capacity group has no per-entry commands. Its three text boxes are read and
            // written together through the group-level Read and Write, which HasRead and HasWrite
            // enable.
            SystemSettingPack electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };
            
            SystemConfig remainCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig fullCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            SystemConfig designCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };

            electricity.Configs.Add(remainCap);
            electricity.Configs.Add(fullCap);
            electricity.Configs.Add(designCap);
            electricity.HasRead = true;
            electricity.HasWrite = true;
            // Write sends one SetPACKCapacityInfo packet for the whole group rather than one
            // packet per entry.
            electricity.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
                ;
            electricity.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Read asks only for the selected pack's capacity information and uses
                            // the usual stop, enqueue and resume sequence.
                            SendPack pack = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
                ;
            collection.Add(electricity);

            #endregion
            #region 循环次数
            SystemSettingPack cycleTimes = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            // The cycle-count entry is write-only, and its Write checks the value before any
            // service is resolved or polling is touched.
            SystemConfig cycleLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // SystemCfgs[6].Configs[0] is the cycle-limit entry, the only entry in the
                    // seventh group added. Only set values from 0 to 65534 go on; for example,
                    // 65535 or -1 makes the command return without sending anything.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var cfg = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true)) return;
                                SendPack pack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
            })
                
            };
            cycleLimit.SetItemSource(0, 1, 65535);

            cycleTimes.Configs.Add(cycleLimit);
            collection.Add(cycleTimes);
            #endregion
            #region 产品信息
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // Product-info entries are free-text (IsText) boxes and write-only. The local named
            // BMS is a SystemConfig, while the lowercase bms inside the lambda is the resolved BMS
            // service.
            SystemConfig BMS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            // The pack product information is written through SetPACKProductInformation using the
            // same stop, enqueue and resume sequence.
            SystemConfig PACK = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack pack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            productInfo.Configs.Add(BMS);
            productInfo.Configs.Add(PACK);
            collection.Add(productInfo);
            #endregion
            #region 通讯锁配置
            SystemSettingPack commLock = new SystemSettingPack(BmsInstance);
            // The communication-lock group takes its titles and sends its packets through
            // GlobalMaster rather than the polling pattern above. Every command hands a C_0xFFH
            // packet, distinguished only by its one-byte argument, to
            // CheckConnect2TransferEnqueue.
            commLock = new SystemSettingPack(BmsInstance)
            {
                Title = GlobalMaster.GetStringResourceByKey("Commlock"),
            };
            // The threshold entry reads with 0xEF and writes with 0xEE. The two status entries
            // below also read with 0xEF, so all three entry-level Read buttons issue the same
            // request.
            SystemConfig commlockThreshold = new SystemConfig("CommlockThreshold",GlobalMaster.GetStringResourceByKey("Threshold"), 0)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
                })
                ,
                CanWrite = true,
                Write  =new RelayCommand(()=>
                {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEE));
                })
            };
            // commlockThreshold is reused for three different entries. Each Add runs before the
            // variable is reassigned, so three separate configs end up in the group.
            commLock.Configs.Add(commlockThreshold);
            commlockThreshold = new SystemConfig("CommlockProtectStatus", GlobalMaster.GetStringResourceByKey("Protect","Status"), 0)
            {
                IsTextBox = true,
                IsText = true,
                CanRead = true,
                Read = new RelayCommand(()=>
                {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
                })
            };
            commLock.Configs.Add(commlockThreshold);
            commlockThreshold = new SystemConfig("CommlockEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled","Status"), 0)
            {
                IsTextBox = true,
                IsText = true,
                CanRead = true,
                Read = new RelayCommand(()=>
                {
                    GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
                })
            };
            commLock.Configs.Add(commlockThreshold);

            // The group-level Read button sends 0xEA under the CommlockEnable title.
            commLock.HasRead = true;
            commLock.ReadTitle = GlobalMaster.GetStringResourceByKey("CommlockEnable");
            commLock.Read = new RelayCommand(()=>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEA));
            });
            commLock.HasWrite = true;
            commLock.WriteTitle = GlobalMaster.GetStringResourceByKey("Unprotected");
            commLock.Write = new RelayCommand(()=>
            {
                // The Write sequence sends 0xEB, waits 700 ms, calls RestoreStatus, waits another
                // 700 ms, then sends 0xED. The sleeps block the thread running the command for
                // about 1.4 s in total and keep the three steps spaced apart.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xED));
            });

            // The Connect button is enabled through HasConnect and titled from the CloseFangDao
            // resource key.
            commLock.HasConnect = true;
            commLock.ConnectTitle = GlobalMaster.GetStringResourceByKey("CloseFangDao");
            commLock.Connect = new RelayCommand(()=>
            {
                // Connect runs the same 0xEB, RestoreStatus and delay sequence as Write, differing
                // only in the final sub-code 0xEC.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEC));
            });
            collection.Add(commLock);
            #endregion
            // Callers receive the groups in the order they were added. Building the page sends
            // nothing to the device; packets go out only when a command executes.
            return collection;
        }
    }
}
