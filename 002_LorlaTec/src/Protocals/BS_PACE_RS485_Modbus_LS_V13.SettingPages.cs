/*
 * Builds the settings pages this RS485 Modbus protocol offers for the BMS. Each SystemSettingPack
 * is a titled page of SystemConfig rows, and each row or page carries RelayCommands for calibrate,
 * reset, write or read. Every command takes the same path: when pressed it resolves the BMS,
 * ConfigManager, TaskManager and the CommunicationLink named by the selected protocol. Only if the
 * BMS is connected does it start a background task that stops polling, builds one SendPack,
 * enqueues it, waits through five TakeRunStatus steps and then resumes polling. Several commands
 * look up values in bms.SystemCfgs by position, so they depend on the order in which pages and
 * rows are added here.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Enums;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocals
{
    public partial class BS_PACE_RS485_Modbus_LS_V13 : RS485Protocal
    {
        /// <summary>
        /// Adds the pages in a fixed order, one at each position from 0 to 7: voltage calibration,
        /// current calibration, cell count, charge current limit, intermittent discharge, capacity,
        /// cycle count and product info. WithEthernetPages appends its pages after these. The
        /// commands look up SystemCfgs[1], [3] and [6] by index. Inserting, removing or moving a
        /// page shifts those indexes, and the commands would then read or zero a different row with
        /// no error.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // A new collection, with new commands and configs, is built on each call. Nothing is
            // shared between calls except the services the commands resolve when they run.
            ObservableCollection<SystemSettingPack> packs = new ObservableCollection<SystemSettingPack>();

            #region 系统设定-电压校准
            {
                // Each page is built with the protocol's BMSInstance. The commands do not capture
                // it; they resolve the BMS again from BootStrapper at the moment they run.
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                // The title string is fetched once while the page is built. A later change to the
                // resources shows only after the pages are built again.
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

                //单体基准电压校准
                SystemConfig cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BMSInstance);
                cfg.IsTextBox = true;
                cfg.CanCalibration = true;
                // The RelayCommand body does only the service lookups and the connect check on the
                // invoking thread. The slow part runs in a Task, so the five 600 ms waits do not
                // block the caller.
                cfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        // The services are resolved at press time, not when the page is built. The
                        // command therefore uses whichever BMS, task manager and link are current
                        // then, and the link is chosen by ConfigManager.SelectedProtocolName.
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        // When the BMS is not connected, the command returns without starting a
                        // task and gives no feedback.
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // Polling is paused before the frame is queued and resumed only at
                                // the end of the task. When StopPolling returns false, the task
                                // returns at once: no frame is built or queued, and
                                // ContinuePolling is not called.
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // The frame is built from the whole bms object rather than from
                                // cfg. Whatever the link reads from the model at this moment is
                                // what goes into the frame.
                                SendPack pack_final = link.CalibrationReferenceVoltage(bms);
                                // The frame goes into the task manager's queue, and this task does
                                // not wait on a reply itself. The five sleeps that follow provide
                                // that time while polling stays paused.
                                taskManager.Transfer_Enqueue(pack_final);

                                // The five 600 ms steps keep polling off for at least 3000 ms (5 ×
                                // 600). Each step zeroes the selected pack's counters again, so
                                // the pause does not build up into a timeout. Changing the count
                                // or the 600 changes how long the device has to answer before
                                // polling resumes.
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                // This call pairs with the StopPolling(true) at the start of the
                                // task. Polling restarts after the last wait, once the queued
                                // frame has had the full pause.
                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                // This row takes index 0 on page 0. Rows fill Configs in the order of their Add
                // calls.
                pack.Configs.Add(cfg);

                //总压基准校准
                SystemConfig cfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BMSInstance);
                cfg3.IsTextBox = true;
                cfg3.CanCalibration = true;
                cfg3.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // The same stop, enqueue, wait and resume sequence as the
                                // reference voltage row. Only the frame builder,
                                // CalibrationTotalVoltage, is different.
                                SendPack pack_final = link.CalibrationTotalVoltage(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                // The total voltage row takes index 1 on page 0, after the reference voltage row.
                pack.Configs.Add(cfg3);

                // The page is added only after both rows are in it. Voltage calibration therefore
                // sits at index 0 of the returned collection.
                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-电流校准
            {
                // This page ends up at index 1. The reset commands below reach its rows as
                // SystemCfgs[1].Configs[0] (charge current) and SystemCfgs[1].Configs[2]
                // (discharge current), with the zero drift row in between at index 1.
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

                //充放电电流校准
                SystemConfig cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BMSInstance);

                cfg1.CanCalibration = true;
                cfg1.IsTextBox = true;
                cfg1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // CalibrationChargingCurrent builds the frame from the bms object.
                                // The same builder is reused by the reset command below.
                                SendPack pack_final = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                // The charge current row also offers Reset. Reset sends the same calibration frame
                // after first zeroing the row's SetValue in the model.
                cfg1.CanReset = true;
                cfg1.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // Zeroing SetValue before building the frame means any value the
                                // link reads from this row is 0, so a reset is the calibration
                                // command sent with zero. The zero stays in the model after the
                                // task ends. Configs[0] is this row because cfg1 is the first row
                                // added to page 1.
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                SendPack pack_final = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                // cfg1 is added before cfg2 and cfg3, which gives it index 0. The reset above
                // depends on that index.
                pack.Configs.Add(cfg1);

                //电流零漂校准
                SystemConfig cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BMSInstance);
                cfg2.IsTextBox = true;
                cfg2.CanCalibration = true;
                cfg2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // Zero drift calibration has no reset command. It sends
                                // CurrentZeroCalibration through the same paused-polling sequence.
                                SendPack pack_final = link.CurrentZeroCalibration(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                // The zero drift row takes index 1. That keeps the discharge row at index 2, where
                // its reset looks for it.
                pack.Configs.Add(cfg2);

                //放电电流校准
                SystemConfig cfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BMSInstance);
                cfg3.CanCalibration = true;
                cfg3.IsTextBox = true;
                cfg3.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // The discharge side uses its own builder,
                                // CalibrationDisChargingCurrent, which the reset below reuses.
                                SendPack pack_final = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                cfg3.CanReset = true;
                cfg3.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // Configs[2] is this discharge row, the third one added to page 1.
                                // If cfg2 were added after cfg3, this reset would zero the zero
                                // drift row and then send the discharge calibration with the old
                                // discharge value.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack pack_final = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                // The discharge row is added last. Page 1 is added to the collection only after
                // all three rows are in place.
                pack.Configs.Add(cfg3);

                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-串数设定
            {
                // Page 2 has one write-only row and no read command. SetNumberOfBattery takes what
                // it needs from the bms object when the task runs.
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

                SystemConfig cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BMSInstance);
                cfg1.IsTextBox = true;
                cfg1.CanWrite = true;
                cfg1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // The count is sent with the same sequence: pause polling, queue
                                // one frame, five waits, resume.
                                SendPack pack_final = link.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                pack.Configs.Add(cfg1);

                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-充电电流限制
            {
               
                // Page 3 has two rows. Row 0 is the charge current limit value, with both write
                // and read. Row 1 is the limit gear switch, which the write command below reads as
                // SystemCfgs[3].Configs[1].
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

                // 充电限流值设置
                SystemConfig cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BMSInstance);

                // SetItemSource is given (1, 1, 350) for this row. The write command does not
                // check the value against these numbers itself.
                cfg.SetItemSource(1, 1, 350);

                cfg.CanWrite = true;
                cfg.IsTextBox = true;
                cfg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // SetCurrentLimitParameters builds the write frame from the bms
                                // object, not from cfg.
                                SendPack pack_final = link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                // Read sends a request addressed only by bms.Adr. No value from the row goes into
                // that frame, and this command does not copy any reply into the row itself.
                cfg.CanRead = true;
                cfg.Read = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // Only the address is passed. The same pause and wait then give
                                // the reply time to arrive before polling resumes.
                                SendPack pack_final = link.ReadCurrentLimitParameters(bms.Adr);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });

                // The limit value row takes index 0 on page 3.
                pack.Configs.Add(cfg);

                // 电流限流档位
                SystemConfig cfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0, this.BMSInstance);

                // SetItemSource is given (5, 1, 100). The write below sends only an on or off
                // command taken from BValue, not a value from this range.
                cfg3.SetItemSource(5, 1, 100);

                cfg3.IsCheckBox = true;
                cfg3.CanWrite = true;
                cfg3.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // BValue is read inside the task, after polling has stopped, so
                                // the command uses the checkbox state at that moment.
                                // SystemCfgs[3] is this page and Configs[1] is cfg3, the second
                                // row added. For example, when the box is checked the command
                                // sends ControlCommand(充电限流档位使能, bms.Adr); when it is unchecked it
                                // sends 充电限流档位关闭.
                                SendPack pack_final = link.ControlCommand(bms.SystemCfgs[3].Configs[1].BValue ? ControlCategory.充电限流档位使能 : ControlCategory.充电限流档位关闭, bms.Adr);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                // The limit gear row takes index 1. That index is the one the write command above
                // reads.
                pack.Configs.Add(cfg3);

                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-间歇放电
            {
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

                SystemConfig cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BMSInstance);
                // This row gets SetItemSource(75, 1, 96) and, unlike most rows here, no IsTextBox
                // flag.
                cfg.SetItemSource(75, 1, 96);
                cfg.CanWrite = true;
                cfg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // SetCapacityReleasePercentage builds the frame from the bms
                                // object at send time.
                                SendPack pack_final = link.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                pack.Configs.Add(cfg);

                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-设置电量
            {
                // Page 5 works differently from the others. Its three rows have no commands of
                // their own. Read and write are attached to the page and cover all three values
                // with one frame each.
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);

                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

                SystemConfig cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BMSInstance);
                cfg1.IsTextBox = true;
                pack.Configs.Add(cfg1);

                SystemConfig cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BMSInstance);
                cfg2.IsTextBox = true;
                pack.Configs.Add(cfg2);

                SystemConfig cfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BMSInstance);
                cfg3.IsTextBox = true;
                pack.Configs.Add(cfg3);

                // HasRead and HasWrite switch on the page-level Read and Write commands assigned
                // below. The row-level Can flags stay unset.
                pack.HasRead = true;
                pack.HasWrite = true;

                pack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // One SetPACKCapacityInfo frame is built for the whole page, not
                                // one frame per row.
                                SendPack pack_final = link.SetPACKCapacityInfo(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                pack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // GetPACKCapacityInfo needs only the BMS address, just like the
                                // row-level reads on page 3.
                                SendPack pack_final = link.GetPACKCapacityInfo(bms.Adr);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                // The capacity page sits at index 5, between the intermittent discharge page and
                // the cycle page.
                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-循环次数清除设置
            {
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

                SystemConfig cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BMSInstance);
                // SetItemSource is given (0, 1, 65535) for the cycle count row.
                cfg.SetItemSource(0, 1, 65535);
                cfg.IsTextBox = true;
                cfg.CanWrite = true;
                cfg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();

                        // This range check runs on the invoking thread, before any service is
                        // resolved and before the connect check. It reads SetValue from
                        // SystemCfgs[6].Configs[0], which is this page's only row. It accepts 0
                        // through 65534; for example, a value of 65535 or -1 returns without
                        // sending anything.
                        if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                        {
                            ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                            if (bms.IsConnect)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling(true))
                                    {
                                        return;
                                    }

                                    // SetNumberOfCharges is built only after the range check above
                                    // has passed and polling has stopped.
                                    SendPack pack_final = link.SetNumberOfCharges(bms);
                                    taskManager.Transfer_Enqueue(pack_final);

                                    TakeRunStatus(600);
                                    TakeRunStatus(600);
                                    TakeRunStatus(600);
                                    TakeRunStatus(600);
                                    TakeRunStatus(600);

                                    taskManager.ContinuePolling(true);
                                });
                            }
                        }
                    });
                // This row takes index 0 on page 6, the position the range check reads.
                pack.Configs.Add(cfg);

                packs.Add(pack);
            }
            #endregion =====================================================================

            #region 系统设定-产品信息
            {
                // Page 7 has two text rows, one for BMS product info and one for PACK product
                // info. Each row has its own write command and neither has a read.
                SystemSettingPack pack = new SystemSettingPack(this.BMSInstance);
                pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

                SystemConfig cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BMSInstance);
                cfg1.IsText = true;
                cfg1.IsTextBox = true;
                cfg1.CanWrite = true;
                cfg1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // SetBMSProductInformation builds its frame from the bms object,
                                // independently of the PACK row below.
                                SendPack pack_final = link.SetBMSProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                pack.Configs.Add(cfg1);

                SystemConfig cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BMSInstance);
                cfg2.IsText = true;
                cfg2.IsTextBox = true;
                cfg2.CanWrite = true;
                cfg2.CanWrite = true;
                cfg2.Write = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }

                                // SetPACKProductInformation follows the same sequence as the BMS
                                // row. Only the frame builder differs.
                                SendPack pack_final = link.SetPACKProductInformation(bms);
                                taskManager.Transfer_Enqueue(pack_final);

                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);
                                TakeRunStatus(600);

                                taskManager.ContinuePolling(true);
                            });
                        }
                    });
                pack.Configs.Add(cfg2);
                // Product info is the last page built here, at index 7. WithEthernetPages adds its
                // pages after it.
                packs.Add(pack);
            }
            #endregion =====================================================================


            // The returned collection is new on every call, so each call builds fresh commands and
            // configs. The Ethernet pages follow, as the 0xF3 reply fills SystemCfgs[8] and [9].
            return WithEthernetPages(packs);
        }

        /// <summary>
        /// Waits sleepTime ms after a command, then marks the selected pack as answering (its communication
        /// and timeout counters zeroed, the BMS running, the send time now), so the wait does not count as
        /// a lost link; as MainViewModel does between its commands.
        /// </summary>
        private void TakeRunStatus(int sleepTime = 0)
        {
            // The sleep comes before the reset, so each call ends with fresh counters. Across the
            // five calls in a command, the last reset comes about 3000 ms after the frame was
            // queued.
            Thread.Sleep(sleepTime);
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The selected pack is looked up again on every call. If the selection in
            // SerialConnectViewModel changes during the wait, the later steps reset the newly
            // selected pack instead.
            var selectPack = BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
            // Only the selected pack's entries are zeroed. Counters kept for other packs are left
            // as they are.
            taskManager.communication[selectPack] = 0;
            taskManager.TimeOutTimes[selectPack] = 0;
            // Analysed is set to true and the BMS is marked RUNNING on every step. During the
            // pause the model therefore reports a running, analysed state even though no polling
            // reply has arrived.
            taskManager.Analysed = true;
            BmsInstance.IsRun = RunStatusEnum.RUNNING;
            // lastSendTime is set after the sleep, so the task manager sees each wait end as a
            // fresh send time.
            taskManager.lastSendTime = DateTime.Now;
        }
    }
}
