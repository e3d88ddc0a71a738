/*
 * Builds the settings pages for this RS232 protocol. Each page is a SystemSettingPack that holds
 * SystemConfig rows, and pages or rows carry RelayCommands for calibrate, reset, read or write.
 * Most commands share one path. When clicked, a command resolves BMS, ConfigManager, TaskManager
 * and the CommunicationLink for the currently selected protocol from BootStrapper, and returns if
 * the BMS is not connected. Otherwise a background task pauses polling, enqueues one SendPack
 * built from the BMS, and resumes polling. The reset and cycle-count handlers reach values by
 * position in bms.SystemCfgs, and those positions line up with the order in which this method adds
 * pages and rows. The anti-theft page instead sends C_0xFFH frames through GlobalMaster.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol;

public partial class BS_PACE_232_XH_V10 : RS232Protocal
{
    /// <summary>
    /// Returns a new collection on every call, holding seven pages in this order: voltage, current,
    /// battery count, start-up current, intermittent charge, capacity, cycles, then product info
    /// and the lock page. Every command is a fresh RelayCommand closure, so nothing is shared
    /// between calls except the services resolved when a command runs.
    /// </summary>
    public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
    {
        var systemSettingPacks = new ObservableCollection<SystemSettingPack>();
        var config1 = new SystemSettingPack(BmsInstance);
        config1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
        var config11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
        config11.IsTextBox = true;
        config11.CanCalibration = true;
        // The services are resolved inside the command, not when the page is built, so a click
        // uses whichever protocol is selected at that moment. The IsConnect check runs on the
        // caller's thread before any task starts. When it is false, nothing is queued and polling
        // is left alone.
        config11.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;
                
            // StartNew lets the command return at once. Nothing awaits or observes the task, so an
            // exception thrown inside it is not reported back to the command.
            Task.Factory.StartNew(() =>
            {
                // Polling is paused before the frame is queued and resumed after it. If
                // StopPolling(true) returns false, the task exits without queuing and without
                // calling ContinuePolling, so polling is left in whatever state StopPolling left
                // it.
                if (!taskManager.StopPolling(true))
                    return;

                // The calibration frame is built from the whole BMS object when the task runs,
                // after polling has stopped, not when the button was pressed.
                SendPack pack = communicationLink.CalibrationReferenceVoltage(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config1.Configs.Add(config11);
        // Same pattern as the reference-voltage row, but the frame comes from
        // CalibrationTotalVoltage. The row has no reset command.
        var configs12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
        configs12.IsTextBox = true;
        configs12.CanCalibration = true;
        configs12.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.CalibrationTotalVoltage(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config1.Configs.Add(configs12);
        systemSettingPacks.Add(config1);
        var config2 = new SystemSettingPack(BmsInstance);
        config2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
        // Charge current is the first row of the second page. The reset handler below relies on
        // that position as SystemCfgs[1].Configs[0].
        var config21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
        config21.CanCalibration = true;
        config21.IsTextBox = true;
        config21.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        // Reset sends the same charge-current calibration frame as Calibration, after zeroing the
        // row's SetValue first. The frame therefore carries 0 instead of the entered value.
        config21.CanReset = true;
        config21.Reset = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // Index 1 is the current page, the second pack added, and row 0 is charge current.
                // The zeroing happens only after StopPolling succeeds, so a failed stop leaves the
                // entered value untouched. Inserting a page before this one or a row before charge
                // current would make this write land elsewhere.
                bms.SystemCfgs[1].Configs[0].SetValue = 0;

                SendPack pack = communicationLink.CalibrationChargingCurrent(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config2.Configs.Add(config21);
        // Zero current sits between charge and discharge, so it is row 1. It is calibrated with
        // its own frame and has no reset command.
        var config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
        config22.IsTextBox = true;
        config22.CanCalibration = true;
        config22.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.CurrentZeroCalibration(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config2.Configs.Add(config22);
        // Discharge current is the third row of the current page, added after charge and zero
        // current. That gives it position Configs[2] in the reset handler below.
        var config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
        config23.CanCalibration = true;
        config23.IsTextBox = true;
        config23.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config23.CanReset = true;
        // Mirrors the charge-current reset. It zeroes the discharge row, then sends the discharge
        // calibration frame with that 0.
        config23.Reset = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // SystemCfgs[1].Configs[2] is the discharge-current row because of the add order
                // on this page: charge current (0), zero current (1), discharge current (2).
                bms.SystemCfgs[1].Configs[2].SetValue = 0;

                SendPack pack = communicationLink.CalibrationDisChargingCurrent(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config2.Configs.Add(config23);
        systemSettingPacks.Add(config2);
        var config3 = new SystemSettingPack(BmsInstance);
        config3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
        // The battery-count page has a single writable row, and its frame is built by
        // SetNumberOfBattery from the BMS.
        var config31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
        config31.IsTextBox = true;
        config31.CanWrite = true;
        config31.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.SetNumberOfBattery(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config3.Configs.Add(config31);
        systemSettingPacks.Add(config3);
        var config4 = new SystemSettingPack(BmsInstance);
        config4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
        var config41 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
        // The start-up current row is a text box that also gets an item source. Its write and read
        // commands use different link methods.
        config41.SetItemSource(1, 1, 230);
        config41.CanWrite = true;
        config41.IsTextBox = true;
        config41.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // The write frame is built from the full BMS object.
                SendPack pack = communicationLink.SetCurrentLimitParameters(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config41.CanRead = true;
        config41.Read = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // The read request is built from bms.SelectPack only, not the whole BMS. This
                // suggests the reply concerns the selected pack.
                SendPack pack = communicationLink.ReadCurrentLimitParameters(bms.SelectPack);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config4.Configs.Add(config41);
        // This row uses the key-based constructor. The Write handler looks the row up again
        // through GlobalMaster.GetSystemConfig with the same "0x99_0809" string, so the two
        // strings must stay identical.
        var config42 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"));
        config42.SetItemSource(5, 1, 100);
        config42.IsCheckBox = true;
        config42.CanWrite = true;
        // This handler resolves only BMS and TaskManager. The frame comes from this protocol
        // instance's own ControlCommand, not from a CommunicationLink, so the selected protocol
        // name plays no part here.
        config42.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // The row's BValue picks the control category. When BValue is true the frame is
                // OpenCurrentLimit, and when it is false it is CloseCurrentLimit. In both cases
                // the frame targets bms.SelectPack.
                SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OpenCurrentLimit : ControlCategory.CloseCurrentLimit, bms.SelectPack);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config42.CanRead = true;
        // Read sends no frame and does not touch polling. After the connection check it only sets
        // this protocol's DefaultStatus to true on a background task.
        config42.Read = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                DefaultStatus = true;
            });
        });
        config4.Configs.Add(config42);
        systemSettingPacks.Add(config4);
        var config5 = new SystemSettingPack(BmsInstance);
        config5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
        var config51 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
        // This row is a combo box whose items come from SetItemSource(75, 1, 96). Its write frame
        // is built by SetCapacityReleasePercentage from the whole BMS.
        config51.IsComboBox = true;
        config51.SetItemSource(75, 1, 96);
        config51.CanWrite = true;
        config51.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                SendPack pack = communicationLink.SetCapacityReleasePercentage(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config5.Configs.Add(config51);
        systemSettingPacks.Add(config5);
        // The capacity page's three text-box rows have no commands of their own. Reading and
        // writing are page-level (HasRead and HasWrite), so all three values travel together in
        // one frame.
        var config6 = new SystemSettingPack(BmsInstance);
        config6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
        var config7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
        config7.IsTextBox = true;
        config6.Configs.Add(config7);
        var config8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
        config8.IsTextBox = true;
        config6.Configs.Add(config8);
        var config9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
        config9.IsTextBox = true;
        config6.Configs.Add(config9);
        config6.HasRead = true;
        config6.HasWrite = true;
        config6.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // Write builds one capacity frame from the whole BMS. Because all three values
                // travel together, the rows are not written independently.
                SendPack pack = communicationLink.SetPACKCapacityInfo(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config6.Read = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // The page-level read asks for capacity information of bms.SelectPack only.
                SendPack pack = communicationLink.GetPACKCapacityInfo(bms.SelectPack);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        systemSettingPacks.Add(config6);
        var config10 = new SystemSettingPack(BmsInstance);
        config10.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
        // The cycle-count row is the only row on the seventh page added, which is why the write
        // handler addresses it as SystemCfgs[6].Configs[0].
        var config101 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
        config101.SetItemSource(0, 1, 65535);
        config101.IsTextBox = true;
        config101.CanWrite = true;
        config101.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            // The range is checked before anything else, including the connection check. Values
            // from 0 through 65534 pass. For example, 65535 or -1 makes the command return
            // silently without sending, even though the item source set above ends at 65535.
            if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
            {
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // Inside the range check, the rest follows the shared pattern, with the connection
                // test inverted into an if block rather than an early return.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack pack = communicationLink.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
        });
        config10.Configs.Add(config101);
        systemSettingPacks.Add(config10);
        var config11_ = new SystemSettingPack(BmsInstance);
        // Both product-info rows are text rows (IsText) with write-only commands. Each one sends
        // its own frame, from SetBMSProductInformation and SetPACKProductInformation.
        config11_.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
        var config111 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
        config111.IsText = true;
        config111.IsTextBox = true;
        config111.CanWrite = true;
        config111.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // The frame is built from the whole BMS, and this row has no read command.
                SendPack pack = communicationLink.SetBMSProductInformation(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config11_.Configs.Add(config111);
        var config112 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
        config112.IsText = true;
        config112.IsTextBox = true;
        config112.CanWrite = true;
        config112.CanWrite = true;
        config112.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var communicationLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (!bms.IsConnect)
                return;

            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                    return;

                // Writing the PACK information goes through a separate link method from the BMS
                // information above, so each row sends its own frame.
                SendPack pack = communicationLink.SetPACKProductInformation(bms);
                taskManager.Transfer_Enqueue(pack);
                taskManager.ContinuePolling(true);
            });
        });
        config11_.Configs.Add(config112);
        systemSettingPacks.Add(config11_);
        var config12 = new SystemSettingPack(BmsInstance);
        config12 = new SystemSettingPack(BmsInstance);
        // The lock page differs from the pages above. Its commands resolve no services, do not
        // pause polling here, and start no task. They hand a frame from C_0xFFH(subcommand) to
        // GlobalMaster.CheckConnect2TransferEnqueue, synchronously inside the command.
        config12.Title = GlobalMaster.GetStringResourceByKey("Commlock");
        // These rows use the key-based constructor, like the current-limit checkbox. Their keys
        // are therefore available to GlobalMaster.GetSystemConfig in the same way "0x99_0809" is
        // looked up above.
        var config121 = new SystemConfig("CommlockThreshold", GlobalMaster.GetStringResourceByKey("Threshold"));
        config121.IsTextBox = true;
        config121.CanRead = true;
        // The threshold read and the read commands of both status rows all send subcommand 239.
        // Reading any one of the three therefore sends the same request.
        config121.Read = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
        });
        config121.CanWrite = true;
        // Writing the threshold uses subcommand 238, which differs from the 239 used for reading.
        config121.Write = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(238));
        });
        config12.Configs.Add(config121);
        // The config121 variable is reused for each new row. Each Add has already stored the
        // previous object, so earlier rows keep their own settings and commands after the variable
        // is reassigned.
        config121 = new SystemConfig("CommlockProtectStatus", GlobalMaster.GetStringResourceByKey("Protect", "Status"));
        config121.IsTextBox = true;
        config121.IsText = true;
        config121.CanRead = true;
        config121.Read = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
        });
        config12.Configs.Add(config121);
        config121 = new SystemConfig("CommlockEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled", "Status"));
        config121.IsTextBox = true;
        config121.IsText = true;
        config121.CanRead = true;
        config121.Read = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
        });
        config12.Configs.Add(config121);
        // The page-level read, titled through "CommlockEnable", sends subcommand 234. This is
        // separate from the per-row reads, which send 239.
        config12.HasRead = true;
        config12.ReadTitle = GlobalMaster.GetStringResourceByKey("CommlockEnable");
        config12.Read = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(234));
        });
        config12.HasWrite = true;
        config12.WriteTitle = GlobalMaster.GetStringResourceByKey("Unprotected");
        // Write runs a fixed sequence on the calling thread: send 235, wait 700 ms, call
        // GlobalMaster.RestoreStatus, wait 700 ms, then send 237. The sleeps block the caller for
        // at least 1.4 seconds in total.
        config12.Write = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(235));
            Thread.Sleep(700);
            GlobalMaster.RestoreStatus();
            Thread.Sleep(700);
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(237));
        });
        config12.HasConnect = true;
        config12.ConnectTitle = GlobalMaster.GetStringResourceByKey("CloseFangDao");
        // Connect repeats the Write sequence step for step, and the only difference is the last
        // subcommand, 236 instead of 237. A change to the timing or to RestoreStatus placement in
        // one handler would have to be copied to the other to keep them alike.
        config12.Connect = new RelayCommand(() =>
        {
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(235));
            Thread.Sleep(700);
            GlobalMaster.RestoreStatus();
            Thread.Sleep(700);
            GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(236));
        });
        systemSettingPacks.Add(config12);
        // The caller receives the list with its pages in the order they were added, which is the
        // order that the position-based handlers above depend on.
        return systemSettingPacks;
    }
}
