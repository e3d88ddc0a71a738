/*
 * Builds the settings screens for one serial battery-management protocol: the rows of the voltage
 * and temperature protection forms, and an ordered list of titled setting packs whose rows and
 * buttons are bound to RelayCommands. Nearly every device action follows one path: resolve the
 * shared BMS, ConfigManager, TaskManager and CommunicationLink from BootStrapper, act only while
 * connected, then on a background task pause polling, queue one SendPack, and resume polling. Some
 * frames come from CommunicationLink methods and others are framed here with GenCommand and
 * GenB35CMD. Handlers read user input back from bms.SystemCfgs by pack index and row index, so the
 * order in which packs and rows are added matters. One pack writes to a local SQLite table instead
 * of the device.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using UnitsNet;
using UnitsNet.Units;
using LorlaTec.Enums;
using System.Data.SQLite;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V34: RS232Protocal
    {
     
        #region 系统参数
        /// <summary>
        /// 电压行：0xD1 为 OverVoltage，0xD3 为 UnderVoltage，0xD5 为 UnderCytlPowerVoltage，0xD7 为 UnderCellVoltage。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Each tuple pairs a row label with a flag that is passed straight to VoltageRows. The
            // flag is false for the over-voltage row and true for the three under-voltage rows.
            return VoltageRows((GroupTitle(0xD1, 0, "OVP"), false), (GroupTitle(0xD3, 0, "UVP"), true), (GroupTitle(0xD5, 0, "UVP"), true),
                (Text("CellUV"), true));
        }

        /// <summary>
        /// 温度行：0xDD 为 OverTempCell1、OverTempEnvMin，0xDF 为 OverTempCell2、OverTempBMSAndActuator，0xE1 为
        /// OverTempEnvMax，0xE7 为 UnderTempEnvMax、UnderTempEnvMin。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Seven tuples go to TemperatureRows in the order the summary above lists the
            // registers. The flag is true only for the two under-temperature rows at the end.
            return TemperatureRows((Text("Cell", "OTP") + " 1", false), (Text("Cell", "OTP") + " 2", false), (Text("MINENVTemp", "OTP"), false),
                ("BMS " + Text("OTP"), false), (Text("MAXENVTemp", "OTP"), false), (Text("MINENVTemp", "UTP"), true), (Text("MAXENVTemp", "UTP"), true));
        }

        /// <summary>
        /// The packs are added in a fixed order, and that order is their index. Handlers below
        /// reach values as bms.SystemCfgs[n] with n from 0 (voltage) to 13 (equilibrium), which
        /// matches the position at which each pack is added here. Inserting, removing or reordering
        /// a pack shifts every later index.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = new ObservableCollection<SystemSettingPack>();
            // Each pack and row is built against BmsInstance. The command bodies resolve BMS again
            // from BootStrapper at the moment they run.
            SystemSettingPack pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // One variable is reused for every row. Each row must be added to its pack before the
            // variable is reassigned, or the earlier row is lost.
            SystemConfig sysConfig;

            // Calibration rows are text boxes with a Calibration command and no Write. The value
            // typed into the row is what the matching CommunicationLink calibration method is
            // expected to read from bms.
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            sysConfig.CanCalibration = true;
            // All commands are created with a second argument of false, which MvvmLight's
            // RelayCommand treats as keepTargetAlive.
            sysConfig.Calibration = new RelayCommand(() =>
            {
                // Services are resolved each time the button is pressed rather than captured when
                // the page is built. The link is keyed by the protocol name selected at that
                // moment.
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected the button does nothing and gives no notice.
                if (bms.IsConnect)
                {
                    // The serial exchange runs off the UI thread, so the polling stop and start do
                    // not block the interface.
                    Task.Factory.StartNew(() => 
                    {
                        // If polling cannot be stopped, nothing is sent and polling is not resumed
                        // by this handler. The command is only queued while polling is paused, so
                        // it does not interleave with poll traffic.
                        if (!taskManager.StopPolling(true)) return;
                    
                        var cmd = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        // Polling is resumed right after the command is queued. The handler does
                        // not wait for a reply.
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);

            // The total-voltage calibration uses the same pause, queue and resume sequence as the
            // base-voltage row, but calls a different link method.
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            sysConfig.CanCalibration = true;
            sysConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => 
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);

            // The voltage pack becomes index 0 in the list.
            packs.Add(pack);

            #region  充电电流
            // The current pack becomes index 1. Its rows are charge current at row 0, zero current
            // at row 1 and discharge current at row 2, and the Reset handlers depend on these row
            // positions.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            sysConfig.CanCalibration = true;
            sysConfig.IsTextBox = true;
            // Charge-current calibration sends the value typed into row 0 through
            // CalibrationChargingCurrent.
            sysConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => 
                    {
                        if (!taskManager.StopPolling(true)) return;                        
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Reset reuses the calibration frame with the value forced to zero, instead of using a
            // separate reset command.
            sysConfig.CanReset = true;
            sysConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The value is zeroed inside the background task after polling stops, so
                        // the calibration frame built on the next line is made from 0.0.
                        // SystemCfgs[1].Configs[0] is this charge-current row, which also clears
                        // what the user typed.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            // Zero-current calibration has no Reset button. CurrentZeroCalibration is called with
            // the whole bms, the same as the other calibrations.
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            sysConfig.CanCalibration = true;
            sysConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            // The discharge-current row sits at position 2 of the current pack, which is why its
            // Reset below writes Configs[2].
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sysConfig.CanCalibration = true;
            sysConfig.IsTextBox = true;
            sysConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysConfig.CanReset = true;
            sysConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SystemCfgs[1].Configs[2] is the discharge-current row, so the reset
                        // frame carries 0.0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);
            #endregion

            #region 电池数设置
            // Pack index 2 has a single writable battery-count text box. Its value goes to the
            // device only through SetNumberOfBattery.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            sysConfig.CanWrite = true;
            sysConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => 
                    {
                        if (!taskManager.StopPolling(true)) return;                                                                          
                        var cmd = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);
            #endregion

            // Pack index 3 holds the start-up current row and the limit-gear check box.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The start-up current row is given an item source of (1, 1, 350). The Write handler
            // does not check the typed value against it before sending.
            sysConfig.SetItemSource(1, 1, 350);
            sysConfig.CanWrite = true;
            sysConfig.IsTextBox = true;
            sysConfig.Write = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // SetCurrentLimitParameters takes the whole bms, while the matching Read
                        // passes only bms.SelectPack.
                        var cmd = link.SetCurrentLimitParameters(bms);

                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysConfig.CanRead = true;
            sysConfig.Read = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

						// The read is addressed by the selected pack. The reply is not handled
						// here, and this handler only queues the request.
						var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
						taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            // This row uses the id-based constructor so it can be looked up by the key "0x99_0809"
            // through GlobalMaster. The Write handler finds its check-box state that way, not by
            // index.
            sysConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            sysConfig.SetItemSource(5, 1, 100);
            sysConfig.IsCheckBox = true;
            sysConfig.CanWrite = true;
            // This handler resolves only BMS and TaskManager, because the frame comes from this
            // class's own ControlCommand rather than from a CommunicationLink.
            sysConfig.Write = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // A checked box sends the QianYin control category and an unchecked box
                        // sends BuQianYin, both addressed to the selected pack.
                        var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.HS001_PC_232_BP_UN_DATA_V34_QianYin : ControlCategory.HS001_PC_232_BP_UN_DATA_V34_BuQianYin, bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysConfig.CanRead = true;
            // This Read sends nothing to the device and does not touch polling. It only sets
            // DefaultStatus on a background task, and only while connected.
            sysConfig.Read = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {                        
                        DefaultStatus = true;                        
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);

            // Pack index 4 holds one combo box whose item source is (75, 1, 96). Only
            // SetCapacityReleasePercentage turns the chosen value into a frame.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            sysConfig.IsComboBox = true;
            sysConfig.SetItemSource(75, 1, 96);
            sysConfig.CanWrite = true;
            sysConfig.Write = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);

            // Pack index 5 has three text rows for remaining, full and design capacity, and no
            // row-level commands. Reading and writing happen once for the whole pack.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            // Setting HasRead and HasWrite enables the pack-level buttons, and the Read and Write
            // commands assigned below back them.
            pack.HasRead = true;
            pack.HasWrite = true;
            // All three capacity rows are written together by SetPACKCapacityInfo. One press sends
            // one frame.
            pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => 
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // The read asks the selected pack for its capacity information. Filling the rows from
            // the reply is not done in this method.
            pack.Read = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(pack);

            // Pack index 6 holds the cycle-count text box, which the Write handler reads back as
            // SystemCfgs[6].Configs[0].
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            sysConfig.SetItemSource(0, 1, 65535);
            sysConfig.IsTextBox = true;
            sysConfig.CanWrite = true;
            sysConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs before any service is resolved and before the connection
                // test. It accepts 0 through 65534, so 65534 is sent but 65535 or any negative
                // value is silently ignored, even though the item source was set with an upper
                // bound of 65535.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535.0 && bms.SystemCfgs[6].Configs[0].SetValue>= 0)
                {
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // SetNumberOfCharges builds the frame from bms, which includes the
                            // value that was just checked.
                            var cmd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);

            // Pack index 7 has two free-text rows, BMS product info and pack product info. Each
            // row has its own Write command and no Read.
            pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            sysConfig.CanWrite = true;
            sysConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The BMS product string is taken from bms inside
                        // SetBMSProductInformation.
                        var cmd = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            sysConfig.CanWrite = true;
            sysConfig.CanWrite = true;
            sysConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The pack product string goes out through SetPACKProductInformation.
                        // Otherwise this row follows the same pause, queue and resume sequence as
                        // the BMS product row.
                        var cmd = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);

            BootStrapper.Resolve<ConfigManager>();

            #region B35模块信息
            // Pack index 8 is hidden. Its seven rows, in order, are module status, MAC, firmware,
            // license, rssi, ssid and password, and the SQLite insert below reads rows 1 to 6 by
            // position.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            // Rows from here on use literal titles instead of resource lookups.
            sysConfig = new SystemConfig("license", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("rssi", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("ssid", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("password", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            // The pack exposes Read, Write and a third button. Write saves to SQLite rather than
            // to the device.
            pack.HasRead = true;
            pack.HasWrite = true;
            // GetSpecialPara asks the selected pack for the module fields. It only queues the
            // request, and how the rows get filled is not shown here.
            pack.Read = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // This Write neither checks the connection nor pauses polling. It runs synchronously
            // on the thread that invokes the command and only touches the local database.
            pack.Write = new RelayCommand(() => 
            {
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sql.AppendLine("`date_time` DATE NOT NULL,");
                sql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sql.AppendLine(");");
                // The table is created only if it is missing, so repeated presses reuse one table.
                // Each press adds one row with an auto-increment Id.
                SQLiteHelper.ExecuteNonQuery(sql.ToString());
                // Each value has its single quotes doubled before it is placed inside a quoted SQL
                // literal, and null becomes an empty string. For example, ab'c becomes 'ab''c'.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                StringBuilder sql2 = new StringBuilder();
                sql2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local time, formatted as yyyy-MM-dd HH:mm:ss, for example
                // 2000-01-02 03:04:05.
                sql2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Rows 1 to 6 of pack 8 map in order to the MacAddress, FirmwareVersion, License,
                // rssi, ssid and Password columns. Row 0, the module status, is not stored.
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sql2.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql2.AppendLine(");");
                // A positive affected-row count from the INSERT is treated as success. Any other
                // result shows the error notice for three seconds.
                if (SQLiteHelper.ExecuteNonQuery(sql2.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3,
                                MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3,
                                MessageBoxIcon.Error);
                }
            }, false);
            // HasConnect shows an extra button on this pack, relabelled Reset through
            // ConnectTitle.
            pack.HasConnect = true;
            pack.ConnectTitle = "Reset";
            pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The Reset button sends the B35_Wifi_Disable control category to the
                        // selected pack. It uses the same pause, queue and resume sequence as the
                        // other device commands.
                        var cmd = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(pack);
            #endregion


            #region B35模块SN
            // Pack index 9 is hidden and holds one text row. Its Write handler reads that row back
            // as SystemCfgs[9].Configs[0].
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            pack.HasRead = true;
            // GetCloudKey requests the value from the selected pack. This handler only queues the
            // request.
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            pack.HasWrite = true;
            pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs before polling is paused, so a rejected value
                        // leaves polling untouched. A 14-character string is refused and a
                        // 13-character one is sent. A null value here would throw inside the task.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // Notice.Show is marshalled onto the UI thread because this code is
                            // running on the background task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3,
                                            MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // SetCloudKey builds its frame from bms, including the string that was
                        // just checked.
                        var cmd = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(pack);
            #endregion

            #region ForBlueToothName
            // Pack index 10 is hidden. Its rows are the Bluetooth name at row 0 and rssi at row 1,
            // and only row 0 is used to build the request.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("rssi", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            pack.HasRead = true;
            // This request is labelled Read, but it sends the typed name to the module inside a
            // framed 0x67 command.
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name shows a notice and stops before polling is paused,
                        // so nothing is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") 
                                    + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3,
                                            MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmdPack = new SendPack();
                        // The frame is built here instead of through CommunicationLink: the
                        // payload is wrapped by GenB35CMD and then framed by GenCommand.
                        byte cmdByte = 0x67;
                        var str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the ASCII bytes of the name.
                        // For example, ABC becomes [3, 'A', 'B', 'C'], which is four bytes. The
                        // length byte is cast to byte, so the length is taken modulo 256.
                        byte[] data = new byte[str.Length + 1];
                        data[0] = (byte)str.Length;
                        var lid = Encoding.ASCII.GetBytes(str);
                        Array.Copy(lid, 0, data, 1, lid.Length);
                        // GenB35CMD wraps the payload with the sub-command 0x0F04, and GenCommand
                        // then adds bms.Adr and the 0x67 command byte.
                        var commands1 = GenB35CMD(data, 0x0F04);
                        var command = GenCommand(commands1, bms.Adr, cmdByte);
                        cmdPack.Command = command;
                        cmdPack.Cmd = cmdByte;
                        taskManager.Transfer_Enqueue(cmdPack);
                        
                        // Polling stays paused for three seconds after queuing, which holds the
                        // line quiet before normal polling resumes.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            packs.Add(pack); 
            #endregion

            #region ForSSID
            // Pack index 11 is hidden and has the same shape as pack 10: SSID at row 0 and rssi at
            // row 1.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("rssi", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            pack.HasRead = true;
            pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The check, the payload layout and the three-second pause match the
                        // Bluetooth-name request, using row 0 of pack 11.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") 
                                    + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3,
                                            MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmdPack = new SendPack();
                        byte cmdByte = 0x67;
                        var str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] data = new byte[str.Length + 1];
                        data[0] = (byte)str.Length;
                        var lid = Encoding.ASCII.GetBytes(str);
                        Array.Copy(lid, 0, data, 1, lid.Length);
                        // The SSID request differs from the Bluetooth-name request only in its
                        // sub-command, 0x0F05.
                        var commands1 = GenB35CMD(data, 0x0F05);
                        var command = GenCommand(commands1, bms.Adr, cmdByte);
                        cmdPack.Command = command;
                        cmdPack.Cmd = cmdByte;
                        taskManager.Transfer_Enqueue(cmdPack);

                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            },false);
            packs.Add(pack); 
            #endregion

            #region Connect_Network
            // Pack index 12 is hidden. Its rows are ssid at row 0 and password at row 1, and both
            // are sent in one frame through the Connect button.
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = true;
            pack.Title = "Connect Network";
            sysConfig = new SystemConfig("ssid", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            sysConfig = new SystemConfig("password", 0, BmsInstance);
            sysConfig.IsText = true;
            sysConfig.IsTextBox = true;
            pack.Configs.Add(sysConfig);
            pack.HasConnect = true;
            pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. Each missing field gets its own notice,
                        // and the ssid field is checked first.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput")
                                    + "ssid", "Connect Network", 3,
                                            MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // The password check also runs before polling is paused, so a missing
                        // password leaves polling running.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput")
                                    + "password", "Connect Network", 3,
                                            MessageBoxIcon.Error);
                            });
                            return;
                                
                            
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmdPack = new SendPack();
                        byte cmdByte = 0x67;
                        var str = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var str2 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload holds two length-prefixed ASCII fields back to back. For
                        // example, ssid ab and password xyz give 2 + 3 + 2 = 7 bytes: [2, 'a',
                        // 'b', 3, 'x', 'y', 'z'].
                        byte[] data = new byte[str.Length + str2.Length + 2];
                        data[0] = (byte)str.Length;
                        var lid = Encoding.ASCII.GetBytes(str);
                        Array.Copy(lid, 0, data, 1, lid.Length);
                        // The second length byte goes right after the first field, at index
                        // str.Length + 1. In the example above that is index 3.
                        data[str.Length+1] = (byte)str2.Length;
                        var lid2 = Encoding.ASCII.GetBytes(str2);
                        // The password bytes start at str.Length + 2, which is index 4 in the
                        // example, immediately after their length byte.
                        Array.Copy(lid2, 0, data, str.Length + 2, lid2.Length);
                        // The combined payload is wrapped with sub-command 0x0F03 and then framed
                        // with the same 0x67 command byte as the other module requests.
                        var commands1 = GenB35CMD(data, 0x0F03);
                        var command = GenCommand(commands1, bms.Adr, cmdByte);
                        cmdPack.Command = command;
                        cmdPack.Cmd = cmdByte;
                        taskManager.Transfer_Enqueue(cmdPack);

                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(pack); 
            #endregion

            #region 均衡状态

            // Pack index 13 is shown. Its one check-box row, labelled Off and On, is read back as
            // SystemCfgs[13].Configs[0].
            pack = new SystemSettingPack(BmsInstance);
            pack.IsHide = false;
            pack.Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus");
            sysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, BmsInstance);
            // The check box carries both a Write and a Read command, and both frames are built
            // directly with GenCommand.
            sysConfig.CanWrite = true;
            sysConfig.IsCheckBox = true;
            sysConfig.CheckBoxLowContent = "Off";
            sysConfig.CheckBoxHightContent = "On";
            sysConfig.Write = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;                        
                        SendPack sendPack = new SendPack();
                        // The state is sent as a single byte: 1 when checked and 0 otherwise.
                        byte[] value = new byte[] { (byte)(bms.SystemCfgs[13].Configs[0].BValue != false ? 1 : 0) };
                        byte cmd = 0x6A;
                        // The write frame uses command byte 0x6A and is addressed with bms.Adr.
                        sendPack.Command = GenCommand(value, bms.Adr, cmd);
                        sendPack.Cmd = cmd;
                        var cmdPack = sendPack;
                        taskManager.Transfer_Enqueue(cmdPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysConfig.CanRead = true;
            sysConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x6B;
                        // The read frame uses command byte 0x6B with an empty payload and is
                        // addressed with bms.SelectPack, unlike the write above, which uses
                        // bms.Adr.
                        sendPack.Command = GenCommand(new byte[]{}, bms.SelectPack, cmd);
                        sendPack.Cmd = cmd;
                        var cmdPack = sendPack;
                        taskManager.Transfer_Enqueue(cmdPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            pack.Configs.Add(sysConfig);
            packs.Add(pack);

            #endregion

            // The list holds 14 packs in total. Five of them, at indices 8 to 12, are marked
            // hidden.
            return packs;
        } 
        #endregion
    }
}
