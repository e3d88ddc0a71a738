/*
 * Builds the settings pages for this RS232 protocol as a list of titled groups of configurable
 * values. Nearly every Write, Read, Calibration and Reset command does the same thing. It resolves
 * the BMS, ConfigManager, TaskManager and the CommunicationLink registered under the selected
 * protocol name, and does nothing unless the BMS is connected. On a background task it then stops
 * polling, asks the link for a frame built from the BMS state, enqueues the frame and resumes
 * polling. Some handlers reach configs through bms.SystemCfgs by group and item index, so those
 * indices depend on the order of groups and items in this list.
 */
using GalaSoft.MvvmLight.Command;
using Panuon.UI.Silver;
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
    public partial class TALREBEX_232_BP_KX_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Builds a new collection on every call. The three configs declared before the return
        /// statement are the same kind of object as the inline ones; they are only pulled out
        /// because their commands are long. They are placed in their groups further down.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The localized name, initial value 0 and BmsInstance are passed the same way as for
            // most configs in this method. limitGearConfig below is the only one that uses a
            // different constructor.
            var startUpCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Arguments are start, step and end, as in WithItemSource at the bottom of the file.
            // This gives the values 1, 2, … 350, which is 350 choices.
            startUpCurrentConfig.SetItemSource(1, 1, 350);
            startUpCurrentConfig.CanWrite = true;
            startUpCurrentConfig.IsTextBox = true;
            // The handler only starts the work. Services are resolved again on each click rather
            // than captured when the page is built, so a protocol switch in ConfigManager is seen
            // the next time the command runs.
            startUpCurrentConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected, the command returns without any message and
                // nothing is queued.
                if (bms.IsConnect)
                {
                    // The serial exchange runs on a thread-pool task, so the UI thread never waits
                    // on StopPolling or on building the frame.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the write is dropped silently.
                        // ContinuePolling is not called on this path, because this handler never
                        // stopped polling.
                        if (!taskManager.StopPolling())
                            return;
                        // The link gets the whole BMS object rather than the typed value, so the
                        // frame is built from whatever the BMS currently holds for this setting.
                        var pack = link.SetCurrentLimitParameters(bms);
                        // The frame is queued before polling resumes, so the transfer queue
                        // already holds it when ContinuePolling runs.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            startUpCurrentConfig.CanRead = true;
            // A read only queues a request frame. Nothing in this handler writes a result back
            // into startUpCurrentConfig.
            startUpCurrentConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Reads pass bms.SelectPack, the selected pack, while writes pass the
                        // whole bms.
                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });

            // This constructor takes the key "0x99_0809" first, and its name comes from
            // GlobalMaster instead of ResourceManager.Current. The Write handler looks the config
            // up again by that same key, so the two strings must stay identical.
            var limitGearConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            // The range 5 to 100 in steps of 1 gives 96 values, although the config is shown as a
            // checkbox.
            limitGearConfig.SetItemSource(5, 1, 100);
            limitGearConfig.IsCheckBox = true;
            limitGearConfig.CanWrite = true;
            // This Write does not use CommunicationLink. It builds its frame with this protocol's
            // own ControlCommand, so it does not need ConfigManager either.
            limitGearConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The checkbox state is read through GlobalMaster.GetSystemConfig rather
                        // than from the limitGearConfig local. When BValue is true the first
                        // ControlCategory is sent, otherwise the second, always for
                        // bms.SelectPack.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.设置0x99保护001A002F参数工步 : ControlCategory.设置0x99保护001A002F参数无工步, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            limitGearConfig.CanRead = true;
            // Unlike the other Read commands, this one does not stop polling or queue a frame.
            limitGearConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The only effect is setting DefaultStatus to true on the protocol
                        // instance, from a background task and only while connected.
                        this.DefaultStatus = true;
                    });
                }
            });

            // This config is a combo box and has only a Write command, with no Read.
            var intermitentChargeLimitConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermitentChargeLimitConfig.IsComboBox = true;
            // The range 75 to 96 in steps of 1 gives 22 entries in the combo box.
            intermitentChargeLimitConfig.SetItemSource(75, 1, 96);
            intermitentChargeLimitConfig.CanWrite = true;
            intermitentChargeLimitConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // SetCapacityReleasePercentage is built from the bms state, so the combo
                        // selection only reaches the device if it is stored on the bms before this
                        // runs.
                        var pack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });

            return new ObservableCollection<SystemSettingPack>
            {
                new SystemSettingPack(BmsInstance)
                {
                    // Group 0, the voltage group. Each of its two items has only a Calibration
                    // command and no Write or Read.
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)

                        {
                            // CanCalibration turns the calibration action on for this item, and
                            // Calibration is the command it runs.
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(() =>
                            {
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                        // The reference-voltage calibration frame is built from
                                        // bms, following the same stop, enqueue and resume order
                                        // as the writes.
                                        var pack = link.CalibrationReferenceVoltage(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();  
                                    });
                                }
                            })                          
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
                        {
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(() =>
                            {                               
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                        // The total-voltage calibration differs from the one above
                                        // only in the link method it calls.
                                        var pack = link.CalibrationTotalVoltage(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }                        
                            })
                        },
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
                        {
                            // In group 1, the current group, this charge-current item is entry 0.
                            // The Reset handler below depends on that position.
                            CanCalibration = true,
                            IsTextBox = true,
                            Calibration = new RelayCommand(() =>
                            {                                
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                        var pack = link.CalibrationChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }                          
                            }),
                            CanReset = true,
                            Reset = new RelayCommand(() =>
                            {
                                // Reset sends the same frame as Calibration, after first forcing
                                // the value to zero.
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                        // The index [1][0] points to this charge-current item only
                                        // while the current group is second in bms.SystemCfgs and
                                        // this item is first in it. The zero is written inside the
                                        // task after polling stops, so a request that was refused
                                        // leaves the value zero anyway but sends nothing.
                                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                        var pack = link.CalibrationChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"),0,BmsInstance)
                        {
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(() =>
                            {                                
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                       // Zero-current calibration is the middle entry of group 1,
                                       // at index 1, and it has no Reset.
                                       var pack= link.CurrentZeroCalibration(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }                      
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"),0,BmsInstance)
                        {
                            CanCalibration = true,
                            IsTextBox = true,
                            Calibration = new RelayCommand(() =>
                            {
                                var bms = BootStrapper.Resolve<BMS>();
                                 var config = BootStrapper.Resolve<ConfigManager>();
                                 var taskManager = BootStrapper.Resolve<TaskManager>();
                                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                 if (bms.IsConnect)
                                 {
                                     Task.Factory.StartNew(() =>
                                     {
                                         if (!taskManager.StopPolling())
                                             return;
                                         // The discharge calibration frame is built from bms, like
                                         // the charge one.
                                         var pack = link.CalibrationDisChargingCurrent(bms);
                                         taskManager.Transfer_Enqueue(pack);
                                         taskManager.ContinuePolling();
                                     });
                                 }
                             }),
                            CanReset =true,
                            Reset = new RelayCommand(()=>
                            {
                                var bms = BootStrapper.Resolve<BMS>();
                                var config = BootStrapper.Resolve<ConfigManager>();
                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling())
                                            return;
                                        // Index [1][2] is the discharge item, the third entry
                                        // after charge and zero current. Setting it to 0 and
                                        // sending the calibration frame makes up the reset.
                                        bms.SystemCfgs[1].Configs[2].SetValue= 0;
                                        var pack = link.CalibrationDisChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(pack);
                                        taskManager.ContinuePolling();
                                    });
                                }
                            })
                        }
                    }
                 },
                 new SystemSettingPack(BmsInstance)
                 {
                     Title =ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
                     Configs =
                     {
                          new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
                            {
                                // Group 2 has a single text-box item that can only be written.
                                // SetNumberOfBattery builds its frame from bms.
                                IsTextBox = true,
                                CanWrite = true,
                                Write = new RelayCommand(() =>
                                {
                                    var bms = BootStrapper.Resolve<BMS>();
                                      var config = BootStrapper.Resolve<ConfigManager>();
                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                    if (bms.IsConnect)
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            if (!taskManager.StopPolling())
                                                return;
                                           // There is no Read command for the battery count, so
                                           // its value is only ever sent to the device, never
                                           // fetched from it.
                                           var pack = link.SetNumberOfBattery(bms);
                                            taskManager.Transfer_Enqueue(pack);
                                            taskManager.ContinuePolling();
                                        });
                                    }
                                })
                            },
                     }
                 },
                 new SystemSettingPack(BmsInstance)
                 {
                     Title=ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
                     Configs =
                     {
                         startUpCurrentConfig,
                         limitGearConfig
                     }
                 },
                 new SystemSettingPack(BmsInstance)
                 {
                     Title= ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
                     Configs =
                     {
                         intermitentChargeLimitConfig
                     }
                 },
                 new SystemSettingPack(BmsInstance)
                 {
                     Title =ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
                     Configs =
                     {
                         new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
                            {
                                // The three capacity items in group 5 have no commands of their
                                // own. Reading and writing happen once for the whole group through
                                // HasRead and HasWrite.
                                IsTextBox = true,
                            },
                            new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
                            {
                                IsTextBox = true,
                            },
                            new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
                            {
                                IsTextBox = true,
                            },
                     },
                     HasRead =true,
                     HasWrite = true,
                     Write = new RelayCommand(() =>
                     {
                        var bms = BootStrapper.Resolve<BMS>();
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling())
                                    return;
                                // One group-level write sends a single frame built from bms. The
                                // three capacities are not written one at a time.
                                var pack = link.SetPACKCapacityInfo(bms);                                
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            });
                        }                          
                     }),
                     Read = new RelayCommand(() =>
                     {
                         var bms = BootStrapper.Resolve<BMS>();
                         var config = BootStrapper.Resolve<ConfigManager>();
                         var taskManager = BootStrapper.Resolve<TaskManager>();
                         var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                         if (bms.IsConnect)
                         {
                             Task.Factory.StartNew(() =>
                             {
                                 if (!taskManager.StopPolling())
                                     return;
                                 // The group read requests the capacity information of the
                                 // selected pack only.
                                 var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                                 taskManager.Transfer_Enqueue(pack);
                                 taskManager.ContinuePolling();
                             });
                         }
                     })
                 },
                new SystemSettingPack(BmsInstance)
                {
                    Title=ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                    Configs =
                    {
                          new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"),0,BmsInstance)
                        {
                            // Group 6 has one cycle-count item. Its Write checks the value itself
                            // before doing anything else.
                            IsTextBox = true,
                            CanWrite = true,
                            Write = new RelayCommand(() =>
                            {
                                var bms = BootStrapper.Resolve<BMS>();
                                // The value is sent only if it is at least 0 and below 65535. For
                                // example, 1000 is sent, but 65535, the end of the item source,
                                // and -1 are both dropped without a message. This range check runs
                                // before the connection check.
                                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                                {
                                    var config = BootStrapper.Resolve<ConfigManager>();
                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                    if (bms.IsConnect)
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            if (!taskManager.StopPolling())
                                                return;
                                            // SetNumberOfCharges builds its frame from bms, so it
                                            // sends the value that passed the check above.
                                            var pack = link.SetNumberOfCharges(bms);
                                            taskManager.Transfer_Enqueue(pack);
                                            taskManager.ContinuePolling();
                                        });
                                    }                                   
                                }
                            })
                        }.WithItemSource(0, 1, 65535)
                    }
                },
                   new SystemSettingPack(BmsInstance)
                   {
                       Title=ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                       Configs =
                       {
                           new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"),0,BmsInstance)
                           {
                              // IsText together with IsTextBox marks free-text entry rather than a
                              // number. Both product-information items only have Write commands.
                              IsText = true,
                              IsTextBox = true,
                              CanWrite = true,                          
                              Write =new RelayCommand(()=>
                              {
                                   var bms = BootStrapper.Resolve<BMS>();
                                   var config = BootStrapper.Resolve<ConfigManager>();
                                   var taskManager = BootStrapper.Resolve<TaskManager>();
                                   var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                   if (bms.IsConnect)
                                   {
                                       Task.Factory.StartNew(() =>
                                       {
                                           if (!taskManager.StopPolling())
                                               return;
                                           // The BMS product string is sent through
                                           // SetBMSProductInformation, built from bms like the
                                           // other writes.
                                           var pack = link.SetBMSProductInformation(bms);
                                           taskManager.Transfer_Enqueue(pack);
                                           taskManager.ContinuePolling();
                                       });
                                   }                                 
                              })
                           },
                           new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"),0,BmsInstance)
                           {
                             IsText = true,
                              IsTextBox = true,
                              CanWrite = true,                           
                              Write =new RelayCommand(()=>
                              {
                                   var bms = BootStrapper.Resolve<BMS>();
                                   var config = BootStrapper.Resolve<ConfigManager>();
                                   var taskManager = BootStrapper.Resolve<TaskManager>();
                                   var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                                   if (bms.IsConnect)
                                   {
                                       Task.Factory.StartNew(() =>
                                       {
                                           if (!taskManager.StopPolling())
                                               return;
                                           // The PACK product string has its own link method, but
                                           // it follows the same stop, enqueue and resume order.
                                           var pack = link.SetPACKProductInformation(bms);
                                           taskManager.Transfer_Enqueue(pack);
                                           taskManager.ContinuePolling();
                                       });
                                   }                                 
                              })
                           },
                       }
                   }
            };
        }
    }

    /// <summary>
    /// A helper so that an item range can be set inside an object initializer expression, as the
    /// cycle-count config does.
    /// </summary>
    internal static class SystemConfigItemSourceExtensions
    {
        /// <summary>
        /// Returns the same instance it was given, so the call can follow an object initializer
        /// inside a collection initializer.
        /// </summary>
        public static SystemConfig WithItemSource(this SystemConfig config, double start, double step, double end)
        {
            // SetItemSource is called with the arguments in the same order, start, step, end. For
            // example, (0, 1, 65535) produces the cycle-count range.
            config.SetItemSource(start, step, end);
            return config;
        }
    }
}
