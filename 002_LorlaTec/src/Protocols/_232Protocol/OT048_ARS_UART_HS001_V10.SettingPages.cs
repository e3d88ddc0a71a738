/*
 * Builds the system-settings page for this RS-232 battery protocol as an ordered collection of
 * setting packs, each holding SystemConfig entries with optional Calibration, Reset, Read, Write
 * or Connect commands; the parameter page from the base class is passed through
 * WithChargeCurrentProtect2. Most commands follow one path: resolve the BMS, ConfigManager,
 * TaskManager and the CommunicationLink for the selected protocol, do nothing unless the BMS is
 * connected, then on a pool task stop polling, queue one command and resume polling. Handlers read
 * user input back from SystemCfgs by position, so the order in which packs and entries are added
 * here must match those indices. The last five packs are hidden. Three of them build frames
 * locally as length-prefixed ASCII payloads, and one stores module details in a local SQLite table
 * instead of sending anything.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ResMgr = LorlaTec.Model.ResourceManager;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT048_ARS_UART_HS001_V10 : RS232Protocal
    {
        #region "generate setting board"

        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// Adds packs in a fixed order: 0 voltage, 1 current, 2 battery count, 3 start-up current,
        /// 4 intermittent charge, 5 capacity, 6 cycle count, 7 product info, 8 module info, 9
        /// module SN, 10 Bluetooth name, 11 SSID, 12 network connect. Handlers below index
        /// SystemCfgs by these positions, so adding, removing or reordering a pack shifts every
        /// later index they rely on.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var source = new ObservableCollection<SystemSettingPack>();

            /*电压设置*/
            var voltagePack = new SystemSettingPack(BmsInstance);

            voltagePack.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_Voltage");

            /*电压系数*/
            var voltageCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);

            voltageCfg.IsTextBox = true;
            voltageCfg.CanCalibration = true;
            /*标定实现*/
            voltageCfg.Calibration = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // When the BMS is not connected the click does nothing and shows no message.
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the handler returns before anything is
                        // queued, and ContinuePolling is not called on that path.
                        if (!tm.StopPolling(true))
                            return;

                        // The link builds the frame from the whole BMS state. The handler queues
                        // it and resumes polling at once, without waiting for a reply.
                        var command = link.CalibrationReferenceVoltage(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            /*总电压*/
            var batteryVoltageCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);

            batteryVoltageCfg.IsTextBox = true;
            batteryVoltageCfg.CanCalibration = true;

            /*标定实现*/
            batteryVoltageCfg.Calibration = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        var command = link.CalibrationTotalVoltage(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            // Reference voltage is added first and total voltage second, making them Configs[0]
            // and Configs[1] of pack 0.
            voltagePack.Configs.Add(voltageCfg);
            voltagePack.Configs.Add(batteryVoltageCfg);

            source.Add(voltagePack);

            /*电流设置*/
            var currentPack = new SystemSettingPack(BmsInstance);

            currentPack.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_Current");

            /*充电电流系数*/
            var chargeCur = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);

            chargeCur.CanCalibration = true;
            chargeCur.IsTextBox = true;
            /*标定实现*/
            chargeCur.Calibration = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.CalibrationChargingCurrent(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            chargeCur.CanReset = true;
            // Reset reuses the calibration frame. It first forces this entry's SetValue to 0 and
            // then builds the same CalibrationChargingCurrent frame, so the device receives a
            // value of zero rather than the number typed in.
            chargeCur.Reset = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        // SystemCfgs[1] is the current pack and Configs[0] is chargeCur. The write
                        // only happens after StopPolling succeeds, so when polling cannot be
                        // stopped the stored value is left unchanged.
                        ouvm.SystemCfgs[1].Configs[0].SetValue = 0;
                        var command = link.CalibrationChargingCurrent(ouvm);

                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            currentPack.Configs.Add(chargeCur);
            // The zero-current entry is added between charge and discharge, which makes it
            // Configs[1] and puts the discharge entry at Configs[2]. The discharge reset depends
            // on that position.
            var conZero = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            conZero.IsTextBox = true;
            conZero.CanCalibration = true;
            conZero.Calibration = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        // Zero-current calibration has its own frame builder and, unlike the
                        // charge and discharge entries, offers no reset.
                        var command = link.CurrentZeroCalibration(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            currentPack.Configs.Add(conZero);

            var disChargeCur = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disChargeCur.CanCalibration = true;
            disChargeCur.IsTextBox = true;
            disChargeCur.Calibration = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.CalibrationDisChargingCurrent(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            disChargeCur.CanReset = true;
            // Discharge reset mirrors the charge reset: zero the stored value, then send the
            // ordinary discharge calibration frame.
            disChargeCur.Reset = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        // Index 2 refers to disChargeCur only while conZero stays at index 1 of
                        // the current pack.
                        ouvm.SystemCfgs[1].Configs[2].SetValue = 0;
                        var command = link.CalibrationDisChargingCurrent(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            currentPack.Configs.Add(disChargeCur);

            source.Add(currentPack);
            /*
             * 电池参数设置
             */

            var BMSPack = new SystemSettingPack(BmsInstance);
            BMSPack.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Battery-count entry offers Write only; SetNumberOfBattery builds its frame from the
            // whole BMS.
            var cmdBMSNumCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            cmdBMSNumCfg.IsTextBox = true;
            cmdBMSNumCfg.CanWrite = true;
            cmdBMSNumCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.SetNumberOfBattery(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            BMSPack.Configs.Add(cmdBMSNumCfg);
            source.Add(BMSPack);

            /*
             * 充电电流保护设置
             */
            var CurrentLimitPack = new SystemSettingPack(BmsInstance);
            CurrentLimitPack.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // Start-up current entry offers both Write, through SetCurrentLimitParameters built
            // from the whole BMS, and Read, through ReadCurrentLimitParameters built from the
            // selected pack only.
            var cmdCtPCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            cmdCtPCfg.SetItemSource(1, 1, 350);
            cmdCtPCfg.CanWrite = true;
            cmdCtPCfg.IsTextBox = true;
            cmdCtPCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        var command = link.SetCurrentLimitParameters(ouvm);

                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            cmdCtPCfg.CanRead = true;
            cmdCtPCfg.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        // Read passes only SelectPack, so the request targets the pack currently
                        // selected rather than the whole BMS.
                        var command = link.ReadCurrentLimitParameters(ouvm.SelectPack);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            CurrentLimitPack.Configs.Add(cmdCtPCfg);

            // This entry is created with the key "0x99_0809" and a GlobalMaster resource label
            // instead of BmsInstance. The write handler looks it up again by the same key, so the
            // two strings must stay identical.
            var cmdct = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            cmdct.SetItemSource(5, 1, 100);

            // As a check box, its checked state is what the write handler reads as BValue.
            cmdct.IsCheckBox = true;
            cmdct.CanWrite = true;
            cmdct.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                // Only BMS and TaskManager are resolved because the frame is built by this class's
                // ControlCommand, not by the communication link.
                var tm = BootStrapper.Resolve<TaskManager>();
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        // Checked sends ControlCategory.LimitGearOn and unchecked sends
                        // LimitGearOff. BValue is read on the pool task after polling stops, so it
                        // reflects the box at that moment rather than at the click.
                        var command = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitGearOn : ControlCategory.LimitGearOff, ouvm.SelectPack);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            cmdct.CanRead = true;
            // Read queues no frame and leaves polling untouched; on a pool task it only sets
            // DefaultStatus to true.
            cmdct.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                        return;
                    });
            });
            CurrentLimitPack.Configs.Add(cmdct);
            source.Add(CurrentLimitPack);

            /*
             * 间歇充电设置
             */
            var cmdCap = new SystemSettingPack(BmsInstance);
            cmdCap.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            var CapReleasePercentageCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);

            // Intermittent-charge limit is a combo box whose choices come from SetItemSource. Only
            // Write is offered, through SetCapacityReleasePercentage.
            CapReleasePercentageCfg.IsComboBox = true;
            CapReleasePercentageCfg.SetItemSource(75, 1, 96);

            CapReleasePercentageCfg.CanWrite = true;
            CapReleasePercentageCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.SetCapacityReleasePercentage(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            cmdCap.Configs.Add(CapReleasePercentageCfg);
            source.Add(cmdCap);

            /*
             * 容量信息设置
             */
            var cmdPACK = new SystemSettingPack(BmsInstance);
            cmdPACK.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_Electricity");

            // The three capacity entries carry no commands of their own. The pack-level Read and
            // Write below handle all three at once.
            var RemainingCapacityCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            RemainingCapacityCfg.IsTextBox = true;
            cmdPACK.Configs.Add(RemainingCapacityCfg);

            var FullyCapacityCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            FullyCapacityCfg.IsTextBox = true;
            cmdPACK.Configs.Add(FullyCapacityCfg);

            var DesignCapacityCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            DesignCapacityCfg.IsTextBox = true;
            cmdPACK.Configs.Add(DesignCapacityCfg);

            // HasRead and HasWrite put the Read and Write buttons on the pack itself, so one click
            // covers remaining, full and design capacity through a single command.
            cmdPACK.HasRead = true;
            cmdPACK.HasWrite = true;
            cmdPACK.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.SetPACKCapacityInfo(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            cmdPACK.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        // The capacity read, like the other reads, addresses only the selected
                        // pack.
                        var command = link.GetPACKCapacityInfo(ouvm.SelectPack);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            source.Add(cmdPACK);

            /*
             * 循环次数设置
             */
            var cmdCIR = new SystemSettingPack(BmsInstance);
            cmdCIR.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_Circle");

            var cmdCIRCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cmdCIRCfg.SetItemSource(0, 1, 65535);
            cmdCIRCfg.IsTextBox = true;
            cmdCIRCfg.CanWrite = true;
            cmdCIRCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is the cycle pack by position. Values 0 through 65534 pass; 65535
                // or a negative number is dropped with no message and no frame. For example, 300
                // passes the guard and is sent through SetNumberOfCharges.
                if (ouvm.SystemCfgs[6].Configs[0].SetValue < 65535 && ouvm.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var tm = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (ouvm.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!tm.StopPolling(true))
                                return;

                            var command = link.SetNumberOfCharges(ouvm);
                            tm.Transfer_Enqueue(command);
                            tm.ContinuePolling(true);
                            return;
                        });
                }
            });
            cmdCIR.Configs.Add(cmdCIRCfg);
            source.Add(cmdCIR);

            /*
                 * 产品信息设置
                 */
            var batInfoPack = new SystemSettingPack(BmsInstance);
            batInfoPack.Title = ResMgr.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // Both product-info entries are write-only text boxes, each sent by its own link
            // method: BMS information first, PACK information second.
            var cmdBCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            cmdBCfg.IsText = true;
            cmdBCfg.IsTextBox = true;
            cmdBCfg.CanWrite = true;
            cmdBCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.SetBMSProductInformation(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            batInfoPack.Configs.Add(cmdBCfg);

            var cmdPCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            cmdPCfg.IsText = true;
            cmdPCfg.IsTextBox = true;
            cmdPCfg.CanWrite = true;
            cmdPCfg.CanWrite = true;
            cmdPCfg.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;

                        var command = link.SetPACKProductInformation(ouvm);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });

            batInfoPack.Configs.Add(cmdPCfg);
            source.Add(batInfoPack);

            var cmd99_0709 = BootStrapper.Resolve<ConfigManager>();

            /*
             * 新板卡配置项
             */
            var cmdp = new SystemSettingPack(BmsInstance);
            // Module-info pack is hidden. Its seven entries, in order, are status, MAC, firmware
            // version, license, rssi, ssid and password, and the write handler maps Configs[1] to
            // Configs[6] onto the table columns in that order.
            cmdp.IsHide = true;
            cmdp.Title = ResMgr.Current.GetStringResourceByKey("B35ModuleInfo");

            var cmdB = new SystemConfig(ResMgr.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            cmdB.IsText = true;
            cmdB.IsTextBox = true;
            cmdp.Configs.Add(cmdB);

            var cmdMCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            cmdMCfg.IsText = true;
            cmdMCfg.IsTextBox = true;
            cmdp.Configs.Add(cmdMCfg);

            var cmdcVCfg = new SystemConfig(ResMgr.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            cmdcVCfg.IsText = true;
            cmdcVCfg.IsTextBox = true;
            cmdp.Configs.Add(cmdcVCfg);

            var cmdll = new SystemConfig("license", 0, BmsInstance);
            cmdll.IsText = true;
            cmdll.IsTextBox = true;
            cmdp.Configs.Add(cmdll);

            var cmdrr = new SystemConfig("rssi", 0, BmsInstance);
            cmdrr.IsText = true;
            cmdrr.IsTextBox = true;
            cmdp.Configs.Add(cmdrr);

            var cmdss = new SystemConfig("ssid", 0, BmsInstance);
            cmdss.IsText = true;
            cmdss.IsTextBox = true;
            cmdp.Configs.Add(cmdss);

            var cmdpwd = new SystemConfig("password", 0, BmsInstance);
            cmdpwd.IsText = true;
            cmdpwd.IsTextBox = true;
            cmdp.Configs.Add(cmdpwd);

            cmdp.HasRead = true;
            cmdp.HasWrite = true;
            // Read fetches these values from the device through GetSpecialPara for the selected
            // pack.
            cmdp.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        var command = link.GetSpecialPara(ouvm.SelectPack);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            // Write does not talk to the device and starts no task. It creates ModelTestInfoTable
            // if needed, inserts one row built from the entries above, and reports the outcome
            // with a notice.
            cmdp.Write = new RelayCommand(() =>
            {
                var builder = new StringBuilder();
                // IF NOT EXISTS makes this statement do nothing once the table exists, so it can
                // run before every insert.
                builder.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                builder.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                builder.AppendLine("`date_time` DATE NOT NULL,");
                builder.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`License` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                builder.AppendLine("`Password` VARCHAR(80) NOT NULL");
                builder.AppendLine(");");

                SQLiteHelper.ExecuteNonQuery(builder.ToString());

                builder = new StringBuilder();
                builder.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as year-month-day hour:minute:second with
                // a 24-hour clock.
                builder.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Values come from BmsInstance.SystemCfgs[8], the module-info pack, with
                // Configs[1] through Configs[6] in the same order as the column list. Each passes
                // through EscapeSqlText before being wrapped in single quotes.
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                builder.AppendLine(");");
                // A result above zero shows the success notice; zero or less shows the Fault
                // notice.
                if (SQLiteHelper.ExecuteNonQuery(builder.ToString()) > 0)
                {
                    // No dispatcher call is used here because this handler starts no task, unlike
                    // the background handlers that marshal their notices.
                    Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResMgr.Current.GetStringResourceByKey("WriteParameter"), 3d, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("Fault"), ResMgr.Current.GetStringResourceByKey("WriteParameter"), 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            });
            source.Add(cmdp);

            /*
             * 云密钥
             */
            var cloudKeyPack = new SystemSettingPack(BmsInstance);
            cloudKeyPack.IsHide = true;
            // Module-SN pack is hidden and has one text entry at Configs[0], read and written at
            // pack level.
            cloudKeyPack.Title = ResMgr.Current.GetStringResourceByKey("B35ModuleSN");

            var cmdcloud = new SystemConfig(ResMgr.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            cmdcloud.IsText = true;
            cmdcloud.IsTextBox = true;
            cloudKeyPack.Configs.Add(cmdcloud);
            cloudKeyPack.HasRead = true;
            cloudKeyPack.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!tm.StopPolling(true))
                            return;
                        // Read requests the key for the selected pack through GetCloudKey.
                        var command = link.GetCloudKey(ouvm.SelectPack);
                        tm.Transfer_Enqueue(command);
                        tm.ContinuePolling(true);
                        return;
                    });
            });
            cloudKeyPack.HasWrite = true;
            cloudKeyPack.Write = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs on the pool task before polling is touched. More
                        // than 13 characters only shows LengthErr, so 13 characters is the longest
                        // value sent, and polling is neither stopped nor resumed on that path.
                        if (ouvm.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this code runs on
                            // a pool task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("LengthErr"), ResMgr.Current.GetStringResourceByKey("写入参数"), 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!tm.StopPolling(true))
                                return;

                            var command = link.SetCloudKey(ouvm);
                            tm.Transfer_Enqueue(command);
                            tm.ContinuePolling(true);
                        }
                        return;
                    });
            });
            source.Add(cloudKeyPack);

            /*
             * Bluethooth write
             */
            var btPack = new SystemSettingPack(BmsInstance);
            // Bluetooth pack is hidden. The name sits at Configs[0] and rssi at Configs[1], and
            // Read sends the typed name to the device.
            btPack.IsHide = true;
            btPack.Title = ResMgr.Current.GetStringResourceByKey("ForBlueToothName");

            var btcmdB = new SystemConfig(ResMgr.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            btcmdB.IsText = true;
            btcmdB.IsTextBox = true;
            btPack.Configs.Add(btcmdB);

            var btcmdR = new SystemConfig("rssi", 0, BmsInstance);
            btcmdR.IsText = true;
            btcmdR.IsTextBox = true;
            btPack.Configs.Add(btcmdR);

            btPack.HasRead = true;
            btPack.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name shows a prompt and sends nothing, leaving polling
                        // as it was.
                        if (string.IsNullOrEmpty(ouvm.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("PleaseInput") + ResMgr.Current.GetStringResourceByKey("BlueToothName"), ResMgr.Current.GetStringResourceByKey("读取参数"), 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // From here the frame is built locally with GenB35CMD and GenCommand
                            // rather than by the communication link.
                            if (!tm.StopPolling(true)) return;
                            var command = new SendPack();

                            // The same command byte is passed to GenCommand and stored in
                            // SendPack.Cmd, so both stay in step.
                            byte _CMD = 0x67;
                            string data = ouvm.SystemCfgs[10].Configs[0].SetStrValue;

                            // The payload is one length byte followed by the ASCII text. For
                            // example, "AB" gives three bytes: 2, 0x41, 0x42.
                            var temBuffer = new byte[data.Length + 1];

                            // The cast keeps only the low 8 bits of the length, so 300 characters
                            // would give 44. Encoding.ASCII yields one byte per character, so the
                            // copy fills the rest of the buffer exactly.
                            temBuffer[0] = (byte)data.Length;
                            var bluetooth = Encoding.ASCII.GetBytes(data);
                            Array.Copy(bluetooth, 0, temBuffer, 1, bluetooth.Length);

                            // The Bluetooth, SSID and connect handlers differ only in payload,
                            // code and config index. Each passes the payload and its code to
                            // GenB35CMD, then frames the result with the BMS address.
                            var Bpack = GenB35CMD(temBuffer, 0x0F04);

                            var cmd = GenCommand(Bpack, ouvm.Adr, _CMD);

                            command.Command = cmd;
                            command.Cmd = _CMD;

                            tm.Transfer_Enqueue(command);
                            // Polling stays paused for three seconds after the frame is queued
                            // before it resumes. The sleep blocks only the pool thread.
                            Thread.Sleep(3000);

                            tm.ContinuePolling(true);
                        }
                        return;
                    });
            });
            source.Add(btPack);

           
            /*
             * SSID
             */
            var ssidPack = new SystemSettingPack(BmsInstance);
            ssidPack.IsHide = true;
            ssidPack.Title = ResMgr.Current.GetStringResourceByKey("ForSSID");

            var ssidcmdB = new SystemConfig(ResMgr.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ssidcmdB.IsText = true;
            ssidcmdB.IsTextBox = true;
            ssidPack.Configs.Add(ssidcmdB);

            var ssidcmdR = new SystemConfig("rssi", 0, BmsInstance);
            ssidcmdR.IsText = true;
            ssidcmdR.IsTextBox = true;
            ssidPack.Configs.Add(ssidcmdR);

            ssidPack.HasRead = true;
            ssidPack.Read = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID read is the Bluetooth handler again, using SystemCfgs[11] and
                        // its own code for GenB35CMD.
                        if (string.IsNullOrEmpty(ouvm.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("PleaseInput") + ResMgr.Current.GetStringResourceByKey("SSID"), ResMgr.Current.GetStringResourceByKey("读取参数"), 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!tm.StopPolling(true)) return;
                            var command = new SendPack();

                            byte _CMD = 0x67;
                            string data = ouvm.SystemCfgs[11].Configs[0].SetStrValue;

                            var temBuffer = new byte[data.Length + 1];

                            temBuffer[0] = (byte)data.Length;
                            var bluetooth = Encoding.ASCII.GetBytes(data);
                            Array.Copy(bluetooth, 0, temBuffer, 1, bluetooth.Length);

                            var Bpack = GenB35CMD(temBuffer, 0x0F05);

                            var cmd = GenCommand(Bpack, ouvm.Adr, _CMD);

                            command.Command = cmd;
                            command.Cmd = _CMD;

                            tm.Transfer_Enqueue(command);
                            Thread.Sleep(3000);

                            tm.ContinuePolling(true);
                        }
                        return;
                    });
            });
            source.Add(ssidPack);

            /*
             * Connect to Network
             */
            var conPack = new SystemSettingPack(BmsInstance);
            conPack.IsHide = true;
            // The title is a literal string rather than a resource key, and the prompts below are
            // also built partly from literals.
            conPack.Title = "Connect Network";

            var ssidcmd = new SystemConfig("ssid", 0, BmsInstance);
            ssidcmd.IsText = true;
            ssidcmd.IsTextBox = true;
            conPack.Configs.Add(ssidcmd);

            var pwdcmd = new SystemConfig("password", 0, BmsInstance);
            pwdcmd.IsText = true;
            pwdcmd.IsTextBox = true;
            conPack.Configs.Add(pwdcmd);
            // HasConnect gives this pack a Connect command instead of pack-level Read or Write.
            conPack.HasConnect = true;
            conPack.Connect = new RelayCommand(() =>
            {
                var ouvm = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (ouvm.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked before the password. Each missing field gets its own
                        // prompt, and nothing is sent until both are filled.
                        if (string.IsNullOrEmpty(ouvm.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(ouvm.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResMgr.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!tm.StopPolling(true)) return;
                            var command = new SendPack();

                            byte _CMD = 0x67;
                            string ssid = ouvm.SystemCfgs[12].Configs[0].SetStrValue;
                            string pwd = ouvm.SystemCfgs[12].Configs[1].SetStrValue;

                            // The payload holds two length-prefixed fields back to back. SSID "ab"
                            // and password "xyz" give seven bytes: 2, 'a', 'b', 3, 'x', 'y', 'z'.
                            var temBuffer = new byte[ssid.Length + pwd.Length + 2];

                            temBuffer[0] = (byte)ssid.Length;
                            var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(ssidBytes, 0, temBuffer, 1, ssidBytes.Length);

                            // The password length goes at index ssid.Length + 1, which is 3 in
                            // that example, and its text starts at index 4. These offsets rely on
                            // the ASCII byte count equalling the string length.
                            temBuffer[ssid.Length + 1] = (byte)pwd.Length;
                            var pwdBytes = Encoding.ASCII.GetBytes(pwd);
                            Array.Copy(pwdBytes, 0, temBuffer, ssid.Length + 2, pwdBytes.Length);

                            var Bpack = GenB35CMD(temBuffer, 0x0F03);

                            var cmd = GenCommand(Bpack, ouvm.Adr, _CMD);

                            command.Command = cmd;
                            command.Cmd = _CMD;

                            tm.Transfer_Enqueue(command);
                            // As with the other locally built frames, polling is held off for
                            // three seconds before resuming.
                            Thread.Sleep(3000);

                            tm.ContinuePolling(true);
                        }
                        return;
                    });
            });
            source.Add(conPack);

            // The handlers above index SystemCfgs by the positions in which packs were added to
            // this collection.
            return source;
        }

        /// <summary>
        /// Doubles every single quote so the value fits inside a single-quoted SQL literal; "it's"
        /// becomes "it''s". A null value becomes an empty string, so a missing field is stored as
        /// ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
        #endregion
    }
}
