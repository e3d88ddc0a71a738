/*
 * Builds the setting pages for this RS232 BMS protocol: a list of temperature row labels handed to
 * TemperatureRows, and nine titled groups of system settings whose calibrate, reset, read and
 * write actions are MvvmLight RelayCommands. Most commands resolve the BMS, ConfigManager,
 * TaskManager and the CommunicationLink registered under the selected protocol name only when they
 * run. They do nothing while the BMS is disconnected. Otherwise, on a background task, they pause
 * polling, build one SendPack, enqueue it and resume polling. The reset and cycle-count commands
 * index bms.SystemCfgs by position, matching the order in which groups and entries are added here.
 * The dirty-data checkbox instead uses this instance's ControlCommand and finds its own state by
 * key through GlobalMaster.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10 : RS232Protocal
    {
        /// <summary>
        /// 温度行：0xDD 为 chargeTemp、chargeHightTemp，0xDF 为 dischargeTemp、dischargeHightTemp，0xE1 为
        /// ltChargeTemp（充电低温），0xE7 为 chargeTemp、chargeHightTemp；未给高低的行检查同 base。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Seven label/flag pairs reach TemperatureRows in exactly this order. 0xE7 is used
            // twice: first with 2 and the CHGOT label, then with 1 and the charge temperature
            // words. Only the discharge group title and the charge low-temperature guard carry
            // true. Moving a pair or flipping a flag changes what TemperatureRows gets for that
            // slot.
            return TemperatureRows((GroupTitle(0xDD, 1, "Charge", "Temperature"), false), (GroupTitle(0xDF, 1, "Discharge", "Temperature"), true),
                (Text("CELL_CHARGE_HIGH_TEMP_GUARD"), false), (Text("CELL_DISCHARGE_HIGH_TEMP_GUARD"), false), (Text("CELL_CHARGE_LOW_TEMP_GUARD"), true),
                (GroupTitle(0xE7, 2, "CHGOT"), false), (GroupTitle(0xE7, 1, "Charge", "Temperature"), false));
        }

        /// <summary>
        /// Returns a new collection on each call, holding nine groups in a fixed order. Each
        /// SystemConfig starts at 0 and is tied to BmsInstance, except the dirty-data checkbox. The
        /// Is... flags pick the editor, and each Can... flag is set beside the command it enables.
        /// Keep the add order: the reset commands expect the current group second and the cycle
        /// group seventh in bms.SystemCfgs. They also expect the entries inside those groups to
        /// keep their positions.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemCollections = new ObservableCollection<SystemSettingPack>();
            // Voltage group: two entries that can only be calibrated, with no read or write
            // command.
            var pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var sysCfg1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sysCfg1_1.IsTextBox = true;

            sysCfg1_1.CanCalibration = true;
            // Services are resolved when the command runs, not when the page is built. So the
            // frame comes from whichever CommunicationLink is registered under the protocol name
            // selected at that moment, which need not be this instance. When IsConnect is not
            // true, the click does nothing.
            sysCfg1_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(()=> {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    // The exchange runs off the calling thread. StopPolling(true) must succeed
                    // first so that the frame is queued while polling is paused. If it returns
                    // false, the task quits without enqueuing and without calling ContinuePolling,
                    // so polling is left to whoever holds it. After the frame is queued,
                    // ContinuePolling(true) restarts the cycle.
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Calibration and write builders receive the whole BMS object, while the
                        // read builders further down receive only bms.SelectPack.
                        SendPack SP = protocal.CalibrationReferenceVoltage(bms);   
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);

            pack1.Configs.Add(sysCfg1_1);

            var sysCfg1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sysCfg1_2.IsTextBox = true;

            sysCfg1_2.CanCalibration = true;
            // Same pause, enqueue and resume sequence as the base-voltage entry, with the frame
            // built by CalibrationTotalVoltage.
            sysCfg1_2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        SendPack SP = protocal.CalibrationTotalVoltage(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);

            pack1.Configs.Add(sysCfg1_2);

            systemCollections.Add(pack1);


            // Current group. Its entries are added as charge (0), zero (1) and discharge (2). The
            // two reset commands below rely on these positions.
            var pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var sysCfg2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);

            sysCfg2_1.CanCalibration = true;
            sysCfg2_1.IsTextBox = true;
            // Calibrates the charging current with whatever value the entry holds when the frame
            // is built.
            sysCfg2_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        SendPack SP = protocal.CalibrationChargingCurrent(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysCfg2_1.CanReset = true;
            // Reset sends no dedicated command. It zeroes the entry and then reuses the
            // charging-current calibration frame.
            sysCfg2_1.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // SystemCfgs[1].Configs[0] lines up with the charge-current entry built
                        // above. The zero is written inside the task, after polling stops, so the
                        // frame built next carries 0 instead of the typed value. For example, a
                        // typed 12 is replaced by 0 before CalibrationChargingCurrent runs. If
                        // StopPolling fails, the value stays 12 and nothing is sent.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack SP = protocal.CalibrationChargingCurrent(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack2.Configs.Add(sysCfg2_1);

            // Zero-current entry at position 1 of the group. It can be calibrated but, unlike its
            // neighbours, has no reset.
            var sysCfg2_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);

            sysCfg2_3.IsTextBox = true;
            sysCfg2_3.CanCalibration = true;
            sysCfg2_3.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        SendPack SP = protocal.CurrentZeroCalibration(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack2.Configs.Add(sysCfg2_3);

            // Discharge-current entry at position 2. It has calibration and reset, mirroring the
            // charge entry.
            var sysCfg2_4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sysCfg2_4.CanCalibration = true;
            sysCfg2_4.IsTextBox = true;

            sysCfg2_4.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Discharge calibration uses its own builder, and the reset below reuses
                        // that builder after zeroing.
                        SendPack SP = protocal.CalibrationDisChargingCurrent(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysCfg2_4.CanReset = true;
            sysCfg2_4.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Configs[2] is the discharge entry only because the charge and
                        // zero-current entries are added to pack2 before it. Inserting another
                        // entry earlier in that group would make this reset zero a different
                        // setting.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack SP = protocal.CalibrationDisChargingCurrent(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack2.Configs.Add(sysCfg2_4);

            systemCollections.Add(pack2);

            // Battery-number group: one text entry with a write command and no read.
            var pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var sysCfg3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sysCfg3_1.IsTextBox = true;

            sysCfg3_1.CanWrite = true;
            sysCfg3_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        SendPack SP = protocal.SetNumberOfBattery(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);

            pack3.Configs.Add(sysCfg3_1);
            systemCollections.Add(pack3);

            // Start-up current group. Its first entry can both write and read the current-limit
            // parameters.
            var pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var sysCfg4_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            sysCfg4_1.SetItemSource(1, 1, 350);
            sysCfg4_1.CanWrite = true;
            sysCfg4_1.IsTextBox = true;
            sysCfg4_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The write goes through SetCurrentLimitParameters, and the read below
                        // through ReadCurrentLimitParameters. Both are built by the selected
                        // CommunicationLink.
                        SendPack SP = protocal.SetCurrentLimitParameters(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }

            }, false);
            sysCfg4_1.CanRead = true;
            sysCfg4_1.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The read only queues a request for the selected pack. It does not wait
                        // for or handle a reply itself.
                        SendPack SP = protocal.ReadCurrentLimitParameters(bms.SelectPack);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }

            }, false);
            pack4.Configs.Add(sysCfg4_1);
            

            //启用补全脏数据指令
            var sysCfg4_21 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            // Unlike the other entries, this one is built from a string key and a GlobalMaster
            // resource instead of BmsInstance. The write command looks the checkbox state up with
            // the same key, so the two strings must stay identical.
            sysCfg4_21.SetItemSource(5, 1, 100);
            sysCfg4_21.IsCheckBox = true;

            sysCfg4_21.CanWrite = true;
            // Only the BMS and TaskManager are resolved here, because the frame comes from this
            // class's own ControlCommand rather than the selected CommunicationLink.
            sysCfg4_21.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // BValue equal to true sends EnableDirtyDataComplement; any other value
                        // sends PreventDirtyDataComplement. Both target bms.SelectPack.
                        SendPack SP = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue == true) ? ControlCategory.EnableDirtyDataComplement : ControlCategory.PreventDirtyDataComplement, bms.SelectPack);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysCfg4_21.CanRead = true;
            // Read sends no frame and leaves polling alone. When connected, it only sets
            // DefaultStatus to true from a background task.
            sysCfg4_21.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        DefaultStatus = true;
                    });
                }

            }, false);
            pack4.Configs.Add(sysCfg4_21);

            systemCollections.Add(pack4);


            // Intermittent-charge group: one combo box fed by SetItemSource, with a write command
            // and no read.
            var pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var sysCfg5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            sysCfg5_1.IsComboBox = true;
            sysCfg5_1.SetItemSource(75, 1, 96);
            sysCfg5_1.CanWrite = true;
            sysCfg5_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The chosen value is written through SetCapacityReleasePercentage, using
                        // the whole BMS object like the other writes.
                        SendPack SP = protocal.SetCapacityReleasePercentage(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);

            pack5.Configs.Add(sysCfg5_1);
            systemCollections.Add(pack5);

            // Capacity group. The three entries have no commands of their own. HasRead and
            // HasWrite put one read and one write on the group, so remaining, full and design
            // capacity are sent or requested with a single SetPACKCapacityInfo or
            // GetPACKCapacityInfo frame.
            var pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var sysCfg6_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            sysCfg6_1_1.IsTextBox = true;

            var sysCfg6_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            sysCfg6_1_2.IsTextBox = true;

            var sysCfg6_1_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            sysCfg6_1_3.IsTextBox = true;
            pack6.Configs.Add(sysCfg6_1_1);
            pack6.Configs.Add(sysCfg6_1_2);
            pack6.Configs.Add(sysCfg6_1_3);

            pack6.HasRead = true;
            pack6.HasWrite = true;
            pack6.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        SendPack SP = protocal.SetPACKCapacityInfo(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack6.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {

                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The group read asks for capacity info of the selected pack only.
                        SendPack SP = protocal.GetPACKCapacityInfo(bms.SelectPack);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            systemCollections.Add(pack6);

            // Cycle-count group: one text entry with a write command guarded by a range check.
            var pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var sysCfg7_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            sysCfg7_1.SetItemSource(0, 1, 65535);
            sysCfg7_1.IsTextBox = true;
            sysCfg7_1.CanWrite = true;
            sysCfg7_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] matches the cycle entry, because pack7 is the seventh
                // group added. The check admits 0 through 65534. For example, 65535 or -1 returns
                // silently without sending. It runs before the connection check and before polling
                // is paused, so a rejected value never touches the link.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cManager = BootStrapper.Resolve<ConfigManager>();
                    var tManager = BootStrapper.Resolve<TaskManager>();
                    var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() => {
                            if (!tManager.StopPolling(true)) { return; }
                            SendPack SP = protocal.SetNumberOfCharges(bms);
                            tManager.Transfer_Enqueue(SP);
                            tManager.ContinuePolling(true);
                        });
                    }
                }

            }, false);
            pack7.Configs.Add(sysCfg7_1);

            systemCollections.Add(pack7);

            // Product-info group: two text entries, each with its own write and no read.
            var pack8 = new SystemSettingPack(BmsInstance);
            pack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var sysCfg8_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);

            sysCfg8_1.IsText = true;
            sysCfg8_1.IsTextBox = true;
            sysCfg8_1.CanWrite = true;
            sysCfg8_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The first entry writes through SetBMSProductInformation.
                        SendPack SP = protocal.SetBMSProductInformation(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack8.Configs.Add(sysCfg8_1);

            var sysCfg8_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            sysCfg8_2.IsText = true;
            sysCfg8_2.IsTextBox = true;
            sysCfg8_2.CanWrite = true;
            sysCfg8_2.CanWrite = true;
            sysCfg8_2.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => { 
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // The second entry writes through SetPACKProductInformation.
                        SendPack SP = protocal.SetPACKProductInformation(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack8.Configs.Add(sysCfg8_2);
            systemCollections.Add(pack8);

            //BMS低SOC停机点，高SOC停机点
            var pack9 = new SystemSettingPack(BmsInstance);
            // Each threshold has its own read and write commands. Reads target bms.SelectPack, and
            // writes pass the whole BMS. The low and high thresholds go through separate Get/Set
            // builders, so one button never sends both.
            pack9.Title = ResourceManager.Current.GetStringResourceByKey("SOCThreshold");
            var sysCfg9_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LowSOCStopThreshold"), 0, BmsInstance);
            sysCfg9_1.IsTextBox = true;
            sysCfg9_1.CanWrite = true;
            sysCfg9_1.CanRead = true;
            sysCfg9_1.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Requests the low cut-off parameters for the selected pack.
                        SendPack SP = protocal.GetLowBatteryCutOffParameters(bms.SelectPack);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysCfg9_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Writes the low threshold through SetLowBatteryCutOffParameters.
                        SendPack SP = protocal.SetLowBatteryCutOffParameters(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack9.Configs.Add(sysCfg9_1);

            var sysCfg9_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("HighSOCStopThreshold"), 0, BmsInstance);
            sysCfg9_2.IsTextBox = true;
            sysCfg9_2.CanWrite = true;
            sysCfg9_2.CanRead = true;
            sysCfg9_2.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Requests the high cut-off parameters for the selected pack.
                        SendPack SP = protocal.GetHighBatteryCutOffParameters(bms.SelectPack);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysCfg9_2.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cManager = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cManager.SelectedProtocolName);
                if (bms.IsConnect == true)
                {
                    Task.Factory.StartNew(() => {
                        if (!tManager.StopPolling(true)) { return; }
                        // Writes the high threshold through SetHighBatteryCutOffParameters.
                        SendPack SP = protocal.SetHighBatteryCutOffParameters(bms);
                        tManager.Transfer_Enqueue(SP);
                        tManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack9.Configs.Add(sysCfg9_2);
            systemCollections.Add(pack9);

            // Building this collection sends nothing. Every frame is produced only when one of the
            // commands above runs.
            return systemCollections;
        }

        }
}
