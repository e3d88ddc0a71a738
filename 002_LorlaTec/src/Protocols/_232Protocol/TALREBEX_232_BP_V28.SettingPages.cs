/*
 * Builds the system-settings page model for this protocol and passes the temperature rows through
 * from HighLowTemperatureRows. GenSystemSettingPack returns an ordered list of setting packs, each
 * holding SystemConfig items whose RelayCommand handlers talk to the device. Most handlers follow
 * one path: resolve the BMS, ConfigManager, TaskManager and the CommunicationLink for the selected
 * protocol, then, only while the BMS is connected, run a background task that pauses polling, asks
 * the link for a frame, enqueues it and resumes polling. Several handlers index SystemCfgs by
 * position, and those positions match the order in which packs and items are added here. The
 * hidden module pack's export writes the module fields to a local SQLite table instead of the
 * device.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V28 : RS232Protocal
    {
        #region 系统设置
        /// <summary>
        /// 温度行：AnalyseData 把各应答的第一组读作 HT/HT1/HTR（高温），第二组读作 LT/LT1/LTR（低温）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // This only forwards to HighLowTemperatureRows and builds no temperature rows itself.
            return HighLowTemperatureRows();
        }

        /// <summary>
        /// Returns a new collection on each call, with packs in a fixed order: voltage (0), current
        /// (1), cell count (2), start-up current (3), intermittent charge (4), capacity (5), cycle
        /// count (6), product info (7), module info (8) and module SN (9). Handlers below reach
        /// items through SystemCfgs[n].Configs[m] using these same positions, so inserting,
        /// removing or moving a pack or an item here shifts what those lines read and write.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packList = new ObservableCollection<SystemSettingPack>();
            //电压
            SystemSettingPack voltage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // Each voltage and current item is a text box with a Calibration command. The lambda
            // captures no entered value of its own; it passes the resolved BMS object to the link
            // method.
            var volSqlConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the command runs, not when the page is built. A
                    // protocol chosen later through ConfigManager.SelectedProtocolName is
                    // therefore the one whose link is used.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    // When the BMS is not connected the click does nothing and shows no message.
                    // The exchange runs on a thread-pool task so that stopping the poller and
                    // queuing the frame do not block the UI thread.
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // StopPolling must return true before anything is queued. If it
                            // returns false, the task ends without sending and without calling
                            // ContinuePolling. This pause, send, resume order repeats in every
                            // device handler below.
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.CalibrationReferenceVoltage(bms);
                            // Polling resumes right after the frame is queued, and this task does
                            // not wait for a reply.
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            voltage.Configs.Add(volSqlConfig);
            // Uses the same path as the base-voltage item, but CalibrationTotalVoltage builds the
            // frame.
            var totalvolSqlConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            voltage.Configs.Add(totalvolSqlConfig);

            // The voltage pack is added first, so it is SystemCfgs[0].
            packList.Add(voltage);

            SystemSettingPack volume = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // The charge-current item is the only current item with both Calibration and Reset,
            // apart from the discharge item further down.
            var speedSqlConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // A reset writes 0 into this same item and then sends the ordinary
                            // charge-current calibration frame, so a reset is a calibration with
                            // value 0. [1].Configs[0] points here: pack 1 is the current pack and
                            // item 0 is the first item added to it. The write happens on the
                            // background task, after polling has been stopped.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            volume.Configs.Add(speedSqlConfig);
            // The zero-current item has a Calibration command only, with no Reset. It is item 1 of
            // the current pack.
            var spuriousreduction = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            volume.Configs.Add(spuriousreduction);

            // The discharge item is item 2 of the current pack, after charge current (0) and zero
            // current (1).
            var discharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // As with charge current, Configs[2] is this discharge item. Setting
                            // it to 0 and then sending CalibrationDisChargingCurrent is the whole
                            // reset.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            volume.Configs.Add(discharge);
            // The current pack goes in at index 1, which the two Reset handlers above rely on.
            packList.Add(volume);

            //设置串电池数量
            SystemSettingPack bmsnum = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // The cell-count item uses Write instead of Calibration, on the same pause, send,
            // resume path, and SetNumberOfBattery builds the frame.
            var NumberOfBatteries = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmg.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            bmsnum.Configs.Add(NumberOfBatteries);
            packList.Add(bmsnum);

            //开机电流设置
            SystemSettingPack noncapacity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            // The start-up current item is the first with both Write and Read. Write hands the
            // whole BMS to SetCurrentLimitParameters.
            var allCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                }),
                //读取命令
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            // Read sends a request only for bms.SelectPack. Nothing in this lambda
                            // handles the reply.
                            var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            allCapacity.SetItemSource(1, 1, 430);
            noncapacity.Configs.Add(allCapacity);

            // Unlike the other items, this one is built with a string key and GlobalMaster rather
            // than BmsInstance. The Write handler looks it up again by the same literal key, so
            // both literals must stay identical.
            var StartUpGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // No ConfigManager or link is resolved here, because ControlCommand is a
                    // method of this protocol class.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // The checkbox state chooses the command for the selected pack. BValue
                            // true sends ControlCategory.OpenLimitGear, and false sends
                            // CloseLimitGear.
                            var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OpenLimitGear : ControlCategory.CloseLimitGear, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                }),
                //读取命令
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            // Read sends nothing to the device. On a connected BMS it only sets
                            // DefaultStatus to true from a background task, without stopping
                            // polling.
                            DefaultStatus = true;
                        });
                })
            };
            StartUpGear.SetItemSource(5, 1, 100);
            noncapacity.Configs.Add(StartUpGear);
            packList.Add(noncapacity);

            //设置间歇充电电量
            SystemSettingPack Intermitentcharge = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // Intermittent charge is the only combo-box item in this method. Its Write command
            // hands the BMS to SetCapacityReleasePercentage.
            var Intermitent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            Intermitent.SetItemSource(75, 1, 96);
            Intermitentcharge.Configs.Add(Intermitent);
            packList.Add(Intermitentcharge);
            //电量信息――读写
            SystemSettingPack Electricity = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),

            };
            // Remaining, full and design capacity have no commands of their own. The pack-level
            // Read and Write set below act on all three together.
            var Remaining = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            Electricity.Configs.Add(Remaining);
            var Fully = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            Electricity.Configs.Add(Fully);
            var Design = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            Electricity.Configs.Add(Design);

            // HasRead and HasWrite switch on the pack-level commands assigned just below. Without
            // them, the three capacity text boxes would have no way to reach the device.
            Electricity.HasRead = true;
            Electricity.HasWrite = true;
            // Write passes the whole BMS to SetPACKCapacityInfo on the usual pause, send, resume
            // path.
            Electricity.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        var pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling();
                    });
            });
            // Read requests capacity information only for the selected pack.
            Electricity.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling();
                    });
            });

            packList.Add(Electricity);

            //循环次数
            SystemSettingPack Circle = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            // The cycle-count item is the first and only item of pack 6.
            var CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();

                    // The range check runs before any service is resolved and before the
                    // connection test. A value from 0 to 65534 passes, so 65534 is sent, while
                    // 65535 or any negative value is dropped silently with no message.
                    // [6].Configs[0] is this cycle-count item.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                        if (bms.IsConnect)
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling())
                                    return;

                                var pack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);

                                taskManager.ContinuePolling();
                            });
                    }

                })
            };
            CircleTimes.SetItemSource(0, 1, 65535);
            Circle.Configs.Add(CircleTimes);
            packList.Add(Circle);

            //产品信息—读信息
            SystemSettingPack System = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // The two product-info items are text items with Write only and no Read. Each hands
            // the whole BMS to its link method.
            var BMSbarcode = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                }),
            };
            System.Configs.Add(BMSbarcode);

            // The PACK barcode item mirrors the BMS barcode item above, but
            // SetPACKProductInformation builds the frame.
            var PACKbarcode = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {

                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            var pack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);

                            taskManager.ContinuePolling();
                        });
                })
            };
            System.Configs.Add(PACKbarcode);
            // Product info is pack 7, so the hidden module pack that follows is pack 8.
            packList.Add(System);

            ConfigManager cm = BootStrapper.Resolve<ConfigManager>();

            //模块_版本信息及WIFI 
            SystemSettingPack B35 = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo")
            };
            // Local names are as they stand: MacAddress holds the module-status item (position 0),
            // and MAC holds the MAC-address item (position 1).
            var MacAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(MacAddress);

            var MAC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(MAC);
            var FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(FirmwareVersion);
            // license, rssi, ssid and password use literal labels rather than resource keys.
            var license = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(license);
            var rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(rssi);
            var ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(ssid);
            var password = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            B35.Configs.Add(password);

            B35.HasRead = true;
            //读取事件
            B35.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        var pack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling();
                    });
            });

            //导出
            B35.HasWrite = true;
            // Write does not talk to the device. It runs synchronously on whatever thread invokes
            // the command, with no connection check and no polling pause, and stores the current
            // module fields as one row in the local SQLite database.
            B35.Write = new RelayCommand(() =>
            {
                StringBuilder sqlCreateString = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS runs on every export. The first export creates
                // ModelTestInfoTable and later ones leave it unchanged. Every data column is NOT
                // NULL, and Id is assigned by AUTOINCREMENT.
                sqlCreateString.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sqlCreateString.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sqlCreateString.AppendLine("`date_time` DATE NOT NULL,"); sqlCreateString.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sqlCreateString.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,"); sqlCreateString.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sqlCreateString.AppendLine("`rssi` VARCHAR(80) NOT NULL,"); sqlCreateString.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sqlCreateString.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sqlCreateString.AppendLine(");");

                SQLiteHelper.ExecuteNonQuery(sqlCreateString.ToString());
                StringBuilder sqlAddString = new StringBuilder();
                sqlAddString.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in the yyyy-MM-dd HH:mm:ss format, quoted like the
                // other values.
                sqlAddString.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values come from pack 8 in column order: MacAddress from item 1 (the MAC item),
                // then firmware version, license, rssi, ssid and password from items 2 to 6. Item
                // 0, the module status, is not stored. Each value is wrapped in single quotes
                // after EscapeSqlValue doubles any quote inside it.
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sqlAddString.AppendLine("'" + EscapeSqlValue(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sqlAddString.AppendLine(");");
                // A positive row count from ExecuteNonQuery shows the success notice, and anything
                // else shows the Fault notice. Notice.Show is called directly here because this
                // lambda does not run on a background task, unlike the SN write handler.
                if (SQLiteHelper.ExecuteNonQuery(sqlAddString.ToString()) > 0)
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                else
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
            });
            packList.Add(B35);

            //模块SN
            SystemSettingPack SN = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN")
            };
            // The module SN pack is hidden and holds a single text item, addressed below as
            // SystemCfgs[9].Configs[0].
            var ModuleSn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true
            };
            SN.Configs.Add(ModuleSn);
            SN.HasRead = true;
            // Read follows the pause, send, resume path, with GetCloudKey building a request for
            // the selected pack.
            SN.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        var pack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling();
                    });
            });
            //B35KEY 读写命令
            SN.HasWrite = true;
            SN.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // The length check comes before StopPolling, so a rejected value never
                        // interrupts polling. 13 characters pass, while 14 show the LengthErr
                        // notice and return. The notice is marshalled to the UI thread because
                        // this code runs on a thread-pool task.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling())
                            return;

                        // SetCloudKey receives the whole BMS, after the SN length has been checked
                        // above.
                        var pack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling();
                    });
            });
            // SN is added last, at index 9, which the length check above relies on.
            packList.Add(SN);
            return packList;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, for example
        /// a'b becomes a''b. A null input returns null, and because C# string concatenation treats
        /// null as empty, the caller's "'" + null + "'" produces an empty literal ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
