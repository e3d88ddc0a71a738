/*
 * Builds the list of setting panels that this serial protocol shows on its system-settings page.
 * Each panel is a SystemSettingPack holding SystemConfig rows, with Read, Write, Calibration,
 * Reset or Connect commands attached to the rows or to the pack. Nearly every command follows one
 * path: at click time it resolves the BMS, the TaskManager and the CommunicationLink named by the
 * selected protocol, does nothing unless connected, then on a new task stops polling, enqueues one
 * SendPack and resumes polling. Several commands read user input back from bms.SystemCfgs by pack
 * and row index, so they depend on the packs and rows keeping the order they are added here. The
 * module-info pack instead stores its values in a local SQLite table, and three hidden packs build
 * length-prefixed ASCII payloads through GenB35CMD and GenCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Common;
using LorlaTec.Abstract;
using LorlaTec.Protocols;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT024_TN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Creates a fresh set of packs on each call and returns them in a fixed order. Commands
        /// read back from bms.SystemCfgs[n] with n equal to a pack's position in this list: voltage
        /// 0, current 1, battery count 2, start-up current 3, intermittent charge 4, capacity 5,
        /// cycles 6, product info 7, module info 8, serial number 9, Bluetooth name 10, SSID 11,
        /// network connect 12. Inserting or removing a pack shifts every index after it.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = new ObservableCollection<SystemSettingPack>();

            // Pack 0 holds two text-box rows. Each row only offers calibration; neither has a read
            // or write command.
            var cfg1 = new SystemSettingPack(BmsInstance);
            cfg1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig item1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            item1.IsTextBox = true;
            item1.CanCalibration = true;
            // Dependencies are resolved inside the command rather than when the pack is built, so
            // a protocol selected later is still the one used. The work runs in a separate task,
            // so the clicking thread does not wait on the serial exchange.
            item1.Calibration = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the protocol name selected at click time. Its builder
                // methods turn the values held on bms into a SendPack.
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                // When there is no connection the click does nothing and shows no message.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // When StopPolling reports false, the task returns before any frame is
                        // built or queued, and polling is not resumed from here.
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // The builder reads the value the user typed into the row from the bms
                        // model, so the row's text box must be committed before the click.
                        var sendPack = curLink.CalibrationReferenceVoltage(bms);
                        // The frame is only queued here. Sending it and handling the reply are
                        // left to the TaskManager.
                        tasks.Transfer_Enqueue(sendPack);
                        // Resumes the polling that was stopped above. If the builder or the
                        // enqueue throws, the task ends before this line runs.
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg1.Configs.Add(item1);
            // Same stop/enqueue/resume pattern as the row above; only the builder differs.
            SystemConfig item2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            item2.IsTextBox = true;
            item2.CanCalibration = true;
            item2.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = curLink.CalibrationTotalVoltage(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg1.Configs.Add(item2);
            packs.Add(cfg1);

            // Pack 1 holds three rows in a fixed order: charge current at row 0, zero current at
            // row 1 and discharge current at row 2. The Reset commands below write to rows 0 and 2
            // by these positions.
            var cfg1c = new SystemSettingPack(BmsInstance);
            cfg1c.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig item1c = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            item1c.CanCalibration = true;
            item1c.IsTextBox = true;
            item1c.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Builds the charge-current calibration from the value entered in row 0 of
                        // pack 1.
                        var sendPack = curLink.CalibrationChargingCurrent(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            item1c.CanReset = true;
            // Reset reuses the charge-current calibration builder after forcing the entered value
            // to zero. The device is therefore sent an ordinary calibration frame carrying 0, not
            // a separate reset frame.
            item1c.Reset = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //将当前值重置为0的命令
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // SystemCfgs[1].Configs[0] is the charge-current row (item1c). The zero
                        // overwrites whatever the user typed, and the value is set only after
                        // polling has stopped, just before the frame is built.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        // The builder runs after the value is zeroed, so it picks up 0. For
                        // example, a typed 12.5 is replaced by 0 and the calibration is sent with
                        // 0.
                        var sendPack = curLink.CalibrationChargingCurrent(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg1c.Configs.Add(item1c);
            SystemConfig item2c = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            item2c.IsTextBox = true;
            item2c.CanCalibration = true;
            item2c.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // The zero-current row uses its own builder, CurrentZeroCalibration. It
                        // has no Reset command.
                        var sendPack = curLink.CurrentZeroCalibration(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg1c.Configs.Add(item2c);
            SystemConfig item3c = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            item3c.CanCalibration = true;
            item3c.IsTextBox = true;
            item3c.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = curLink.CalibrationDisChargingCurrent(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            item3c.CanReset = true;
            // Works like the charge-current Reset, but targets row 2 of pack 1 and the discharge
            // builder.
            item3c.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Configs[2] is the discharge-current row (item3c). Row 1 is the
                        // zero-current row and is left untouched.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var sendPack = curLink.CalibrationDisChargingCurrent(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg1c.Configs.Add(item3c);
            packs.Add(cfg1c);

            // Pack 2 has a single written row. SetNumberOfBattery takes its value from the bms
            // model.
            var cfg2 = new SystemSettingPack(BmsInstance);
            cfg2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var item4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            item4.IsTextBox = true;
            item4.CanWrite = true;
            item4.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = curLink.SetNumberOfBattery(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg2.Configs.Add(item4);
            packs.Add(cfg2);

            // Pack 3 holds the start-up current row (row 0) and the limit-gear checkbox (row 1).
            var cfg3 = new SystemSettingPack(BmsInstance);
            cfg3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var item5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Restricts the entries SystemConfig offers for this row to the arguments 1, 1 and
            // 350.
            item5.SetItemSource(1, 1, 350);
            item5.CanWrite = true;
            item5.IsTextBox = true;
            item5.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Write sends the limit parameters built from the whole bms model.
                        var sendPack = curLink.SetCurrentLimitParameters(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            item5.CanRead = true;
            item5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Read passes only bms.SelectPack, so the request targets the pack
                        // currently selected. The reply is handled outside this method.
                        var sendPack = curLink.ReadCurrentLimitParameters(bms.SelectPack);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg3.Configs.Add(item5);
            // Unlike the other rows, this one is created with the key "0x99_0809" through
            // GlobalMaster and without BmsInstance. Its Write command finds it again by that key
            // rather than by index.
            var item60809 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            item60809.SetItemSource(5, 1, 100);
            item60809.IsCheckBox = true;
            item60809.CanWrite = true;
            item60809.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                // Returns before starting a task when disconnected; this has the same effect as
                // the if-blocks used elsewhere.
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    if (!tasks.StopPolling(isWriteLock: true))
                        return;
                    // The frame comes from this class's ControlCommand, not from the link. A
                    // ticked checkbox (BValue true) selects EnableLowLimitCurrentOutput and an
                    // unticked one selects DisableLowLimitCurrentOutput, in both cases for the
                    // selected pack.
                    var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ?ControlCategory.EnableLowLimitCurrentOutput : ControlCategory.DisableLowLimitCurrentOutput, bms.SelectPack);
                    tasks.Transfer_Enqueue(sendPack);
                    tasks.ContinuePolling(isReadLock: true);
                });
            },false);
            item60809.CanRead = true;
            // This Read neither stops polling nor sends a frame. When connected, it only sets
            // DefaultStatus to true from a new task.
            item60809.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (!bms.IsConnect)
                    return;
                Task.Factory.StartNew(() =>
                {
                    this.DefaultStatus = true;
                });
            }, false);
            cfg3.Configs.Add(item60809);
            packs.Add(cfg3);

            // Pack 4 shows its single row as a combo box, populated through SetItemSource with 75,
            // 1 and 96.
            var cfg4 = new SystemSettingPack(BmsInstance);
            cfg4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var item6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            item6.IsComboBox = true;
            item6.SetItemSource(75, 1, 96);
            item6.CanWrite = true;
            item6.Write = new RelayCommand(() => {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // SetCapacityReleasePercentage reads the chosen combo value from the bms
                        // model.
                        var sendPack = curLink.SetCapacityReleasePercentage(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg4.Configs.Add(item6);
            packs.Add(cfg4);

            // Pack 5 has three text-box rows without their own commands. Read and Write are
            // attached to the pack, so one frame carries all three capacities.
            var cfg5 = new SystemSettingPack(BmsInstance);
            cfg5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var item7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            item7.IsTextBox = true;
            cfg5.Configs.Add(item7);
            var item8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            item8.IsTextBox = true;
            cfg5.Configs.Add(item8);
            var item9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            item9.IsTextBox = true;
            cfg5.Configs.Add(item9);
            cfg5.HasRead = true;
            cfg5.HasWrite = true;
            cfg5.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // One write sends remaining, full and design capacity together from the
                        // bms model.
                        var sendPack = curLink.SetPACKCapacityInfo(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // The read request is addressed to the selected pack, and the reply is
                        // handled outside this method.
                        var sendPack = curLink.GetPACKCapacityInfo(bms.SelectPack);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            packs.Add(cfg5);

            // Pack 6 holds the cycle count. Its Write validates the value before doing anything
            // else.
            var cfg6 = new SystemSettingPack(BmsInstance);
            cfg6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var item10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            item10.SetItemSource(0, 1, 65535);
            item10.IsTextBox = true;
            item10.CanWrite = true;
            item10.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is this pack's only row. Values from 0 to 65534 pass,
                // while 65535 and above, or anything negative, end the command silently. For
                // example, 65534 is sent and 65535 is not. This check runs on the calling thread,
                // before the connection check.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                    return;
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = curLink.SetNumberOfCharges(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg6.Configs.Add(item10);
            packs.Add(cfg6);

            // Pack 7 holds two free-text rows, each written with its own builder.
            var cfg7 = new SystemSettingPack(BmsInstance);
            cfg7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var item11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            item11.IsText = true;
            item11.IsTextBox = true;
            item11.CanWrite = true;
            item11.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Builds the BMS product-information frame from the text held on bms.
                        var sendPack = curLink.SetBMSProductInformation(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg7.Configs.Add(item11);
            var item111 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            item111.IsText = true;
            item111.IsTextBox = true;
            item111.CanWrite = true;
            item111.CanWrite = true;
            item111.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Builds the pack product-information frame. It otherwise follows the same
                        // pattern as the row above.
                        var sendPack = curLink.SetPACKProductInformation(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfg7.Configs.Add(item111);
            packs.Add(cfg7);

            BootStrapper.Resolve<ConfigManager>();
            // Pack 8 is hidden. Its rows are, in order: status 0, MAC 1, firmware 2, license 3,
            // rssi 4, ssid 5, password 6. Write stores rows 1 to 6 by these positions, and row 0
            // is not stored.
            var cfg8 = new SystemSettingPack(BmsInstance);
            cfg8.IsHide = true;
            cfg8.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var item12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            item12.IsText = true;
            item12.IsTextBox = true;
            cfg8.Configs.Add(item12);
            var item121 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            item121.IsText = true;
            item121.IsTextBox = true;
            cfg8.Configs.Add(item121);
            var item122 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            item122.IsText = true;
            item122.IsTextBox = true;
            cfg8.Configs.Add(item122);
            // These rows use plain literal labels, not resource keys.
            var item1221 = new SystemConfig("license", 0, BmsInstance);
            item1221.IsText = true;
            item1221.IsTextBox = true;
            cfg8.Configs.Add(item1221);
            var item12212 = new SystemConfig("rssi", 0, BmsInstance);
            item12212.IsText = true;
            item12212.IsTextBox = true;
            cfg8.Configs.Add(item12212);
            var item122121 = new SystemConfig("ssid", 0, BmsInstance);
            item122121.IsText = true;
            item122121.IsTextBox = true;
            cfg8.Configs.Add(item122121);
            var item1221211 = new SystemConfig("password", 0, BmsInstance);
            item1221211.IsText = true;
            item1221211.IsTextBox = true;
            cfg8.Configs.Add(item1221211);
            cfg8.HasRead = true;
            cfg8.HasWrite = true;
            cfg8.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // Read asks the device for these values through GetSpecialPara, addressed
                        // to the selected pack.
                        var sendPack = curLink.GetSpecialPara(bms.SelectPack);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            // Write never talks to the device. It runs synchronously in the command, needs no
            // connection and does not touch polling, and it records the entered values as a row in
            // a local SQLite table.
            cfg8.Write = new RelayCommand(() =>
            {
                var sb = new StringBuilder();

                // The table is created on first use and left as it is afterwards. Every stored
                // column is NOT NULL, which is why each value below is coalesced to an empty
                // string.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sb.ToString());
                var sb0 = new StringBuilder();
                sb0.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The local clock is written as text, for example '2020-01-02 03:04:05' for 2
                // January 3:04:05.
                sb0.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                sb0.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''")}'");
                sb0.AppendLine(");");
                // Success is shown only when the insert reports at least one affected row.
                // Otherwise the error notice is shown. Both notices are built with the arguments 3
                // and MessageBoxIcon.Success or MessageBoxIcon.Error.
                if(SQLiteHelper.ExecuteNonQuery(sb0.ToString())>0)
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                else
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
            }, false);
            packs.Add(cfg8);

            // Pack 9 is hidden and holds a single serial-number row, which is read with
            // GetCloudKey and written with SetCloudKey.
            var cfgB35ModuleSN = new SystemSettingPack(BmsInstance);
            cfgB35ModuleSN.IsHide = true;
            cfgB35ModuleSN.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var item12sn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            item12sn.IsText = true;
            item12sn.IsTextBox = true;
            cfgB35ModuleSN.Configs.Add(item12sn);
            cfgB35ModuleSN.HasRead = true;
            cfgB35ModuleSN.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configmanager = BootStrapper.Resolve<ConfigManager>();
                TaskManager tasks = BootStrapper.Resolve<TaskManager>();
                CommunicationLink curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = curLink.GetCloudKey(bms.SelectPack);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            cfgB35ModuleSN.HasWrite = true;
            cfgB35ModuleSN.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var tasks = BootStrapper.Resolve<TaskManager>();
                var curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check runs before polling stops, so a rejected value leaves
                        // polling alone. Up to 13 characters are accepted; for example, 14
                        // characters show LengthErr and nothing is sent.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this code runs
                            // inside the task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error));
                            return;
                        }
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // SetCloudKey takes the serial number from row 0 of pack 9 on the bms
                        // model.
                        var sendPack = curLink.SetCloudKey(bms);
                        tasks.Transfer_Enqueue(sendPack);
                        tasks.ContinuePolling(isReadLock: true);
                    });
                }
            }, false);
            packs.Add(cfgB35ModuleSN);

            // Pack 10 is hidden. Its Read command sends the entered Bluetooth name to the module
            // as a length-prefixed ASCII payload.
            var cfgB35module = new SystemSettingPack(BmsInstance);
            cfgB35module.IsHide = true;
            cfgB35module.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var item13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            item13.IsText = true;
            item13.IsTextBox = true;
            cfgB35module.Configs.Add(item13);
            var item14 = new SystemConfig("rssi", 0, BmsInstance);
            item14.IsText = true;
            item14.IsTextBox = true;
            cfgB35module.Configs.Add(item14);
            cfgB35module.HasRead = true;
            cfgB35module.Read = new RelayCommand(() => { 
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var tasks = BootStrapper.Resolve<TaskManager>();
                var curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty name is refused before polling stops. As in the shared
                        // pattern, nothing is sent when StopPolling fails.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error));
                            return;
                        }
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        // This command builds the frame itself instead of calling a link builder.
                        // The command byte 0x67 is stored on both the frame bytes and the
                        // SendPack.
                        var sendPack = new SendPack();
                        byte cmd = 0x67;
                        string str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The buffer is one byte longer than the string. Byte 0 holds the length
                        // and the characters follow, so "AB" becomes 02 41 42.
                        byte[] strByte = new byte[str.Length + 1];
                        //第一个字节为字符串的长度
                        strByte[0] = (byte)str.Length;
                        // Characters outside ASCII are replaced by '?', one byte each, so the copy
                        // fills exactly the bytes after the length.
                        var tempByte = Encoding.ASCII.GetBytes(str);
                        Array.Copy(tempByte, 0, strByte, 1, tempByte.Length);
                        // The three hidden packs differ in the code passed to GenB35CMD: 0x0F04
                        // here, 0x0F05 for the SSID and 0x0F03 for the network connection.
                        // GenCommand then wraps the result for bms.Adr with the command byte.
                        var data = GenB35CMD(strByte, 0x0F04);
                        var command = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        tasks.Transfer_Enqueue(sendPack);
                        // The task waits three seconds after queuing before it resumes polling, so
                        // polling stays stopped for that time.
                        System.Threading.Thread.Sleep(3000);
                        // Passes true positionally. It is the same argument the other commands
                        // name isReadLock.
                        tasks.ContinuePolling(true);
                    });
                }
            }, false);

            packs.Add(cfgB35module);

            // Pack 11 is hidden and mirrors pack 10, but reads its text from SystemCfgs[11] and
            // uses code 0x0F05.
            var cfgB35ssid = new SystemSettingPack(BmsInstance);
            cfgB35ssid.IsHide = true;
            cfgB35ssid.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var item15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            item15.IsText = true;
            item15.IsTextBox = true;
            cfgB35ssid.Configs.Add(item15);
            var item16 = new SystemConfig("rssi", 0, BmsInstance);
            item16.IsText = true;
            item16.IsTextBox = true;
            cfgB35ssid.Configs.Add(item16);
            cfgB35ssid.HasRead = true;
            cfgB35ssid.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var tasks = BootStrapper.Resolve<TaskManager>();
                var curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID is refused with a notice before polling stops, so nothing
                        // is queued.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error));
                            return;
                        }
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = new SendPack();
                        byte cmd = 0x67;
                        string str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // The layout is the same as for the Bluetooth name: byte 0 holds the
                        // length and the ASCII characters follow.
                        byte[] strByte = new byte[str.Length + 1];
                        //第一个字节为字符串的长度
                        strByte[0] = (byte)str.Length;
                        var tempByte = Encoding.ASCII.GetBytes(str);
                        Array.Copy(tempByte, 0, strByte, 1, tempByte.Length);
                        var data = GenB35CMD(strByte, 0x0F05);
                        var command = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        tasks.Transfer_Enqueue(sendPack);
                        System.Threading.Thread.Sleep(3000);
                        tasks.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(cfgB35ssid);


            // Pack 12 is hidden. Its Connect command sends the SSID (row 0) and the password (row
            // 1) together in one frame.
            var cfgB35connect = new SystemSettingPack(BmsInstance);
            cfgB35connect.IsHide = true;
            cfgB35connect.Title = "Connect Network";
            var item17 = new SystemConfig("ssid", 0, BmsInstance);
            item17.IsText = true;
            item17.IsTextBox = true;
            cfgB35connect.Configs.Add(item17);
            var item18 = new SystemConfig("password", 0, BmsInstance);
            item18.IsText = true;
            item18.IsTextBox = true;
            cfgB35connect.Configs.Add(item18);
            cfgB35connect.HasConnect = true;
            cfgB35connect.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configmanager = BootStrapper.Resolve<ConfigManager>();
                var tasks = BootStrapper.Resolve<TaskManager>();
                var curLink = BootStrapper.Resolve<CommunicationLink>(configmanager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields are checked in order before polling stops. A missing SSID is
                        // reported first, and the password is checked only when the SSID is
                        // present.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error));
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error));
                            return;
                        }
                        if (!tasks.StopPolling(isWriteLock: true))
                            return;
                        var sendPack = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length bytes plus both strings. For ssid "ab" and password "xyz",
                        // the seven bytes are 02 'a' 'b' 03 'x' 'y' 'z'.
                        byte[] buffer = new byte[ssid.Length + password.Length + 2];
                        //第一个字节为字符串的长度
                        buffer[0] = (byte)ssid.Length;
                        var ssidTemp = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(ssidTemp, 0, buffer, 1, ssidTemp.Length);
                        // The password length goes directly after the SSID characters, at index
                        // ssid.Length + 1, which is 3 in the example. The password starts one byte
                        // later.
                        buffer[ssid.Length + 1] = (byte)password.Length;
                        var pwdTemp = Encoding.ASCII.GetBytes(password);
                        Array.Copy(pwdTemp, 0, buffer, ssid.Length + 2, pwdTemp.Length);
                        // Uses code 0x0F03. The frame is then wrapped with the same address and
                        // command byte as in the other hidden packs.
                        var data = GenB35CMD(buffer, 0x0F03);
                        var command = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        tasks.Transfer_Enqueue(sendPack);
                        // As in the other hidden packs, polling resumes only after the
                        // three-second wait.
                        System.Threading.Thread.Sleep(3000);
                        tasks.ContinuePolling(true);
                    });
                }
            }, false);
            packs.Add(cfgB35connect);
            // The caller receives the packs in the order they were added, which the index-based
            // reads above depend on.
            return packs;
        }
    }
}
