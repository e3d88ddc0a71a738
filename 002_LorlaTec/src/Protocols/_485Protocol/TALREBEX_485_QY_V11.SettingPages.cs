/*
 * Builds the settings pages shown for this RS-485 protocol: voltage and current calibration,
 * battery count, start-up current, intermittent charge, capacity, cycle count and product
 * information. Each page is a SystemSettingPack holding SystemConfig entries, and each calibrate,
 * reset, read or write button is a RelayCommand that, in most cases, resolves the shared BMS
 * model, the TaskManager and the CommunicationLink registered under ConfigManager's selected
 * protocol name when it is clicked. Every command that sends a frame follows the same order:
 * return if the BMS is not connected, then on a pool task stop polling, build the frame, enqueue
 * it and resume polling. Calibration and most write frames are built from the whole BMS model,
 * while the two reads and the limit-gear write target its selected pack. The reset and cycle-count
 * commands reach back into the model by fixed page and entry indexes, so the order of pages and
 * entries in this list matters.
 */
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V11 : RS485Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, so every page, entry and command object is new
        /// each time. The entries are bound to BmsInstance through their constructors, but the
        /// commands resolve their own BMS from BootStrapper when they run.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        { return new ObservableCollection<SystemSettingPack>
            {
                new SystemSettingPack(BmsInstance)
                {
                    // Titles and labels are looked up by key once, while this method runs, and
                    // stored as plain strings on the page and entry objects.
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0,BmsInstance){IsTextBox =true,CanCalibration=true,
                                Calibration = new RelayCommand(()=>
                                {
                                    // Services are resolved when the command executes, not when
                                    // the page is built, so the link always follows whatever
                                    // protocol name ConfigManager holds at the moment of the
                                    // click.
                                    var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    // A disconnected BMS ends the command before any task starts,
                                    // so polling is never paused and nothing is queued.
                                    if (!bms.IsConnect) return;
                                    // The send runs on a thread-pool task and nothing waits for
                                    // it, so the command returns to its caller at once.
                                    Task.Factory.StartNew(() =>
                                    {
                                        //停止线程
                                        if (!tm.StopPolling(true))
                                            return;
                                        // The frame is built only after StopPolling succeeds. A
                                        // false result skips both the enqueue and ContinuePolling,
                                        // so polling is never resumed for a stop that did not
                                        // happen.
                                        var pack = comm.CalibrationReferenceVoltage(bms);
                                        // ContinuePolling follows the enqueue directly in the same
                                        // task; this code does not wait for the device's reply in
                                        // between.
                                        tm.Transfer_Enqueue(pack);
                                        //开开启线程
                                        tm.ContinuePolling(true);
                                    });
                                })},
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0,BmsInstance){IsTextBox =true,CanCalibration=true,
                                Calibration = new RelayCommand(()=>
                                {
                                    // Same sequence as the base-voltage entry; only the frame
                                    // builder called inside the task differs.
                                    var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    if (!bms.IsConnect) return;
                                    Task.Factory.StartNew(() =>
                                    {
                                        //停止线程
                                        if (!tm.StopPolling(true))
                                            return;
                                        // The frame is built inside the task after polling stops,
                                        // so it reflects the BMS model at that point rather than
                                        // at the moment the button was pressed.
                                        var pack = comm.CalibrationTotalVoltage(bms);                                       
                                        tm.Transfer_Enqueue(pack);
                                        //开开启线程
                                        tm.ContinuePolling(true);
                                    });
                                })}
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0,BmsInstance){CanCalibration=true,IsTextBox =true,
                                Calibration = new RelayCommand(()=>
                                {
                                    // Charge-current calibration uses the same stop, send and
                                    // resume sequence; this entry also has a reset command below.
                                    var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    if (!bms.IsConnect) return;
                                    Task.Factory.StartNew(() =>
                                    {
                                        //停止线程
                                        if (!tm.StopPolling(true))
                                            return;
                                        // The whole model is passed in; the frame builder picks
                                        // the values it needs from it.
                                        var pack = comm.CalibrationChargingCurrent(bms);
                                        tm.Transfer_Enqueue(pack);
                                        //开开启线程
                                        tm.ContinuePolling(true);
                                    });
                                }),CanReset=true,
                            Reset =new RelayCommand(()=>
                            { var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            // Reset resolves the same services as calibration. The BMS instance
                            // resolved here is the one the zeroing step below writes into.
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    // The value is zeroed only after polling has stopped, so a
                                    // failed stop leaves the model unchanged.
                                    if (!tm.StopPolling(true))
                                        return;
                                    // Index 1 and entry 0 line up with this method's order: the
                                    // second page is the current page, and its first entry is
                                    // charge current. Zeroing it and then sending the ordinary
                                    // calibration frame is the only difference between reset and
                                    // calibrate, so reordering pages or entries above would make
                                    // this line zero a different value.
                                    bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                    // This is the same builder the calibrate button calls; the
                                    // value it finds in the model is the only thing that differs
                                    // between the two commands.
                                    var pack = comm.CalibrationChargingCurrent(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                        })
                    },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0,BmsInstance){IsTextBox =true,CanCalibration=true,
                                Calibration = new RelayCommand(()=>
                                {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                    // The zero-current entry has calibration only, unlike the
                                    // charge and discharge entries on either side of it, which
                                    // also offer a reset.
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    if (!bms.IsConnect) return;
                                    Task.Factory.StartNew(() =>
                                    {
                                        //停止线程
                                        if (!tm.StopPolling(true))
                                            return;
                                        // Uses a zero-point builder of its own rather than the
                                        // charge or discharge calibration builder.
                                        var pack = comm.CurrentZeroCalibration(bms);
                                        tm.Transfer_Enqueue(pack);
                                        //开开启线程
                                        tm.ContinuePolling(true);
                                    });
                                })},
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0,BmsInstance){CanCalibration=true,IsTextBox =true,
                                Calibration = new RelayCommand(()=>
                                {
                                    // Discharge-current calibration mirrors the charge entry,
                                    // calling the discharge builder instead.
                                    var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    if (!bms.IsConnect) return;
                                    Task.Factory.StartNew(() =>
                                    {
                                        //停止线程
                                        if (!tm.StopPolling(true))
                                            return;
                                        var pack = comm.CalibrationDisChargingCurrent(bms);
                                        tm.Transfer_Enqueue(pack);
                                        //开开启线程
                                        tm.ContinuePolling(true);
                                    });
                                }),CanReset=true,
                            Reset =new RelayCommand(()=>
                            { var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            // Reset for discharge current follows the same pattern as the charge
                            // reset above.
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // Entry 2 is the third item on the current page, discharge
                                    // current. Zero current at entry 1 sits between the two and is
                                    // not touched by either reset.
                                    bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                    // The builder runs after the zeroing, within the same task, so
                                    // the order of these two lines must be kept.
                                    var pack = comm.CalibrationDisChargingCurrent(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                        })}
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0,BmsInstance)
                        {
                            // Battery count has a write command only. No read command is attached
                            // to this entry.
                            IsTextBox=true,
                            CanWrite=true,
                            Write = new RelayCommand(()=>
                            {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // The frame is built from the whole model, like the
                                    // calibration frames.
                                    var pack = comm.SetNumberOfBattery(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            })
                        }
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title =ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0,BmsInstance)
                        {
                            CanWrite=true,
                            IsTextBox=true,
                            Write =new RelayCommand(()=>
                            {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            // The start-up current entry is wrapped by WithItemSource with start
                            // 1, step 1 and end 230. It offers both write and read, each on its
                            // own task.
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // Write builds its frame from the whole model; the read on the
                                    // same entry passes only the selected pack.
                                    var pack = comm.SetCurrentLimitParameters(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            }),CanRead=true,
                            Read=new RelayCommand(()=>
                            {
                                // Read performs the same connection check and the same polling
                                // pause as write before its request is queued.
                                var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // The request targets bms.SelectPack as it stands when the
                                    // task runs, so changing the selected pack between the click
                                    // and the task changes which pack is asked.
                                    var pack = comm.ReadCurrentLimitParameters(bms.SelectPack);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            })
                        }, 1, 1, 230),
                        WithItemSource(new SystemConfig("0x99_0809", Common.GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
                        {
                            IsCheckBox = true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                // Limit gear resolves no ConfigManager or CommunicationLink. Its
                                // frame comes from this protocol's own ControlCommand, so it does
                                // not follow the selected protocol name.
                                var tm = BootStrapper.Resolve<TaskManager>();
                                if (!bms.IsConnect) return;

                                // This entry is also passed through WithItemSource, with start 5,
                                // step 1 and end 100, even though it is a checkbox.
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // The checkbox state is read from the global config under the
                                    // key "0x99_0809", the same key given to this entry's
                                    // constructor. True sends OpenReleaseControl and false sends
                                    // CloseReleaseControl, both for the selected pack; the two
                                    // strings must stay equal for the read to find this entry's
                                    // value.
                                    var pack = ControlCommand(Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue ?
                                        ControlCategory.OpenReleaseControl : ControlCategory.CloseReleaseControl,
                                        bms.SelectPack);
                                    // The control frame is queued the same way as the
                                    // CommunicationLink frames, between the stop and the resume of
                                    // polling.
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });

                            }),CanRead=true,
                            Read=new RelayCommand(()=>
                            {
                                // This read sends no frame and does not pause polling. After the
                                // connection check, its only effect is setting DefaultStatus to
                                // true on a pool task.
                                var bms = BootStrapper. Resolve<global::LorlaTec.Model.BMS>();
                                if (!bms.IsConnect) return;
                                
                                Task.Factory.StartNew(() =>
                                {
                                   // The flag is assigned from a thread-pool thread, not from the
                                   // thread that ran the command.
                                   DefaultStatus =true;
                                   
                                });
                            })
                        }, 5, 1, 100)
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title =ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0,BmsInstance)
                        {IsComboBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            // The combo-box choices come from WithItemSource with 75, 1 and 96;
                            // the write sends the chosen value through the capacity-release
                            // builder.
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // The frame is built from the whole model, so the selection
                                    // must already be stored there when the task runs.
                                    var pack = comm.SetCapacityReleasePercentage(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            })
                        }, 75, 1, 96)
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),HasRead=true,HasWrite=true,
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0,BmsInstance)
                        {
                            // The three capacity entries carry no commands of their own. The
                            // page-level Read and Write below, enabled by HasRead and HasWrite,
                            // act for the whole page.
                            IsTextBox=true
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0,BmsInstance)
                        {
                            IsTextBox=true
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0,BmsInstance)
                        {
                            IsTextBox=true
                        }
                    },
                    Write=new RelayCommand(()=>
                    {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                        // Page-level write: one command covers all three capacity entries.
                        var cmgr = BootStrapper.Resolve<ConfigManager>();
                        var tm = BootStrapper.Resolve<TaskManager>();
                        var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                        if (!bms.IsConnect) return;
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // A single frame, built from the whole model, is queued for the page.
                            var pack = comm.SetPACKCapacityInfo(bms);
                            tm.Transfer_Enqueue(pack);
                            tm.ContinuePolling(true);
                        });
                    }),
                    Read=new RelayCommand(()=>
                    {var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                            // Page-level read, following the same stop, send and resume order as
                            // the write.
                            var cmgr = BootStrapper.Resolve<ConfigManager>();
                            var tm = BootStrapper.Resolve<TaskManager>();
                            var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                        if (!bms.IsConnect) return;
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;
                            // Like the start-up current read, this request passes only the
                            // selected pack, not the whole model.
                            var pack = comm.GetPACKCapacityInfo(bms.SelectPack);
                            tm.Transfer_Enqueue(pack);
                            tm.ContinuePolling(true);
                        });
                        })
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title=ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        WithItemSource(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0,BmsInstance)
                        {
                            IsTextBox=true,CanWrite=true,
                            Write=new RelayCommand(()=>{
                                // The BMS is resolved before the range check because the check
                                // reads the model; the other services are resolved only when the
                                // value passes.
                                var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                // Index 6 is this method's seventh page (cycle count) and entry 0
                                // is its only entry. Values from 0 to 65534 pass: 100 is sent,
                                // while 65535 or -1 make the command return silently, with no
                                // message and polling untouched.
                                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                                {
                                    var cmgr = BootStrapper.Resolve<ConfigManager>();
                                    var tm = BootStrapper.Resolve<TaskManager>();
                                    var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                    // The connection is tested only after the range check, so a
                                    // disconnected BMS is reached only for values that passed it.
                                    if (!bms.IsConnect) return;
                                    Task.Factory.StartNew(() =>
                                    {
                                        if (!tm.StopPolling(true))
                                            return;
                                        // The count is taken from the model inside the task, after
                                        // polling stops, not from the value that was checked on
                                        // the caller's thread.
                                        var pack = comm.SetNumberOfCharges(bms);
                                        tm.Transfer_Enqueue(pack);
                                        tm.ContinuePolling(true);
                                    });
                                }
                            })
                        }, 0, 1, 65535)
                    }
                },

                new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                    Configs=new System.Collections.ObjectModel.ObservableCollection<SystemConfig>
                    {
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0,BmsInstance)
                        {
                            // Both product-information entries set IsText as well as IsTextBox; no
                            // other entry in this list sets IsText.
                            IsText=true,
                            IsTextBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                // Same resolve-and-check sequence as the numeric writes; the frame
                                // is built from the model inside the task.
                                var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // The BMS product information is sent through its own builder,
                                    // separate from the PACK information entry below.
                                    var pack = comm.SetBMSProductInformation(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            })
                        },
                        new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0,BmsInstance)
                        {
                            IsText=true,
                            IsTextBox=true,
                            CanWrite=true,
                            Write=new RelayCommand(()=>
                            {
                                // Mirrors the BMS product entry above; only the frame builder
                                // called in the task differs.
                                var bms = BootStrapper.Resolve<global::LorlaTec.Model.BMS>();
                                var cmgr = BootStrapper.Resolve<ConfigManager>();
                                var tm = BootStrapper.Resolve<TaskManager>();
                                var comm = BootStrapper.Resolve<CommunicationLink>(cmgr.SelectedProtocolName);
                                if (!bms.IsConnect) return;
                                Task.Factory.StartNew(() =>
                                {
                                    if (!tm.StopPolling(true))
                                        return;
                                    // This is the only line that differs from the BMS product
                                    // write.
                                    var pack = comm.SetPACKProductInformation(bms);
                                    tm.Transfer_Enqueue(pack);
                                    tm.ContinuePolling(true);
                                });
                            })
                        },
                    }
                }
            };
        }

        /// <summary>
        /// Calls SetItemSource on the entry and returns that same instance, so it can sit inline in
        /// a collection initializer after the object initializer has set its commands. For example,
        /// the cycle-count entry arrives here with start 0, step 1 and end 65535.
        /// </summary>
        private static SystemConfig WithItemSource(SystemConfig config, double start, double step, double end)
        {
            // Arguments go to SetItemSource in start, step, end order. The intermittent-charge
            // entry, for instance, passes 75, 1 and 96 in that order.
            config.SetItemSource(start, step, end);
            // The entry is returned unchanged apart from its item source, so the initializer's
            // flags and commands are kept.
            return config;
        }
    }
}
