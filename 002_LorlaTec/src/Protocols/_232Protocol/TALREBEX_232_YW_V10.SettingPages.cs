/*
 * Builds the system-settings screen for this protocol as an ordered list of titled setting groups.
 * Each group holds value items, and their calibrate, reset, read, write and clear buttons are
 * wired to MVVM Light RelayCommands. Nearly every command takes one path: check that the BMS
 * resolved from BootStrapper is connected, then on a background task pause polling through
 * TaskManager, build a frame, enqueue it and resume polling. Several commands later reach items by
 * position in bms.SystemCfgs, and those indexes line up with the order in which groups and items
 * are added here. One hidden group's write does not talk to the device; it stores its text values
 * as a row in a local SQLite table.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_YW_V10 : RS232Protocal
    {
        #region 抽象方法实现
        /// <summary>
        /// Builds a new collection on every call with eleven groups, added in this order: voltage
        /// (0), current (1), battery count (2), start-up current (3), intermittent charge (4),
        /// capacity (5), cycle count (6), product info (7), module info (8), module SN (9) and work
        /// time (10). The reset, cycle-count, SQLite and SN commands below use indexes 1, 6, 8 and
        /// 9 of bms.SystemCfgs, which match these positions. Inserting or reordering a group or
        /// item shifts what those indexes touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> configPacks = new ObservableCollection<SystemSettingPack>();

            // Groups and items are built with the BmsInstance field. Most commands instead resolve
            // BMS from BootStrapper when clicked; only the SQLite write reads BmsInstance
            // directly.
            SystemSettingPack configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Numeric items start at 0. CanCalibration exposes the calibrate button, and
            // Calibration, assigned next, is the command it runs.
            SystemConfig systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            // The connection check runs on the calling thread before any work is queued, so a
            // click while disconnected does nothing and shows nothing. The CommunicationLink is
            // resolved by ConfigManager.SelectedProtocolName, so the frame comes from whichever
            // protocol is currently selected, which need not be this class.
            systemConfig.Calibration = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                // StartNew returns at once, so the button handler never blocks; the pause, build,
                // enqueue and resume steps all run on a pool thread.
                Task.Factory.StartNew(() =>
                {
                    // If polling cannot be paused, the task returns before a frame is built and
                    // without calling ContinuePolling, so the click is dropped silently. On
                    // success the frame is queued while polling is paused, and polling resumes
                    // straight after the enqueue; this code does not wait for a reply.
                    if (!tm.StopPolling(true)) return;
                    // Calibration and write builders receive the whole BMS object, while the read
                    // builders further down receive only bms.SelectPack.
                    var fr = protocal.CalibrationReferenceVoltage(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);

            // Total-voltage calibration follows the same pause, build, enqueue, resume path, using
            // CalibrationTotalVoltage.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.CalibrationTotalVoltage(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);

            // The voltage group goes in first at index 0. Each later configPacks.Add fixes the
            // index of the next group.
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // The charge-current item is the first item of group 1, so its position is
            // SystemCfgs[1].Configs[0], which the reset command below writes to.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            systemConfig.Calibration = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.CalibrationChargingCurrent(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            systemConfig.CanReset = true;
            // Reset sends no separate reset frame. It zeroes this item's set value and then sends
            // the same charge-current calibration frame, so the device is calibrated with 0.
            systemConfig.Reset = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // SystemCfgs[1].Configs[0] is this charge-current item. It is zeroed on the
                    // background thread after polling has paused and before
                    // CalibrationChargingCurrent builds the frame from the BMS. Moving this item
                    // would make the reset zero some other value.
                    bms.SystemCfgs[1].Configs[0].SetValue = 0;
                    var fr = protocal.CalibrationChargingCurrent(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);

            // Zero current sits between charge and discharge current as Configs[1], which is what
            // makes discharge current Configs[2] for the reset below.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanCalibration = true;
            systemConfig.Calibration = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // Zero calibration has no reset button; it only sends CurrentZeroCalibration
                    // for the connected BMS.
                    var fr = protocal.CurrentZeroCalibration(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            systemConfig.CanCalibration = true;
            systemConfig.IsTextBox = true;
            systemConfig.Calibration = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.CalibrationDisChargingCurrent(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            systemConfig.CanReset = true;
            // Same reset scheme as charge current: zero the set value, then resend the
            // discharge-current calibration frame.
            systemConfig.Reset = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // SystemCfgs[1].Configs[2] is this discharge-current item, the third in group
                    // 1 after charge and zero current. An item inserted ahead of it would change
                    // what gets zeroed here.
                    bms.SystemCfgs[1].Configs[2].SetValue = 0;
                    var fr = protocal.CalibrationDisChargingCurrent(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.Configs.Add(systemConfig);

            // The current group becomes index 1, the index both reset commands above depend on.
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Battery count has a write button only; SetNumberOfBattery builds the frame from the
            // BMS.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.SetNumberOfBattery(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.Configs.Add(systemConfig);
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // The start-up current item starts at 0.0 and has both write and read buttons.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            systemConfig.SetItemSource(1, 1, 430);
            systemConfig.CanWrite = true;
            systemConfig.IsTextBox = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // The write sends the value through SetCurrentLimitParameters.
                    var fr = protocal.SetCurrentLimitParameters(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            systemConfig.CanRead = true;
            systemConfig.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // The read only queues a ReadCurrentLimitParameters request for the selected
                    // pack. Nothing in this command copies a reply back into the item.
                    var fr = protocal.ReadCurrentLimitParameters(bms.SelectPack);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.Configs.Add(systemConfig);

            // This item uses a different constructor: the key "0x99_0809", a label looked up
            // through GlobalMaster, and no BmsInstance. Its write command looks the item up again
            // with GlobalMaster.GetSystemConfig("0x99_0809"), so both strings must stay equal.
            systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0.0);
            systemConfig.SetItemSource(5, 1, 100);
            systemConfig.IsCheckBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var tm = BootStrapper.Resolve<TaskManager>();
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // The checkbox state picks the control command. BValue true sends
                    // ControlCategory.关闭加热丝 and false sends ControlCategory.开启加热丝. The frame comes
                    // from this class's own ControlCommand, not from the resolved protocol, and is
                    // addressed to bms.SelectPack.
                    var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.关闭加热丝 : ControlCategory.开启加热丝, bms.SelectPack);
                    tm.Transfer_Enqueue(cmd);
                    tm.ContinuePolling(true);
                });
            }, false);
            systemConfig.CanRead = true;
            // This read queues no frame and does not pause polling. It only sets the DefaultStatus
            // flag to true on a background task.
            systemConfig.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                Task.Factory.StartNew(() =>
                {
                    DefaultStatus = true;
                });
            }, false);

            configPack.Configs.Add(systemConfig);
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // A combo-box item; its item source is filled with SetItemSource(75, 1, 96) and its
            // write goes through SetCapacityReleasePercentage.
            systemConfig.IsComboBox = true;
            systemConfig.SetItemSource(75, 1, 96);
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.SetCapacityReleasePercentage(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            // The three capacity items have no commands of their own. The group-level Read and
            // Write defined below act for all of them at once.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);

            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);

            // HasRead and HasWrite turn on the group-level buttons. Write sends
            // SetPACKCapacityInfo built from the BMS, and Read asks GetPACKCapacityInfo for the
            // selected pack.
            configPack.HasRead = true;
            configPack.HasWrite = true;
            configPack.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.SetPACKCapacityInfo(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.GetPACKCapacityInfo(bms.SelectPack);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            // The capacity group becomes index 5, so the cycle-count group added next is index 6.
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // The cycle-count item becomes SystemCfgs[6].Configs[0], the value checked by the
            // range guard in its write command.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemConfig.SetItemSource(0, 1, 65535);
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                // This guard runs on the calling thread before any task starts. Set values from 0
                // up to 65534 pass. For example, 65535, 70000 or -1 return at once, with no frame
                // and no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue>= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0.0) return;
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if(!tm.StopPolling(true)) return;
                        var cf = protocal.SetNumberOfCharges(bms);
                        tm.Transfer_Enqueue(cf);
                        tm.ContinuePolling(true);
                    });
                }
            }, false);
            configPack.Configs.Add(systemConfig);
            configPacks.Add(configPack);

            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText marks string-valued items. The SQLite write and the SN write below read
            // SetStrValue, not a number, from items marked this way.
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // BMS product info is written with SetBMSProductInformation. The PACK item
                    // below uses SetPACKProductInformation along the same path.
                    var fr = protocal.SetBMSProductInformation(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);

            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanWrite = true;
            systemConfig.CanWrite = true;
            systemConfig.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.SetPACKProductInformation(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.Configs.Add(systemConfig);
            // Product info becomes index 7, so the module-info group built next lands at index 8.
            configPacks.Add(configPack);
            var ptl = BootStrapper.Resolve<ConfigManager>();
            //连接老化测试报文
            configPack = new SystemSettingPack(BmsInstance);
            // IsHide is set on this group and the next one. Both still take positions 8 and 9 in
            // the list, which the SQLite insert and the SN length check index.
            configPack.IsHide = true;
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // Seven text items are added in fixed order: module status (0), MAC address (1),
            // firmware version (2), license (3), rssi (4), ssid (5) and password (6). The SQLite
            // insert reads positions 1 to 6 in the same order as its column list, so the two must
            // change together.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("license", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("rssi", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("ssid", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("password", 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            configPack.HasRead = true;
            configPack.HasWrite = true;
            // The group Read asks GetSpecialPara for the selected pack; like the other reads, it
            // only queues the request.
            configPack.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    var fr = protocal.GetSpecialPara(bms.SelectPack);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            // This write never contacts the device. It has no connection check, no background task
            // and no polling pause, so it runs on whatever thread invokes the command and works
            // while disconnected. It first makes sure the table exists, then inserts one row built
            // from the current text values.
            configPack.Write = new RelayCommand(() =>
            {
                StringBuilder builder = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets the first write create the table and later
                // writes reuse it. Id autoincrements and no column is unique, so every click
                // appends a new row, even when the values repeat.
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
                // The timestamp is local time from DateTime.Now, formatted as yyyy-MM-dd HH:mm:ss
                // inside single quotes.
                builder.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // The six values follow the column list: Configs[1] is MAC address through
                // Configs[6] is password, all from group 8. Each is escaped and wrapped in quotes.
                // A null SetStrValue comes back null from EscapeSql and concatenates as an empty
                // string, giving '' for that column.
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                builder.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                builder.AppendLine(");");
                // ExecuteNonQuery's result decides the notice: above 0 shows the success text,
                // anything else shows the Fault text as a warning. The notice is shown directly,
                // without the dispatcher used by the SN write, because this command does not leave
                // the calling thread.
                if (SQLiteHelper.ExecuteNonQuery(builder.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                }
            }, false);
            configPacks.Add(configPack);
            configPack = new SystemSettingPack(BmsInstance);
            configPack.IsHide = true;
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            // The SN group holds a single text item, which becomes SystemCfgs[9].Configs[0] for
            // the length check in its write command.
            systemConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            configPack.HasRead = true;
            configPack.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // The SN read queues GetCloudKey for the selected pack and does not fill the
                    // item itself.
                    var fr = protocal.GetCloudKey(bms.SelectPack);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.HasWrite = true;
            configPack.Write = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    // The length check runs inside the task, before polling is paused. For
                    // example, a 13-character value is sent, while a 14-character one is rejected
                    // and polling is never paused.
                    if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length>13)
                    {
                        // The task runs off the UI thread, so the warning is marshalled through
                        // DispatcherHelper.CheckBeginInvokeOnUI before Notice.Show is called.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                        return;
                    }
                    if (!tm.StopPolling(true)) return;
                    // SetCloudKey builds the frame from the BMS once the length has passed and
                    // polling is paused.
                    var fr = protocal.SetCloudKey(bms);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPacks.Add(configPack);
            //下位机工作时间统计
            configPack = new SystemSettingPack(BmsInstance);
            configPack.Title = ResourceManager.Current.GetStringResourceByKey("WorkTime");
            // Eight display-only items, each labelled with a temperature band followed by the
            // localized WorkTime text. The group has Read and Clear buttons but no Write.
            systemConfig = new SystemConfig("0℃-5℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("5℃-15℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("25℃-35℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("30℃-40℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("35℃-45℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("40℃-50℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("45℃-55℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            systemConfig = new SystemConfig("50℃-60℃" + ResourceManager.Current.GetStringResourceByKey("WorkTime"), 0, BmsInstance);
            systemConfig.IsTextBox = true;
            configPack.Configs.Add(systemConfig);
            configPack.HasRead = true;
            configPack.Read = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // Unlike the other reads, this one addresses the device by bms.Adr, not
                    // bms.SelectPack.
                    var fr = protocal.GetSoldershtsStatus(bms.Adr);
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            configPack.HasClear = true;
            configPack.Clear = new RelayCommand(() =>
            {
                if (!BootStrapper.Resolve<BMS>().IsConnect) return;
                var bms = BootStrapper.Resolve<BMS>();
                var cs = BootStrapper.Resolve<ConfigManager>();
                var tm = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(cs.SelectedProtocolName);
                Task.Factory.StartNew(() =>
                {
                    if (!tm.StopPolling(true)) return;
                    // Clear builds its frame here, not through the resolved protocol. GenCommand
                    // takes a one-byte payload of 4, the BMS address and command code 255. The
                    // generated bytes go into Command, and Cmd repeats the code.
                    var fr = new SendPack();
                    byte cmd = 255;
                    var command = GenCommand(new byte[] { 4 }, bms.Adr, cmd);
                    fr.Command = command;
                    fr.Cmd = cmd;
                    tm.Transfer_Enqueue(fr);
                    tm.ContinuePolling(true);
                });
            }, false);
            // The work-time group is added last, at index 10, and the finished collection is
            // returned to the caller.
            configPacks.Add(configPack);
            return configPacks;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: ab'c
        /// becomes ab''c and a value without quotes is returned as it is. A null input returns
        /// null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        #endregion
    }
}
