/*
 * Builds the settings pages for this RS232 protocol. It produces the row layouts for the voltage
 * and temperature protection forms, and an ordered list of SystemSettingPack groups whose
 * SystemConfig items carry Calibration, Reset, Read, Write and Connect commands. Nearly every
 * command runs the same way: it resolves the BMS, ConfigManager, TaskManager and the
 * CommunicationLink named by the selected protocol, and does nothing unless the BMS is connected.
 * On a background task it then stops polling, enqueues one frame and resumes polling. Several
 * handlers read entered values through bms.SystemCfgs[pack].Configs[item], and those indices line
 * up with the order in which packs and items are added here. The module-info Write is the
 * exception: it records fields in a local SQLite table instead of sending a frame.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

using Panuon.UI.Silver;

using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;

namespace LorlaTec.Protocols._232Protocol
{
    // OT038_HZ_UART_HS001_V1.0
    public partial class OT038_HZ_UART_HS001_V10 : RS232Protocal
    {


        /// <summary>
        /// 电压行：AnalyseData 的注释：0xD1 为放电过压，0xD3 为充电过压，0xD5 为放电欠压，0xD7 为充电欠压。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Rows come out in the order of these four pairs. The flag is false for the two OVP
            // rows and true for the two UVP rows, so moving a pair must carry its flag with it.
            return VoltageRows((Text("Discharge", "OVP"), false), (Text("Charge", "OVP"), false), (Text("Discharge", "UVP"), true),
                (Text("Charge", "UVP"), true));
        }

        /// <summary>
        /// 温度行：AnalyseData 的注释：0xDD 为单节高温、单节低温，0xDF 为充电附加高温、充电附加低温；0xE1、0xE7 的注释（放电欠压）不是温度，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Seven pairs in display order. The first four are built with Text and the last three
            // with GroupTitle, from a command code and an index (0, 2, 1). The flags run false,
            // false, true, true, false, true, false by position, so a reordered row must keep its
            // own flag.
            return TemperatureRows((Text("Cell", "OTP"), false), (Text("CHGOT"), false), (Text("Cell", "UTP"), true), (Text("CHGUT"), true),
                (GroupTitle(0xE1, 0), false), (GroupTitle(0xE7, 2), true), (GroupTitle(0xE7, 1), false));
        }

        /// <summary>
        /// Builds thirteen packs in a fixed order: voltage, current, number of strings, start-up
        /// current, intermittent charge, electricity capacity, cycle count and product info, then
        /// five hidden packs for module basic info, module SN, Bluetooth name, SSID and network
        /// connect. Only delegates are stored here. Nothing is sent until the UI invokes a command,
        /// so each handler resolves its services when it is clicked, not while the pages are built.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
#pragma warning disable 612
            // A pack's position in this list matches the index the handlers below use in
            // SystemCfgs: 1 is current, 6 is cycle count, 8 is module basic info and 12 is network
            // connect. Inserting or reordering a pack shifts every later index.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            #region ElectrinceParameter 
            ///Electrince Parameter
            SystemSettingPack systemSettingPack = new SystemSettingPack(BmsInstance);
            // Pack 0 holds two calibration-only items, base voltage and total voltage; neither has
            // Read or Write.
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;

            // Services are resolved on each click. A change of ConfigManager.SelectedProtocolName
            // between clicks therefore makes the next click use a different CommunicationLink.
            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // When the BMS is not connected the click is a silent no-op: no notice and no
                // task.
                if (bms.IsConnect)
                {
                    // The stop/send/resume sequence runs on a thread-pool task, so the UI thread
                    // is not held while StopPolling(true) returns.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the command is dropped. ContinuePolling is
                        // reached only after a successful stop, so a failed stop is never followed
                        // by a resume.
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.CalibrationReferenceVoltage(bms);
                        // The frame is enqueued while polling is still stopped, and
                        // ContinuePolling comes after it. Keeping this order holds for every
                        // handler in this method.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            // Item 1 of pack 0. It follows the same pattern as the base voltage item, with the
            // frame built by CalibrationTotalVoltage.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;

            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        // Only bms is passed to CalibrationTotalVoltage, so whatever the frame
                        // carries is taken from the BMS object at this moment, after polling has
                        // stopped.
                        var pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPacks.Add(systemSettingPack);


            #endregion
            #region Current 
            // Pack 1. The item order is 0 charge current, 1 zero current, 2 discharge current, and
            // the two Reset handlers below depend on it.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;

            // Calibrates charge current from the value in the BMS state through
            // CalibrationChargingCurrent.
            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Reset reuses the charge calibration command, but first forces the target value to
            // zero.
            systemConfig.CanReset = true;
            systemConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        // SystemCfgs[1].Configs[0] is the charge-current item of this pack.
                        // Setting it to 0 on the background task, after polling stops, means
                        // CalibrationChargingCurrent is then called with zero in that slot and any
                        // value the user typed is overwritten.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;

                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);

            // Item 1 of pack 1. Zero-current calibration has no Reset; it sends
            // CurrentZeroCalibration on its own.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;

            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);

            // Item 2 of pack 1, discharge current, with both Calibration and Reset.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);

            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;

            systemConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemConfig.CanReset = true;
            // Mirrors the charge-current Reset: it zeroes this item and then sends the discharge
            // calibration.
            systemConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        // Index 2 is the discharge-current entry. If the three current items are
                        // reordered, this index and the one in the charge Reset must both be
                        // updated.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;

                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);

            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region Number of Strings 

            // Pack 2 has one battery-count item that can be written but not read back.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);

            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            // Sends SetNumberOfBattery built from the BMS state, following the usual
            // stop/send/resume order.
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region StartupCurrentSetting 开启电流限制设置
            // Pack 3 pairs the start-up current value with an on/off checkbox for current
            // limiting.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);

            systemConfig.SetItemSource(1, 1, 350);
            systemConfig.CanWrite = true;
            systemConfig.IsTextBox = true;
            // Write sends SetCurrentLimitParameters from the whole BMS object.
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemConfig.CanRead = true;
            // Read only enqueues a request for bms.SelectPack. Nothing in this handler updates the
            // item, so the displayed value depends on how the reply is processed.
            systemConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            // This item uses a different constructor, with the key "0x99_0809" and a label from
            // GlobalMaster. The Write below looks the item up again by the same key, so both
            // strings must match.
            systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);

            systemConfig.SetItemSource(5, 1, 100);
            systemConfig.IsCheckBox = true;
            systemConfig.CanWrite = true;
            // Only BMS and TaskManager are resolved here, because the frame is built by this
            // class's own ControlCommand rather than by a CommunicationLink.
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        // The checkbox state at send time chooses the command. Checked (BValue
                        // true) sends currentLimitSwitchOn and unchecked sends
                        // currentLimitSwitchOff, both addressed to bms.SelectPack.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.currentLimitSwitchOn : ControlCategory.currentLimitSwitchOff, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemConfig.CanRead = true;
            // Read sends no frame and leaves polling alone. When connected, it only sets
            // DefaultStatus to true on a background task.
            systemConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region IntermitentChargeSetting 
            // Pack 4. Its one value is picked from a combo box filled by SetItemSource(75, 1, 96).
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            systemConfig.IsComboBox = true;
            systemConfig.SetItemSource(75, 1, 96);
            systemConfig.CanWrite = true;
            // Sends SetCapacityReleasePercentage built from the BMS state.
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region ElectricityCapacity
            // Pack 5 has three capacity text boxes: remaining, full and design. It uses pack-level
            // Read and Write instead of per-item commands, so one click moves all three together.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            // HasRead and HasWrite must be set for the pack's Read and Write buttons; the items
            // themselves set no CanRead or CanWrite.
            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;

            systemSettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Read targets bms.SelectPack while Write passes the whole BMS, the same split seen in
            // the other read/write pairs.
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region Circle 
            // Pack 6 has a single cycle-count item.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);

            systemConfig.SetItemSource(0, 1, 65535);
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                // The range check runs on the UI thread before the connection test. It reads
                // SystemCfgs[6].Configs[0], the only item of this pack. A value of 1200 passes,
                // while 65535 or a negative value is dropped with no notice and no frame.
                var bms = BootStrapper.Resolve<BMS>();
                //圈数
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    //0-65535
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true) == false)
                            {
                                return;
                            }

                            var pack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });

            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region ProductInfo 

            // Pack 7 holds two free-text items, BMS product info and PACK product info, each with
            // its own Write.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);

            // IsText is set alongside IsTextBox on the product-info and module items in this
            // method; the numeric items above set IsTextBox alone.
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;

            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        // Sends SetBMSProductInformation built from the BMS state. The PACK item
                        // below sends SetPACKProductInformation the same way.
                        var pack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack.Configs.Add(systemConfig);


            systemSettingPacks.Add(systemSettingPack);
            #endregion
            ConfigManager cfgMgr = BootStrapper.Resolve<ConfigManager>();
            #region ModuleBasicInfo//模组基本信息
            // Pack 8 and the four packs after it are created with IsHide set. Hiding does not
            // remove a pack from the list, so this one still occupies index 8.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // Item order is 0 status, 1 MAC, 2 firmware, 3 license, 4 rssi, 5 ssid, 6 password.
            // The SQLite Write reads items 1 to 6 by index, so this order and the INSERT column
            // order must stay aligned.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            // string.Format with no format items returns the text unchanged, so these labels are
            // fixed English words rather than resource lookups.
            systemConfig = new SystemConfig(string.Format("license"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(string.Format("rssi"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(string.Format("ssid"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(string.Format("password"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;

            // Read enqueues GetSpecialPara for bms.SelectPack, following the usual
            // stop/send/resume order.
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Write stays on the UI thread and neither checks IsConnect nor touches polling. It
            // only records the entered fields in the local database.
            systemSettingPack.Write = new RelayCommand(() =>
            {
                StringBuilder strB = new StringBuilder();//创建表格
                // With IF NOT EXISTS, the first click creates the table and later clicks reuse it.
                // Id is an autoincrement key, so each click adds a new numbered row.
                strB.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                strB.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                strB.AppendLine("`date_time` DATE NOT NULL,");
                strB.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                strB.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                strB.AppendLine("`License` VARCHAR(80) NOT NULL,");
                strB.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                strB.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                strB.AppendLine("`Password` VARCHAR(80) NOT NULL");
                strB.AppendLine(");");
                // The result of the CREATE statement is ignored; only the INSERT result decides
                // which notice appears.
                SQLiteHelper.ExecuteNonQuery(strB.ToString());
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.AppendLine(@"INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in 24-hour yyyy-MM-dd HH:mm:ss form, second
                // precision, wrapped in quotes for the DATE column.
                strBuilder.AppendLine(string.Format(@"'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Values come from BmsInstance, not from the resolved BMS, and each is placed in
                // single quotes after EscapeSqlText. A null value adds nothing when concatenated,
                // giving '' and so an empty string in a NOT NULL column.
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + @"',");
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + @"',");
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + @"',");
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + @"',");
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + @"',");
                strBuilder.AppendLine(@"'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + @"'");
                strBuilder.AppendLine(");");
                // A result greater than zero, meaning one inserted row, shows the success notice.
                // Zero shows the Fault notice.
                if (SQLiteHelper.ExecuteNonQuery(strBuilder.ToString()) > 0)
                {

                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            systemSettingPack.HasConnect = true;
            // The pack's Connect button is relabeled Reset. It sends link.ControlCommand with
            // B35_Wifi_Disable for bms.SelectPack.
            systemSettingPack.ConnectTitle = "Reset";//重置
            systemSettingPack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region ModuleSN 模组SN

            // Pack 9 holds one module SN text item, read by GetCloudKey for bms.SelectPack and
            // written by SetCloudKey.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;

            systemSettingPack.Configs.Add(systemConfig);

            systemSettingPack.HasRead = true;
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack.HasWrite = true;
            systemSettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs before StopPolling, so a rejected value never
                        // pauses polling. Thirteen characters are accepted and fourteen are
                        // rejected. Notice is raised through DispatcherHelper because this code
                        // runs on a pool thread, not the UI thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        if (taskManager.StopPolling(true) == false)
                        {
                            return;
                        }

                        var pack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack);

            #endregion
            #region Blue Tooth Name
            // Pack 10. Its Read command is the one that sends the Bluetooth name to the module,
            // using B35BleCmd.SetBleName.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            // The rssi item is only displayed; the handler below uses item 0 alone.
            systemConfig = new SystemConfig(string.Format("rssi"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            systemSettingPack.HasRead = true;
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name stops here with a notice, before polling is
                        // touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack datapack = new SendPack();
                        // Command byte 103 is passed to GenCommand and also stored in
                        // datapack.Cmd. All three network handlers in this method use the same
                        // value.
                        byte cmd = 103;
                        string name = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the ASCII bytes. For "ABC" it
                        // is [3, 0x41, 0x42, 0x43], four bytes in total. The length field is a
                        // single byte.
                        byte[] namePack = new byte[name.Length + 1];
                        namePack[0] = (byte)(name.Length);
                        byte[] tmpArr = Encoding.ASCII.GetBytes(name);
                        Array.Copy(tmpArr, 0, namePack, 1, tmpArr.Length);
                        // The payload goes through GenB35CMD with the SetBleName code, and that
                        // result goes through GenCommand with the BMS address and the command
                        // byte.
                        var configdata = GenB35CMD(namePack, (int)B35BleCmd.SetBleName);
                        var nsdata = GenCommand(configdata, (byte)bms.Adr, cmd);
                        datapack.Command = nsdata;
                        datapack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(datapack);
                        // Polling stays off for 3000 ms after enqueueing, unlike the calibration
                        // commands, which resume at once. The pool thread sleeps for that time.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region 
            // Pack 11 follows the Bluetooth pack. Its Read command sends item 0 as a
            // length-prefixed ASCII string, here with B35BleCmd.ConnectSSID.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(string.Format("rssi"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            systemSettingPack.HasRead = true;
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // SystemCfgs[11] is this SSID pack, and an empty value ends the task with
                        // a notice before any frame is built.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack datapack = new SendPack();
                        byte cmd = 103;
                        string name = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] namePack = new byte[name.Length + 1];
                        namePack[0] = (byte)(name.Length);
                        byte[] tmpArr = Encoding.ASCII.GetBytes(name);
                        Array.Copy(tmpArr, 0, namePack, 1, tmpArr.Length);
                        var configdata = GenB35CMD(namePack, (int)B35BleCmd.ConnectSSID);
                        var nsdata = GenCommand(configdata, (byte)bms.Adr, cmd);
                        datapack.Command = nsdata;
                        datapack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(datapack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPacks.Add(systemSettingPack);
            #endregion
            #region Connect  
            // Pack 12's title and its notices use literal English text, not resource keys.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.IsHide = true;
            systemSettingPack.Title = "Connect Network";
            systemConfig = new SystemConfig(string.Format("ssid"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(string.Format("password"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemSettingPack.Configs.Add(systemConfig);

            systemSettingPack.HasConnect = true;
            // The pack's Connect command sends both the SSID and the password in one frame, using
            // B35BleCmd.ConnectWiFi.
            systemSettingPack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked first, then the password. Each empty field shows its
                        // own notice and stops the task before polling is touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack datapack = new SendPack();
                        byte cmd = 103;
                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string pawd = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The layout is [ssid length, ssid bytes, password length, password
                        // bytes]. For ssid "Lab" and password "pw12" the array is 3 + 4 + 2 = 9
                        // bytes, with the password length 4 at offset 4 and its bytes starting at
                        // offset 5.
                        byte[] namePack = new byte[ssid.Length + pawd.Length + 2];
                        namePack[0] = (byte)(ssid.Length);
                        byte[] tmpArr = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(tmpArr, 0, namePack, 1, tmpArr.Length);
                        namePack[ssid.Length + 1] = (byte)(pawd.Length);
                        byte[] tmpArr2 = Encoding.ASCII.GetBytes(pawd);
                        Array.Copy(tmpArr2, 0, namePack, ssid.Length + 2, tmpArr2.Length);
                        var configdata = GenB35CMD(namePack, (int)B35BleCmd.ConnectWiFi);
                        var nsdata = GenCommand(configdata, (byte)bms.Adr, cmd);
                        datapack.Command = nsdata;
                        datapack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(datapack);
                        // The same 3000 ms hold as the other two network commands applies before
                        // polling resumes.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(systemSettingPack);
            #endregion


            return systemSettingPacks;
#pragma warning restore 612

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: it's becomes
        /// it''s. Null stays null and an empty string stays empty.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
