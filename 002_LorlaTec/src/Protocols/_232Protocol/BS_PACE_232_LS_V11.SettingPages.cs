/*
 * Builds the two settings pages for this RS-232 protocol variant. The parameter page takes the
 * base class list and passes it through two helpers. The system page is built here as eight titled
 * packs of configs whose labels come from string resources. Most configs carry MVVM Light
 * RelayCommands. When clicked, a command resolves the shared BMS, ConfigManager and TaskManager,
 * plus the CommunicationLink registered under the selected protocol name, and does nothing unless
 * the BMS is connected. On a background task it then stops polling, builds one frame, enqueues it
 * for transfer and resumes polling.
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
    public partial class BS_PACE_232_LS_V11 : RS232Protocal
    {
        /// <summary>
        /// 参数页：告警恢复帧 0xE8/0xE9 的充电、放电过流告警恢复值（BmsCfgs[0] 的 3 项、[2] 的 6 项），均衡参数 0xB6 的第三个值（[3] 的 4 项），告警恢复帧末尾的 2 个值（BmsCfgs[4]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // WithCurrentWarningRecovery runs on the base list first, and WithRecoveryTail, given
            // 2, runs on its result. The 2 matches the two trailing values the summary lists for
            // BmsCfgs[4].
            return WithRecoveryTail(WithCurrentWarningRecovery(base.GenSettingPack()), 2);
        }

        /// <summary>
        /// Packs are added in a fixed order: voltage calibration, current, series count, start-up,
        /// intermittent charge, capacity, cycle and product info. The reset and cycle handlers
        /// below index bms.SystemCfgs by position, so they depend on this order wherever that
        /// collection holds these packs.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // A new collection is built on every call, so each call yields fresh configs and fresh
            // command instances; nothing is cached.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            #region 校准
            SystemSettingPack pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Starts at 0 and is tied to BmsInstance, as every config here is except the start-up
            // gear checkbox.
            SystemConfig config11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            config11.IsTextBox = true;
            config11.CanCalibration = true;
            // The Calibration command reads nothing from config11 directly.
            // linker.CalibrationReferenceVoltage builds the frame from the resolved bms object.
            config11.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Services are resolved when the command runs, not when the page is built. The
                // linker is therefore the one registered for whatever cfg.SelectedProtocolName
                // holds at click time.
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // When the BMS is not connected, the click is dropped without any message.
                if (bms.IsConnect)
                {
                    // The stop-send-resume sequence runs on a thread-pool task, so the command
                    // returns to the UI at once.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before building a frame.
                        // It also skips ContinuePolling, so nothing is sent and polling is not
                        // resumed from here.
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(send);
                        // Polling resumes only after the frame is in the transfer queue.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(config11);

            SystemConfig config12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            config12.IsTextBox = true;
            config12.CanCalibration = true;
            // Same flow as the reference voltage command, but the frame comes from
            // CalibrationTotalVoltage.
            config12.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(config12);

            systemSettingPacks.Add(pack1);
            #endregion
            #region 电流
            SystemSettingPack pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig config21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            config21.CanCalibration = true;
            config21.IsTextBox = true;
            // Charge current calibration follows the shared flow, with the frame built by
            // CalibrationChargingCurrent.
            config21.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config21.CanReset = true;
            // Reset reuses the calibration frame builder after zeroing the stored value, so the
            // frame sent is a charge current calibration with 0.
            config21.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // SystemCfgs[1].Configs[0] is the current pack (second added) and its
                        // first config, charge current, in the order this method builds them.
                        // Reordering packs or configs changes which value gets zeroed. The zeroing
                        // happens only after polling has stopped.
                        bms.SystemCfgs[1].Configs[0].SetValue =0;
                        var send = linker.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(config21);

            SystemConfig config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            config22.IsTextBox = true;
            config22.CanCalibration = true;
            // Zero-current calibration has no Reset; its frame comes from CurrentZeroCalibration.
            config22.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(config22);

            SystemConfig config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            config23.CanCalibration = true;
            config23.IsTextBox = true;
            // Discharge current calibration follows the shared flow with
            // CalibrationDisChargingCurrent.
            config23.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config23.CanReset = true;
            config23.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // Configs[2] is the third config of the current pack: charge, zero and
                        // discharge are added in that order. The zero then goes out in the
                        // discharge calibration frame.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var send = linker.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(config23);
            systemSettingPacks.Add(pack2);
            #endregion
            #region 串联数量
            SystemSettingPack pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig config31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            config31.IsTextBox = true;
            config31.CanWrite = true;
            // The series count is written through SetNumberOfBattery. It has no Read command.
            config31.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack3.Configs.Add(config31);
            systemSettingPacks.Add(pack3);
            #endregion
            #region 上电设置
            SystemSettingPack pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig config41 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The start-up current config is given 1, 1, 350 as its item source while still being
            // shown as a text box.
            config41.SetItemSource(1, 1, 350);
            config41.CanWrite = true;
            config41.IsTextBox = true;
            config41.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // Write sends the frame from SetCurrentLimitParameters, built from the
                        // whole bms object.
                        var send = linker.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config41.CanRead = true;
            // Read sends a request for the selected pack only. Filling in the value from the reply
            // is not done in this handler.
            config41.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack4.Configs.Add(config41);
            // Unlike the other configs, this one is built from a key string and a resource array,
            // and no BmsInstance is passed. The Write handler fetches it back through
            // GlobalMaster.GetSystemConfig with the same key, so both strings must stay identical.
            SystemConfig config42 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }),0);
            config42.SetItemSource(5, 1, 100);
            // As a checkbox, its BValue decides whether Write sends an open or a close control
            // command.
            config42.IsCheckBox = true;
            config42.CanWrite = true;
            // Write resolves neither ConfigManager nor a linker. The frame comes from this
            // protocol's own ControlCommand.
            config42.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // For example, a ticked box gives BValue true and sends
                        // ControlCategory.Open to bms.SelectPack; an unticked box sends
                        // ControlCategory.Close. The flag is read after polling stops, so the send
                        // uses the checkbox state at that moment.
                        var send = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Open : ControlCategory.Close), bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            config42.CanRead = true;
            // Read sends no frame and never stops or resumes polling. When connected, it only sets
            // DefaultStatus to true on a background task.
            config42.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            pack4.Configs.Add(config42);
            systemSettingPacks.Add(pack4);
            #endregion
            #region 间歇充电
            SystemSettingPack pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig config51 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Intermittent charge uses a combo box whose items come from SetItemSource(75, 1, 96).
            config51.IsComboBox = true;
            config51.SetItemSource(75, 1, 96);
            config51.CanWrite = true;
            config51.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // The frame comes from SetCapacityReleasePercentage using the whole bms
                        // object. There is no Read command for this value.
                        var send = linker.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack5.Configs.Add(config51);
            systemSettingPacks.Add(pack5);
            #endregion
            #region 电量
            SystemSettingPack pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // None of the three capacity configs has its own command. Reading and writing happen
            // at pack level and cover remaining, full and design capacity together.
            SystemConfig config61 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            config61.IsTextBox = true;
            pack6.Configs.Add(config61);
            SystemConfig config62 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            config62.IsTextBox = true;
            pack6.Configs.Add(config62);
            SystemConfig config63 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            config63.IsTextBox = true;
            pack6.Configs.Add(config63);
            // HasRead and HasWrite turn on the pack-level buttons that run the Read and Write
            // commands assigned below.
            pack6.HasRead = true;
            pack6.HasWrite = true;
            // Write sends SetPACKCapacityInfo built from bms, so all three capacity values travel
            // in one frame.
            pack6.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Read requests capacity information for bms.SelectPack only, through
            // GetPACKCapacityInfo.
            pack6.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        var send = linker.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(pack6);
            #endregion
            #region 循环
            SystemSettingPack pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig config71 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The cycle count is given 0, 1, 65535 as its item source and shown as a text box.
            config71.SetItemSource(0, 1, 65535);
            config71.IsTextBox = true;
            config71.CanWrite = true;
            config71.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is the seventh pack added here, the cycle pack. The check runs
                // before any service except BMS is resolved, and values outside the test do
                // nothing. For example, 65534 passes and is sent, while 65535 or -1 is dropped
                // silently.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                { return; }
                            // The frame comes from SetNumberOfCharges, built from the bms object
                            // rather than from config71 itself.
                            var send = linker.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            pack7.Configs.Add(config71);
            systemSettingPacks.Add(pack7);
            #endregion

            #region 产品信息
            SystemSettingPack pack8 = new SystemSettingPack(BmsInstance);
            pack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig config81 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // The two product information fields set both IsText and IsTextBox, and each is
            // written through its own frame builder.
            config81.IsText = true;
            config81.IsTextBox = true;
            config81.CanWrite = true;
            config81.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // BMS product information is written with SetBMSProductInformation.
                        // Neither product field has a Read command.
                        var send = linker.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack8.Configs.Add(config81);
            SystemConfig config82 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            config82.IsText = true;
            config82.IsTextBox = true;
            config82.CanWrite = true;
            config82.CanWrite = true;
            config82.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {

                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linker = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            { return; }
                        // PACK product information goes through a separate builder,
                        // SetPACKProductInformation, from the same bms object.
                        var send = linker.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack8.Configs.Add(config82);
            systemSettingPacks.Add(pack8);
            #endregion
            // The packs are returned in the order added. This is the order the index-based
            // handlers above assume.
            return systemSettingPacks;
        }
    }
}
