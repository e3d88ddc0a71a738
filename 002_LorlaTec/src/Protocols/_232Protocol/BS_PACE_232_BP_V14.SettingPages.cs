/*
 * Builds the settings pages that the BS_PACE_232_BP_V14 protocol shows for a battery management
 * system, as an ordered collection of SystemSettingPack pages, each holding SystemConfig entries.
 * Each entry or page carries RelayCommands for calibration, reset, read or write. Most commands
 * follow one pattern: resolve BMS, ConfigManager, TaskManager and the CommunicationLink for the
 * selected protocol when the command runs, return if the BMS is not connected, then on a task
 * pause polling, build a SendPack from the link, enqueue it and resume polling. The anti-theft
 * lock page works differently: it enqueues packs from C_0xFFH through GlobalMaster.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Threading.Tasks;
using System.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V14 : RS232Protocal
    {
        /// <summary>
        /// Returns nine pages in a fixed order: voltage calibration, current calibration, battery
        /// number, startup current, intermittent charge, capacity, cycle count, product info and
        /// the communication lock. Each call creates new page and command objects, and nothing is
        /// sent to the device until a command runs. Reset commands address entries as
        /// bms.SystemCfgs[page].Configs[entry], which matches the positions used here, so
        /// reordering pages or entries also means updating those indexes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Pages are added to this collection in the order they are built, and that order sets
            // their indexes.
            ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();
            #region 系统校准
            // The first page collects the voltage calibration entries; later pages reuse the
            // `pack` and `cfg` variables after each finished page is added to `result`.
            SystemSettingPack pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            cfg.IsTextBox = true;
            cfg.CanCalibration = true;
            // Calibration resolves its services inside the lambda, not when the page is built, so
            // the link it uses follows the protocol selected at click time.
            cfg.Calibration = new RelayCommand(() =>
            {
                // Each resolve happens on every execution; the page keeps no references to these
                // services between clicks.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // A disconnected BMS ends the command before any task starts, so nothing is queued
                // and polling is left alone.
                if (bms.IsConnect == false) return;
                // The exchange runs on a task rather than inline in the command handler, so the
                // handler returns before polling is paused.
                Task.Factory.StartNew(() =>
                {
                    // If polling cannot be paused the task returns at once: no pack is built or
                    // enqueued and ContinuePolling is not called.
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                    // The pack is only queued here; polling resumes right after the enqueue,
                    // without waiting for the device to reply.
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            // The total-voltage entry sits on the same page as the base-voltage entry and follows
            // the same calibrate pattern, using CalibrationTotalVoltage.
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            cfg.IsTextBox = true;
            cfg.CanCalibration = true;
            cfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.CalibrationTotalVoltage(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);

            // The second page holds current calibration. Its entries sit at positions 0 (charge),
            // 1 (zero) and 2 (discharge), which the reset commands below depend on.
            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cfg.CanCalibration = true;
            cfg.IsTextBox = true;
            cfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            cfg.CanReset = true;
            // Reset repeats the calibration exchange after the entry's set value is forced to
            // zero.
            cfg.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    // [1][0] is the second page's first entry, the charge-current entry built just
                    // above. The write happens on the background task after polling has been
                    // paused.
                    bms.SystemCfgs[1].Configs[0].SetValue = 0;

                    // The same link call as Calibrate is used, so a reset sends the calibration
                    // pack with a value of 0.
                    SendPack sendPack = link.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            cfg.IsTextBox = true;
            cfg.CanCalibration = true;
            cfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    // Zero-current calibration has no reset command; only the charge and discharge
                    // entries get one.
                    SendPack sendPack = link.CurrentZeroCalibration(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            cfg.CanCalibration = true;
            cfg.IsTextBox = true;
            cfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            cfg.CanReset = true;
            // This reset mirrors the charge-current reset but clears the discharge entry.
            cfg.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    // [1][2] is the third entry on the second page: charge 0, zero 1, discharge 2.
                    bms.SystemCfgs[1].Configs[2].SetValue = 0;

                    SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);
            #endregion
            #region 配置设定
            // Pages from here on write configuration values instead of calibrating. The
            // battery-number page has a write command only.
            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            cfg.IsTextBox = true;
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.SetNumberOfBattery(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);

            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The startup-current entry gets both a write and a read command, and its item source
            // is set even though it is shown as a text box.
            cfg.SetItemSource(1, 1, 230);
            cfg.CanWrite = true;
            cfg.IsTextBox = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.SetCurrentLimitParameters(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            cfg.CanRead = true;
            // Reads pass only the selected pack (bms.SelectPack) to the link, while writes pass
            // the whole BMS object.
            cfg.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            // This entry uses the key-based constructor. The key "0x99_0809" is how the write
            // command below looks the entry up again through GlobalMaster.
            cfg = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            cfg.SetItemSource(5, 1, 100);
            cfg.IsCheckBox = true;
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    // The check box state is read through GlobalMaster by key, not from the
                    // captured cfg. True sends ControlCategory.OpenBalance and false sends
                    // CloseBalance, built by this class's ControlCommand for the selected pack.
                    SendPack sendPack = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OpenBalance : ControlCategory.CloseBalance), bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            cfg.CanRead = true;
            // This read never talks to the device and never pauses polling; it only sets
            // DefaultStatus to true on a task when the BMS is connected.
            cfg.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    DefaultStatus = true;
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);

            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // The intermittent-charge limit is chosen from a combo box filled by SetItemSource,
            // and it has a write command but no read.
            cfg.IsComboBox = true;
            cfg.SetItemSource(75, 1, 96);
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);

            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries have no commands of their own; the page-level Read and
            // Write below act on all of them together.
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            cfg.IsTextBox = true;
            pack.Configs.Add(cfg);
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            cfg.IsTextBox = true;
            pack.Configs.Add(cfg);
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            cfg.IsTextBox = true;
            pack.Configs.Add(cfg);
            pack.HasRead = true;
            pack.HasWrite = true;
            // One write sends remaining, full and design capacity in a single pack via
            // SetPACKCapacityInfo.
            pack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.SetPACKCapacityInfo(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            // The page-level read fetches all capacity info for the selected pack through
            // GetPACKCapacityInfo.
            pack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            result.Add(pack);

            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cfg.SetItemSource(0, 1, 65535);
            cfg.IsTextBox = true;
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // [6][0] is the cycle-count entry, the first entry on the seventh page. Only
                // values from 0 to 65534 are sent. For example, 120 passes and is written, while
                // 65535 or a negative value ends the command with nothing sent.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // The connection check runs only after the range check, so an out-of-range
                    // value returns before the connection is looked at.
                    if (bms.IsConnect == false) return;
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling() == false) return;
                        SendPack sendPack = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            pack.Configs.Add(cfg);
            result.Add(pack);

            pack = new(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox on both product-info entries, unlike the
            // numeric entries above.
            cfg.IsText = true;
            cfg.IsTextBox = true;
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    // BMS and PACK product information are written by separate link calls, one per
                    // entry, and neither entry has a read command.
                    SendPack sendPack = link.SetBMSProductInformation(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            cfg.IsText = true;
            cfg.IsTextBox = true;
            cfg.CanWrite = true;
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect == false) return;
                Task.Factory.StartNew(() =>
                {
                    if (taskManager.StopPolling() == false) return;
                    SendPack sendPack = link.SetPACKProductInformation(bms);
                    taskManager.Transfer_Enqueue(sendPack);
                    taskManager.ContinuePolling();
                });
            });
            pack.Configs.Add(cfg);
            result.Add(pack);
            #endregion

            #region 防盗锁
            pack = new(BmsInstance);
            pack = new(BmsInstance);
            // The lock page uses GlobalMaster for its titles and its sends. Its entries use
            // key-based constructors with the keys "CommlockThreshold", "CommlockProtectStatus"
            // and "CommlockEnabledStatus".
            pack.Title = GlobalMaster.GetStringResourceByKey("Commlock");
            cfg = new SystemConfig("CommlockThreshold", GlobalMaster.GetStringResourceByKey("Threshold"), 0);
            cfg.IsTextBox = true;
            cfg.CanRead = true;
            cfg.Read = new RelayCommand(() =>
            {
                // All three entry reads on this page enqueue the same pack, C_0xFFH(239), so
                // reading any one of them issues the same request.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
            });
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                // Only the threshold entry can be written; it enqueues C_0xFFH(238).
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(238));
            });
            pack.Configs.Add(cfg);
            cfg = new SystemConfig("CommlockProtectStatus", GlobalMaster.GetStringResourceByKey("Protect","Status"), 0);
            cfg.IsTextBox = true;
            cfg.IsText = true;
            cfg.CanRead = true;
            cfg.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
            });
            pack.Configs.Add(cfg);
            cfg = new SystemConfig("CommlockEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled", "Status"), 0);
            cfg.IsTextBox = true;
            cfg.IsText = true;
            cfg.CanRead = true;
            cfg.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(239));
            });
            pack.Configs.Add(cfg);
            // Besides the per-entry commands, this page has three page-level buttons (Read, Write
            // and Connect), each with its own localized title.
            pack.HasRead = true;
            pack.ReadTitle = GlobalMaster.GetStringResourceByKey("CommlockEnable");
            pack.Read = new RelayCommand(() =>
            {
                // The page-level read enqueues C_0xFFH(234), a different argument from the entry
                // reads.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(234));
            });
            pack.HasWrite = true;
            pack.WriteTitle = GlobalMaster.GetStringResourceByKey("Unprotected");
            // Write runs three steps in order: enqueue C_0xFFH(235), call
            // GlobalMaster.RestoreStatus, then enqueue C_0xFFH(237), with a 700 ms pause before
            // and after the restore.
            pack.Write = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(235));
                // Thread.Sleep blocks whichever thread runs the command; there is no
                // Task.Factory.StartNew here, so the handler takes at least 1.4 seconds to return.
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(237));
            });
            pack.HasConnect = true;
            pack.ConnectTitle = GlobalMaster.GetStringResourceByKey("CloseFangDao");
            // Connect uses the same sequence as Write and differs only in the final pack,
            // C_0xFFH(236) instead of 237.
            pack.Connect = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(235));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(236));
            });
            result.Add(pack);
            #endregion
            // The caller receives all nine pages; the commands resolve their services only when
            // they are executed.
            return result;
        }
    }
}
