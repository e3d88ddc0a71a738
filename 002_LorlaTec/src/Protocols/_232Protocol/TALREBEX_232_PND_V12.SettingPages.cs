/*
 * Builds the system-settings page for this RS-232 protocol as an ordered list of titled groups,
 * each holding configuration rows whose buttons are wired to RelayCommands. Nearly every command
 * follows one path. When clicked, it resolves the BMS, the config manager, the task manager and
 * the communication link registered under the selected protocol name. Then, only if the BMS is
 * connected, a background task pauses polling, enqueues one SendPack frame and resumes polling.
 * Several commands read the entered values back through bms.SystemCfgs by group and row index, and
 * those indexes match the positions built here. Adding or reordering groups or rows shifts them.
 * The SOC threshold rows build their frames directly with GenCommand instead of asking the link.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V12 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Returns a fresh collection on every call with nine groups in a fixed order: voltage,
        /// current, BMS/pack count, start-up current, intermittent charge, capacity, cycle count,
        /// product info and SOC thresholds. Their positions, 0 to 8, are the group indexes used
        /// inside the commands below.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in the order the page shows them. The index lookups later in
            // this method depend on this order.
            ObservableCollection<SystemSettingPack> observableCollection = new ObservableCollection<SystemSettingPack>();
            // Group 0, voltage calibration. Both rows are text boxes with a calibration button and
            // no read or write button.
            var item = new SystemSettingPack(BmsInstance);//電壓校準
            item.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Each row is created with a localized label, an initial value of 0 and the shared BMS
            // instance.
            var item1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            item1.IsTextBox = true;
            item1.CanCalibration = true;
            // The services are resolved when the button is clicked, not when the page is built. A
            // protocol change made in between is therefore picked up, because the link is looked
            // up by cfg.SelectedProtocolName at that moment.
            item1.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is resolved by name, so the frame is built by whichever
                // CommunicationLink is registered for the currently selected protocol.
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                // If the BMS is not connected, the click does nothing and gives no feedback.
                // Otherwise the exchange runs on a pool thread so the UI thread is not held while
                // polling is stopped.
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the command is dropped. ContinuePolling is
                        // not called on that path.
                        if (!taskManager.StopPolling()) return;
                        // The link builds the reference-voltage calibration frame from the whole
                        // BMS object, which holds the value typed into this row.
                        SendPack cmd = link.CalibrationReferenceVoltage(bms);
                        // The frame is queued while polling is halted, so it is placed between
                        // StopPolling and ContinuePolling rather than among the regular poll
                        // requests.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            // Second row of group 0. It uses the same stop, enqueue and continue sequence, but
            // with the total-voltage calibration frame.
            var item2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            item2.IsTextBox = true;
            item2.CanCalibration = true;
            item2.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            // Rows are added after their commands are wired. Their order inside the group defines
            // the row index, Configs[n], used by later lookups.
            item.Configs.Add(item1);
            item.Configs.Add(item2);
            observableCollection.Add(item);

            // Group 1, current calibration. Its rows are charge current (row 0), zero current (row
            // 1) and discharge current (row 2). The two reset commands below rely on this row
            // order.
            var item3 = new SystemSettingPack(BmsInstance);//電流校準
            item3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // The charge-current row has both a calibration button and a reset button. Both send
            // the same charge-current calibration frame.
            var item4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            item4.CanCalibration = true;
            item4.IsTextBox = true;
            item4.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            // Reset reuses the calibration frame. It forces the row's value to zero first, so the
            // frame is sent with 0 instead of the typed value.
            item4.CanReset = true;
            item4.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Group 1, row 0 is this charge-current row (item4). The zero is written
                        // into the value the link then reads, and it overwrites whatever the user
                        // entered.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item3.Configs.Add(item4);
            // Row 1 of group 1. It calibrates the zero-current point and has no reset.
            var item5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            item5.IsTextBox = true;
            item5.CanCalibration = true;
            item5.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item3.Configs.Add(item5);
            // Row 2 of group 1, the discharge current. It has a calibration and a reset pair built
            // the same way as the charge-current row.
            var item6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            item6.CanCalibration = true;
            item6.IsTextBox = true;
            item6.Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item6.CanReset = true;
            // Like the charge reset, this zeroes the row's value and then sends the normal
            // discharge calibration frame.
            item6.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Index 2 is item6, the third row added to group 1. Item4 is row 0 and
                        // item5 is row 1, so inserting a row before item6 would make this reset
                        // zero the wrong row.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item3.Configs.Add(item6);
            observableCollection.Add(item3);

            // Group 2 holds one write-only text box for the number of batteries or packs. It has
            // no read button.
            var item7 = new SystemSettingPack(BmsInstance);//BMS/PACK台數設定
            item7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var item8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            item8.IsTextBox = true;
            item8.CanWrite = true;
            // Sends the value typed into this row through the link's battery-count frame, built
            // from the whole BMS object.
            item8.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item7.Configs.Add(item8);
            observableCollection.Add(item7);

            // Group 3, start-up current. It has a numeric row with read and write buttons, plus a
            // check box row that switches straight charging on or off.
            var item9 = new SystemSettingPack(BmsInstance);//啟動電流設定
            item9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var item10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The arguments 1, 1 and 350 are passed to SetItemSource for this row. The write
            // command itself does not check them again.
            item10.SetItemSource(1, 1, 350);
            item10.CanWrite = true;
            item10.IsTextBox = true;
            item10.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item10.CanRead = true;
            // The read builds its request from bms.SelectPack, while the write below is given the
            // whole BMS. So the read targets only the currently selected pack.
            item10.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The reply is not handled here. This command only queues the request and
                        // resumes polling.
                        SendPack cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item9.Configs.Add(item10);
            // This row is built with the other SystemConfig constructor: a string key plus a label
            // from GlobalMaster, with no BMS instance. Its state is later found again by that key,
            // not by group index.
            SystemConfig sysConfig_Limit = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"));
            sysConfig_Limit.SetItemSource(5, 1, 100);
            sysConfig_Limit.IsCheckBox = true;
            sysConfig_Limit.CanWrite = true;
            // Write resolves only the BMS and the task manager. The frame comes from this
            // protocol's own ControlCommand, not from a CommunicationLink.
            sysConfig_Limit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The check box state is looked up by the key "0x99_0809". Checked sends
                        // OpenStraightCharging to the selected pack, and unchecked sends
                        // CloseStraightCharging.
                        var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? Interface.ControlCategory.OpenStraightCharging : Interface.ControlCategory.CloseStraightCharging, bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            sysConfig_Limit.CanRead = true;
            // Read does not stop polling or send any frame. When connected, it only sets
            // DefaultStatus to true on a background task.
            sysConfig_Limit.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
            });
            item9.Configs.Add(sysConfig_Limit);
            observableCollection.Add(item9);

            
            // Group 4, intermittent charge limit. It is a single combo box row with a write button
            // only.
            var item16 = new SystemSettingPack(BmsInstance);//充電間歇電量上限
            item16.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var item17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            item17.IsComboBox = true;
            // The row is a combo box, and the numbers 75, 1 and 96 are passed to SetItemSource for
            // its choices.
            item17.SetItemSource(75, 1, 96);
            item17.CanWrite = true;
            item17.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The selected value goes out through the link's capacity-release
                        // percentage frame, built from the whole BMS object.
                        SendPack cmd = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item16.Configs.Add(item17);
            observableCollection.Add(item16);

            // Group 5, capacity. It has three text box rows (remaining, full and design capacity)
            // with no buttons of their own. Read and write are attached to the group, so one
            // command covers all three rows at once.
            var item22 = new SystemSettingPack(BmsInstance);//額定容量
            item22.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var item23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            item23.IsTextBox = true;
            item22.Configs.Add(item23);
            var item24 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            item24.IsTextBox = true;
            item22.Configs.Add(item24);
            var item25 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            item25.IsTextBox = true;
            item22.Configs.Add(item25);
            // HasRead and HasWrite enable the group-level buttons, whose commands are set just
            // below. The rows above set neither CanRead nor CanWrite.
            item22.HasRead = true;
            item22.HasWrite = true;
            item22.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            // The group read requests capacity info for bms.SelectPack only. The group write sends
            // all three values through SetPACKCapacityInfo with the whole BMS.
            item22.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            observableCollection.Add(item22);
            // Group 6, cycle count. It is one write-only text box, and its value is checked before
            // anything is sent.
            var item30 = new SystemSettingPack(BmsInstance);//循环次数
            item30.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var item31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            item31.SetItemSource(0, 1, 65535);
            item31.IsTextBox = true;
            item31.CanWrite = true;
            item31.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This reads group 6, row 0, which is item31. Only values from 0 to 65534 pass, so
                // 65535 or a negative number is dropped without sending anything or giving a
                // message. For example, 1200 is sent and 65535 is ignored. The check runs before
                // the connection test.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            SendPack cmd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling();
                        });
                }
            });
            item30.Configs.Add(item31);
            observableCollection.Add(item30);

            // Group 7, product information. It has two write-only text rows, one for the BMS and
            // one for the pack, each sent through its own link frame.
            var item38 = new SystemSettingPack(BmsInstance);//産品信息
            item38.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            var item39 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox on both product-info rows. These are the only
            // rows in this method that set IsText.
            item39.IsText = true;
            item39.IsTextBox = true;
            item39.CanWrite = true;
            item39.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item38.Configs.Add(item39);
            //PACK产品信息
            var item40 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            item40.IsText = true;
            item40.IsTextBox = true;
            item40.CanWrite = true;
            item40.CanWrite = true;
            item40.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack cmd = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling();
                    });
            });
            item38.Configs.Add(item40);
            observableCollection.Add(item38);
            // Group 8, SOC thresholds. Low is row 0 and high is row 1. Each has read and write
            // buttons that build raw frames here with GenCommand, using command bytes 0x92 to
            // 0x95, instead of calling a link method.
            var item56 = new SystemSettingPack(BmsInstance);//SOC閥值
            item56.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");
            var item57 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold"), 0, BmsInstance);
            item57.IsTextBox = true;
            item57.CanRead = true;
            item57.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The SendPack is filled by hand. Command holds the full frame from
                        // GenCommand, and Cmd repeats the command byte on its own.
                        SendPack command = new SendPack();
                        // 0x92 reads the low threshold, and 0x93 below writes it.
                        byte cmd = 0x92;
                        // A read carries an empty payload. The frame is addressed to bms.Adr, the
                        // BMS address, not to the selected pack.
                        byte[] cmdData = GenCommand(new byte[] { }, bms.Adr, cmd);
                        command.Command = cmdData;
                        command.Cmd = cmd;
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling();
                    });
            });
            item57.CanWrite = true;
            item57.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack command = new SendPack();
                        byte cmd = 0x93;
                        // The payload is a single byte taken from group 8, row 0 (item57). The
                        // value is cast to int and then to byte, so in the default unchecked
                        // context only the low 8 bits survive. For example, 20 goes out as 20, but
                        // 300 goes out as 44.
                        byte[] cmdData = GenCommand(new byte[] { (byte)(int)bms.SystemCfgs[8].Configs[0].SetValue }, bms.Adr, cmd);
                        command.Command = cmdData;
                        command.Cmd = cmd;
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling();
                    });
            });
            item56.Configs.Add(item57);
            // The high threshold row mirrors the low one, with command bytes 0x94 for the read and
            // 0x95 for the write.
            var item58 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold"), 0, BmsInstance);
            item58.IsTextBox = true;
            item58.CanRead = true;
            // Like 0x92, this read sends no payload to bms.Adr.
            item58.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack command = new SendPack();
                        byte cmd = 0x94;
                        byte[] cmdData = GenCommand(new byte[] { }, bms.Adr, cmd);
                        command.Command = cmdData;
                        command.Cmd = cmd;
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling();
                    });
            });
            item58.CanWrite = true;
            item58.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack command = new SendPack();
                        byte cmd = 0x95;
                        // Group 8, row 1 is item58. The same int-then-byte cast applies, so a
                        // value above 255 wraps instead of being rejected.
                        byte[] cmdData = GenCommand(new byte[] { (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue }, bms.Adr, cmd);
                        command.Command = cmdData;
                        command.Cmd = cmd;
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling();
                    });
            });
            item56.Configs.Add(item58);
            observableCollection.Add(item56);
            // The caller gets the nine groups in the order they were added above. That order is
            // the one the SystemCfgs indexes inside these commands depend on.
            return observableCollection;
        }
    }
}
