/*
 * Builds the setting pages for this protocol. The parameter pages come from the base class and
 * pass through WithOverChargeDelay. The system pages are a fixed list of titled packs whose
 * configs carry RelayCommand handlers for calibrate, reset, read and write. Most device handlers
 * follow one path: resolve the BMS, the TaskManager and usually the CommunicationLink registered
 * under ConfigManager.SelectedProtocolName from BootStrapper, and do nothing unless bms.IsConnect.
 * On a background task they then pause polling, enqueue one frame and resume polling. Several
 * handlers read bms.SystemCfgs by position, so those indexes depend on the order in which packs
 * and configs are built here.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Interface;
using LorlaTec.Service;
using Panuon.UI.Silver.Core;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V12 : RS485Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答的第四个值过充延时（BmsCfgs[1] 的 3 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base pages are built first, and the whole collection is handed to
            // WithOverChargeDelay. Whatever that helper returns is returned unchanged.
            return WithOverChargeDelay(base.GenSettingPack());
        }

        /// <summary>
        /// Returns a new collection on each call, with ten packs in this order: SysConfig_Voltage,
        /// SysConfig_Current, SysConfig_BMS_NUM_Setting, SysConfig_StartUpCurrentSetting,
        /// SysConfig_IntermitentChargeSetting, SysConfig_Electricity, SysConfig_Circle,
        /// SysConfig_ProductInfo, SysConfig_TemporarySetting and SysConfig_RecordNum. Handlers
        /// below use bms.SystemCfgs[1], [6] and [8], which match the second, seventh and ninth
        /// positions here. Moving a pack, or a config inside one of those packs, means updating
        /// those indexes too.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Each pack and config is built with BmsInstance, except the SysConfig_LimitGear
            // entry. That entry is built from a string key plus GlobalMaster text instead.
            return new ObservableCollection<SystemSettingPack>()
            {
                new SystemSettingPack(BmsInstance)
                {
                    // Titles and labels are fetched by resource key once, while this method runs.
                    // They hold the strings current at that moment.
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
                        {
                            // This entry has no Read, Write or Reset; its only device action is
                            // the Calibration command below.
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(()=>
                            {
                                // Services are resolved each time the command runs rather than
                                // when the page is built. A protocol chosen after the page was
                                // created is therefore used on the next click.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                // The link is looked up by the selected protocol name, so the
                                // calibration frame is built by whichever CommunicationLink is
                                // registered under that name.
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                // When the device is not connected, the click is ignored: no task
                                // starts, polling is untouched and no message is shown.
                                if (bms.IsConnect)
                                {
                                    // The exchange runs on a thread-pool task so the command
                                    // returns to the UI at once. The returned task is not awaited,
                                    // so an exception inside it does not reach the caller.
                                    Task.Factory.StartNew(()=>
                                    {
                                        // Polling is paused before the frame is queued, so the
                                        // frame goes out while polling is stopped. If StopPolling
                                        // returns false, the handler returns without sending and
                                        // without calling ContinuePolling.
                                        if(!taskManager.StopPolling(true)) return;
                                        var frame = link.CalibrationReferenceVoltage(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        // Resuming with the same true flag pairs each successful
                                        // StopPolling with exactly one ContinuePolling in this
                                        // handler.
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
                        {
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(()=>
                            {
                                // Same sequence as the base-voltage entry; only the frame builder
                                // differs, using CalibrationTotalVoltage.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var frame = link.CalibrationTotalVoltage(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
                        {
                            // Charge current is the first config of the second pack. That is why
                            // its Reset below writes through bms.SystemCfgs[1].Configs[0].
                            CanCalibration = true,
                            IsTextBox = true,
                            Calibration = new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var frame = link.CalibrationChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            }),
                            CanReset=true,
                            Reset=new RelayCommand(()=>
                            {
                                // Reset reuses the calibration path instead of a separate command.
                                // It zeroes the stored value, then sends the same
                                // CalibrationChargingCurrent frame.
                                BMS bms = BootStrapper.Resolve<BMS>();
                                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling(true)) return;

                                        // The zero is written only after polling has been paused,
                                        // so if StopPolling fails the stored value stays as it
                                        // was. Otherwise, for example, a stored 12.5 becomes 0
                                        // before CalibrationChargingCurrent is called with the
                                        // BMS.
                                        bms.SystemCfgs[1].Configs[0].SetValue = 0;

                                        var frame = link.CalibrationChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        },
                         new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
                        {
                            IsTextBox = true,
                            CanCalibration = true,
                            Calibration = new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        // Unlike the charge and discharge entries around it, zero
                                        // current has no Reset; its single action is
                                        // CurrentZeroCalibration.
                                        var cmd = link.CurrentZeroCalibration(bms);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
                        {
                            CanCalibration = true,
                            IsTextBox = true,
                            Calibration = new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var frame = link.CalibrationDisChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            }),
                            CanReset=true,
                            Reset=new RelayCommand(()=>
                            {
                                // Mirrors the charge-current Reset, but it zeroes the discharge
                                // entry and sends CalibrationDisChargingCurrent.
                                BMS bms = BootStrapper.Resolve<BMS>();
                                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!taskManager.StopPolling(true)) return;

                                        // Index 2 is used because the zero-current entry sits at
                                        // index 1, between charge and discharge. Inserting a
                                        // config earlier in this pack would make this reset zero a
                                        // different entry.
                                        bms.SystemCfgs[1].Configs[2].SetValue = 0;

                                        var frame = link.CalibrationDisChargingCurrent(bms);
                                        taskManager.Transfer_Enqueue(frame);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
                        {
                            // Write-only entry: there is no Read command, so this page never
                            // requests the value back from the device.
                            IsTextBox = true,
                            CanWrite = true,
                            Write = new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var cmd = link.SetNumberOfBattery(bms);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
                    Configs =
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
                        {
                            CanWrite=true,
                            IsTextBox=true,
                            Write=new RelayCommand(()=>
                            {
                                // The item source for this entry is set by WithItemSource with
                                // start 1, step 1 and end 230. Write passes the whole BMS to
                                // SetCurrentLimitParameters.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var cmds = link.SetCurrentLimitParameters(bms);
                                        taskManager.Transfer_Enqueue(cmds);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            }),
                            CanRead=true,
                            Read=new RelayCommand(()=>
                            {
                                // Read passes only bms.SelectPack to ReadCurrentLimitParameters,
                                // whereas Write passes the whole BMS object.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var cmd=link.ReadCurrentLimitParameters(bms.SelectPack);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }, 1, 1, 230),
                        WithItemSource(new SystemConfig($"0x99_0809",GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
                        {
                            IsCheckBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                              // No CommunicationLink or ConfigManager is resolved here, because
                              // the frame comes from this class's own ControlCommand.
                              BMS bms=BootStrapper.Resolve<BMS>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        // The checkbox state is read from GlobalMaster by the same
                                        // "0x99_0809" key used to build this entry, at the moment
                                        // the task runs. True sends PowerTrunk_On and false sends
                                        // PowerTrunk_Off, both with bms.SelectPack. The item
                                        // source for this entry runs from 5 to 100 in steps of 1.
                                        var cmd = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue)?ControlCategory.PowerTrunk_On:ControlCategory.PowerTrunk_Off,bms.SelectPack);;
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            }),
                            CanRead=true,
                            Read=new RelayCommand(()=>
                            {
                                // Read sends no frame and does not pause polling. When connected,
                                // it only sets DefaultStatus to true on a background task.
                                BMS bms = BootStrapper.Resolve<BMS>();
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        DefaultStatus=true;
                                    });
                                }
                            })
                        }, 5, 1, 100)
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
                    Configs =
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
                        {
                            IsComboBox = true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                // The combo box's item source is set with start 75, step 1 and end
                                // 96. The chosen value reaches the device only through
                                // SetCapacityReleasePercentage on Write.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var cmd = link.SetCapacityReleasePercentage(bms);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }, 75, 1, 96)
                    }
                },
               new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox=true },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox=true },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox=true }
                    },
                    HasRead=true,
                    HasWrite=true,
                    Write=new RelayCommand(()=>
                    {
                        // Read and Write sit on the pack, not on its three configs. One Write
                        // click serves remaining, full and design capacity together through
                        // SetPACKCapacityInfo.
                        BMS bms=BootStrapper.Resolve<BMS>();
                        ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(()=>
                            {
                                if(!taskManager.StopPolling(true)) return;
                                var cmd = link.SetPACKCapacityInfo(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    Read=new RelayCommand(()=>
                    {
                        // As with the start-up current Read, only bms.SelectPack is passed, here
                        // to GetPACKCapacityInfo.
                        BMS bms=BootStrapper.Resolve<BMS>();
                        ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(()=>
                            {
                                if(!taskManager.StopPolling(true)) return;
                                var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                    Configs =
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
                        {
                            IsTextBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                // The range check runs on the UI thread before the connection
                                // test. An out-of-range value therefore stops here whether or not
                                // the device is connected.
                                BMS bms=BootStrapper.Resolve<BMS>();
                                // Values from 0 to 65534 pass. 65535 itself fails the strict
                                // less-than test even though the item source ends at 65535, and -1
                                // fails the lower bound. A rejected value produces no frame and no
                                // message.
                                if(bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue>=0)
                                {
                                    ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                    if (bms.IsConnect)
                                    {
                                        Task.Factory.StartNew(()=>
                                        {
                                            if(!taskManager.StopPolling(true)) return;
                                            var cmd = link.SetNumberOfCharges(bms);
                                            taskManager.Transfer_Enqueue(cmd);
                                            taskManager.ContinuePolling(true);
                                        });
                                    }
                                }
                            })
                        }, 0, 1, 65535)
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
                        {
                            // Both product-info entries set IsText and IsTextBox and offer Write
                            // only, each with its own independent command.
                            IsText=true,
                            IsTextBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        // The BMS and pack product-information writes are separate
                                        // frames, built by SetBMSProductInformation here and by
                                        // SetPACKProductInformation in the next entry.
                                        var cmd = link.SetBMSProductInformation(bms);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
                        {
                            IsText=true, IsTextBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                BMS bms=BootStrapper.Resolve<BMS>();
                                ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                                if (bms.IsConnect)
                                {
                                    Task.Factory.StartNew(()=>
                                    {
                                        if(!taskManager.StopPolling(true)) return;
                                        var cmd = link.SetPACKProductInformation(bms);
                                        taskManager.Transfer_Enqueue(cmd);
                                        taskManager.ContinuePolling(true);
                                    });
                                }
                            })
                        }
                    }
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_TemporarySetting"),
                    Configs =
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_SOC"), 0, BmsInstance){ IsTextBox=true },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_SOC"), 0, BmsInstance){ IsTextBox=true} ,
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CHG_Cut_Off_Voltage"), 0, BmsInstance){ IsTextBox=true} ,
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DSG_Cut_Off_Voltage"), 0, BmsInstance){ IsTextBox=true}
                    },
                    HasRead=true,
                    Read=new RelayCommand(()=>
                    {
                        // The cut-off values are requested with a frame built in this class, not
                        // by the link: command byte 0xf2 with an empty payload, addressed to
                        // bms.Adr.
                        BMS bms=BootStrapper.Resolve<BMS>();
                        ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(()=>
                            {
                                if(!taskManager.StopPolling(true)) return;
                                SendPack cmd = new SendPack();
                                byte _cmd = 0xf2;
                                byte[] command = GenCommand(new byte[0], bms.Adr, _cmd);
                                cmd.Command = command;
                                // The SendPack holds both the full frame in Command and the bare
                                // command byte in Cmd, and both are set before enqueueing.
                                cmd.Cmd = _cmd;
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    HasWrite=true,
                    Write=new RelayCommand(()=>
                    {
                        // Write reads the four cut-off entries of bms.SystemCfgs[8], the ninth
                        // pack built here, in config order. It sends them under command byte 0xf0.
                        BMS bms=BootStrapper.Resolve<BMS>();
                        ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(()=>
                            {
                                if(!taskManager.StopPolling(true)) return;
                                SendPack cmd = new SendPack();
                                byte _cmd = 0xf0;
                                // Bytes 0 and 1 take the CHG and DSG cut-off SOC, truncated by the
                                // int cast and then cut to a byte. That keeps only the low 8 bits
                                // in the default unchecked context, so 95 gives 0x5F and 300 gives
                                // 44. Bytes 2 to 5 hold the CHG and DSG cut-off voltages divided
                                // by 10 in integer arithmetic, high byte first, since division
                                // binds tighter than the shift. For example, 54009 gives 5400 =
                                // 0x1518, sent as 0x15 then 0x18.
                                byte[] payLoad = new byte[6] {
                                        (byte)(int)bms.SystemCfgs[8].Configs[0].SetValue,
                                        (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue,
                                        (byte)((int)bms.SystemCfgs[8].Configs[2].SetValue/10>>8),
                                        (byte)((int)bms.SystemCfgs[8].Configs[2].SetValue/10),
                                        (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue/10>>8),
                                        (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue/10),
                                    };
                                // GenCommand combines the six-byte payload with bms.Adr and the
                                // command byte into the frame that is queued.
                                byte[] command = GenCommand(payLoad, bms.Adr, _cmd);
                                cmd.Command = command;
                                cmd.Cmd = _cmd;
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                },
                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum"),
                    Configs =
                    {
                        new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SysConfig_RecordNum"), 0, BmsInstance)
                        {
                            // Read-only pack: the record count is requested but never written from
                            // this page.
                            IsTextBox=true,
                        }
                    },
                    HasRead=true,
                    Read=new RelayCommand(()=>
                    {
                        BMS bms=BootStrapper.Resolve<BMS>();
                        ConfigManager cm=BootStrapper.Resolve<ConfigManager>();

                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if(bms.IsConnect)
                        {
                             Task.Factory.StartNew(()=>
                        {
                            if(!taskManager.StopPolling(true)) return ;
                            SendPack cmd = new SendPack();
                            byte _cmd = 0xf3;
                            // Same frame shape as the cut-off read, an empty payload to bms.Adr,
                            // but with command byte 0xf3.
                            byte[] command = GenCommand(new byte[0], bms.Adr, _cmd);
                            cmd.Command = command;
                            cmd.Cmd = _cmd;
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                        }
                       
                    })
                }
            };
        }

        /// <summary>
        /// Sets an item source on an already built config and hands back the same instance, so the
        /// call can sit inline inside a collection initializer.
        /// </summary>
        private static SystemConfig WithItemSource(SystemConfig config, double start, double step, double end)
        {
            // The object initializer has already run when this is called, so the config's flags
            // and commands are set before SetItemSource receives the start, step and end values.
            config.SetItemSource(start, step, end);
            return config;
        }
    }
}
