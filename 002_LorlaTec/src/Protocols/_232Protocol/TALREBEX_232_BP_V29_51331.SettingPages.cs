/*
 * Builds this protocol's settings screen as an ObservableCollection of SystemSettingPack groups.
 * Each group holds SystemConfig rows and RelayCommands for calibrate, reset, read, write or
 * connect. Nearly every command resolves the shared BMS, ConfigManager, TaskManager and
 * CommunicationLink when it runs, and returns if the BMS is not connected. On a pool thread it
 * then pauses polling, enqueues one frame and resumes polling. Several handlers reach their input
 * through bms.SystemCfgs[pack].Configs[row] by position, so the order in which packs and rows are
 * added here fixes those indices. One write stores module data in a local SQLite table instead of
 * sending it to the device.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Command;
using System.IO.Ports;
using System.Windows.Media.Animation;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_51331 : RS232Protocal
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal; for example
        /// it's becomes it''s. Null comes back as null, and the string concatenation at the call
        /// sites turns that into an empty literal ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns 13 packs in a fixed order: 0 Voltage, 1 Current, 2 battery count, 3 current
        /// parameters, 4 intermittent charging, 5 capacity, 6 cycle count, 7 product info, 8 module
        /// info, 9 module SN, 10 Bluetooth name, 11 SSID, 12 connect network. Each call builds new
        /// packs, rows and command instances.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var list = new ObservableCollection<SystemSettingPack>();

            #region Voltage
            // Pack index 0.
            var voltagePack = new SystemSettingPack(BmsInstance);
            voltagePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            var ibv = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), BmsInstance);
            ibv.IsTextBox = true;
            ibv.CanCalibration = true;
            // Calibration pattern shared by most commands below: resolve the services, check the
            // connection, then do the pause, enqueue and resume sequence off the UI thread.
            ibv.Calibration = new RelayCommand((Action)(() =>
            {
                // The services are resolved when the button is pressed, not when the page is
                // built, so a protocol selected since then is picked up through
                // SelectedProtocolName.
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // Checked on the calling thread before any task starts, so a disconnected BMS gets
                // no frame and no polling pause.
                if (!bms.IsConnect) return;
                // The pause, enqueue and resume sequence runs on a pool thread, so the UI thread
                // is not held while polling is stopped.
                Task.Factory.StartNew(() =>
                {
                    // If polling cannot be stopped, nothing is enqueued and ContinuePolling is not
                    // called, so the polling state stays as StopPolling left it.
                    if (taskManager.StopPolling(true) == false) return;
                    var cmd = link.CalibrationReferenceVoltage(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    // Polling resumes as soon as the frame is queued; it does not wait for any
                    // reply.
                    taskManager.ContinuePolling(true);
                });
            }));
            voltagePack.Configs.Add(ibv);

            // Same sequence as the reference-voltage row; only the link method that builds the
            // frame differs.
            var tv = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), BmsInstance);
            tv.IsTextBox = true;
            tv.CanCalibration = true;
            tv.Calibration = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;

                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    var cmd = link.CalibrationTotalVoltage(bms);

                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);
                });
            }));
            voltagePack.Configs.Add(tv);

            list.Add(voltagePack);
            #endregion

            #region Current
            // Pack index 1. Its row order (0 charge, 1 zero, 2 discharge) is what the two Reset
            // handlers below index into.
            var currentPack = new SystemSettingPack(BmsInstance);
            currentPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            var chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), BmsInstance);
            chargeCurrent.CanCalibration = true;
            chargeCurrent.IsTextBox = true;
            chargeCurrent.Calibration = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;
                    var cmd = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);
                });
            }));
            chargeCurrent.CanReset = true;
            // Reset reuses the charge calibration frame, but first forces the row's target value
            // to zero.
            chargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;
                    // SystemCfgs[1].Configs[0] is the chargeCurrent row by construction order. It
                    // is set before the frame is built, so anything CalibrationChargingCurrent
                    // reads from that row sees 0.
                    bms.SystemCfgs[1].Configs[0].SetValue = 0;
                    var cmd = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);
                });
            });
            currentPack.Configs.Add(chargeCurrent);

            var zero_current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), BmsInstance);
            zero_current.IsTextBox = true;
            zero_current.CanCalibration = true;
            zero_current.Calibration = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;
                    // Same sequence; the frame comes from CurrentZeroCalibration.
                    var cmd = link.CurrentZeroCalibration(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);
                });
            }));
            currentPack.Configs.Add(zero_current);

            var dis_chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), BmsInstance);
            dis_chargeCurrent.CanCalibration = true;
            dis_chargeCurrent.IsTextBox = true;
            dis_chargeCurrent.Calibration = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;


                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;
                    var cmd = link.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);

                });
            }));
            dis_chargeCurrent.CanReset = true;
            // Mirrors the charge-current Reset, but for the discharge row.
            dis_chargeCurrent.Reset = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;

                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;
                    // Configs[2] is dis_chargeCurrent, the third row added to the Current pack;
                    // changing the row order would zero a different row.
                    bms.SystemCfgs[1].Configs[2].SetValue = 0;
                    var cmd = link.CalibrationDisChargingCurrent(bms);

                    taskManager.Transfer_Enqueue(cmd);

                    taskManager.ContinuePolling(true);

                });
            }));
            currentPack.Configs.Add(dis_chargeCurrent);

            list.Add(currentPack);
            #endregion

            #region Basic Conifguration

            // Pack index 2, holding a single writable row.
            var basicPack = new SystemSettingPack(BmsInstance);
            basicPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            var number_of_bat = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), BmsInstance);
            number_of_bat.IsTextBox = true;
            number_of_bat.CanWrite = true;
            number_of_bat.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    var cmd = link.SetNumberOfBattery(bms);
                    taskManager.Transfer_Enqueue(cmd);
                    taskManager.ContinuePolling(true);

                });
            });
            basicPack.Configs.Add(number_of_bat);

            list.Add(basicPack);
            #endregion

            #region Currnet parameters
            // Pack index 3.
            var currentParamPack = new SystemSettingPack(BmsInstance);
            currentParamPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            var current_limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), BmsInstance);
            current_limit.SetItemSource(1, 1, 350);
            current_limit.CanWrite = true;
            current_limit.IsTextBox = true;
            current_limit.Write = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    var cmd = link.SetCurrentLimitParameters(bms);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            }));

            current_limit.CanRead = true;
            // Read passes only bms.SelectPack to the link, while Write passes the whole bms.
            current_limit.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // The reply is not handled here; this only queues the request and resumes
                    // polling.
                    var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);

                    taskManager.Transfer_Enqueue(cmd);

                    taskManager.ContinuePolling(true);

                });
            });
            currentParamPack.Configs.Add(current_limit);

            // Built with a different constructor from the other rows: a string key and a
            // GlobalMaster resource lookup instead of BmsInstance. The Write handler fetches the
            // row's state again by that same key.
            var xianliu_gear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"));
            xianliu_gear.SetItemSource(5, 1, 100);
            xianliu_gear.IsCheckBox = true;
            xianliu_gear.CanWrite = true;
            // Write resolves only BMS and TaskManager. It builds its frame with this class's
            // ControlCommand instead of through a CommunicationLink.
            xianliu_gear.Write = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // The checkbox state picks the category: BValue true casts 8 to
                    // ControlCategory, false casts 9. The frame targets bms.SelectPack.
                    var cmd = ControlCommand((ControlCategory)(GlobalMaster.GetSystemConfig(("0x99_0809")).BValue ? 8 : 9), bms.SelectPack);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            }));
            xianliu_gear.CanRead = true;
            // Read sends nothing and does not pause polling. On a pool thread it only sets
            // DefaultStatus to true.
            xianliu_gear.Read = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    DefaultStatus = true;
                });
            }));
            currentParamPack.Configs.Add(xianliu_gear);

            list.Add(currentParamPack);

            #endregion

            #region Intermittent  Charging
            // Pack index 4; its single row is shown as a combo box.
            var intermittentChargingPack = new SystemSettingPack(BmsInstance);
            intermittentChargingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            var intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), BmsInstance);
            intermitentChargeLimit.IsComboBox = true;
            intermitentChargeLimit.SetItemSource(75, 1, 96);
            intermitentChargeLimit.CanWrite = true;
            intermitentChargeLimit.Write = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;

                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // The frame comes from SetCapacityReleasePercentage using the values held in
                    // bms.
                    var cmd = link.SetCapacityReleasePercentage(bms);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            }));
            intermittentChargingPack.Configs.Add(intermitentChargeLimit);

            list.Add(intermittentChargingPack);
            #endregion

            #region Electricity
            // Pack index 5. Read and Write are attached to the pack, not to its three rows, so all
            // capacity values are read or written together.
            var ElecPack = new SystemSettingPack(BmsInstance);
            ElecPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            var remain_cap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), BmsInstance);
            remain_cap.IsTextBox = true;
            ElecPack.Configs.Add(remain_cap);

            var full_cap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), BmsInstance);
            full_cap.IsTextBox = true;
            ElecPack.Configs.Add(full_cap);



            var design_cap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), BmsInstance);
            design_cap.IsTextBox = true;
            ElecPack.Configs.Add(design_cap);

            // The rows above set no Can* flags; the pack-level HasRead and HasWrite flags expose
            // these two commands instead.
            ElecPack.HasRead = true;
            ElecPack.HasWrite = true;
            ElecPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // Write hands the whole bms to SetPACKCapacityInfo; Read below passes only
                    // bms.SelectPack.
                    var cmd = link.SetPACKCapacityInfo(bms);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            });
            ElecPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    var cmd = link.GetPACKCapacityInfo(bms.SelectPack);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            });

            list.Add(ElecPack);
            #endregion

            #region Cycla
            // Pack index 6.
            var CyclaPack = new SystemSettingPack(BmsInstance);
            CyclaPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            var Cycla_time = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), BmsInstance);
            Cycla_time.SetItemSource(0, 1, 65535);
            Cycla_time.IsTextBox = true;
            Cycla_time.CanWrite = true;
            Cycla_time.Write = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is Cycla_time. Only 0 through 65534 pass; for example
                // 65535 or -1 returns at once with no frame and no notice. The range test runs
                // before the connection check.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (!bms.IsConnect) return;
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true) == false) return;

                        var cmd = link.SetNumberOfCharges(bms);


                        taskManager.Transfer_Enqueue(cmd);


                        taskManager.ContinuePolling(true);
                    });
                }
            }));
            CyclaPack.Configs.Add(Cycla_time);

            list.Add(CyclaPack);
            #endregion

            #region ProductInfo
            // Pack index 7. Both rows are text rows, each with its own Write.
            var infoPack = new SystemSettingPack(BmsInstance);
            infoPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            var bms_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), BmsInstance);
            bms_info.IsText = true;
            bms_info.IsTextBox = true;
            bms_info.CanWrite = true;
            bms_info.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // The frame comes from SetBMSProductInformation with the text held in bms.
                    var cmd = link.SetBMSProductInformation(bms);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            });
            infoPack.Configs.Add(bms_info);

            var bat_info = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), BmsInstance);
            bat_info.IsText = true;
            bat_info.IsTextBox = true;
            bat_info.CanWrite = true;
            bat_info.CanWrite = true;
            bat_info.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // Same as the BMS row, but built by SetPACKProductInformation.
                    var cmd = link.SetPACKProductInformation(bms);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            });
            infoPack.Configs.Add(bat_info);

            list.Add(infoPack);
            #endregion

            #region B35 Module Info

            BootStrapper.Resolve<ConfigManager>();



            // Pack index 8, flagged IsHide. Row order 0 status, 1 MAC, 2 firmware, 3 license, 4
            // rssi, 5 ssid, 6 password matches the Configs[1..6] reads in Write.
            var B35ModuleInfoPack = new SystemSettingPack(BmsInstance);
            B35ModuleInfoPack.IsHide = true;
            B35ModuleInfoPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            var ModuleCurrentStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), BmsInstance);
            ModuleCurrentStatus.IsText = true;
            ModuleCurrentStatus.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(ModuleCurrentStatus);

            var MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), BmsInstance);
            MACAddress.IsText = true;
            MACAddress.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(MACAddress);

            var FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), BmsInstance);
            FirmwareVersion.IsText = true;
            FirmwareVersion.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(FirmwareVersion);

            var license = new SystemConfig("license", BmsInstance);
            license.IsText = true;
            license.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(license);

            var rssi = new SystemConfig("rssi", BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(rssi);

            var moduleSsid = new SystemConfig("ssid", BmsInstance);
            moduleSsid.IsText = true;
            moduleSsid.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(moduleSsid);

            var password = new SystemConfig("password", BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            B35ModuleInfoPack.Configs.Add(password);

            B35ModuleInfoPack.HasRead = true;
            B35ModuleInfoPack.HasWrite = true;
            B35ModuleInfoPack.Read = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // Read asks the device through GetSpecialPara for the selected pack.
                    var cmd = link.GetSpecialPara(bms.SelectPack);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            }));
            // Write does not talk to the device. It runs synchronously on the calling thread, does
            // not check IsConnect and does not pause polling; it appends one row to a local SQLite
            // table.
            B35ModuleInfoPack.Write = new RelayCommand((Action)(() =>
            {
                var curTestInfo = new StringBuilder();
                // IF NOT EXISTS lets this statement run on every click: the first time it creates
                // the table, after that it changes nothing.
                curTestInfo.AppendLine($"CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                curTestInfo.AppendLine($"`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                curTestInfo.AppendLine($"`date_time` DATE NOT NULL,");
                curTestInfo.AppendLine($"`MacAddress` VARCHAR(80) NOT NULL,");
                curTestInfo.AppendLine($"`FirmwareVersion` VARCHAR(80) NOT NULL,");
                curTestInfo.AppendLine($"`License` VARCHAR(80) NOT NULL,");
                curTestInfo.AppendLine($"`rssi` VARCHAR(80) NOT NULL,");
                curTestInfo.AppendLine($"`ssid` VARCHAR(80) NOT NULL,");
                curTestInfo.AppendLine($"`Password` VARCHAR(80) NOT NULL");
                curTestInfo.AppendLine($");");
                SQLiteHelper.ExecuteNonQuery(curTestInfo.ToString());

                var sql = new StringBuilder();
                // Column order matches the values below: date first, then Configs[1] through
                // Configs[6]. The status row Configs[0] is not stored.
                sql.AppendLine($"INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Local time, formatted as yyyy-MM-dd HH:mm:ss.
                sql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // BmsInstance is read here, not the resolved BMS. A null field becomes '' through
                // EscapeSqlLiteral and string concatenation, so it does not produce NULL in the
                // SQL.
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sql.AppendLine("'" + EscapeSqlLiteral(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql.AppendLine($");");
                // A positive affected-row count shows the success notice; any other count shows
                // the Fault notice.
                if (SQLiteHelper.ExecuteNonQuery(sql.ToString()) > 0)
                {
                    Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful")}", $"{ResourceManager.Current.GetStringResourceByKey("WriteParameter")}", 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("Fault")}", $"{ResourceManager.Current.GetStringResourceByKey("WriteParameter")}", 3, MessageBoxIcon.Error);
                }
            }));

            list.Add(B35ModuleInfoPack);
            #endregion

            #region B35 Module SN
            // Pack index 9, hidden.
            var B35ModuleInfoSNPack = new SystemSettingPack(BmsInstance);
            B35ModuleInfoSNPack.IsHide = true;
            B35ModuleInfoSNPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");

            var networkSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), BmsInstance);
            networkSN.IsText = true;
            networkSN.IsTextBox = true;
            B35ModuleInfoSNPack.Configs.Add(networkSN);
            B35ModuleInfoSNPack.HasRead = true;
            B35ModuleInfoSNPack.Read = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling(true) == false) return;

                    // Read requests the key with GetCloudKey for the selected pack.
                    var cmd = link.GetCloudKey(bms.SelectPack);


                    taskManager.Transfer_Enqueue(cmd);


                    taskManager.ContinuePolling(true);
                });
            }));
            B35ModuleInfoSNPack.HasWrite = true;
            B35ModuleInfoSNPack.Write = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    // SystemCfgs[9].Configs[0] is networkSN. More than 13 characters (for example
                    // 14) shows LengthErr on the UI thread and returns before polling is paused.
                    if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("LengthErr")}", $"{ResourceManager.Current.GetStringResourceByKey("写入参数")}", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (taskManager.StopPolling(true) == false) return;

                    // The frame comes from SetCloudKey; only values of 13 characters or fewer
                    // reach this point.
                    var cmd = link.SetCloudKey(bms);


                    taskManager.Transfer_Enqueue(cmd);

                    taskManager.ContinuePolling(true);
                });
            }));

            list.Add(B35ModuleInfoSNPack);
            #endregion

            #region for Blue Tooth Name
            // Pack index 10, hidden. Unlike the packs above, its Read builds the frame here
            // instead of through the link.
            var blueNamePack = new SystemSettingPack(BmsInstance);
            blueNamePack.IsHide = true;
            blueNamePack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");

            var blueName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), BmsInstance);
            blueName.IsText = true;
            blueName.IsTextBox = true;
            blueNamePack.Configs.Add(blueName);
            var blueRssi = new SystemConfig("rssi", BmsInstance);
            blueRssi.IsText = true;
            blueRssi.IsTextBox = true;
            blueNamePack.Configs.Add(blueRssi);
            blueNamePack.HasRead = true;
            blueNamePack.Read = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    // SystemCfgs[10].Configs[0] is the name row. Null or empty shows a prompt on
                    // the UI thread and returns before polling is paused.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}", $"{ResourceManager.Current.GetStringResourceByKey("读取参数")}", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }

                    if (!taskManager.StopPolling(true)) return;
                    // Hand-built frame: the payload comes from GenB35CMD and is wrapped by
                    // GenCommand with the BMS address and command byte 0x67.
                    var sendPack = new LorlaTec.Interface.SendPack();

                    var cmd = (byte)0x67;
                    var ssid = bms.SystemCfgs[10].Configs[0].SetStrValue;
                    // Payload is a length byte followed by the ASCII bytes. For example, ABC gives
                    // a 4-byte array {3, 0x41, 0x42, 0x43}.
                    var data = new byte[ssid.Length + 1];
                    data[0] = (byte)ssid.Length;

                    var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                    Array.Copy(ssidBytes, 0, data, 1, ssidBytes.Length);

                    // The SSID and connect handlers build their frames the same way and differ
                    // only in this value: 0xF05 for SSID and 0xF03 for connect.
                    var tail = GenB35CMD(data, 0xF04);

                    var senCMD = GenCommand(tail, bms.Adr, cmd);

                    sendPack.Command = senCMD;
                    // The command byte is stored next to the finished frame in the SendPack.
                    sendPack.Cmd = cmd;

                    taskManager.Transfer_Enqueue(sendPack);

                    // Polling stays stopped for 3 seconds after the frame is queued, unlike the
                    // link-based handlers, which resume at once. This blocks the pool thread for
                    // that time.
                    Thread.Sleep(3000);

                    taskManager.ContinuePolling(true);
                });
            }));

            list.Add(blueNamePack);
            #endregion

            #region for WIFI SSID
            // Pack index 11, hidden; same flow as the Bluetooth pack but reading SystemCfgs[11].
            var ssidPack = new SystemSettingPack(BmsInstance);
            ssidPack.IsHide = true;
            ssidPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");

            var ssidConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), BmsInstance);
            ssidConfig.IsText = true;
            ssidConfig.IsTextBox = true;
            ssidPack.Configs.Add(ssidConfig);
            var rssiConfig = new SystemConfig("rssi", BmsInstance);
            rssiConfig.IsText = true;
            rssiConfig.IsTextBox = true;
            ssidPack.Configs.Add(rssiConfig);
            ssidPack.HasRead = true;
            ssidPack.Read = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    // Empty or null SSID text shows a prompt and returns before polling is paused.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("SSID")}", $"{ResourceManager.Current.GetStringResourceByKey("读取参数")}", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }

                    if (!taskManager.StopPolling(true)) return;
                    var sendPack = new LorlaTec.Interface.SendPack();

                    var cmd = (byte)0x67;
                    // Payload layout matches the Bluetooth name: a length byte, then the ASCII
                    // bytes.
                    var ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                    var data = new byte[ssid.Length + 1];
                    data[0] = (byte)ssid.Length;

                    var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                    Array.Copy(ssidBytes, 0, data, 1, ssidBytes.Length);

                    var tail = GenB35CMD(data, 0xF05);

                    var senCMD = GenCommand(tail, bms.Adr, cmd);

                    sendPack.Command = senCMD;
                    sendPack.Cmd = cmd;

                    taskManager.Transfer_Enqueue(sendPack);


                    Thread.Sleep(3000);

                    taskManager.ContinuePolling(true);
                });
            }));

            list.Add(ssidPack);

            #endregion

            #region Connect Network
            // Pack index 12, hidden. It exposes Connect instead of Read or Write, and its title is
            // a literal, not a resource lookup.
            var ConnectNetWorkPack = new SystemSettingPack(BmsInstance);
            ConnectNetWorkPack.IsHide = true;
            ConnectNetWorkPack.Title = $"Connect Network";


            var ssidName = new SystemConfig("ssid", BmsInstance);
            ssidName.IsText = true;
            ssidName.IsTextBox = true;
            ConnectNetWorkPack.Configs.Add(ssidName);
            var ssid_pw = new SystemConfig("password", BmsInstance);
            ssid_pw.IsText = true;
            ssid_pw.IsTextBox = true;
            ConnectNetWorkPack.Configs.Add(ssid_pw);
            ConnectNetWorkPack.HasConnect = true;
            ConnectNetWorkPack.Connect = new RelayCommand((Action)(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (!bms.IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    // The SSID is checked first, then the password; the first empty one shows its
                    // prompt and stops the handler.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}ssid", $"Connect Network", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}password", $"Connect Network", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }

                    if (!taskManager.StopPolling(true)) return;
                    var sendPack = new LorlaTec.Interface.SendPack();
                    var cmd = (byte)0x67;
                    var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                    var pwd = bms.SystemCfgs[12].Configs[1].SetStrValue;

                    // Payload is two length-prefixed fields back to back. For example, ssid net
                    // and password pw123 give 3+5+2 = 10 bytes: [0]=3, [1..3]=net, [4]=5,
                    // [5..9]=pw123.
                    var data = new byte[ssid.Length + pwd.Length+2];
                    data[0] = (byte)ssid.Length;
                    var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                    Array.Copy(ssidBytes, 0, data, 1, ssidBytes.Length);
                    // The password's length byte sits right after the SSID bytes, at ssid.Length +
                    // 1, and its bytes start one position later.
                    data[ssid.Length + 1] = (byte)pwd.Length;
                    var pwdBytes = Encoding.ASCII.GetBytes(pwd);
                    Array.Copy(pwdBytes, 0, data, ssid.Length + 2, pwdBytes.Length);

                    var tail = GenB35CMD(data, 0xF03);

                    var senCMD = GenCommand(tail, bms.Adr, cmd);

                    sendPack.Command = senCMD;
                    sendPack.Cmd = cmd;

                    taskManager.Transfer_Enqueue(sendPack);


                    // Same 3-second hold as the Bluetooth and SSID handlers before polling
                    // resumes.
                    Thread.Sleep(3000);

                    taskManager.ContinuePolling(true);
                });
            }));

            list.Add(ConnectNetWorkPack);
            #endregion

            // The caller receives the packs in the index order that the SystemCfgs lookups above
            // depend on.
            return list;
        }
    }
}
