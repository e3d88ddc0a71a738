/*
 * Builds the settings pages for this BMS protocol as a list of titled SystemSettingPack groups.
 * Each group holds SystemConfig rows, and their Read, Write, Calibration, Reset or Connect
 * commands send frames to the device. Most device commands follow one path. On click they resolve
 * the BMS, ConfigManager, TaskManager and selected CommunicationLink, and check the connection on
 * the calling thread. Then a worker task stops polling, enqueues one SendPack and resumes polling.
 * Several handlers read bms.SystemCfgs by fixed indexes that match the order packs and rows are
 * added here. One write stores module data in a local SQLite table, and the manufacturer group
 * sends through CreateSendPack.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT026_MSL_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, so each call builds fresh SystemConfig objects
        /// and RelayCommands. The order of the settings.Add calls matters because handlers below
        /// read bms.SystemCfgs[n], and n matches the order here: 0 voltage, 1 current, 2 battery
        /// number, 3 start-up current, 4 intermittent charge, 5 capacity, 6 cycle count, 7 product
        /// info, 8 module info, 9 module SN, 10 Bluetooth scan, 11 SSID scan, 12 network connect,
        /// 13 manufacturer. Inserting or moving a pack changes which entry those handlers reach.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> settings = new ObservableCollection<SystemSettingPack>();
            // The voltage group has two rows. Both are text boxes that offer calibration but no
            // plain write or read.
            var basevoltage = new SystemSettingPack(BmsInstance);
            basevoltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var bvConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            bvConfig.IsTextBox = true;
            bvConfig.CanCalibration = true;
            // The services are resolved inside the command body, so the protocol used is whatever
            // ConfigManager.SelectedProtocolName names at click time, not when the pages were
            // built. The IsConnect test runs before any task starts, so a click while disconnected
            // queues nothing. StopPolling, the frame build and the enqueue all run on a worker
            // task instead of the calling thread.
            bvConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // When StopPolling returns false, the task returns before building a frame
                        // and does not call ContinuePolling. The calibration request is dropped
                        // with no notice to the user.
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // The frame is built only after polling has stopped and is enqueued before
                        // ContinuePolling. This keeps the request in the window where polling is
                        // halted; changing the order would queue it while polling runs.
                        SendPack psw = protocol.CalibrationReferenceVoltage(bms);
                        // Transfer_Enqueue is followed at once by ContinuePolling. This method
                        // does not wait for any reply before polling resumes.
                        manager.Transfer_Enqueue(psw);
                        manager.ContinuePolling();
                    });
                }
            });
            basevoltage.Configs.Add(bvConfig);
            // Same flow as the base voltage row. The only difference is the CommunicationLink
            // method that builds the frame.
            var bvConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            bvConfig2.IsTextBox = true;
            bvConfig2.CanCalibration = true;
            bvConfig2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack psw = protocol.CalibrationTotalVoltage(bms);
                        manager.Transfer_Enqueue(psw);
                        manager.ContinuePolling();
                    });
                }
            });
            basevoltage.Configs.Add(bvConfig2);
            settings.Add(basevoltage);

            // The current group adds three rows in this order: charge current (index 0), zero
            // current (index 1) and discharge current (index 2). The Reset handlers below use
            // those indexes.
            var current = new SystemSettingPack(BmsInstance);
            current.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var curConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            curConfig.CanCalibration = true;
            curConfig.IsTextBox = true;
            curConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pwd = protocol.CalibrationChargingCurrent(bms);
                        manager.Transfer_Enqueue(pwd);
                        manager.ContinuePolling();
                    });
                }
            });
            // Reset reuses the charge-current calibration call. It first writes 0 into the row's
            // SetValue and then builds the same frame, so a reset is a calibration request made
            // with a zero value.
            curConfig.CanReset = true;
            curConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }
                        // SystemCfgs[1].Configs[0] matches the charge-current row, the first row
                        // of the second pack added here. The zero is stored before the frame is
                        // built from bms, so the typed value is replaced and the row keeps 0 after
                        // the reset.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack pwd = protocol.CalibrationChargingCurrent(bms);
                        manager.Transfer_Enqueue(pwd);
                        manager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(curConfig);
            var curConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            curConfig1.IsTextBox = true;
            curConfig1.CanCalibration = true;
            // Zero-current calibration has no Reset, unlike the charge and discharge rows on
            // either side of it.
            curConfig1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack soc = protocol.CurrentZeroCalibration(bms);
                        manager.Transfer_Enqueue(soc);
                        manager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(curConfig1);
            var curConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            curConfig2.CanCalibration = true;
            curConfig2.IsTextBox = true;
            curConfig2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack tcs = protocol.CalibrationDisChargingCurrent(bms);
                        manager.Transfer_Enqueue(tcs);
                        manager.ContinuePolling();
                    });
                }
            });
            curConfig2.CanReset = true;
            curConfig2.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }
                        // Index [1][2] is the discharge-current row, the third row added to the
                        // current group. As with the charge reset, SetValue becomes 0 before
                        // CalibrationDisChargingCurrent builds the frame.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack pwd = protocol.CalibrationDisChargingCurrent(bms);
                        manager.Transfer_Enqueue(pwd);
                        manager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(curConfig2);
            settings.Add(current);

            // The battery-number group has one text-box row that only writes. Its command follows
            // the usual stop, enqueue, resume path.
            var batteryNumberSetting = new SystemSettingPack(BmsInstance);
            batteryNumberSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var BNSConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            BNSConfig.IsTextBox = true;
            BNSConfig.CanWrite = true;
            BNSConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.SetNumberOfBattery(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            batteryNumberSetting.Configs.Add(BNSConfig);
            settings.Add(batteryNumberSetting);

            var startupcurrent = new SystemSettingPack(BmsInstance);
            startupcurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var scConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            scConfig.SetItemSource(1, 1, 350);
            scConfig.CanWrite = true;
            scConfig.IsTextBox = true;
            scConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack adrs = protocol.SetCurrentLimitParameters(bms);
                        manager.Transfer_Enqueue(adrs);
                        manager.ContinuePolling();
                    });
                }
            });
            // Reads pass bms.SelectPack while writes pass the whole bms. A read therefore targets
            // whichever pack is selected when the worker task runs.
            scConfig.CanRead = true;
            scConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // ReadCurrentLimitParameters is addressed by the selected pack alone, not
                        // by the bms object the write above receives.
                        SendPack pack = protocol.ReadCurrentLimitParameters(bms.SelectPack);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            startupcurrent.Configs.Add(scConfig);
            // This row is built with the key "0x99_0809" and no BmsInstance, unlike the rows
            // around it. The Write handler looks up the same key through
            // GlobalMaster.GetSystemConfig, so the two strings must stay identical or the lookup
            // reaches a different entry.
            var scConfig1 = new SystemConfig("0x99_0809", LorlaTec.Common.GlobalMaster.GetStringResourceByKey(new[] { "SysConfig_LimitGear" }), 0);
            scConfig1.SetItemSource(5, 1, 100);
            scConfig1.IsCheckBox = true;
            scConfig1.CanWrite = true;
            scConfig1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // No ConfigManager or CommunicationLink is resolved here, because the frame comes
                // from this class's own ControlCommand.
                var manager = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // The checkbox state is read when the task runs, not at click time. BValue
                        // true picks the enable category and false the disable category, and the
                        // resulting frame is addressed to bms.SelectPack.
                        SendPack pack = this.ControlCommand(LorlaTec.Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.开启电流限制档位启用 : ControlCategory.开启电流限制档位禁用, bms.SelectPack);

                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            scConfig1.CanRead = true;
            // This Read sends nothing to the device and never touches polling. After the
            // connection test it only sets DefaultStatus to true on a worker task.
            scConfig1.Read = new RelayCommand(() =>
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
            startupcurrent.Configs.Add(scConfig1);
            settings.Add(startupcurrent);

            var intermittentCharge = new SystemSettingPack(BmsInstance);
            intermittentCharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // The intermittent-charge limit is shown as a combo box rather than a text box. It is
            // the group's only row and can only be written.
            var icConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            icConfig.IsComboBox = true;
            icConfig.SetItemSource(75, 1, 96);
            icConfig.CanWrite = true;
            icConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.SetCapacityReleasePercentage(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            intermittentCharge.Configs.Add(icConfig);
            settings.Add(intermittentCharge);

            // The capacity rows carry no commands of their own. HasRead and HasWrite put one Read
            // and one Write on the pack, so the remaining, full and design capacity rows share a
            // single pack-level button pair.
            var electricity = new SystemSettingPack(BmsInstance);
            electricity.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var eConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            eConfig.IsTextBox = true;
            electricity.Configs.Add(eConfig);
            var eConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            eConfig2.IsTextBox = true;
            electricity.Configs.Add(eConfig2);
            var eConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            eConfig3.IsTextBox = true;
            electricity.Configs.Add(eConfig3);
            electricity.HasRead = true;
            electricity.HasWrite = true;
            electricity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.SetPACKCapacityInfo(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            electricity.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // The capacity read is addressed by bms.SelectPack, while the write above
                        // passes the whole bms to SetPACKCapacityInfo.
                        SendPack pack = protocol.GetPACKCapacityInfo(bms.SelectPack);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            settings.Add(electricity);

            var circle = new SystemSettingPack(BmsInstance);
            circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var circleConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleConfig.SetItemSource(0, 1, UInt16.MaxValue);
            circleConfig.IsTextBox = true;
            circleConfig.CanWrite = true;
            circleConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range test comes before the other services are resolved and before the
                // connection test, so an out-of-range value makes the click do nothing and shows
                // no notice. The upper bound is strict: 65534 passes, and 65535 (UInt16.MaxValue)
                // is refused. Index [6][0] is the cycle-count row, the only row of the seventh
                // pack added here.
                if (bms.SystemCfgs[6].Configs[0].SetValue < UInt16.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configs = BootStrapper.Resolve<ConfigManager>();
                    var manager = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!manager.StopPolling())
                            {
                                return;
                            }

                            SendPack pack = protocol.SetNumberOfCharges(bms);
                            manager.Transfer_Enqueue(pack);
                            manager.ContinuePolling();
                        });
                    }
                }
            });
            circle.Configs.Add(circleConfig);
            settings.Add(circle);

            // Product info has two text rows, one for the BMS and one for the pack. Each writes
            // through its own CommunicationLink method and neither offers a read.
            var productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var piConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            piConfig.IsText = true;
            piConfig.IsTextBox = true;
            piConfig.CanWrite = true;
            piConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.SetBMSProductInformation(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            productInfo.Configs.Add(piConfig);
            var piConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            piConfig2.IsText = true;
            piConfig2.IsTextBox = true;
            piConfig2.CanWrite = true;
            piConfig2.CanWrite = true;
            piConfig2.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.SetPACKProductInformation(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            productInfo.Configs.Add(piConfig2);
            settings.Add(productInfo);

            // Every pack from here through the network-connect pack sets IsHide, and all their
            // rows are text boxes. This pack's seven rows are added in a fixed order: status, MAC,
            // firmware, license, rssi, ssid, password. The Write handler below reads them by index
            // 1 to 6.
            var WIFISettingTitle = new SystemSettingPack(BmsInstance);
            WIFISettingTitle.IsHide = true;
            WIFISettingTitle.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var Func1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            Func1.IsText = true;
            Func1.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func1);
            var Func2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            Func2.IsText = true;
            Func2.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func2);
            var Func3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            Func3.IsText = true;
            Func3.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func3);
            var Func4 = new SystemConfig("license", 0, BmsInstance);
            Func4.IsText = true;
            Func4.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func4);
            var Func5 = new SystemConfig("rssi", 0, BmsInstance);
            Func5.IsText = true;
            Func5.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func5);
            var Func6 = new SystemConfig("ssid", 0, BmsInstance);
            Func6.IsText = true;
            Func6.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func6);
            var Func7 = new SystemConfig("password", 0, BmsInstance);
            Func7.IsText = true;
            Func7.IsTextBox = true;
            WIFISettingTitle.Configs.Add(Func7);
            WIFISettingTitle.HasRead = true;
            WIFISettingTitle.HasWrite = true;
            // The read asks the selected pack through GetSpecialPara and uses the standard stop,
            // enqueue, resume path.
            WIFISettingTitle.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        SendPack pack = protocol.GetSpecialPara(bms.SelectPack);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            // This Write does not talk to the device. It runs synchronously inside the command
            // with no worker task and no IsConnect test, and uses BmsInstance rather than a
            // resolved BMS. It records the current module values as one row in a local SQLite
            // table. Because no worker task is involved, Notice.Show below is called directly
            // instead of through DispatcherHelper.
            WIFISettingTitle.Write = new RelayCommand(() =>
            {
                StringBuilder sqlcreate = new StringBuilder();
                sqlcreate.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sqlcreate.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sqlcreate.AppendLine("`date_time` DATE NOT NULL,");
                sqlcreate.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sqlcreate.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sqlcreate.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sqlcreate.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sqlcreate.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sqlcreate.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sqlcreate.AppendLine(");");
                // CREATE TABLE IF NOT EXISTS can be repeated without effect. The table is
                // therefore ensured on every write, and the first write on a new database creates
                // it before the insert.
                SQLiteHelper.ExecuteNonQuery(sqlcreate.ToString());



                // Every column except Id is NOT NULL. EscapeSqlLiteral returns null for null, and
                // concatenating null between the quotes yields '', so an empty row value is stored
                // as an empty string and the insert still meets that constraint.
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                sql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values come from Configs[1] to Configs[6] of pack 8, matching the column list
                // above: MAC, firmware, license, rssi, ssid, password. Configs[0], the module
                // status row, is not stored.
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql.AppendLine(");");

                // The count returned by ExecuteNonQuery decides the notice. A value above zero
                // shows success, and zero or less shows the error notice.
                if (SQLiteHelper.ExecuteNonQuery(sql.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });
            settings.Add(WIFISettingTitle);

            // The module SN pack has one text row, read through GetCloudKey and written through
            // SetCloudKey.
            var WIFISettingTitle1 = new SystemSettingPack(BmsInstance);
            WIFISettingTitle1.IsHide = true;
            WIFISettingTitle1.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var Func11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            Func11.IsText = true;
            Func11.IsTextBox = true;
            WIFISettingTitle1.Configs.Add(Func11);
            WIFISettingTitle1.HasRead = true;
            WIFISettingTitle1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // The read targets the selected pack, while the write below passes the
                        // whole bms to SetCloudKey.
                        SendPack pack = protocol.GetCloudKey(bms.SelectPack);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            WIFISettingTitle1.HasWrite = true;
            WIFISettingTitle1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length test comes before StopPolling, so rejected input leaves
                        // polling untouched. 13 characters pass and 14 are refused. The notice is
                        // posted through DispatcherHelper because this code runs on a worker task.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        if (!manager.StopPolling())
                        {
                            return;
                        }

                        // The sequence is validate, stop polling, build, enqueue, resume. If
                        // StopPolling returns false, nothing is queued and ContinuePolling is not
                        // called.
                        SendPack pack = protocol.SetCloudKey(bms);
                        manager.Transfer_Enqueue(pack);
                        manager.ContinuePolling();
                    });
                }
            });
            settings.Add(WIFISettingTitle1);

            // This pack's row 0 holds the Bluetooth name that the Read handler sends, reached as
            // SystemCfgs[10].Configs[0]. Row 1 is an rssi text box.
            var WIFISettingTitle2 = new SystemSettingPack(BmsInstance);
            WIFISettingTitle2.IsHide = true;
            WIFISettingTitle2.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var Func8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            Func8.IsText = true;
            Func8.IsTextBox = true;
            WIFISettingTitle2.Configs.Add(Func8);
            var Func9 = new SystemConfig("rssi", 0, BmsInstance);
            Func9.IsText = true;
            Func9.IsTextBox = true;
            WIFISettingTitle2.Configs.Add(Func9);
            WIFISettingTitle2.HasRead = true;
            WIFISettingTitle2.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null Bluetooth name stops the scan before anything is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        // The StopPolling result is ignored here, unlike in the calibration and
                        // write handlers. The scan frame is queued even when StopPolling reports
                        // false.
                        manager.StopPolling();
                        // This frame is built inside this class rather than by CommunicationLink.
                        // The payload goes through GenB35CMD with the literal 0xF04, GenCommand
                        // then wraps that result with bms.Adr and CMD, and Cmd is set to the same
                        // byte.
                        SendPack pack = new SendPack();
                        byte CMD = 0x67;

                        string deviceName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a one-byte length followed by the ASCII name. For "ABC"
                        // it is 4 bytes: 3, then the bytes of A, B and C. Characters outside ASCII
                        // are encoded as '?'. The byte cast keeps only the low eight bits of the
                        // length, so a 300-character name gets a prefix of 44.
                        byte[] sendBytes = new byte[deviceName.Length + 1];
                        sendBytes[0] = (byte)deviceName.Length;

                        byte[] bytes = Encoding.ASCII.GetBytes(deviceName);
                        Array.Copy(bytes, 0, sendBytes, 1, bytes.Length);

                        var B35bytes = GenB35CMD(sendBytes, 0xF04);
                        var cmdArray = GenCommand(B35bytes, bms.Adr, CMD);

                        pack.Command = cmdArray;
                        pack.Cmd = CMD;

                        manager.Transfer_Enqueue(pack);

                        // Polling stays stopped for three seconds after the frame is queued, and
                        // then ContinuePolling runs. Thread.Sleep blocks only this worker task's
                        // thread, not the thread that ran the command.
                        System.Threading.Thread.Sleep(3000);
                        manager.ContinuePolling();
                    });
                }
            });
            settings.Add(WIFISettingTitle2);

            var WIFISettingTitle3 = new SystemSettingPack(BmsInstance);
            WIFISettingTitle3.IsHide = true;
            WIFISettingTitle3.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var Func10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            Func10.IsText = true;
            Func10.IsTextBox = true;
            WIFISettingTitle3.Configs.Add(Func10);
            var Func14 = new SystemConfig("rssi", 0, BmsInstance);
            Func14.IsText = true;
            Func14.IsTextBox = true;
            WIFISettingTitle3.Configs.Add(Func14);
            WIFISettingTitle3.HasRead = true;
            WIFISettingTitle3.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Same shape as the Bluetooth scan, except that it reads the first row of
                        // pack 11 and passes 0xF05 to GenB35CMD.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        manager.StopPolling();
                        SendPack pack = new SendPack();
                        byte CMD = 0x67;

                        // The framing matches the name scan. For "Home" the payload is 5 bytes: 4,
                        // then the ASCII bytes of H, o, m and e.
                        string deviceName = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] sendBytes = new byte[deviceName.Length + 1];
                        sendBytes[0] = (byte)deviceName.Length;

                        byte[] bytes = Encoding.ASCII.GetBytes(deviceName);
                        Array.Copy(bytes, 0, sendBytes, 1, bytes.Length);

                        var B35bytes = GenB35CMD(sendBytes, 0xF05);
                        var cmdArray = GenCommand(B35bytes, bms.Adr, CMD);

                        pack.Command = cmdArray;
                        pack.Cmd = CMD;

                        manager.Transfer_Enqueue(pack);

                        System.Threading.Thread.Sleep(3000);
                        manager.ContinuePolling();
                    });
                }
            });
            settings.Add(WIFISettingTitle3);

            var WIFISettingTitle4 = new SystemSettingPack(BmsInstance);
            WIFISettingTitle4.IsHide = true;
            // This title is a literal string rather than a resource key, and the notices below
            // also use literal captions and field names.
            WIFISettingTitle4.Title = "Connect Network";
            var Func12 = new SystemConfig("ssid", 0, BmsInstance);
            Func12.IsText = true;
            Func12.IsTextBox = true;
            WIFISettingTitle4.Configs.Add(Func12);
            var Func13 = new SystemConfig("password", 0, BmsInstance);
            Func13.IsText = true;
            Func13.IsTextBox = true;
            WIFISettingTitle4.Configs.Add(Func13);
            WIFISettingTitle4.HasConnect = true;
            WIFISettingTitle4.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configs = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(configs.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The fields are checked in order, ssid first. An empty ssid shows only
                        // the ssid notice, even when the password is also empty.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }

                        manager.StopPolling();
                        SendPack pack = new SendPack();
                        byte CMD = 0x67;

                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[12].Configs[1].SetStrValue;

                        // The payload layout is length, ssid, length, password. For "Home" and
                        // "pw12" it is 10 bytes: 4, H, o, m, e, 4, p, w, 1, 2. The password length
                        // lands at offset ssid.Length + 1, which is 5, and the password bytes
                        // start at ssid.Length + 2, which is 6.
                        byte[] sendBytes = new byte[ssid.Length + password.Length + 2];

                        sendBytes[0] = (byte)ssid.Length;

                        byte[] bytes1 = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(bytes1, 0, sendBytes, 1, bytes1.Length);

                        sendBytes[ssid.Length + 1] = (byte)password.Length;
                        byte[] bytes2 = Encoding.ASCII.GetBytes(password);
                        Array.Copy(bytes2, 0, sendBytes, ssid.Length + 2, bytes2.Length);

                        // The connect frame passes 0xF03 to GenB35CMD. It then follows the same
                        // wrap, enqueue and three-second hold as the two scans.
                        var B35bytes = GenB35CMD(sendBytes, 0xF03);
                        var cmdArray = GenCommand(B35bytes, bms.Adr, CMD);

                        pack.Command = cmdArray;
                        pack.Cmd = CMD;

                        manager.Transfer_Enqueue(pack);

                        System.Threading.Thread.Sleep(3000);
                        manager.ContinuePolling();
                    });
                }
            });
            settings.Add(WIFISettingTitle4);

            // The manufacturer group sets NeedPWD. Its handlers resolve no services and make no
            // IsConnect test here. Each button hands the frame from one of this class's Command
            // methods to CreateSendPack, so polling and connection handling depend on
            // CreateSendPack.
            var manufacturerSetting = new SystemSettingPack(BmsInstance);
            manufacturerSetting.NeedPWD = true;
            manufacturerSetting.Title = GlobalMaster.GetStringResourceByKey("MO_Current", "Voltage", "Setting");
            var ms1 = new SystemConfig(GlobalMaster.GetStringResourceByKey("Manufacturer"), 0, BmsInstance);
            ms1.IsText = true;
            ms1.IsTextBox = true;
            ms1.CanRead = true;
            ms1.Read = new RelayCommand(() =>
            {
                CreateSendPack(this.Command52H());
            });
            ms1.CanWrite = true;
            ms1.Write = new RelayCommand(() =>
            {
                CreateSendPack(this.Command53H());
            });
            manufacturerSetting.Configs.Add(ms1);
            // ms1 is reassigned only after the previous row has been added, so every Add receives
            // a distinct SystemConfig even though one variable is reused. Each value row pairs a
            // read and a write command: 54H/55H here, 56H/57H for discharge voltage, 58H/59H and
            // 5AH/5BH for the two currents.
            ms1 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestCHGVoltage") + "(V)", 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command54H());
                }),
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command55H());
                })
            };
            manufacturerSetting.Configs.Add(ms1);
            ms1 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestDSGVoltage") + "(V)", 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command56H());
                }),
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command57H());
                })
            };
            manufacturerSetting.Configs.Add(ms1);
            ms1 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestCHGCurrent") + "(A)", 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command58H());
                }),
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command59H());
                })
            };
            manufacturerSetting.Configs.Add(ms1);
            ms1 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestDSGCurrent") + "(A)", 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command5AH());
                }),
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    CreateSendPack(this.Command5BH());
                })
            };
            manufacturerSetting.Configs.Add(ms1);

            // Four checkbox rows follow, one for each requested value. All of them write through
            // Command5DH and differ only in the literal passed (0x102, 0x304, 0x506, 0x708). They
            // have no per-row read, and the Open and Close resources fill the two checkbox
            // captions.
            var _CHG2V5 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestCHGVoltage"), 0, BmsInstance);
            _CHG2V5.IsCheckBox = true;
            _CHG2V5.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey("Open");
            _CHG2V5.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey("Close");
            _CHG2V5.CanWrite = true;
            _CHG2V5.Write = new RelayCommand(() =>
            {
                CreateSendPack(this.Command5DH(0x102));
            });
            // Assigning to ms1 before the Add does not change what is added; the same object goes
            // into Configs.
            ms1 = _CHG2V5;
            manufacturerSetting.Configs.Add(ms1);
            _CHG2V5 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestDSGVoltage"), 0, BmsInstance);
            _CHG2V5.IsCheckBox = true;
            _CHG2V5.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey("Open");
            _CHG2V5.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey("Close");
            _CHG2V5.CanWrite = true;
            _CHG2V5.Write = new RelayCommand(() =>
            {
                CreateSendPack(this.Command5DH(0x304));
            });
            ms1 = _CHG2V5;
            manufacturerSetting.Configs.Add(ms1);
            _CHG2V5 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestCHGCurrent"), 0, BmsInstance);
            _CHG2V5.IsCheckBox = true;
            _CHG2V5.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey("Open");
            _CHG2V5.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey("Close");
            _CHG2V5.CanWrite = true;
            _CHG2V5.Write = new RelayCommand(() =>
            {
                CreateSendPack(this.Command5DH(0x506));
            });
            ms1 = _CHG2V5;
            manufacturerSetting.Configs.Add(ms1);
            _CHG2V5 = new SystemConfig(GlobalMaster.GetStringResourceByKey("RequestDSGCurrent"), 0, BmsInstance);
            _CHG2V5.IsCheckBox = true;
            _CHG2V5.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey("Open");
            _CHG2V5.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey("Close");
            _CHG2V5.CanWrite = true;
            _CHG2V5.Write = new RelayCommand(() =>
            {
                CreateSendPack(this.Command5DH(0x708));
            });
            ms1 = _CHG2V5;
            manufacturerSetting.Configs.Add(ms1);
            // The group-level Read calls Command5CH. It is separate from the per-row reads that
            // use 52H through 5AH.
            manufacturerSetting.HasRead = true;
            manufacturerSetting.Read = new RelayCommand(() =>
            {
                CreateSendPack(this.Command5CH());
            });
            settings.Add(manufacturerSetting);

            return settings;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL string literal,
        /// turning it's into it''s. Null is returned as null, and the concatenation at the call
        /// sites turns that into an empty literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
