/*
 * Builds the system-settings screen for this RS485 battery-management protocol as an ordered list
 * of titled setting packs, each holding one or more SystemConfig entries that are flagged as text
 * boxes, check boxes or text, and that may carry Read, Write, Calibration or Reset commands. Every
 * command resolves the BMS, ConfigManager, TaskManager and a CommunicationLink at the moment it
 * runs, then does nothing unless the BMS reports a connection. When connected, it moves to a
 * background task, pauses polling, asks the link to build a SendPack, queues it for transfer and
 * resumes polling. Some handlers read entries back through fixed indexes into bms.SystemCfgs, and
 * those indexes match the order in which packs and entries are added here.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Exting;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.BMSHardware;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocals
{
    public partial class DM_PACE_RS485_V15 : RS485Protocal
    {
        /// <summary>
        /// Creates a fresh collection on every call, so each caller gets new packs and new command
        /// objects. Packs are appended in a fixed order: voltage, current, battery count, start-up
        /// current, intermittent charge, capacity, cycle count, product info, IP, board send
        /// interval, satellite count, mileage, cloud key, then small-current calibration. Only the
        /// command bodies talk to the device; building the list sends nothing.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Insertion order here is the index order that later handlers rely on. For example,
            // SystemCfgs[6] lines up with the cycle-count pack, which is the seventh one added.
            ObservableCollection<SystemSettingPack> config_packs = new ObservableCollection<SystemSettingPack>();
            {
                // Voltage pack, added at index 0, with two entries that can each be calibrated but
                // have no read or write command.
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
                // The label comes from the resource manager by key, so the displayed text follows
                // the active language.
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BMSInstance);
                x.IsTextBox = true;
                x.CanCalibration = true;
                // Calibration handler pattern repeated throughout this method: resolve the
                // services, check the connection, then run the stop, send and resume sequence on a
                // background task. The UI call returns without waiting for the device exchange.
                x.Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the list is
                    // built, so a protocol change in ConfigManager after building is picked up by
                    // later clicks.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    // The link is looked up by the currently selected protocol name, not taken
                    // from this instance. The SendPack builder therefore comes from whichever
                    // protocol registration matches that name.
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    // When the BMS is not connected, the click is silently ignored and nothing is
                    // queued.
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is paused so the calibration frame is not interleaved with
                            // routine poll traffic. If StopPolling returns false, no frame is
                            // queued and ContinuePolling is not called from here.
                            if (task.StopPolling())
                            {
                                // The whole BMS object is passed so the link can take the value to
                                // calibrate from the model rather than from this closure.
                                SendPack series = link.CalibrationReferenceVoltage(bms);
                                task.Transfer_Enqueue(series);
                                // Resumes polling right after queueing; the frame is only
                                // enqueued, and this line does not wait for it to be transmitted
                                // or answered.
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x);

                // Second voltage entry, for total voltage, using the same calibration pattern with
                // a different link builder.
                SystemConfig y = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BMSInstance);
                y.IsTextBox = true;
                y.CanCalibration = true;
                y.Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Builds the total-voltage calibration frame from the BMS model.
                                SendPack series = link.CalibrationTotalVoltage(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(y);

                // Voltage pack is appended first, so it sits at index 0 of the returned
                // collection.
                config_packs.Add(config);
            }
            {
                // Current pack, at index 1. Its entries end up ordered charge current (0), zero
                // current (1), discharge current (2), which the reset handlers below depend on.
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BMSInstance);
                x.CanCalibration = true;
                x.IsTextBox = true;
                // Charge-current calibration, sent through the link's charging-current builder.
                x.Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                SendPack series = link.CalibrationChargingCurrent(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                // Reset is offered only on the charge and discharge current entries, not on zero
                // current.
                x.CanReset = true;
                x.Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {

                                // Index 1 is the current pack and entry 0 is charge current in the
                                // list built here. Writing 0 before building means the same
                                // calibration frame goes out carrying zero, so reset reuses the
                                // calibrate path instead of a separate command. Reordering packs
                                // or entries above would redirect this write.
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                // Same builder as the Calibration command; the only difference is
                                // the zeroed SetValue set just before it.
                                SendPack series = link.CalibrationChargingCurrent(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x);

                // Zero-current entry, added to the pack after the discharge entry is built but
                // before it in the list. That is what puts it at position 1.
                SystemConfig y = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BMSInstance);
                y.IsTextBox = true;
                y.CanCalibration = true;
                y.Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Uses the link's zero-calibration builder, passing the BMS so it
                                // can read what it needs from the model.
                                SendPack series = link.CurrentZeroCalibration(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                // Discharge-current entry, which ends up at position 2 of the current pack because
                // it is added after the zero-current entry.
                SystemConfig z = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BMSInstance);
                z.CanCalibration = true;
                z.IsTextBox = true;
                z.Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                SendPack series = link.CalibrationDisChargingCurrent(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                z.CanReset = true;
                z.Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // SystemCfgs[1].Configs[2] is the discharge-current entry, given
                                // the add order of y then z below. The value is zeroed and then
                                // sent through the normal discharge calibration builder.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack series = link.CalibrationDisChargingCurrent(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                // This add order fixes the indexes: y at 1 and z at 2. Swapping these two lines
                // would make the discharge reset zero the zero-current entry instead.
                config.Configs.Add(y);
                config.Configs.Add(z);

                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
                // Battery-count entry, at pack index 2. It is write-only, and the link reads the
                // count from the BMS model when building the frame.
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BMSInstance);
                x.IsTextBox = true;
                x.CanWrite = true;
                x.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Builds the battery-number frame from the model's current values.
                                SendPack series = link.SetNumberOfBattery(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x);

                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
                // Start-up current pack, at index 3, with a value entry at position 0 and a
                // check-box entry at position 1.
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BMSInstance);
                // Sets the item source on this entry with the arguments 1, 1 and 350; the other
                // ranged entries below use the same call with their own numbers.
                x.SetItemSource(1, 1, 350);
                x.CanWrite = true;
                x.IsTextBox = true;
                x.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Write and Read on this entry use different builders. The write
                                // passes the whole BMS, while the read below passes only bms.Adr,
                                // since a read request needs the address and not the values.
                                SendPack series = link.SetCurrentLimitParameters(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                x.CanRead = true;
                x.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // The read request carries only the BMS address. Any reply is
                                // handled outside this method, after the frame is dequeued and
                                // sent.
                                SendPack series = link.ReadCurrentLimitParameters(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x);

                // Check-box entry at SystemCfgs[3].Configs[1]. Its Write sends a control command
                // instead of a parameter write.
                SystemConfig y = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LimitGear"), 0, this.BMSInstance);
                y.SetItemSource(5, 1, 100);
                y.IsCheckBox = true;
                y.CanWrite = true;
                y.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Picks the control category from the check box's boolean value:
                                // checked sends RTE, unchecked sends NohRTE. The lookup goes by
                                // index 3 and entry 1, which is this y entry in the order built
                                // here.
                                ControlCategory ca = bms.SystemCfgs[3].Configs[1].BValue ? ControlCategory.RTE : ControlCategory.NohRTE;
                                // ControlCommand takes the chosen category and the address only,
                                // so no other setting value is carried.
                                SendPack series = link.ControlCommand(ca, bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                config.Configs.Add(y);

                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
                // Intermittent-charge pack, at index 4. This entry sets an item source of 75, 1,
                // 96 and, unlike most entries, is not marked IsTextBox.
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BMSInstance);
                x.SetItemSource(75, 1, 96);
                x.CanWrite = true;
                x.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Builds the capacity-release percentage frame from the BMS model.
                                SendPack series = link.SetCapacityReleasePercentage(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                config.Configs.Add(x);

                config_packs.Add(config);
            }
            {
                // Capacity pack, at index 5, whose three entries carry no commands of their own.
                // Reading and writing happen at pack level through HasRead and HasWrite, so all
                // three values travel in one request.
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BMSInstance);
                x.IsTextBox = true;
                config.Configs.Add(x);

                SystemConfig y = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BMSInstance);
                y.IsTextBox = true;
                config.Configs.Add(y);

                SystemConfig z = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BMSInstance);
                z.IsTextBox = true;
                config.Configs.Add(z);


                // Pack-level flags and commands replace per-entry ones. The same pattern is used
                // by the IP, board-interval and cloud-key packs.
                config.HasRead = true;
                config.HasWrite = true;
                config.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // A single write frame sets the pack's capacity information from
                                // the model, covering remaining, full and design capacity
                                // together.
                                SendPack series = link.SetPACKCapacityInfo(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // The pack-level read queues one request, keyed by the BMS
                                // address, for all capacity values.
                                SendPack series = link.GetPACKCapacityInfo(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                config_packs.Add(config);

            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                // Cycle-count pack, at index 6, with its value at Configs[0].
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BMSInstance);
                x.SetItemSource(0, 1, 65535);
                x.IsTextBox = true;
                x.CanWrite = true;
                x.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // The write goes ahead only for values from 0 up to 65534. For example, 65535
                    // fails the strict less-than test and the click does nothing, even though
                    // 65535 was passed to SetItemSource. The check runs before the connection
                    // test, so an out-of-range value is dropped without resolving the other
                    // services.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var config_manager = BootStrapper.Resolve<ConfigManager>();
                        var task = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (task.StopPolling())
                                {
                                    // Builds the number-of-charges frame from the model value
                                    // checked above.
                                    SendPack series = link.SetNumberOfCharges(bms);
                                    task.Transfer_Enqueue(series);
                                    task.ContinuePolling();
                                }
                            });
                        }

                    }
                });
                config.Configs.Add(x);
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
                // Product-info pack, at index 7. IsText marks the entry as holding text rather
                // than a number, and it is write-only here.
                SystemConfig x = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BMSInstance);
                x.IsText = true;
                x.IsTextBox = true;
                x.CanWrite = true;
                x.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Builds the product-information write frame from the text held in
                                // the BMS model.
                                SendPack series = link.SetPACKProductInformation(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x);
                config_packs.Add(config);
            }
            {
                // IP pack, at index 8, holding a check box and two text entries (address and port)
                // that are read and written together at pack level.
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("IPPara");
                SystemConfig iptype = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0, this.BMSInstance);
                // Same item-source arguments as the limit-gear check box, 5, 1 and 100.
                iptype.SetItemSource(5, 1, 100);
                iptype.IsCheckBox = true;
                SystemConfig ip = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, this.BMSInstance);
                ip.IsTextBox = true;
                ip.IsText = true;
                SystemConfig port = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, this.BMSInstance);
                port.IsTextBox = true;
                port.IsText = true;
                config.Configs.Add(iptype);
                config.Configs.Add(ip);
                config.Configs.Add(port);
                config.HasRead = true;
                config.HasWrite = true;
                config.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // One write frame carries the check-box state, IP address and port
                                // from the model.
                                SendPack series = link.SetIPParameter(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Read request for the IP parameters, keyed by address only.
                                SendPack series = link.GetIPParameter(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard");
                // These three entry labels are literal strings, not resource keys, so they are not
                // looked up through the resource manager.
                SystemConfig x1 = new SystemConfig("Sport_HZ", 0, this.BMSInstance);
                x1.IsTextBox = true;
                SystemConfig x2 = new SystemConfig("Static_HZ", 0, this.BMSInstance);
                x2.IsTextBox = true;
                SystemConfig x3 = new SystemConfig("Idle_HZ", 0, this.BMSInstance);
                x3.IsTextBox = true;
                config.Configs.Add(x1);
                config.Configs.Add(x2);
                config.Configs.Add(x3);
                config.HasRead = true;
                config.HasWrite = true;
                // Pack-level write that sends all three interval values in one frame.
                config.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Builds the board send-interval frame from the model.
                                SendPack series = link.SetSendIntervalOfBoard(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Reads all three interval values with one request keyed by the
                                // address.
                                SendPack series = link.GetSendIntervalOfBoard(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard");
                // Satellite-count pack, read-only. The same resource key is used for both the pack
                // title and the entry label.
                SystemConfig x1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, this.BMSInstance);
                x1.IsTextBox = true;
                x1.CanRead = true;
                x1.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Requests the satellite count for this BMS address.
                                SendPack series = link.GetSatelliteNumOfBoard(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Configs.Add(x1);
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("Mileage");
                // Mileage entry with its own Read and Write commands; no pack-level command is
                // set.
                SystemConfig x1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, this.BMSInstance);
                x1.IsTextBox = true;
                x1.CanRead = true;
                x1.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Read request for mileage, keyed by address.
                                SendPack series = link.GetMileage(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                x1.CanWrite = true;
                x1.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // Write frame for mileage, taking the value from the BMS model.
                                SendPack series = link.SetMileage(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });

                config.Configs.Add(x1);
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                // Cloud key and password are two text entries handled together by pack-level read
                // and write commands.
                config.Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword");
                SystemConfig x1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0, this.BMSInstance);
                x1.IsTextBox = true;
                x1.IsText = true;
                SystemConfig x2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0, this.BMSInstance);
                x2.IsTextBox = true;
                x2.IsText = true;
                config.Configs.Add(x1);
                config.Configs.Add(x2);
                config.HasRead = true;
                config.HasWrite = true;
                config.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // One write frame carries both the key and the password from the
                                // model.
                                SendPack series = link.SetCloudKey(bms);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // The same request object is queued twice, 1500 ms apart. Polling
                                // stays paused for the whole wait, because ContinuePolling is
                                // called only after the second enqueue.
                                var data = link.GetCloudKey(bms.Adr);
                                task.Transfer_Enqueue(data);
                                // Sleep blocks the background task thread, not the caller, since
                                // this runs inside the StartNew delegate.
                                System.Threading.Thread.Sleep(1500);
                                task.Transfer_Enqueue(data);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config_packs.Add(config);
            }
            {
                SystemSettingPack config = new SystemSettingPack(this.BMSInstance);
                config.Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent");
                // Small-current calibration pack, read-only at pack level. HasRead is set but
                // HasWrite is not, and no Write command is assigned.
                SystemConfig x1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0, this.BMSInstance);
                x1.IsTextBox = true;
                SystemConfig x2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0, this.BMSInstance);
                x2.IsTextBox = true;
                config.Configs.Add(x1);
                config.Configs.Add(x2);
                config.HasRead = true;
                config.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config_manager = BootStrapper.Resolve<ConfigManager>();
                    var task = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (task.StopPolling())
                            {
                                // One read request fills both the charge and discharge
                                // small-current values.
                                SendPack series = link.GetCalibrateSmallCurrent(bms.Adr);
                                task.Transfer_Enqueue(series);
                                task.ContinuePolling();
                            }
                        });
                    }
                });
                config_packs.Add(config);
            }
            // Returns the packs in insertion order. Code indexing SystemCfgs by position depends
            // on this order staying unchanged.
            return config_packs;
        }
    }
}
