/*
 * Builds the settings page for this RS-232 protocol as an ordered list of titled groups, each
 * holding configuration entries with Read, Write, Calibration or Reset commands. Every command
 * follows the same path. It resolves the BMS, TaskManager and often the CommunicationLink from
 * BootStrapper when it is invoked. It checks IsConnect, then on a background task stops polling,
 * enqueues one frame and resumes polling. Most frames come from the link selected by
 * ConfigManager.SelectedProtocolName. The SOC-threshold and limit-gear entries instead build their
 * frames with this class's own GenCommand and ControlCommand. ConfigMap indexes groups by the
 * order they are added here, so that order must stay fixed.
 */
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Converter;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Protocols._232Protocol;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_WELNOTEC_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, holding nine groups in a fixed order: voltage,
        /// current, battery count, start-up current, intermittent charge, capacity, cycles, product
        /// info, SOC thresholds. The commands only capture nothing but locals, so they read the BMS
        /// state when they run, not when this method builds them. The Reset commands and the cycle
        /// and SOC handlers reach values through bms.SystemCfgs[(int)ConfigMap.x].Configs[n]. Any
        /// change to group order or entry order here must therefore be matched in ConfigMap and in
        /// those indexes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in order, so each group's index equals how many groups were
            // added before it. ConfigMap relies on exactly these positions.
            var SystemSettingPacks = new ObservableCollection<SystemSettingPack>();

            // Group index 0. It holds two calibration-only entries and no Read or Write, so this
            // group only pushes values to the device.
            var pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The two-argument-plus-BMS constructor is the form used by most entries. The
            // initializer wires the command through CanCalibration and Calibration instead of
            // Write.
            pack1.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance){
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        // Services are resolved each time the command fires rather than when the
                        // page is built. A later change of protocol or TaskManager instance is
                        // picked up on the next click.
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        // The link is looked up by the protocol name selected at click time, so
                        // the same page can drive whichever CommunicationLink is registered under
                        // that name.
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        // The connection check runs on the invoking thread before any task starts.
                        // When disconnected the command silently does nothing.
                        if (bms.IsConnect)
                        {
                            // Runs on a thread-pool task so that StopPolling, which may wait, does
                            // not block the thread that invoked the command.
                            Task.Factory.StartNew(() =>
                            {
                                // When StopPolling returns false the task exits without enqueuing
                                // and without calling ContinuePolling. Polling is resumed only on
                                // the path where it was stopped here.
                                if (!taskManager.StopPolling()) return;
                                // The link builds the frame from the whole BMS object, reading its
                                // current set values at the moment the task runs.
                                var cmd = link.CalibrationReferenceVoltage(bms);
                                // Enqueue comes after the successful stop and before resuming, so
                                // this frame is queued while polling is halted.
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });
            // Same flow as the base-voltage entry, but the link builds a total-voltage calibration
            // frame instead.
            pack1.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance){
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var cmd = link.CalibrationTotalVoltage(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });

            // pack1 sits at index 0 of the returned list.
            SystemSettingPacks.Add(pack1);

            // Group index 1, which ConfigMap.电流设置 points to. Entry order inside it matters: 0 is
            // charge current, 1 is zero current, 2 is discharge current. The two Reset handlers
            // address entries 0 and 2 by those positions.
            var pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // The charge-current entry offers both Calibration and Reset. Both send the same
            // CalibrationChargingCurrent frame; Reset first forces the value to zero.
            pack2.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance){
                    CanCalibration = true,
                    IsTextBox = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var cmd = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                    CanReset = true,
                    Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Sets entry 0 of group 1, the charge current, to 0 before
                                // building the frame. For example, a set value of 12 becomes 0,
                                // and the frame then carries 0. This runs on the background task
                                // after polling has stopped, so it overwrites whatever the user
                                // typed.
                                bms.SystemCfgs[(int)ConfigMap.电流设置].Configs[0].SetValue = 0;

                                // Built after the zeroing above, so the link reads the zero value
                                // from bms.
                                var cmd = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                });
            // Entry index 1 of the current group, with calibration only. Inserting an entry before
            // it would shift the discharge entry away from index 2.
            pack2.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance){
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Uses a separate zero-point calibration frame from the link, not
                                // the charge or discharge calibration.
                                var cmd = link.CurrentZeroCalibration(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });
            // Entry index 2 of the current group. Its Reset handler depends on that position.
            pack2.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance){
                    CanCalibration = true,
                    IsTextBox = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var cmd = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                    CanReset = true,
                    Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Zeroes entry 2, the discharge current, mirroring the
                                // charge-current Reset. Sending the discharge calibration frame
                                // afterwards transmits that zero.
                                bms.SystemCfgs[(int)ConfigMap.电流设置].Configs[2].SetValue = 0;
                                var cmd = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });

            // pack2 sits at index 1, matching ConfigMap.电流设置.
            SystemSettingPacks.Add(pack2);

            // Group index 2, a single write-only entry for the battery count.
            var pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            pack3.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance){
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // The link encodes the battery count from the BMS state. This page
                                // has no matching read command.
                                var cmd = link.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });

            SystemSettingPacks.Add(pack3);

            // Group index 3, holding the start-up current entry and the limit-gear checkbox.
            var pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // Built as a local instead of with an initializer so that SetItemSource can be called
            // before the command flags are set.
            var startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            startUpCurrent.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // The write passes the whole BMS, while the matching read below
                                // passes only bms.SelectPack. The read needs just the selected
                                // pack to address the request.
                                var cmd = link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    });
            startUpCurrent.CanRead = true;
            startUpCurrent.Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Reads back the current-limit parameters for the currently
                                // selected pack. The reply is handled outside this method.
                                var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    });
            pack4.Configs.Add(startUpCurrent);

            // Uses a different constructor keyed by the string "0x99_0809", with text from
            // GlobalMaster and no BmsInstance. The same key must be used in the Write handler's
            // lookup below.
            var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGear.SetItemSource(5, 1, 100);
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // This handler resolves no ConfigManager or CommunicationLink. Its frame comes from
            // this class's ControlCommand.
            limitGear.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Looks the checkbox up again through GlobalMaster by its key and
                                // uses BValue. Checked sends ControlCategory.开 and unchecked sends
                                // ControlCategory.关, addressed to bms.SelectPack.
                                var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? 
                                ControlCategory.开 : ControlCategory.关,bms.SelectPack);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    });
            limitGear.CanRead = true;
            // Read sends nothing to the device. It neither stops polling nor enqueues a frame.
            limitGear.Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                         if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // Only sets DefaultStatus to true on a background task. Any effect
                                // of that flag happens elsewhere in this class.
                                DefaultStatus = true;
                            });
                        }
                    });
            pack4.Configs.Add(limitGear);

            
            // pack4 sits at index 3.
            SystemSettingPacks.Add(pack4);


            // Group index 4, with one combo-box entry for the intermittent-charge limit.
            var pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermitentChargeLimit.IsComboBox = true;
            // Fills the combo box's choices through SystemConfig.SetItemSource with the arguments
            // 75, 1 and 96.
            intermitentChargeLimit.SetItemSource(75,1,96);
            intermitentChargeLimit.CanWrite = true;
            intermitentChargeLimit.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // The link builds the frame from the BMS set value chosen in the
                                // combo box.
                                var cmd = link.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    });
            pack5.Configs.Add(intermitentChargeLimit);

            // pack5 sits at index 4.
            SystemSettingPacks.Add(pack5);

            // Group index 5. Its three display entries are read and written together through
            // group-level commands instead of per-entry commands.
            var pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            pack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance){
                    IsTextBox = true,
                });
            pack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance){
                    IsTextBox = true,
                });
            pack6.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance){
                    IsTextBox = true,
                });
            
            // HasRead and HasWrite enable the group-level buttons. Without them the Read and Write
            // commands assigned below would not be offered.
            pack6.HasRead = true;
            pack6.HasWrite = true;
            pack6.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>
                        (configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // One frame carries all three capacity values from the BMS at once.
                            var cmd = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling();
                        });
                    }
                });
            pack6.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>
                        (configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Requests capacity info for the selected pack only. The three text
                            // boxes are filled when the reply is processed elsewhere.
                            var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling();
                        });
                    }
                });

            // pack6 sits at index 5.
            SystemSettingPacks.Add(pack6);

            // Group index 6, which ConfigMap.循环次数Table points to. Its only entry is the cycle
            // count at entry index 0.
            var pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleTimes.SetItemSource(0, 1, 65535);
            circleTimes.IsTextBox = true;
            circleTimes.CanWrite = true;
            circleTimes.Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        // The range check runs on the invoking thread before the connection check.
                        // Values 0 through 65534 pass. 65535 or a negative value sends nothing and
                        // gives no message, so 65535 from the item source range is still rejected
                        // here.
                        if (bms.SystemCfgs[(int)ConfigMap.循环次数Table].Configs[0].SetValue < 65535  && bms.SystemCfgs[(int)ConfigMap.循环次数Table].Configs[0].SetValue >= 0)
                        {
                            var configManager = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var link = BootStrapper.Resolve<CommunicationLink>
                                (configManager.SelectedProtocolName);
                            if (bms.IsConnect)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling()) return;
                                    // Runs only when the range check above passed. The link
                                    // encodes the cycle count from the BMS.
                                    var cmd = link.SetNumberOfCharges(bms);
                                    taskManager.Transfer_Enqueue(cmd);
                                    taskManager.ContinuePolling();
                                });
                            }
                        }
                    });
            pack7.Configs.Add(circleTimes);

            // pack7 sits at index 6, matching ConfigMap.循环次数Table.
            SystemSettingPacks.Add(pack7);

            // Group index 7, with two write-only text entries for BMS and pack product
            // information.
            var pack10 = new SystemSettingPack(BmsInstance);
            pack10.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // IsText together with IsTextBox marks an entry for free text rather than a number.
            // The link's SetBMSProductInformation encodes it.
            pack10.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance){
                    IsText = true,
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var cmd = link.SetBMSProductInformation(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });
            pack10.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance){
                    IsText = true,
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // Mirrors the BMS product-info write but uses the pack-level
                                // command from the link.
                                var cmd = link.SetPACKProductInformation(bms);
                                taskManager.Transfer_Enqueue(cmd);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                });

            // pack10 sits at index 7.
            SystemSettingPacks.Add(pack10);

            // Group index 8, which ConfigMap.SOC阈值Table points to. Entry 0 is the low threshold
            // and entry 1 the high threshold. Both build frames here with GenCommand instead of
            // through the link.
            var pack11 = new SystemSettingPack(BmsInstance);
            pack11.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");
            pack11.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold1"), 0, BmsInstance){
                    IsTextBox = true,
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // The frame is wrapped in a SendPack by hand. Command holds the
                                // full frame from GenCommand and Cmd holds the command byte
                                // alongside it.
                                var pack = new SendPack();
                                // 0x92 reads the low threshold and 0x93 writes it. The high
                                // threshold below uses 0x94 and 0x95.
                                byte Cmd = 0x92;
                                // A read carries an empty data field. Only the device address
                                // bms.Adr and the command byte go into the frame.
                                var cmd = GenCommand(new byte[0], bms.Adr, Cmd);
                                pack.Command = cmd;
                                pack.Cmd = Cmd;
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var pack = new SendPack();
                                byte Cmd = 0x93;
                                // The data field is one byte from entry 0 of the SOC group. The
                                // value is cast to int, dropping any fraction, then to byte, which
                                // keeps the low 8 bits in an unchecked context. For example, 20 is
                                // sent as 20, and 300 would be sent as 44.
                                var dataField = new byte[] { (byte)(int)bms.SystemCfgs[(int)ConfigMap.SOC阈值Table].Configs[0].SetValue };
                                // GenCommand wraps the one-byte data field with the address and
                                // 0x93 into a complete frame.
                                var cmd = GenCommand(dataField, bms.Adr, Cmd);
                                pack.Command = cmd;
                                pack.Cmd = Cmd;
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });
            pack11.Configs.Add(new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold1"), 0, BmsInstance){
                    IsTextBox = true,
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var pack = new SendPack();
                                byte Cmd = 0x94;
                                // Same empty-field read as the low threshold, but with command
                                // byte 0x94 for the high threshold.
                                var cmd = GenCommand(new byte[0], bms.Adr, Cmd);
                                pack.Command = cmd;
                                pack.Cmd = Cmd;
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            });
                        }
                    }),
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var configManager = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>
                            (configManager.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                var pack = new SendPack();
                                byte Cmd = 0x95;
                                // Same one-byte conversion as the low threshold, but taken from
                                // entry 1, the high threshold, and sent with command byte 0x95.
                                var dataField = new byte[]{ (byte)(int)bms.SystemCfgs[(int)ConfigMap.SOC阈值Table].Configs[1].SetValue };
                                var cmd = GenCommand(dataField, bms.Adr, Cmd);
                                pack.Command = cmd;
                                pack.Cmd = Cmd;
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            });
                        }
                    })
                });

            // pack11 sits at index 8, matching ConfigMap.SOC阈值Table.
            SystemSettingPacks.Add(pack11);

            // The caller receives the groups in the order above. The ConfigMap values stay valid
            // only while that order is unchanged.
            return SystemSettingPacks;
        }

        /// <summary>
        /// Positions in SystemCfgs of the groups GenSystemSettingPack adds: pack2 (current) is second, pack7 (cycles)
        /// seventh and pack11 (SOC thresholds) ninth; AnalyseData fills SystemCfgs[8] with the two SOC thresholds.
        /// </summary>
        public enum ConfigMap
        {
            /// <summary>
            /// Used both as the group index and, in the Reset handlers, together with fixed entry
            /// indexes 0 and 2 inside that group.
            /// </summary>
            电流设置 = 1,
            /// <summary>
            /// Adding or removing a group before pack7 in GenSystemSettingPack would require
            /// changing this value.
            /// </summary>
            循环次数Table = 6,
            /// <summary>
            /// The SOC handlers read entries 0 and 1 of the group at this index when building the
            /// 0x93 and 0x95 frames.
            /// </summary>
            SOC阈值Table = 8
        }
    }

}
