/*
 * Builds the settings page for this RS-232 BMS protocol. GenSystemSettingPack returns an ordered
 * collection of SystemSettingPack groups, and each group holds SystemConfig rows whose
 * RelayCommands read, write, calibrate or reset values on the device. Most device commands resolve
 * the BMS, ConfigManager, TaskManager and the CommunicationLink for the selected protocol at the
 * moment they run. They do nothing unless the BMS is connected, and on a pool task they pause
 * polling, queue one SendPack and resume polling. Several commands read user input back through
 * bms.SystemCfgs by fixed index, and those indices follow the order in which packs are added here.
 * The hidden wireless-module packs build length-prefixed ASCII frames locally, and one pack's
 * Write stores module data in a SQLite table instead of sending anything.
 */
using System;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System.Collections.ObjectModel;

using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Common;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using System.Text;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol {
    public partial class OT056_JN_UART_HS001_V10 : RS232Protocal {

        /// <summary>
        /// Creates a new collection on every call. The add order matters because the commands below
        /// look up bms.SystemCfgs by position: 1 is the current pack, 6 the cycle count, 8 module
        /// info, 9 SN, and 10 to 12 the wireless packs. Inserting a pack ahead of any of these
        /// shifts the entries those lookups land on.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack() {
            ObservableCollection<SystemSettingPack> list = new ObservableCollection<SystemSettingPack>();

            //校准电压
            SystemSettingPack setPack0 = new SystemSettingPack(BmsInstance);
            setPack0.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig cfg0_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            cfg0_0.IsTextBox = true;
            // CanCalibration exposes the Calibration command. The link method receives the whole
            // BMS, so it takes the value to send from there rather than from this closure.
            cfg0_0.CanCalibration = true;
            // Services are resolved when the button is pressed, not when the page is built. The
            // CommunicationLink used is therefore the one registered under whatever protocol name
            // is selected at that moment.
            cfg0_0.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                // When the BMS is not connected the press is ignored silently, with no notice.
                if (bms.IsConnect) {
                    // The pause, queue and resume sequence runs on a pool task, which keeps it off
                    // the UI thread that raised the command.
                    var res = Task.Factory.StartNew(() => {
                        // If polling cannot be paused, nothing is built or queued. ContinuePolling
                        // is not called on this path either, so this command leaves polling
                        // exactly as the failed pause left it.
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.CalibrationReferenceVoltage(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        // Polling resumes as soon as the frame is queued, without waiting for any
                        // reply to it.
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack0.Configs.Add(cfg0_0);

            SystemConfig cfg0_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            cfg0_1.IsTextBox = true;
            cfg0_1.CanCalibration = true;
            // Same pause, send and resume sequence as the base-voltage row, but the link builds
            // the total-voltage calibration frame.
            cfg0_1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect) {
                    var res = Task.Factory.StartNew(() => {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.CalibrationTotalVoltage(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack0.Configs.Add(cfg0_1);

            //校准电流
            list.Add(setPack0);
            SystemSettingPack setPack1 = new SystemSettingPack(BmsInstance);
            setPack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Charge-current row. It is Configs[0] of the current pack, and the reset command
            // below relies on that position.
            SystemConfig cfg1_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cfg1_0.CanCalibration = true;
            cfg1_0.IsTextBox = true;
            cfg1_0.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.CalibrationChargingCurrent(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            cfg1_0.CanReset = true;
            // Reset reuses the charge-current calibration frame after forcing this row's entered
            // value to 0. SystemCfgs[1].Configs[0] is this row (second pack, first config), so the
            // frame is built from 0 instead of what the user typed, and the typed value is
            // overwritten.
            cfg1_0.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // The value is zeroed only after polling has been paused. If the pause
                        // fails, the user's entry is left untouched and nothing is sent.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack sp = communicationLink.CalibrationChargingCurrent(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack1.Configs.Add(cfg1_0);

            // Zero-current row. It offers calibration only, with no reset. It sits at Configs[1],
            // between the charge and discharge rows.
            SystemConfig cfg1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            cfg1_1.IsTextBox = true;
            cfg1_1.CanCalibration = true;
            cfg1_1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // A distinct link method builds the zero-point frame; no value is changed
                        // locally first.
                        SendPack sp = communicationLink.CurrentZeroCalibration(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack1.Configs.Add(cfg1_1);

            // Discharge-current row, Configs[2] of the current pack. Moving the zero-current row
            // would change this index and break the reset below.
            SystemConfig cfg1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            cfg1_2.CanCalibration = true;
            cfg1_2.IsTextBox = true;
            cfg1_2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                    
                }
            });
            cfg1_2.CanReset = true;
            // Same reset pattern as the charge row. The discharge row's value is set to 0, and
            // then the discharge calibration frame is sent.
            cfg1_2.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // Index 2 only reaches this row while the add order above stays charge,
                        // zero, discharge.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack sp = communicationLink.CalibrationDisChargingCurrent(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack1.Configs.Add(cfg1_2);

            // Current pack becomes index 1, which is why both reset commands use SystemCfgs[1].
            list.Add(setPack1);

            //BMS最大编号
            SystemSettingPack setPack2 = new SystemSettingPack(BmsInstance);
            setPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig cfg2_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            cfg2_0.IsTextBox = true;
            cfg2_0.CanWrite = true;
            // Write-only row. The link takes the battery count from the BMS, and no read command
            // is offered.
            cfg2_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.SetNumberOfBattery(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack2.Configs.Add(cfg2_0);
            // Battery-number pack becomes index 2.
            list.Add(setPack2);

            //限流参数设置
            SystemSettingPack setPack131 = new SystemSettingPack(BmsInstance);
            setPack131.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig cfg131_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            cfg131_0.SetItemSource(1, 1, 350);
            cfg131_0.CanWrite = true;
            cfg131_0.IsTextBox = true;
            cfg131_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // Writes pass the whole BMS, so the link can take the entered value from
                        // it.
                        SendPack sp = communicationLink.SetCurrentLimitParameters(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            cfg131_0.CanRead = true;
            cfg131_0.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // Reads pass only bms.SelectPack, so the query goes to whichever pack is
                        // selected when the button is pressed.
                        SendPack sp = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack131.Configs.Add(cfg131_0);

            // This row uses a different constructor, keyed by the string "0x99_0809", with its
            // label fetched through GlobalMaster. The Write command looks the row up again by the
            // same key, so both strings have to stay identical.
            SystemConfig cfg131_1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            cfg131_1.SetItemSource(5, 1, 100);
            // As a checkbox, the row's state is read through BValue instead of a numeric value.
            cfg131_1.IsCheckBox = true;
            cfg131_1.CanWrite = true;
            cfg131_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // No CommunicationLink is resolved here, because the frame comes from this
                // protocol class's own ControlCommand.
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // BValue true selects SetLimitCurrentGear_ON and false selects
                        // SetLimitCurrentGear_OFF. Either is addressed to the selected pack.
                        SendPack sp = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.SetLimitCurrentGear_ON : ControlCategory.SetLimitCurrentGear_OFF, bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            cfg131_1.CanRead = true;
            // Read sends no frame and does not pause polling. It only sets DefaultStatus to true
            // on a pool task, and only while connected.
            cfg131_1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            setPack131.Configs.Add(cfg131_1);

            // Current-limit pack becomes index 3.
            list.Add(setPack131);
            //间隔充放设置
            SystemSettingPack setPack2_1 = new SystemSettingPack(BmsInstance);
            setPack2_1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig cfg2_1_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Shown as a combo box. Its choices come from SetItemSource, and Write sends whatever
            // entry is chosen through SetCapacityReleasePercentage.
            cfg2_1_0.IsComboBox = true;
            cfg2_1_0.SetItemSource(75, 1, 96);
            cfg2_1_0.CanWrite = true;
            cfg2_1_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.SetCapacityReleasePercentage(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack2_1.Configs.Add(cfg2_1_0);

            // Intermittent-charge pack becomes index 4.
            list.Add(setPack2_1);

            //电量
            SystemSettingPack setPack3 = new SystemSettingPack(BmsInstance);
            setPack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity rows have no commands of their own. The pack-level Read and Write
            // buttons cover all of them at once.
            SystemConfig cfg3_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            cfg3_0.IsTextBox = true;
            setPack3.Configs.Add(cfg3_0);
            SystemConfig cfg3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            cfg3_1.IsTextBox = true;
            setPack3.Configs.Add(cfg3_1);
            SystemConfig cfg3_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            cfg3_2.IsTextBox = true;
            setPack3.Configs.Add(cfg3_2);
            // HasRead and HasWrite enable the pack-level buttons. Write sends SetPACKCapacityInfo
            // with the whole BMS, and Read sends GetPACKCapacityInfo for the selected pack only.
            setPack3.HasRead = true;
            setPack3.HasWrite = true;
            setPack3.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.SetPACKCapacityInfo(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack3.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // Capacity pack becomes index 5.
            list.Add(setPack3);

            //循环次数
            SystemSettingPack setPack4 = new SystemSettingPack(BmsInstance);
            setPack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig cfg4_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cfg4_0.SetItemSource(0, 1, 65535);
            cfg4_0.IsTextBox = true;
            cfg4_0.CanWrite = true;
            cfg4_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is this pack, so this checks the entered cycle count before
                // anything else runs. Values 0 to 65534 pass. For example, 65535 or 70000 fails
                // the check, and the press then does nothing and shows no notice.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    // Services are resolved only after the range check passes, and the connection
                    // state is checked after that.
                    var conf = BootStrapper.Resolve<ConfigManager>();
                    var taskmgr = BootStrapper.Resolve<TaskManager>();
                    var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var res = Task.Factory.StartNew(() =>
                        {
                            if (!taskmgr.StopPolling(true)) return;
                            SendPack sp = communicationLink.SetNumberOfCharges(bms);
                            taskmgr.Transfer_Enqueue(sp);
                            taskmgr.ContinuePolling(true);
                        });
                    }
                }
            });
            setPack4.Configs.Add(cfg4_0);
            // Cycle-count pack becomes index 6, matching the SystemCfgs[6] lookup above.
            list.Add(setPack4);

            //产品信息
            SystemSettingPack setPack5 = new SystemSettingPack(BmsInstance);
            setPack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig cfg5_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText rows are the ones whose input the commands in this method read back through
            // SetStrValue rather than SetValue.
            cfg5_0.IsText = true;
            cfg5_0.IsTextBox = true;
            cfg5_0.CanWrite = true;
            cfg5_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // The link takes the BMS product text from the BMS object. There is no
                        // length or empty check here, unlike the SN write further down.
                        SendPack sp = communicationLink.SetBMSProductInformation(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack5.Configs.Add(cfg5_0);
            SystemConfig cfg5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            cfg5_1.IsText = true;
            cfg5_1.IsTextBox = true;
            cfg5_1.CanWrite = true;
            cfg5_1.CanWrite = true;
            cfg5_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.SetPACKProductInformation(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            setPack5.Configs.Add(cfg5_1);
            // Product-info pack becomes index 7.
            list.Add(setPack5);

            ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
            //MAC地址
            SystemSettingPack config6 = new SystemSettingPack(BmsInstance);
            // This pack and every later one in this method set IsHide.
            config6.IsHide = true;
            config6.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            // Seven text rows, and their order is fixed by the Write command below. That command
            // stores Configs[1] to Configs[6] as MAC, firmware, license, rssi, ssid and password.
            // Configs[0], the module status, is not stored.
            SystemConfig config6_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            config6_0.IsText = true;
            config6_0.IsTextBox = true;
            config6.Configs.Add(config6_0);
            SystemConfig config6_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            config6_1.IsText = true;
            config6_1.IsTextBox = true;
            config6.Configs.Add(config6_1);
            SystemConfig config6_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            config6_2.IsText = true;
            config6_2.IsTextBox = true;
            config6.Configs.Add(config6_2);
            SystemConfig config6_3 = new SystemConfig("license", 0, BmsInstance);
            config6_3.IsText = true;
            config6_3.IsTextBox = true;
            config6.Configs.Add(config6_3);

            SystemConfig config6_4 = new SystemConfig("rssi", 0, BmsInstance);
            config6_4.IsText = true;
            config6_4.IsTextBox = true;
            config6.Configs.Add(config6_4);

            SystemConfig config6_5 = new SystemConfig("ssid", 0, BmsInstance);
            config6_5.IsText = true;
            config6_5.IsTextBox = true;
            config6.Configs.Add(config6_5);

            SystemConfig config6_6 = new SystemConfig("password", 0, BmsInstance);
            config6_6.IsText = true;
            config6_6.IsTextBox = true;
            config6.Configs.Add(config6_6);

            config6.HasRead = true;
            config6.HasWrite = true;
            // Read asks the device for these module parameters through GetSpecialPara, addressed
            // to the selected pack.
            config6.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.GetSpecialPara(bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // Write never contacts the device. It runs synchronously on the thread that raised the
            // command, skips the connection check, and reads values from BmsInstance rather than
            // from the resolved BMS.
            config6.Write = new RelayCommand(() =>
            {
                StringBuilder sb_table = new StringBuilder();
                // The table is created on the first press. On later presses IF NOT EXISTS makes
                // this a no-op, so it is safe to run on every press. Every data column is NOT
                // NULL.
                sb_table.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb_table.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb_table.AppendLine("`date_time` DATE NOT NULL,");
                sb_table.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb_table.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb_table.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb_table.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb_table.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb_table.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb_table.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sb_table.ToString());

                // Doubles each single quote so that user text stays inside its quoted SQL literal,
                // for example it's becomes it''s. A null input returns null, and interpolation
                // renders that as empty, so '' is stored and the NOT NULL columns still accept it.
                Func<string, string> escape = s => s == null ? null : s.Replace("'", "''");
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The local time is written as text in yyyy-MM-dd HH:mm:ss form into the DATE
                // column.
                sb.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values are listed in the same order as the column list: Configs[1] is MacAddress
                // and Configs[6] is Password. Reordering either list alone would store values
                // under the wrong columns.
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                sb.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                sb.AppendLine(");");
                // A positive result from the helper is reported as success. Zero or less produces
                // the error notice.
                int res = SQLiteHelper.ExecuteNonQuery(sb.ToString());
                if (res > 0)
                {
                    // Notice is shown directly, without dispatching, because this command does not
                    // leave the calling thread.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"),
                       ResourceManager.Current.GetStringResourceByKey("WriteParameter"),
                           3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"),
                       ResourceManager.Current.GetStringResourceByKey("WriteParameter"),
                           3, MessageBoxIcon.Error);
                }
            });
            // The pack's connect button is captioned Reset. Pressing it sends the B35_Wifi_Disable
            // control command to the selected pack through the link.
            config6.HasConnect = true;
            config6.ConnectTitle = "Reset";
            config6.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // Module-info pack becomes index 8, matching SystemCfgs[8] in Write.
            list.Add(config6);


            //SN号
            SystemSettingPack config7 = new SystemSettingPack(BmsInstance);
            config7.IsHide = true;
            config7.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");

            SystemConfig config7_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            config7_0.IsText = true;
            config7_0.IsTextBox = true;
            config7.Configs.Add(config7_0);

            config7.HasRead = true;
            config7.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        if (!taskmgr.StopPolling(true)) return;
                        // The SN is read with GetCloudKey for the selected pack, and written back
                        // with SetCloudKey.
                        SendPack sp = communicationLink.GetCloudKey(bms.SelectPack);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            config7.HasWrite = true;
            config7.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        // Runs on the pool task before polling is touched. A value longer than 13
                        // characters, for example 14, shows an error notice and returns without
                        // sending anything or pausing polling. The notice is marshalled to the UI
                        // thread through DispatcherHelper because this code is not on it.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"),
                                                  ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                                      3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = communicationLink.SetCloudKey(bms);
                        taskmgr.Transfer_Enqueue(sp);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // SN pack becomes index 9, matching the SystemCfgs[9] check above.
            list.Add(config7);


            SystemSettingPack config10 = new SystemSettingPack(BmsInstance);
            config10.IsHide = true;
            // Although wired as a Read, this pack sends the entered name to the module. The
            // request therefore needs a name before it goes out.
            config10.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig config10_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            config10_0.IsText = true;
            config10_0.IsTextBox = true;
            config10.Configs.Add(config10_0);
            SystemConfig config10_1 = new SystemConfig("rssi", 0, BmsInstance);
            config10_1.IsText = true;
            config10_1.IsTextBox = true;
            config10.Configs.Add(config10_1);
            config10.HasRead = true;
            config10.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        // An empty or null name is rejected before bluetoothName.Length below.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"),
                                                    ResourceManager.Current.GetStringResourceByKey("读取参数"),
                                                        3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Polling is paused only after the input has passed its check. A missing
                        // name never interrupts polling.
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = new SendPack();
                        // The same command byte is given to GenCommand and kept in sp.Cmd
                        // alongside the finished frame.
                        byte cmd = 0x67;
                        string bluetoothName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // Layout is one length byte followed by the ASCII name. For example,
                        // "BT01" gives [4,'B','T','0','1'], 5 bytes in all. Encoding.ASCII yields
                        // one byte per character, with non-ASCII characters becoming '?', so
                        // nameBytes fills exactly the bytes after the length.
                        byte[] buffer = new byte[bluetoothName.Length + 1];
                        buffer[0] = (byte)bluetoothName.Length;
                        byte[] nameBytes = Encoding.ASCII.GetBytes(bluetoothName);
                        Array.Copy(nameBytes, 0, buffer, 1, nameBytes.Length);
                        // The payload goes through GenB35CMD with 0x0f04 first. GenCommand then
                        // adds the BMS address and the command byte.
                        byte[] wrappedPayload = GenB35CMD(buffer, 0x0f04);
                        sp.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        sp.Cmd = cmd;
                        taskmgr.Transfer_Enqueue(sp);
                        // Unlike the other commands, polling stays paused for three seconds after
                        // the frame is queued before it resumes. The sleep blocks only the pool
                        // thread.
                        System.Threading.Thread.Sleep(3000);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // Bluetooth-name pack becomes index 10, matching SystemCfgs[10].
            list.Add(config10);

            SystemSettingPack config11 = new SystemSettingPack(BmsInstance);
            config11.IsHide = true;
            config11.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig config11_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            config11_0.IsText = true;
            config11_0.IsTextBox = true;
            config11.Configs.Add(config11_0);
            SystemConfig config11_1 = new SystemConfig("rssi", 0, BmsInstance);
            config11_1.IsText = true;
            config11_1.IsTextBox = true;
            config11.Configs.Add(config11_1);
            config11.HasRead = true;
            config11.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        // Same guard as the Bluetooth-name pack. An empty SSID shows a notice on
                        // the UI thread and returns before polling is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"),
                                                    ResourceManager.Current.GetStringResourceByKey("读取参数"),
                                                        3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same length-prefixed layout as the name request. For example, "home"
                        // gives [4,'h','o','m','e'].
                        byte[] buffer = new byte[ssid.Length + 1];
                        buffer[0] = (byte)ssid.Length;
                        byte[] ssidBytes = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(ssidBytes, 0, buffer, 1, ssidBytes.Length);
                        // This request differs from the Bluetooth-name request only in the 0x0f05
                        // value passed to GenB35CMD.
                        byte[] wrappedPayload = GenB35CMD(buffer, 0x0f05);
                        sp.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        sp.Cmd = cmd;
                        taskmgr.Transfer_Enqueue(sp);
                        System.Threading.Thread.Sleep(3000);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // SSID pack becomes index 11, matching SystemCfgs[11].
            list.Add(config11);

            SystemSettingPack config12 = new SystemSettingPack(BmsInstance);
            config12.IsHide = true;
            config12.Title = "Connect Network";
            SystemConfig config12_0 = new SystemConfig("ssid", 0, BmsInstance);
            config12_0.IsText = true;
            config12_0.IsTextBox = true;
            config12.Configs.Add(config12_0);
            SystemConfig config12_1 = new SystemConfig("password", 0, BmsInstance);
            config12_1.IsText = true;
            config12_1.IsTextBox = true;
            config12.Configs.Add(config12_1);
            config12.HasConnect = true;
            config12.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var conf = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(conf.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var res = Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked before the password, so when both are empty only the
                        // SSID notice appears. Either failure returns before polling is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid",
                                                    "Connect Network",
                                                        3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password",
                                                    "Connect Network",
                                                        3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskmgr.StopPolling(true)) return;
                        SendPack sp = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length-prefixed fields back to back. For example, ssid "ab" and
                        // password "xyz" give 2+3+2 = 7 bytes: [2,'a','b',3,'x','y','z'].
                        byte[] buffer = new byte[ssid.Length + password.Length + 2];
                        buffer[0] = (byte)ssid.Length;
                        byte[] ssidBytes = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(ssidBytes, 0, buffer, 1, ssidBytes.Length);
                        // The password length byte sits right after the SSID bytes, at index
                        // ssid.Length + 1 (3 in the example), and the password bytes start at
                        // ssid.Length + 2.
                        buffer[ssid.Length + 1] = (byte)password.Length;
                        byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
                        Array.Copy(passwordBytes, 0, buffer, ssid.Length + 2, passwordBytes.Length);

                        // This request is wrapped with 0x0f03 and then framed and queued exactly
                        // like the two requests above, including the three-second hold before
                        // polling resumes.
                        byte[] wrappedPayload = GenB35CMD(buffer, 0x0f03);
                        sp.Command = GenCommand(wrappedPayload, bms.Adr, cmd);
                        sp.Cmd = cmd;
                        taskmgr.Transfer_Enqueue(sp);
                        System.Threading.Thread.Sleep(3000);
                        taskmgr.ContinuePolling(true);
                    });
                }
            });
            // Network-connect pack becomes index 12, matching the SystemCfgs[12] lookups.
            list.Add(config12);

            // The caller receives all thirteen packs in add order, indices 0 to 12.
            return list;
        }

    }
}
